using MiroZo.Server.TrialDisbursement.Display;
using MiroZo.Server.TrialDisbursement.Engine;

namespace MiroZo.Server.TrialDisbursement.Tests;

public class SingleCaseTrialTests
{
    private static TrialDisburseOptions Case(string caseNo) => new() { FromCase = caseNo, RunForDate = "03/15/2024" };

    [Fact]
    public void ASingleCaseTrialPaysEachClaimAndTheTrusteeFee()
    {
        var db = new TrusteeDatabase("single");
        using TrialDisburseEngine engine = db.Engine();

        // The 600.00 splits 3,000 : 1,500 into 400.00 and 200.00. For example, 400 / 0.9 - 400 =
        // 44.44.
        engine.Run(Case("13-00001"));

        // 1,000.00 on hand keeps 10% back for the fee, 100.00, and pays out 900.00: the priority
        // claim in full, then 600.00 over the unsecured balances 3,000 and 1,500. Each payment
        // carries its fee share, amount / 0.9 - amount, and the trustee row takes 900 / 0.9 x 0.1.
        Assert.Equal(
        [
            "BANK1 0020 400.00 44.44 U 20", "CARD1 0030 200.00 22.22 U 20",
            "IRS 0010 300.00 33.33 P 15", "TRUSTEE TRS0 100.00 0.00 T 00",
        ], db.Rows("select DCredNumb, DClmNum, DDisbPrinAmt, DFeeAmount, DClass, DPmtSeq from TWTemp.CurrDisburseWktest order by DCredNumb"));
        Assert.Equal((1000m, 1000m, "13-00001", true), (engine.BeginFunds, engine.InitialOnHand, engine.CaseNo, engine.DisburseOk));
    }

    [Fact]
    public void AMissingCaseStopsWithTheEnginesMessage()
    {
        var db = new TrusteeDatabase("missing");
        using TrialDisburseEngine engine = db.Engine();
        // A good run whose tables are then dropped comes first, so the empty result at the end
        // shows the failed run made none of its own.
        engine.Run(Case("13-00001"));
        using (var connection = db.Open())
            WorkTableCleanup.Drop(connection, engine.TempSchema, engine.UserID);

        engine.Run(Case("13-99999"));

        Assert.Equal("The selected case does not exist or has no claims entered to it.", Assert.Single(db.Messages));
        Assert.False(engine.DisburseOk);
        Assert.Empty(db.Rows("select tablename from pg_tables where schemaname = 'twtemp' and tablename like '%test'"));
    }

    [Fact]
    public void TheDisplayDetailIsReadAndTheWorkTablesDroppedAfterARun()
    {
        var db = new TrusteeDatabase("detail");
        using TrialDisburseEngine engine = db.Engine();
        engine.Run(Case("13-00001"));

        using var connection = db.Open();
        TrialDisbursementDetail detail = new TrialDisbursementDetailReader().Read(connection, engine);
        // A schema name with an empty part is refused.
        Assert.Throws<ArgumentException>("tempSchema", () => new TrialDisbursementDetailReader().Read(connection, "TWTemp..", engine.UserID, new(engine.DebtorName, 0m, 0m, 0)));
        IReadOnlyList<string> notes = WorkTableCleanup.Drop(connection, engine.TempSchema, engine.UserID);

        Assert.Equal(["0010 Internal Revenue Service 300", "0020 First Bank 400", "0030 Card Services 200", "TRS0 Chapter 13 Trustee 100"],
            detail.Rows.Select(r => $"{r.ClaimNumber} {r.CreditorName} {r.Principal:0}"));
        // The trustee row counts once as principal and once more as the fee, on top of the 150.00
        // disbursed before.
        Assert.Equal((1000m, 1250m, 0m), (detail.Totals.TotalPrincipal, detail.Totals.TotalDisbursed, detail.Totals.Undisbursed));
        Assert.Equal(("13", false), (detail.Chapter, detail.ClosingStatusY));
        Assert.Empty(notes);
        // Drop removes the run's tables but leaves disbxfeework in place.
        Assert.Equal(["disbxfeework"], db.Rows("select tablename from pg_tables where schemaname = 'twtemp'"));
    }

    [Fact]
    public void DropRefusesABlankTokenAndASchemaThatIsNoPlainName()
    {
        var db = new TrusteeDatabase("refusals");
        using var connection = db.Open();

        // This token counts as blank, and a schema with an empty part is refused, each under its
        // own parameter name.
        Assert.Throws<ArgumentException>("workTableToken", () => WorkTableCleanup.Drop(connection, "TWTemp.", "']!"));
        Assert.Throws<ArgumentException>("tempSchema", () => WorkTableCleanup.Drop(connection, "TWTemp..", "test"));
        Assert.Throws<ArgumentException>("tempSchema", () => WorkTableCleanup.Drop(connection, " . ", "test"));
    }
}
