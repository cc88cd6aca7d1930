// Stand-in for SQL Server: the trustee database's stored procedures that the library calls,
// doing their work on PostgreSQL.
using System.Globalization;
using Npgsql;

namespace SqlServerStandIn;

/// <summary>
/// The stored procedures, by name as the library calls them; arguments arrive as the literal
/// texts of the call.
/// </summary>
internal static class StoredProcedures
{
    public static void Run(NpgsqlConnection connection, string name, IReadOnlyList<string> args)
    {
        string Arg(int i) => i < args.Count ? args[i] : "";
        switch (name.ToLowerInvariant())
        {
            case "droptableifexists":
                DropTableIfExists(connection, Arg(0), args.Count > 1 ? Arg(1) : "public");
                break;
            case "objupdatecase":
                Execute(connection, ObjectionTotals + " WHERE casenumber = @case", ("@case", Arg(0)));
                break;
            case "objupdate":
                Execute(connection, ObjectionTotals);
                break;
            case "rlscloseobjamtsurr":
                ReleaseObjections(connection, "surrenderdate IS NOT NULL");
                break;
            case "rlscloseobjamtcase":
                ReleaseObjections(connection, "caseid IN (SELECT casenumber FROM casemaster WHERE closingstatus = 'Y')");
                break;
            case "trialdisb_receipts_backout_for":
                BackOutReceipts(connection, Arg(0), Arg(1), Arg(2) == "1", Arg(3) == "1", false);
                break;
            case "trialdisb_receipts_backout_for_unsecured":
                BackOutReceipts(connection, Arg(0), Arg(1), Arg(2) == "1", Arg(3) == "1", true);
                break;
            case "feeonreceiptupdatereverse":
                // The shared (range) fee work: each case's reworked fees go back to its funds and
                // off the disbursed total and the trustee claim's principal paid.
                Execute(connection,
                    "WITH fee AS (SELECT casenumber, sum(feeamt) AS amt FROM twtemp.disbxfeework GROUP BY casenumber) " +
                    "UPDATE twtemp.trialcase SET fundsavail = fundsavail + fee.amt, totaldisbursed = totaldisbursed - fee.amt " +
                    "FROM fee WHERE trialcase.casenumber = fee.casenumber;" +
                    "WITH fee AS (SELECT casenumber, sum(feeamt) AS amt FROM twtemp.disbxfeework GROUP BY casenumber) " +
                    "UPDATE twtemp.trialclaim SET prinpdtodate = prinpdtodate - fee.amt " +
                    "FROM fee WHERE caseid = fee.casenumber AND claimnumber = 'TRS' AND splitcode = '0'");
                break;
            default:
                throw new PostgresException($"Could not find stored procedure '{name}'.", "ERROR", "ERROR", "42883");
        }
    }

    /// <summary>Each case's objection total is the sum of its claims' objection amounts.</summary>
    private const string ObjectionTotals =
        "UPDATE casemaster SET totalobjectn = coalesce((SELECT sum(objamount) FROM claims WHERE caseid = casenumber), 0)";

    private static void Execute(NpgsqlConnection connection, string sql, params (string Name, object Value)[] parameters)
    {
        using var command = new NpgsqlCommand(sql, connection);
        foreach (var (parameterName, value) in parameters)
            command.Parameters.AddWithValue(parameterName, value);
        command.ExecuteNonQuery();
    }

    private static string Identifier(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    /// <summary>A #name is the session's temporary table; a missing table is no error.</summary>
    private static void DropTableIfExists(NpgsqlConnection connection, string name, string schema) =>
        Execute(connection, "DROP TABLE IF EXISTS " + (name.StartsWith('#')
            ? "pg_temp." + Identifier(name.TrimStart('#'))
            : Identifier(schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? "public" : schema) + "." + Identifier(name)));

    /// <summary>
    /// The positive objection amounts held on the claims the filter picks go back to their cases'
    /// funds available and off the cases' objection totals.
    /// </summary>
    private static void ReleaseObjections(NpgsqlConnection connection, string claimFilter) =>
        Execute(connection,
            $"WITH rel AS (SELECT caseid, sum(objamount) AS amt FROM claims WHERE objamount > 0 AND {claimFilter} GROUP BY caseid) " +
            "UPDATE casemaster SET fundsavail = fundsavail + rel.amt, totalobjectn = totalobjectn - rel.amt " +
            "FROM rel WHERE casenumber = rel.caseid;" +
            $"UPDATE claims SET objamount = 0 WHERE objamount > 0 AND {claimFilter}");

    /// <summary>
    /// Takes receipts that are not yet usable off the trial cases' funds: with exclude, those dated
    /// after the run date; with backout, those of a back-out cash code still inside its number of
    /// days, which are also counted as held back (general funds only). The unsecured form works on the unsecured funds
    /// and the cash codes marked 'U'.
    /// </summary>
    private static void BackOutReceipts(NpgsqlConnection connection, string table, string runDate, bool exclude,
        bool backout, bool unsecured)
    {
        string trialCase = TSqlRewriter.TableName(table);
        string funds = unsecured ? "fundsavailunsecured" : "fundsavail";
        string codes = unsecured
            ? " JOIN codeslist ON codeskey = 'CASH' || rtrim(rcpthistsrctype) AND additionalcodes = 'U'"
            : "";
        DateTime date = DateTime.ParseExact(runDate, "MM/dd/yyyy", CultureInfo.InvariantCulture);
        string Update(string receipts, string heldBack) =>
            $"UPDATE {trialCase} SET {funds} = {funds} - r.amt{heldBack} FROM (SELECT rcpthistcasekey AS caseno, " +
            $"sum(rcpthistamt) AS amt FROM rcptshist{codes}{receipts} GROUP BY rcpthistcasekey) r WHERE casenumber = r.caseno";

        if (exclude)
            Execute(connection, Update(" WHERE rcpthisttrandate > @date", ""), ("@date", date));
        if (backout)
            Execute(connection, Update(" JOIN receiptbackoutcodes ON rtrim(rcpthistsrctype) = rtrim(cashcode) " +
                "WHERE rcpthisttrandate > @date - numdays * interval '1 day' AND rcpthisttrandate <= @date",
                unsecured ? "" : ", fundsheldback = coalesce(fundsheldback, 0) + r.amt"), ("@date", date));
        Execute(connection, $"UPDATE {trialCase} SET {funds} = 0 WHERE {funds} < 0");
    }
}
