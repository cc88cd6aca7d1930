using MiroZo.Server.TrialDisbursement.Engine;
using MiroZo.Server.TrialDisbursement.Printing;

namespace MiroZo.Server.TrialDisbursement.Tests;

public class RangeAndMonthEndTests
{
    /// <summary>A second case, 13-00002, with 500.00 on hand and one unsecured claim of 3,000.</summary>
    private const string SecondCase =
        "SELECT * INTO #c FROM Casemaster; UPDATE #c SET CaseNumber = '13-00002', DebtorName = 'John Roe', FundsAvail = 500, FundsAvailUnsecured = -50;" +
        "INSERT Casemaster SELECT * FROM #c;" +
        "SELECT * INTO #k FROM Claims WHERE ClaimNumber IN ('TRS', '002'); UPDATE #k SET CaseId = '13-00002', PrinPdtoDate = 0;" +
        "INSERT Claims SELECT * FROM #k;";

    [Fact]
    public void ARangeTrialWritesTheSharedWorkTableStampsTheRunAndClampsUnsecuredFunds()
    {
        // The run's DisburseRun row must exist beforehand for the run to stamp its program version
        // on it.
        var db = new TrusteeDatabase("range", SecondCase + "INSERT DisburseRun VALUES ('03/15/2024', 'TRIAL', '');");
        using TrialDisburseEngine engine = db.Engine();

        engine.Run(new TrialDisburseOptions { FromCase = "13-00001", ToCase = "13-00002", RunForDate = "03/15/2024", UserID = "jdoe", RunParm = "TRIAL" });

        Assert.Equal(
        [
            "13-00001 0010 300.00", "13-00001 0020 400.00", "13-00001 0030 200.00", "13-00001 TRS0 100.00",
            "13-00002 0020 450.00", "13-00002 TRS0 50.00",
        ], db.Rows("select DCaseNum, DClmNum, DDisbPrinAmt from TWTemp.CurrDisburseWk order by DCaseNum, DClmNum"));
        Assert.Equal(["1.0.0.0"], db.Rows("select DisbRunProgramVersion from DisburseRun"));
        Assert.Equal(["13-00001 0.00", "13-00002 0.00"], db.Rows("select CaseNumber, FundsAvailUnsecured from Casemaster order by CaseNumber"));
    }

    [Fact]
    public void AMonthEndRunRewritesCurrDisburseAndRecordsItsProgressAndTestCopies()
    {
        // A stale 0090 row is seeded before the run. It is missing afterwards, which shows the
        // month-end rewrites CurrDisburse rather than appending to it.
        var db = new TrusteeDatabase("monthend", "INSERT CurrDisburse (DCaseNum, DClmNum, DDisbPrinAmt) VALUES ('13-00001', '0090', 5);");
        using TrialDisburseEngine engine = db.Engine();

        engine.Run(new TrialDisburseOptions { MthEnd = true, DisbConf = true, FromCase = "13-00001", ToCase = "13-99999", RunForDate = "03/15/2024", RunSilent = true });

        Assert.Equal(["0010 300.00", "0020 400.00", "0030 200.00", "TRS0 100.00"],
            db.Rows("select DClmNum, DDisbPrinAmt from CurrDisburse order by DClmNum"));
        Assert.Contains("03/15/2024 SQL Objection Update - Start", db.Rows("select RunAsofDate, Program, RunStatus from DisburseRunProgress"));
        Assert.Contains("pTrlDisb Case Year - Start 13", db.Rows("select Program, RunStatus from DisburseRunProgress"));
        // casetest holds the one case and claimstest its four claims, TRS and the three others.
        Assert.Equal(["1 4"], db.Rows("select (select count(*) from TWTemp.casetest) as cases, (select count(*) from TWTemp.claimstest) as claims"));
    }

    [Fact]
    public void AMonthEndRunWithoutACaseGroupIsRefused()
    {
        var db = new TrusteeDatabase("monthend_refused");
        using TrialDisburseEngine engine = db.Engine();

        engine.Run(new TrialDisburseOptions { MthEnd = true, FromCase = "13-00001", ToCase = "13-99999", RunForDate = "03/15/2024" });

        // The expected text comes from validating empty options, so the test follows the engine's
        // own wording.
        new TrialDisburseOptions().ValidateForMonthEnd(out string message);
        Assert.Equal(message, Assert.Single(db.Messages));
        // The refusal comes before any progress is recorded.
        Assert.Empty(db.Rows("select * from DisburseRunProgress"));
    }

