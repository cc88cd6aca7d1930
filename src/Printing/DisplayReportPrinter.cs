/*
 * Renders the trial disbursement report for one case into PDF bytes, using PdfSharp through a
 * print canvas. Print creates the document, draws the case header, then the claim lines and
 * totals, and saves the document to memory. The canvas, the vertical position in points and the
 * page counter are instance fields that every drawing helper shares, so calls on one instance must
 * not overlap. Claim rows come from a query that reads either CurrDisburse or a per-user work
 * table, depending on the month-end flag. Each row prints one line and adds to running totals, and
 * the header is redrawn on a new page when the bottom margin is reached.
 */
using System.Data;
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Support;
using PdfSharp.Pdf;

namespace MiroZo.Server.TrialDisbursement.Printing;

/// <summary>
/// Trial disbursement PDF report: case header, one line per claim, totals.
/// </summary>
public sealed class DisplayReportPrinter
{
    /// <summary>
    /// Horizontal positions are given in layout units, and one unit is this many points; unit times
    /// UnitPt divided by 72 gives inches for the canvas, so unit 50 is about 182.9 pt, or 2.54 in.
    /// </summary>
    private const double UnitPt = 3.658536585365854;
    private const double LineHeightPt = 12.8;
    /// <summary>
    /// After a row advances the position, a new page starts when fewer than this many points
    /// remain, that is once _yPt passes 792 - 60 = 732.
    /// </summary>
    private const double BottomStopPt = 60.0;
    private const double PageWidthPt = 8.5 * 72.0;
    /// <summary>
    /// Letter height in points (11 × 72 = 792); the page-break test in PrintDetail reads it.
    /// </summary>
    private const double PageHeightPt = 11.0 * 72.0;

    /// <summary>
    /// Set only in Print, and the helpers dereference it with the null-forgiving operator, so they
    /// may run only inside Print.
    /// </summary>
    private SAPrintCanvas? _printer;
    /// <summary>
    /// Current baseline in points from the top of the page; the helpers divide it by 72 before each
    /// canvas call.
    /// </summary>
    private double _yPt;
    /// <summary>
    /// Reset to zero in Print and raised by one in PrintHeader, so the first page prints as 1.
    /// </summary>
    private int _pageNum;

    /// <summary>
    /// Renders the report for one case and returns the PDF bytes.
    /// </summary>
    public byte[] Print(
        TrusteeConnection connection, string tempSchema, bool mthEnd,
        DisplayReportData data,
        IReadOnlyList<string>? errorList = null)
    {
        ArgumentNullException.ThrowIfNull(connection);
        ArgumentNullException.ThrowIfNull(data);

        using var document = new PdfDocument();
        document.Info.Title = "TrialDisburse";
        document.Info.Creator = "MiroZo.Server.TrialDisbursement";

        // The canvas has a zero top margin and Arial 8, and the using block disposes it before the
        // document is saved.
        _printer = new SAPrintCanvas(document, 0.0, "Arial", 8.0)
        {
            TopMarginInches = 0.0 / 72.0
        };
        using (_printer)
        {
            _pageNum = 0;
            PrintHeader(data);
            PrintDetail(connection, tempSchema, mthEnd, data, errorList);
        }

        using var stream = new MemoryStream();
        // Passing false leaves the memory stream open so ToArray can copy the bytes; the using
        // then disposes the stream.
        document.Save(stream, false);
        return stream.ToArray();
    }

    // ---- drawing helpers ----------

    private void Text(double unitX, string text, bool bold = false, double sizePt = 8)
    {
        // Font and weight are set again on every call, so a bold label never carries over into the
        // next plain value.
        _printer!.SetFont("Arial", sizePt);
        _printer.SetBold(bold);
        _printer.VPosition(_yPt / 72.0);
        _printer.Tab((unitX * UnitPt) / 72.0);
        _printer.Print(text);
    }

    /// <summary>
    /// Right-aligns the value with its right edge two units left of unitX; for example, unit 85
    /// puts the edge at 83 × UnitPt ≈ 303.7 pt, about 4.22 in. Pas.FormatN receives the value as a
    /// double with arguments 8 and 2.
    /// </summary>
    private void PrintRtAdj(double unitX, decimal value)
    {
        _printer!.SetFont("Arial", 8);
        _printer.SetBold(false);
        _printer.VPosition(_yPt / 72.0);
        _printer.PrintRight(
            ((unitX - 2) * UnitPt) / 72.0,
            Pas.FormatN((double)value, 8, 2));
    }

