using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Printing;
using MiroZo.Server.TrialDisbursement.Support;

namespace MiroZo.Server.TrialDisbursement.Engine;

/// <summary>
/// Payment posting, per-case array handling, claim schedules, case validation and the engine's
/// printed reports.
/// </summary>
public sealed partial class TrialDisburseEngine : IDisposable
{
    /// <summary>
    /// Runs a query with its values bound as parameters on the select connection and returns its
    /// rows buffered.
    /// </summary>
    private AdoRecordset SelectWith(string sql, params (string Name, object Value)[] parameters)
    {
        var command = fSelectConnection!.Underlying.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = TrusteeConnection.DefaultCommandTimeoutSeconds;
        foreach (var (name, value) in parameters)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        return new AdoRecordset(command, command.ExecuteReader(), true);
    }

    /// <summary>
    /// Pays the claims of the current pay-sequence group, filix up to fihix, through Make1Payment.
    /// When the caller set current payments, only those claims and the ones with a release are
    /// paid; otherwise every claim pays its fixed payment, as Make1Payment falls back to it.
    /// </summary>
    private void MakePayments()
    {
        bool currentSet = false;
        for (int ix = filix; ix < fihix; ix++)
            currentSet |= faClmCurrntPmt[ix] > 0m;

        for (int ix = filix; ix < fihix; ix++)
        {
            if (faClmCurrntPmt[ix] > 0m || faClmRlsdAmt[ix] > 0m
                || (!currentSet && faClmFixedPmt[ix] > 0m && fcAmtRemng > 0m && !fbArrears && !fgbReleased))
            {
                // Each claim pays its own current payment, so an amount a caller left in
                // fcCurrDisbAmt is not paid to the first claim of the group.
                fcCurrDisbAmt = 0m;
                Make1Payment(ix);
            }
        }
    }

    /// <summary>
    /// Blanks the per-claim arrays over the window filix to fihix, both included, so the next
    /// group or case starts clean.
    /// </summary>
    private void ClearArrays()
    {
        int from = Math.Max(filix, 0);
        int count = Math.Min(fihix, faClmNumber.Length - 1) - from + 1;
        if (count <= 0)
            return;

        foreach (string[] a in new[] { faClmNumber, faClmPmtSeq, faClmCurrPmtNum, faClmClass, faClmModfy,
                     faClmNoFee, faClmHoldObj, faClmHoldPObj, faClmAPCode, faCredNum, faClmSplit, faClmSplitSv,
                     faClmSplitSvQ, faClmDispCd, faClmStatus, faClmTypeCode, faClmRlsdFlag, faClmPrinIntTotaled })
            Array.Fill(a, "", from, count);

        foreach (decimal[] a in new[] { faClmObjAmt, faClmAmtToPay, faClmIntPdToDate, faClmDirectAmt,
                     faClmPrinPaidToDate, faClmBalance, faTotalClmBalance, faClmOrgBalance, faClmTotlDebt,
                     faClmArrears, faClmSvArrears, faClmAccruedIntAmt, faClmSvAccruedIntAmt, faClmCurrntPmt,
                     faClmCurrIntPaid, faClmIntRate, faClmFixedPmt, faClmOrgFixedPmt, faClmInitPmt, faClmWorkAmt,
                     faClmRlsdAmt, faOrigRlsdAmt, faClmDisbPct, faClmOrgArrears, faClmWkArrears,
                     faClmAmttoEqualize, faClmObjHeldAmt })
            Array.Clear(a, from, count);

        Array.Clear(faStartPmtDate, from, count);
        // The split flag of the claim in slot fix is kept at fix - 1.
        Array.Clear(fSzCharArray, Math.Max(from - 1, 0), count);
    }

    /// <summary>The previous case's errors, each followed by a line break; "" when there are none.</summary>
    private string ErrorListText() =>
        fSErrorList is null ? "" : string.Concat(fSErrorList.Select(e => e + "\r\n"));