    [Fact]
    public void ClosingConfirmedCasesMoveAmountsUnderTheCutoffToTheTrusteeAndPrintThem()
    {
        var db = new TrusteeDatabase("underdollar",
            "UPDATE ControlRecord SET Putless1DollartoTrustee = 'Y'; UPDATE Casemaster SET PendingStatus = 'P';" +
            "UPDATE Claims SET PrinPdtoDate = 1499.40 WHERE ClaimNumber = '003';");
        using TrialDisburseEngine engine = db.Engine();
        // The generator is attached before Run so that documents printed during the run are
        // collected.
        PdfSAPrintReport printed = new TrialDisburseReportGenerator().AttachTo(engine);

        engine.Run(new TrialDisburseOptions { MthEnd = true, RunCloseConf = true, FromCase = "13-00001", ToCase = "13-99999", RunForDate = "03/15/2024" });

        // The 0.12 paid on the card claim's last 0.60 is under 1.00: it is cancelled and goes to the trustee.
        Assert.Equal(["CARD1 -0.12 ", "CARD1 0.12 null", "TRUSTEE 0.12 A"],
            db.Rows("select DCredNumb, DDisbPrinAmt, DAdjustCode from CurrDisburse where abs(DDisbPrinAmt) < 1 order by DCredNumb, DDisbPrinAmt"));
        TrialDisburseReportDocument document = Assert.Single(printed.Documents);
        Assert.Equal(TrialDisburseReportGenerator.ChecksToTrusteeTitle, document.Title);
        Assert.Contains("13-00001 TRUSTEE $0.12", PrintingTests.Text(document.Content));
        Assert.Empty(printed.Failures);
    }

    [Fact]
    public void FeeOnReceiptsGivesTheFeeOnNoFeePaymentsBackAndPaysItInASecondPass()
    {
        var db = new TrusteeDatabase("feeonreceipts",
            "UPDATE ControlRecord SET TrusteeFeeOnReceipts = 1; INSERT trusteefeerate VALUES ('01/01/2020', 10);" +
            "UPDATE Claims SET ClassModfy = 'X' WHERE ClaimNumber = '003';");
        using TrialDisburseEngine engine = db.Engine();
        PdfSAPrintReport printed = new TrialDisburseReportGenerator().AttachTo(engine);

        engine.Run(new TrialDisburseOptions { FromCase = "13-00001", ToCase = "13-00002", RunForDate = "03/15/2024" });

        // The first pass pays the no-fee claim 700.00, whose fee, 700 / 0.9 - 700, goes back to the
        // case's funds and off the trustee's paid fee; the second pass pays it on and reverses that fee.
        Assert.Equal(["13-00001 700.00 77.78"], db.Rows("select Casenumber, Amt, FeeAmt from TWTemp.DisbXFeeWork"));
        // 1000 + 77.78 goes back to the case's funds, giving 1077.78. The trustee's paid fee falls
        // from 150.00 to 72.22.
        Assert.Equal(["1077.78 72.22"], db.Rows("select fundsavail, prinpdtodate from TWTemp.TrialCase join TWTemp.TrialClaim on caseid = casenumber where claimnumber = 'TRS'"));
        // The no-fee claim gets 700 + 77.78 in the second pass, and the trustee row reverses the
        // 77.78.
        Assert.Equal(["0010 300.00", "0030 777.78", "TRS0 -77.78"], db.Rows("select DClmNum, DDisbPrinAmt from TWTemp.CurrDisburseWk order by DClmNum"));
        TrialDisburseReportDocument document = Assert.Single(printed.Documents);
        Assert.Equal(TrialDisburseReportGenerator.NoFeeAdjustmentsTitle, document.Title);
        Assert.Contains("13-00001 $700.00 $77.78", PrintingTests.Text(document.Content));
        Assert.Empty(printed.Failures);
    }

    [Fact]
    public void TheDisplayReportPrintsAMonthEndRunFromCurrDisburse()
    {
        var db = new TrusteeDatabase("monthend_report");
        using TrialDisburseEngine engine = db.Engine();
        engine.Run(new TrialDisburseOptions { MthEnd = true, DisbConf = true, FromCase = "13-00001", ToCase = "13-99999", RunForDate = "03/15/2024" });
        var data = new DisplayReportData("13", "", "C", "", "13-00001", "Jane Doe", 1000m, 0m, 0m, 150m, 0m, 0, 0m, "03/15/2024", false, 1000m, "test");

        using var connection = db.Open();
        // With true the report is read from the CurrDisburse rows the month-end run wrote.
        string text = PrintingTests.Text(new TrialDisburseReportGenerator().GenerateDisplayReport(connection, engine.TempSchema, true, data));

        // The 2,600.00 is claim 0020's 3,000 balance less the 400.00 paid.
        Assert.Contains("0020 First Bank 400.00 0.00 400.00 U 20 2,600.00", text);
        Assert.Contains("TRS0 Reversed Fee Included above 100.00", text);
    }
}
