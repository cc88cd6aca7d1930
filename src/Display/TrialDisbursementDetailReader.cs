using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Engine;
using MiroZo.Server.TrialDisbursement.Support;

namespace MiroZo.Server.TrialDisbursement.Display;

/// <summary>
/// Reads the Display Detail pass from the engine's shared transaction after the trial-disbursement preview
/// has run, without committing it. Replays FillDisbursements' CurrDisburseWk detail SELECT, the Controlrecord
/// chapter, and the disburseErrorList errors.
/// </summary>
public sealed class TrialDisbursementDetailReader
{
    /// <summary>
    /// Reads the detail tree from the engine's post-preview temp <c>CurrDisburseWk</c> and error state — value
    /// scalars only (<c>DebtorName</c>, <c>PreTotDisb</c>, <c>BeginFunds</c>, <c>TrusteeFeeOnReceipts</c>
    /// read from the engine post-preview) plus <paramref name="engine"/>.
    /// </summary>
    /// <param name="engine">
    /// The engine after the trial-disbursement preview has run. Its post-run fields supply
    /// <c>DebtorName</c>, <c>PreTotDisb</c>, <c>BeginFunds</c>, and <c>TrusteeFeeOnReceipts</c>.
    /// </param>
    public TrialDisbursementDetail Read(TrusteeConnection connection, TrialDisburseEngine engine)
    {
        // The connection is checked by the overload this call forwards to.
        ArgumentNullException.ThrowIfNull(engine);

        return Read(connection, engine.TempSchema, engine.UserID,
            new DisplayDetailHeader(engine.DebtorName, engine.PreTotDisb, engine.BeginFunds,
                engine.TrusteeFeeOnReceipts));
    }

    /// <summary>
    /// Reads the detail tree from the engine's post-preview temp <c>CurrDisburseWk</c> and error state from
    /// an explicit <see cref="DisplayDetailHeader"/> that supplies the debtor name and pooled funds totals.
    /// </summary>
    /// <param name="connection">The same transaction the preview ran in; this read does not commit it.</param>
    /// <param name="tempSchema">The engine's saved <c>tmpSchemaSysDBO</c> (the engine's <c>[TempSchema]</c>).</param>
    /// <param name="workTableToken">The engine's saved <c>UserID</c> (the engine's <c>[UserID]</c>).</param>
    /// <param name="header">The debtor/pooled-funds header scalars (see <see cref="DisplayDetailHeader"/>).</param>
    public TrialDisbursementDetail Read(TrusteeConnection connection, string tempSchema,
        string workTableToken, DisplayDetailHeader header)
    {
        ArgumentNullException.ThrowIfNull(connection);
        ArgumentNullException.ThrowIfNull(header);

        // The token is sanitised before it is spliced into the work-table names. The temp schema
        // must be blank or a plain identifier and its dot.
        var userIdToken = WorkTableSuffix.Sanitize(workTableToken);
        tempSchema = WorkTableSuffix.SchemaPrefix(tempSchema);

        var items = new SqlList();

        // Chapter — the Controlrecord SELECT.
        items.Add("SELECT * from Controlrecord");
        var rs = connection.Execute(items.Text);
        // A missing Controlrecord row leaves the chapter empty rather than failing.
        var chapter = rs.Eof ? string.Empty : DbValue.GetString(rs, "Chapter");
        rs.Close();

        // A new calculator is made for each read, so the running totals and the ClosingStatusY
        // latch never carry over from an earlier call.
        var calc = new DisplayDetailCalculator(header.DebtorName);

        // The preview's detail SELECT: every CurrDisburseWk row the trial disbursement process inserted,
        // ordered by claim number, with the creditor name and petition name lookups.
        items.Clear();
        items.Add("SELECT DcaseNum as  Caseid, DClmNum as Claimnumber,dCrednumb,");
        items.Add("Creditors.Name,CredPetnname,FundstoClerk,");
        items.Add("PendingStatus,ConfirmDate,");
        items.Add("DDisbPrinAmt,DDisbIntAmt,DRlsdFunds,DObjRfd,Dclass,Dmodify,DPmtSeq,");
        items.Add("AmtToPay,PrinPdToDate, directamt,dArrears,DFee,DTranType, DAccruInt");
        items.Add("FROM " + tempSchema + "[CurrDisburseWk" + userIdToken + "] ");
        items.Add("JOIN Claims ");
        // The inner joins drop any work row with no matching claim (split code included) or case
        // master. Such rows add nothing to the totals.
        items.Add("ON DCaseNum = CaseId AND Substring(DClmNum,1,3) = ClaimNumber AND " +
                  "Substring(DClmNum,4,1) = SplitCode");
        items.Add("JOIN Casemaster ON DCaseNum = CaseNumber");
        items.Add("LEFT OUTER JOIN Creditors ON " + tempSchema + "[CurrDisburseWk" + userIdToken +
                  "].DCredNumb = CreditorNum ");
        // The petition-name join matches on case and claim prefix only. If several petition names
        // match one claim, the work row repeats and its amounts are counted more than once.
        items.Add("LEFT OUTER JOIN CreditorPetitionNames ON " + tempSchema + "[CurrDisburseWk" + userIdToken +
                  "].DCaseNum = CredPetnCaseid AND substring(" + tempSchema + "[CurrDisburseWk" +
                  userIdToken + "].DClmNum,1,3) = CredPetnClaimNumber order by dclmnum ");

        // The ordering by claim number sets the order of Rows and of the running accumulation.
        rs = connection.Execute(items.Text);
        while (!rs.Eof)
        {
            // Field names are matched case-insensitively, so "CredPEtnName" and "DArrears" resolve
            // to the columns selected above.
            calc.Add(new DisplayDetailInput(DbValue.GetString(rs, "Claimnumber"),
                DbValue.GetString(rs, "dCrednumb"),
                DbValue.GetString(rs, "Name"), DbValue.GetString(rs, "CredPEtnName"),
                DbValue.GetString(rs, "FundstoClerk"), DbValue.GetString(rs, "PendingStatus"),
                DbValue.GetReal(rs, "DDisbPrinAmt"), DbValue.GetReal(rs, "DDisbIntAmt"),
                DbValue.GetReal(rs, "DArrears"), DbValue.GetReal(rs, "DAccruInt"),
                DbValue.GetString(rs, "DObjRfd"), DbValue.GetString(rs, "DClass"),
                DbValue.GetString(rs, "DModify"), DbValue.GetString(rs, "DPmtSeq"),
                DbValue.GetCurrency(rs, "AmtToPay"), DbValue.GetReal(rs, "DirectAmt"),
                DbValue.GetCurrency(rs, "PrinPdToDate"), DbValue.GetString(rs, "DFee")));
            rs.MoveNext();
        }

        rs.Close();

        // The engine's disburseErrorList rows, read back as line entries.
        var errors = new List<string>();
        items.Clear();
        items.Add("select * from " + tempSchema + "[disburseErrorList" + userIdToken + "]");
        rs = connection.Execute(items.Text);
        while (!rs.Eof)
        {
            errors.Add(DbValue.GetString(rs, "Errors"));
            rs.MoveNext();
        }

        rs.Close();

        // Totals is computed after every row has been added. Calling it earlier would give partial
        // sums.
        return new TrialDisbursementDetail(calc.Rows,
            calc.Totals(header.PreTotDisb, header.BeginFunds, header.TrusteeFeeOnReceipts),
            errors, chapter, calc.ClosingStatusY);
    }
}
