using System.Globalization;
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Engine;
using SqlServerStandIn;

namespace MiroZo.Server.TrialDisbursement.Tests;

/// <summary>
/// A fresh trustee database on the SQL Server stand-in, seeded with the example's sample trustee
/// and a test's own changes, and the engine joined to it as a caller joins it.
/// </summary>
internal sealed class TrusteeDatabase
{
    private readonly string _connectionString;

    public TrusteeDatabase(string name, string changes = "")
    {
        _connectionString = SqlServerConnection.CreateDatabase("trustee_test_" + name);
        using var sample = new StreamReader(typeof(TrusteeDatabase).Assembly.GetManifestResourceStream("SampleTrustee.sql")!);
        Execute(sample.ReadToEnd() + changes);
    }

    public List<string> Messages { get; } = [];

    public TrialDisburseEngine Engine(string token = "test")
    {
        var engine = new TrialDisburseEngine(new GradClaimPaymentUpdaterStandIn(), new MinToUnsecuredAdjusterStandIn(),
            new ArrearsInterestRecalculatorStandIn(), new DelinquencyUpdaterStandIn());
        engine.OnShowMessage = Messages.Add;
        engine.Connect(Connection(), Connection(), Connection());
        engine.LoadConfiguration(token);
        return engine;
    }

    public SqlServerConnection Connection() => new(_connectionString);

    public TrusteeConnection Open() => TrusteeConnection.Open(Connection(), true);

    public void Execute(string sql)
    {
        using var connection = Open();
        connection.Execute(sql).Close();
    }

    /// <summary>The rows of a query, each value as text with money to two decimals.</summary>
    public List<string> Rows(string sql)
    {
        using var connection = Open();
        AdoRecordset rs = connection.Execute(sql);
        var rows = new List<string>();
        for (; !rs.Eof; rs.MoveNext())
            rows.Add(string.Join(" ", Enumerable.Range(0, rs.FieldCount).Select(i => rs.Value(rs.FieldName(i)) switch
            {
                decimal d => d.ToString("0.00", CultureInfo.InvariantCulture),
                object v => Convert.ToString(v, CultureInfo.InvariantCulture)!.Trim(),
                null => "null",
            })));
        return rows;
    }
}