    /// <summary>
    /// Checks the single case before its trial: negative funds on hand or a claim paid past its
    /// amount to pay stop the run; a claim whose creditor is missing is reported.
    /// </summary>
    private void ValidateCase()
    {
        string claims = fOptions.UseAltFile ? fOptions.ClaimsFile : "claims";
        string cases = fOptions.UseAltFile ? fOptions.CaseFile : "casemaster";
        AdoRecordset rs = SelectWith(
            "select ca.fundsavail, " +
            "(select count(*) from " + claims + " cl where cl.caseid = ca.casenumber and cl.amttopay > 0 " +
            "and cl.prinpdtodate + cl.directamt > cl.amttopay) as overpaid, " +
            "(select count(*) from " + claims + " cl where cl.caseid = ca.casenumber and cl.claimnumber <> 'TRS' " +
            "and not exists (select 1 from creditors cr where cr.creditornum = cl.creditor)) as nocreditor " +
            "from " + cases + " ca where ca.casenumber = @case", ("@case", fOptions.FromCase));
        fNegativeDisburse = DbValue.GetCurrency(rs, "fundsavail") < 0m;
        fNegativeClmDisburse = DbValue.GetInteger(rs, "overpaid") > 0;
        fCreditorMissing = DbValue.GetInteger(rs, "nocreditor") > 0;
        rs.Close();

        if (fNegativeDisburse)
            ShowMessage("The case has negative funds available and cannot be disbursed.");
        if (fNegativeClmDisburse)
            ShowMessage("A claim of the case has been paid more than its amount to pay.");
        if (fCreditorMissing)
            ShowMessage("A claim of the case names a creditor that does not exist.");

        fDisburseOk = !fNegativeDisburse && !fNegativeClmDisburse;
    }

    /// <summary>
    /// Fills faGradPmtSchedule by payment number from the claim's row: InitialPmtAmt for its first
    /// MonthstoCvt payments, FixedPmtAmt after them, the last payment lowered so the schedule ends
    /// at AmtToPay. fiClmPmtIdx becomes the first payment paidToDate does not cover and
    /// fgcCurrentPayment its amount. Returns true, with pmtAmt set to that amount, when the claim
    /// has a graduated schedule, that is initial payments before the fixed ones.
    /// </summary>
    private bool HowManyClaimPayments(string caseNo, string claimNo3, string splitCode, string classCd,
        decimal arrears, decimal paidToDate, double startPmtDate, ref decimal pmtAmt)
    {
        AdoRecordset rs = SelectWith(
            "select InitialPmtAmt, MonthstoCvt, FixedPmtAmt, AmtToPay from " + fTempSchema + "[TrialClaim" + fUserID + "] " +
            "where CaseId = @case and ClaimNumber = @claim and SplitCode = @split",
            ("@case", caseNo), ("@claim", claimNo3), ("@split", splitCode));
        decimal initial = rs.Eof ? 0m : DbValue.GetCurrency(rs, "InitialPmtAmt");
        int initialCount = rs.Eof || initial <= 0m ? 0 : DbValue.GetInteger(rs, "MonthstoCvt");
        decimal fixedPmt = rs.Eof ? 0m : DbValue.GetCurrency(rs, "FixedPmtAmt");
        decimal amtToPay = rs.Eof ? 0m : DbValue.GetCurrency(rs, "AmtToPay");
        rs.Close();

        // A claim with nothing to pay off (an ongoing class C claim) runs the whole schedule.
        decimal left = amtToPay > 0m ? amtToPay : decimal.MaxValue;
        faGradPmtSchedule[0] = 0m;
        for (int idx = 1; idx < faGradPmtSchedule.Length; idx++)
        {
            faGradPmtSchedule[idx] = Math.Min(idx <= initialCount ? initial : fixedPmt, left);
            left -= faGradPmtSchedule[idx];
        }

        fiClmPmtIdx = 1;
        while (fiClmPmtIdx < faGradPmtSchedule.Length - 1 && faGradPmtSchedule[fiClmPmtIdx] > 0m
               && paidToDate >= faGradPmtSchedule[fiClmPmtIdx])
        {
            paidToDate -= faGradPmtSchedule[fiClmPmtIdx];
            fiClmPmtIdx++;
        }

        fgcCurrentPayment = faGradPmtSchedule[fiClmPmtIdx];
        if (initialCount <= 0)
            return false;

        pmtAmt = fgcCurrentPayment;
        fgbGradClmPmtsExist = true;
        return true;
    }

