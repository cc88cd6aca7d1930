using MiroZo.Server.TrialDisbursement.Display;

namespace MiroZo.Server.TrialDisbursement.Tests;

public class DisplayDetailCalculatorTests
{
    private static DisplayDetailInput Row(string cls = "U", double principal = 0, double interest = 0,
        string obj = "", string modify = "", decimal amtToPay = 0, decimal prinPaid = 0, double direct = 0,
        string creditor = "CRED1", string name = "First Bank", string petitionName = "", string clerk = "",
        string pending = "", string fee = "Y") =>
        new("0010", creditor, name, petitionName, clerk, pending, principal, interest, 3, 4, obj, cls, modify, "10",
            amtToPay, direct, prinPaid, fee);

    [Fact]
    public void HeldRowsFoldInterestIntoPrincipalBeforeTheShortage()
    {
        var calc = new DisplayDetailCalculator("Jane Doe");

        // A held row shows 100 + 5 = 105 as principal and no interest. Its shortage is 1000 - 600
        // paid - 105 - 50 direct = 245.
        DisplayRow row = calc.Add(Row(principal: 100, interest: 5, obj: "O", amtToPay: 1000, prinPaid: 600, direct: 50));

        Assert.Equal((105m, 0m, 105m, true, (decimal?)245m), (row.Principal, row.Interest, row.Disbursed, row.IsLien, row.Shortage));
        Assert.Equal((3m, 4m), (row.RowPrinArrears, row.RowAccruedInterest));
        DisplayTotals totals = calc.Totals(0m, 2000m, 0);
        // Held amounts count only in the held totals, never in TotalPrincipal.
        Assert.Equal((0m, 0m, 105m, 0m), (totals.TotalPrincipal, totals.TotalInterest, totals.TotalHeldPrincipal, totals.TotalHeldInterest));
    }

    [Fact]
    public void PayeeNamesFollowPetitionClerkDebtorAndFeeReversalRules()
    {
        var calc = new DisplayDetailCalculator("Jane Doe");

        // A blank creditor name falls back to the petition name, trimmed.
        Assert.Equal("Petition Name", calc.Add(Row(name: "", petitionName: "Petition Name  ")).CreditorName);
        Assert.Equal("CLERK of COURT", calc.Add(Row(creditor: "DEBTOR", clerk: "1")).CreditorName);
        Assert.Equal("DEBTOR: Jane Doe", calc.Add(Row(creditor: "DEBTOR")).CreditorName);
        Assert.Equal("Reversed Fee Included in Refund", calc.Add(Row(cls: "T", principal: -10)).CreditorName);
    }

    [Fact]
    public void TotalsAddTheTrusteeFeeBackOnlyWithFeeOnReceipts()
    {
        var calc = new DisplayDetailCalculator("Jane Doe");
        calc.Add(Row(principal: 100, interest: 5, obj: "S"));
        calc.Add(Row(principal: 700, interest: 20));
        calc.Add(Row(cls: "C", principal: 60, modify: "F"));
        calc.Add(Row(cls: "T", principal: 40));

        DisplayTotals onReceipts = calc.Totals(500m, 2000m, 1);
        DisplayTotals onDisbursement = calc.Totals(500m, 2000m, 0);

        // The held S row stays out of the principal, which is 700 + 60 + 40 = 800.
        Assert.Equal((800m, 20m, 105m), (onReceipts.TotalPrincipal, onReceipts.TotalInterest, onReceipts.TotalHeldPrincipal));
        Assert.Equal(800m + 20m + 500m + 40m, onReceipts.TotalDisbursed);
        // 2000 - 800 - 20 - 105 held = 1075. With fee on receipts the trustee's 40 is added back,
        // giving 1115.
        Assert.Equal(1115m, onReceipts.Undisbursed);
        Assert.Equal(1075m, onDisbursement.Undisbursed);
        Assert.Equal((40m, 40m, 40m), (calc.TrusteeFee, calc.TotalDisbursedTrusteeFee, calc.TotalNoFeeDisbursed));
    }

    [Fact]
    public void NoFeeRowsAndShortageDisplayFollowTheClass()
    {
        var calc = new DisplayDetailCalculator("Jane Doe");

        DisplayRow continuing = calc.Add(Row(cls: "C", principal: 10, amtToPay: 0));
        // The shortage is 50 - 20 = 30, but it is not shown for this row.
        DisplayRow refund = calc.Add(Row(cls: "R", principal: 20, amtToPay: 50, fee: "N", pending: "P"));
        // With amtToPay of -1 there is no shortage at all.
        DisplayRow exempt = calc.Add(Row(principal: 30, modify: "X", amtToPay: -1));
        calc.Add(Row(principal: 40, amtToPay: 100));

        Assert.Equal(((decimal?)null, true), (continuing.Shortage, continuing.ShowAmountToPay));
        Assert.Equal(((decimal?)30m, false), (refund.Shortage, refund.ShowAmountToPay));
        Assert.Null(exempt.Shortage);
        Assert.Equal(60m, calc.TotalNoFeeDisbursed);
        Assert.True(calc.ClosingStatusY);
    }
}