    private void Line()
    {
        double topIn = (_yPt + 1.2) / 72.0;
        // Draws a bar 1/120 in tall across the full 8.5 in width, 1.2 pt below the current
        // baseline, and then moves down one line.
        _printer!.ShadedRectangle(topIn, 0.0, topIn + (1 / 120.0), 8.5, 4);
        _yPt += LineHeightPt;
    }

    private void PrintHeader(DisplayReportData data)
    {
        // Serves both the first page and every page break, so each page repeats the case header
        // and the column headings; the position restarts at 26.8 pt.
        _printer!.StartPage();
        _pageNum += 1;
        _yPt = 26.8;

        Text(50, $"Chapter {data.Chapter} Disbursement", bold: true);
        _yPt += LineHeightPt;

        Text(150, "Page ", bold: true);
        Text(160, Pas.IntToStr(_pageNum), bold: true);
        _yPt += LineHeightPt;

        Text(50, "Trial Disbursement", bold: true);
        Text(150, DelphiDate.DateToStr(DelphiDate.Today), bold: true);
        Text(130, data.UserId, bold: true);
        // The 25.6 pt gap is exactly two line heights.
        _yPt += 25.6;

        Text(53, $"Status =  {data.ConfirmCode} {data.PendingStatus}", bold: true);
        _yPt += LineHeightPt;

        Text(5, data.CaseNo, bold: true);
        Text(20, data.DebtorName, bold: true);
        Text(60, "Avail=", bold: true);
        PrintRtAdj(85, data.InitialOnHand);

        Text(90, "Held=", bold: true);
        PrintRtAdj(107, data.TotObjHeldIn);

        Text(110, "Base=", bold: true);
        PrintRtAdj(135, data.TotBaseAmt);

        Text(140, "Disbursed=", bold: true);
        PrintRtAdj(165, data.PreTotDisb);
        _yPt += LineHeightPt;

        Text(15, "Case Retain Min=", bold: true);
        PrintRtAdj(45, data.AmtHoldInCase);

        Text(55, "Conf Date: ", bold: true);
        // A confirmed date of zero or less leaves the label without a date.
        if (data.ConfirmedDate > 0.0)
        {
            Text(70, DelphiDate.DateToStr(data.ConfirmedDate), bold: true);
        }

        Text(85, "Addtl Amt=", bold: true);
        PrintRtAdj(107, data.TrialAmount);

        Text(110, "Run Date for Accruals=" + data.RunForDateText, bold: true);
        if (data.ClosingStatusY)
        {
            Text(120, "Okay to Close = \"Y\"", bold: true);
        }

        _yPt += LineHeightPt;
        Line();

        Text(2, "Claim", bold: true);
        Text(10, "Creditor", bold: true);
        Text(25, "Name", bold: true);
        Text(50, "Prin Amount", bold: true);
        Text(67, "Int Amount", bold: true);
        Text(88, "Total", bold: true);
        Text(98, "Obj", bold: true);
        Text(104, "Class", bold: true);
        Text(112, "Mod", bold: true);
        Text(119, "Seq", bold: true);
        Text(129, "Balance", bold: true);
        Text(145, "Arrears", bold: true);
        Text(158, "Acc Int", bold: true);
        _yPt += LineHeightPt;
        Line();
    }