    /// <summary>
    /// Fills the claim's graduated schedule; with one, its arrears are the first pmtsDue
    /// scheduled payments less what has been paid, and fClmGradPmtAmt the payment due now.
    /// </summary>
    private void GradClmsArrears(string caseNo, string claimNumber, string splitCode, int pmtsDue)
    {
        decimal current = 0m;
        fClmsPmtSchedule = HowManyClaimPayments(caseNo, claimNumber, splitCode, fClmClsCd, fcClmArrearsAmt,
            fcClmPrinPdToDate + fcClmIntPdToDate, frStartPmtDate, ref current);
        if (!fClmsPmtSchedule)
            return;

        fClmGradPmtAmt = current;
        decimal due = 0m;
        for (int idx = 1; idx <= pmtsDue && idx < faGradPmtSchedule.Length; idx++)
            due += faGradPmtSchedule[idx];
        fcClmArrearsAmt = due - (fcClmPrinPdToDate + fcClmIntPdToDate);
    }

    /// <summary>
    /// Forward prorate "P": one round of payments for each debtor payment received since the
    /// case's last disbursement, up to the run date.
    /// </summary>
    private void HowmanyPayments(string caseNo)
    {
        AdoRecordset rs = SelectWith(
            "select count(*) as pmts from RcptsHist join Casemaster on RcptHistCaseKey = CaseNumber " +
            "where RcptHistCaseKey = @case and RcptHistAmt > 0 and RcptHistTranDate > lastdisbdate " +
            "and RcptHistTranDate <= @runDate",
            ("@case", caseNo), ("@runDate", DateTime.FromOADate(fToday)));
        fiNumDebtorPmts = DbValue.GetInteger(rs, "pmts");
        rs.Close();
        fcFwdIdx = fiNumDebtorPmts;
    }

    /// <summary>
    /// Selects the PDF path, sets the page header and starts the report's document and first page.
    /// </summary>
    private void StartReport(string title, Action header)
    {
        if (fOptions.PdfPathName != "")
            fSAPrint.SelectPrintToPdf(fOptions.PdfPathName);
        fiPgNum = 0;
        fSAPrint.SetHeaderCallback(header);
        fSAPrint.StartDoc(title);
        fSAPrint.StartPage();
    }

    /// <summary>The report banner every page starts with: title, trustee, run date and page.</summary>
    private void PrintBanner(string title)
    {
        fiPgNum++;
        fSAPrint.SetFont("Times New Roman", 12);
        fSAPrint.SetBold(1);
        fSAPrint.PrintCenter(title);
        fSAPrint.NewLine();
        fSAPrint.SetFont("Times New Roman", 10);
        fSAPrint.SetBold(0);
        fSAPrint.Tab(0.5);
        fSAPrint.Print(fsTrusteeRptTitle + " " + fsTruDivName);
        fSAPrint.PrintRight(8.0, "Run Date " + fOptions.RunForDate + "   Page " + Pas.IntToStr(fiPgNum));
        fSAPrint.NewLine();
    }