    private void PrintDetail(
        TrusteeConnection connection, string tempSchema, bool mthEnd,
        DisplayReportData data, IReadOnlyList<string>? errorList)
    {
        // Query = ... (branch on month end).
        string? safeUserId = data.UserId?.Replace("]", "]]");
        var query = new SqlList();
        if (mthEnd)
        {
            query.Add("SELECT CurrDisburse.*,DClmNum as Claimnumber,Creditors.Name,FundstoClerk,CredPetnName,AmtToPay,PrinPdToDate,DirectAmt ");
            query.Add("FROM CurrDisburse");
            query.Add("LEFT OUTER JOIN Creditors ON DCredNumb = Creditornum ");
            // The first three characters of DClmNum match ClaimNumber and the fourth matches
            // SplitCode, so "012A" joins claim "012" with split "A".
            query.Add("LEFT OUTER JOIN Claims ON DCaseNum = CaseId AND Substring(DClmNum,1,3) = ClaimNumber AND Substring(DClmNum,4,1) = SplitCode");
            query.Add("LEFT OUTER JOIN CreditorPetitionNames ON DCaseNum = CredPetnCaseid AND substring(DClmNum,1,3) = CredPetnClaimNumber ");
            query.Add("ORDER BY DCaseNum,DClmNum");
        }
        else
        {
            // The schema is replaced by the prefix from WorkTableSuffix.SchemaPrefix, which is
            // placed directly before the bracketed table name.
            tempSchema = WorkTableSuffix.SchemaPrefix(tempSchema);
            query.Add("SELECT DcaseNum as  Caseid, DClmNum as Claimnumber,");
            query.Add("DCredNumb,");
            query.Add("Creditors.Name,CredPetnname,");
            query.Add("PendingStatus,ConfirmDate,");
            query.Add("DDisbPrinAmt,DDisbIntAmt,DRlsdFunds,DObjRfd,Dclass,Dmodify,DPmtSeq,");
            query.Add("AmtToPay,PrinPdToDate, directamt,dArrears,FundstoClerk, DAccruInt ");
            query.Add($"FROM {tempSchema}[CurrDisburseWk{safeUserId}] ");
            query.Add("JOIN Claims ");
            query.Add("  ON DCaseNum = CaseId AND Substring(DClmNum,1,3) = ClaimNumber AND Substring(DClmNum,4,1) = SplitCode");
            query.Add("JOIN Casemaster ON DCaseNum = CaseNumber");
            query.Add($"LEFT OUTER JOIN Creditors ON {tempSchema}[CurrDisburseWk{safeUserId}].DCredNumb = CreditorNum ");
            query.Add($"LEFT OUTER JOIN CreditorPetitionNames ON {tempSchema}[CurrDisburseWk{safeUserId}].DCaseNum = CredPetnCaseid AND substring({tempSchema}[CurrDisburseWk{safeUserId}].DClmNum,1,3) = CredPetnClaimNumber ");
            query.Add("ORDER BY DCaseNum,DClmNum");
        }
        using AdoRecordset q = connection.Execute(query.Text);

        // Rows with disposition O or S add to the bk totals, TRS0 rows add only to ddTrs0Tot, and
        // every other row adds to the rev totals.
        decimal bkPrinTot = 0m;
        decimal bkAccruTot = 0m;
        decimal revPrinTot = 0m;
        decimal revAccruTot = 0m;
        decimal ddTrs0Tot = 0m;

        while (!q.Eof)
        {
            string claimNmb = DbValue.GetString(q, "Claimnumber");
            string creditorName = DbValue.GetString(q, "Name");
            // An empty creditor name falls back to the petition name. DEBTOR and FundstoClerk "1"
            // then override it in that order, so the clerk label wins, and TRS0 replaces the
            // printed name after all of these.
            if (creditorName == "")
            {
                creditorName = DbValue.GetString(q, "CredPEtnName");
            }
            if (DbValue.GetString(q, "dCredNumb") == "DEBTOR")
            {
                creditorName = "DEBTOR: " + data.DebtorName;
            }

            double prinAmt = DbValue.GetReal(q, "DDisbPrinAmt");
            double intAmt = DbValue.GetReal(q, "DDisbIntAmt");
            string disposition = DbValue.GetString(q, "DObjRfd");
            string classCode = DbValue.GetString(q, "DClass");
            string modify = DbValue.GetString(q, "DModify");
            string seq = DbValue.GetString(q, "DPmtSeq");
            decimal distAmt = Pas.ToCurrency(DbValue.GetReal(q, "AmtToPay"));
            decimal prinPaid = DbValue.GetCurrency(q, "PrinPdToDate");
            decimal directAmt = DbValue.GetCurrency(q, "DirectAmt");
            decimal disburseArrears = DbValue.GetCurrency(q, "dArrears");
            decimal distAccruTot = DbValue.GetCurrency(q, "dAccruInt");

            if (DbValue.GetString(q, "FundstoClerk") == "1")
            {
                creditorName = "CLERK of COURT";
            }

            // For O and S, interest is folded into principal, so 100 principal and 5 interest
            // become 105 and 0; bkAccruTot therefore never grows.
            if (disposition == "O" || disposition == "S")
            {
                prinAmt += intAmt;
                intAmt = 0.0;
            }

            // The balance uses the principal after folding: AmtToPay 1000, PrinPdToDate 400,
            // principal 105 and DirectAmt 0 give 495.
            double balDue = (double)distAmt - (double)prinPaid - prinAmt - (double)directAmt;

            if (disposition == "O" || disposition == "S")
            {
                bkPrinTot += (decimal)prinAmt;
                bkAccruTot += (decimal)intAmt;
            }
            else if (claimNmb != "TRS0")
            {
                revPrinTot += (decimal)prinAmt;
                revAccruTot += (decimal)intAmt;
            }
            else
            {
                ddTrs0Tot += (decimal)prinAmt;
            }

            Text(2, claimNmb);
            if (claimNmb == "TRS0")
            {
                creditorName = "Reversed Fee Included above";
            }
            Text(10, Pas.Copy(creditorName, 1, 28));

            // O and S rows print principal and interest in columns shifted right, with no total;
            // other rows print principal, interest and their sum.
            if (disposition == "S" || disposition == "O")
            {
                PrintRtAdj(65, (decimal)prinAmt);
                PrintRtAdj(84, (decimal)intAmt);
            }
            else
            {
                PrintRtAdj(60, (decimal)prinAmt);
                PrintRtAdj(77, (decimal)intAmt);
                PrintRtAdj(96, (decimal)(prinAmt + intAmt));
            }

            Text(99, disposition);
            Text(106, classCode);
            Text(110, modify);
            Text(120, seq);

            // Because && binds tighter than ||, this reduces to any class except T with AmtToPay
            // above zero; class C with zero prints CONTINUING, and all other cases leave the
            // column blank.
            if (classCode != "T" && classCode != "C" && classCode != "R" && distAmt > 0
                || (classCode == "C" && distAmt > 0) || (classCode == "R" && distAmt > 0))
            {
                PrintRtAdj(140, (decimal)balDue);
            }
            else if (classCode == "C" && distAmt == 0)
            {
                Text(129, "CONTINUING");
            }

            PrintRtAdj(155, disburseArrears);
            PrintRtAdj(168, distAccruTot);

            _yPt += LineHeightPt;
            // The header is checked after the row prints, so a row is never split across pages.
            if (PageHeightPt - _yPt < BottomStopPt)
            {
                PrintHeader(data);
            }

            q.MoveNext();
        }

        _yPt += LineHeightPt;
        Text(20, "Total", bold: false);
        PrintRtAdj(60, revPrinTot);
        PrintRtAdj(77, revAccruTot);

        Text(125, "Undisbursed");
        // Undisbursed is BeginFunds less the held and released principal and interest, and TRS0
        // principal is not subtracted: 5000 - 105 - 800 - 40 - 0 gives 4055.
        PrintRtAdj(155, data.BeginFunds - bkPrinTot - revPrinTot - revAccruTot - bkAccruTot);
        _yPt += LineHeightPt;

        Text(20, "Total Held");
        PrintRtAdj(60, bkPrinTot);
        PrintRtAdj(77, bkAccruTot);
        _yPt += LineHeightPt;

        Text(20, "Total Disbursed After");
        // Held amounts are left out; the sum adds released principal and interest, PreTotDisb and
        // the TRS0 principal.
        PrintRtAdj(60, revPrinTot + revAccruTot + data.PreTotDisb + ddTrs0Tot);

        if (errorList is not null)
        {
            foreach (string error in errorList)
            {
                // Each error prints two line heights below the line before it, with no page-break
                // check.
                _yPt += LineHeightPt * 2.0;
                Text(20, error);
            }
        }

        _yPt += LineHeightPt * 2.0;
        Text(20, $"Program {data.VersionText}");

        // The recordset is closed once all lines print; an exception on the way closes it through
        // the using.
        q.Close();
    }
}