    /// <summary>
    /// The No Fee Adjustments report: each case's no-fee payments in the fee work table and the
    /// fee reversed on them.
    /// </summary>
    private void PrintNoFeeAdjustments()
    {
        StartReport(TrialDisburseReportGenerator.NoFeeAdjustmentsTitle, () =>
        {
            PrintBanner(TrialDisburseReportGenerator.NoFeeAdjustmentsTitle);
            fSAPrint.SetBold(1);
            fSAPrint.Tab(0.5);
            fSAPrint.Print("Case");
            fSAPrint.PrintRight(4.0, "No Fee Amount");
            fSAPrint.PrintRight(6.0, "Fee Reversed");
            fSAPrint.SetBold(0);
            fSAPrint.NewLine();
        });

        decimal totalAmt = 0m, totalFee = 0m;
        AdoRecordset rs = fSelectConnection!.Execute(
            "select Casenumber, Amt, FeeAmt from " + fTempSchema + "[DisbXFeeWork" + fUserID + "] order by Casenumber");
        while (!rs.Eof)
        {
            decimal amt = DbValue.GetCurrency(rs, "Amt");
            decimal fee = DbValue.GetCurrency(rs, "FeeAmt");
            fSAPrint.Tab(0.5);
            fSAPrint.Print(DbValue.GetString(rs, "Casenumber"));
            fSAPrint.PrintCurrencyRight(4.0, amt);
            fSAPrint.PrintCurrencyRight(6.0, fee);
            fSAPrint.NewLine();
            totalAmt += amt;
            totalFee += fee;
            rs.MoveNext();
        }

        rs.Close();
        double top = fSAPrint.CurrentVertLocation;
        fSAPrint.ShadedRectangle(top - 0.1, 0.5, top - 0.09, 6.0, BLACK_BRUSH);
        fSAPrint.Tab(0.5);
        fSAPrint.Print("Total");
        fSAPrint.PrintCurrencyRight(4.0, totalAmt);
        fSAPrint.PrintCurrencyRight(6.0, totalFee);
        fSAPrint.NewLine();
        fSAPrint.EndDoc();
    }

    /// <summary>
    /// Starts the under-dollar report: the amounts under the cutoff that month end moved to the
    /// trustee.
    /// </summary>
    private void PrintHeaderUnderDollar()
    {
        StartReport(TrialDisburseReportGenerator.ChecksToTrusteeTitle, () =>
        {
            PrintBanner("Amounts Under $" + fsUnderDollartoTrustee + " Paid to the Trustee");
            fSAPrint.SetBold(1);
            fSAPrint.Tab(0.5);
            fSAPrint.Print("Case");
            fSAPrint.Tab(2.5);
            fSAPrint.Print("Trustee");
            fSAPrint.PrintRight(6.0, "Amount");
            fSAPrint.SetBold(0);
            fSAPrint.NewLine();
        });
    }

    /// <summary>
    /// One line per case for the TRS0 rows the under-dollar step added to CurrDisburse, then the
    /// total; ends the report.
    /// </summary>
    private void PrintDetailUnderDollar()
    {
        decimal total = 0m;
        AdoRecordset rs = fSelectConnection!.Execute(
            "select DCaseNum, DCredNumb, sum(DDisbPrinAmt + DDisbIntAmt) as Amt from CurrDisburse " +
            "where DClmNum = 'TRS0' and DAdjustCode = 'A' group by DCaseNum, DCredNumb order by DCaseNum");
        while (!rs.Eof)
        {
            decimal amt = DbValue.GetCurrency(rs, "Amt");
            fSAPrint.Tab(0.5);
            fSAPrint.Print(DbValue.GetString(rs, "DCaseNum"));
            fSAPrint.Tab(2.5);
            fSAPrint.Print(DbValue.GetString(rs, "DCredNumb"));
            fSAPrint.PrintCurrencyRight(6.0, amt);
            fSAPrint.NewLine();
            total += amt;
            rs.MoveNext();
        }

        rs.Close();
        fSAPrint.Tab(0.5);
        fSAPrint.Print("Total to the Trustee");
        fSAPrint.PrintCurrencyRight(6.0, total);
        fSAPrint.NewLine();
        fSAPrint.EndDoc();
    }
}
