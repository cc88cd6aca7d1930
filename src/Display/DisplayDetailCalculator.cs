using MiroZo.Server.TrialDisbursement.Support;

namespace MiroZo.Server.TrialDisbursement.Display;

/// <summary>
/// The pure accumulation the Display Detail pass performs <b>in memory</b> (display construction). The
/// disbursal/refund rows are sequential reads of <c>CurrDisburseWk</c>, so this class holds no SQL Server
/// data — it is live in the preview run and datasource-agnostic. The row loop is a straight port of the
/// <c>FillDisbursements</c> body after its initial result-set setup; the running <c>cTotalDisbTRS</c> and
/// <c>CClosingStatusY</c> state is instance-held across <see cref="Add"/> calls, and
/// <see cref="Totals"/> completes the <c>AssignDetailHeaderTotals</c> assignments on one
/// <see cref="DisplayTotals"/>.
/// </summary>
public sealed class DisplayDetailCalculator
{
    /// <summary>
    /// Never null: a null debtor name is stored as empty, so the "DEBTOR: " prefix always gets a
    /// string.
    /// </summary>
    private readonly string _debtorName;
    private readonly List<DisplayRow> _rows = new();

    private decimal cTotalDisb;
    private decimal cTotalInt;
    private decimal cTotalHeld;
    private decimal cTotalIntH;
    private decimal cTotalNoFeeDisb;
    private decimal cTrusteeFee;
    /// <summary>
    /// Kept as double, not decimal, so the T-class sum adds up in binary floating point; it is
    /// converted to decimal only when read or totalled.
    /// </summary>
    private double cTotalDisbTRS;   // CTotalDisbTRS: accumulated as double

    public DisplayDetailCalculator(string debtorName)
    {
        _debtorName = debtorName ?? string.Empty;
    }

    /// <summary>The accumulated detail rows, in the order the rows were added (result-set order).</summary>
    public IReadOnlyList<DisplayRow> Rows => _rows;

    /// <summary>CClosingStatusY: true once any row carried a non-empty <c>pendingstatus</c> (sticky; never reset).</summary>
    public bool ClosingStatusY { get; private set; }

    /// <summary>CTotalNoFeeDisb: principal+interest of non-fee-bearing rows (CClosingStatusY-independent).</summary>
    public decimal TotalNoFeeDisbursed => cTotalNoFeeDisb;

    /// <summary>TrusteeFee: running sum of T-class principal installments; not fee-on-receipts adjusted at read time.</summary>
    public decimal TrusteeFee => cTrusteeFee;

    /// <summary>TotalDisbursedTrusteeFee: running sum of T-class trustee fees (the fee-on-receipts add-back, at read time).</summary>
    public decimal TotalDisbursedTrusteeFee => (decimal)cTotalDisbTRS;

    /// <summary>
    /// Accumulates one detail row exactly as the <c>FillDisbursements</c> row loop did, in source order,
    /// appending it to <see cref="Rows"/>.
    /// </summary>
    public DisplayRow Add(DisplayDetailInput input)
    {
        ArgumentNullException.ThrowIfNull(input);

        // pendingstatus non-empty latches ClosingStatusY (per row; CClosingStatusY is never reset).
        var pendingIsEmpty = input.PendingStatus == string.Empty;
        // Latch only: a later row with an empty pendingstatus leaves the flag true.
        if (!pendingIsEmpty) ClosingStatusY |= true;

        var claimNo = input.ClaimNumber;
        var creditorNo = input.CreditorNumber;
        var name = input.CreditorName;
        // An empty creditor name falls back to the petition name, which may itself be empty.
        if (name == string.Empty) name = input.CreditorPetitionName;
        var fundsToClerk = input.FundsToClerk;
        // Funds to the clerk override any creditor or petition name, and also block the DEBTOR
        // relabel below.
        if (fundsToClerk == "1") name = "CLERK of COURT";
        var princDisb = input.DisbursedPrincipal;
        var intDisb = input.DisbursedInterest;
        var refunds = input.Arrears;
        var intAcc = input.AccruedInterest;
        var objRfd = input.Obj;
        var cls = input.Class;
        var mod = input.Modify;
        var pay = input.Seq;
        var amtToPay = input.AmtToPay;
        var direct = input.DirectAmt;
        var prinPdToDate = input.PrinPdToDate;
        var fee = input.Fee;

        // For O and S rows the interest joins principal before the shortage is taken, so the
        // shortage sees the combined amount. Example: principal 100 and interest 5 become
        // principal 105 and interest 0.
        if (objRfd == "O" || objRfd == "S")   // O/S fold interest into principal, zero interest
        {
            princDisb += intDisb;
            intDisb = 0.0;                         // Irrpt
        }

        // Shortage = amount to pay - principal paid to date - this principal - direct amount.
        // Example: 1000 - 600 - 105 - 50 = 245. A negative result is kept as it stands.
        var shortage = (double)amtToPay - (double)prinPdToDate - princDisb - direct;

        if (creditorNo == "DEBTOR" && fundsToClerk != "1")
        {
            name = "DEBTOR: " + _debtorName;
        }

        // Held O/S amounts go only to the held totals, never to the disbursed, no-fee or
        // trustee-fee sums.
        if (objRfd == "O" || objRfd == "S")   // held rows accumulate apart
        {
            cTotalHeld += (decimal)princDisb;
            cTotalIntH += (decimal)intDisb;
        }
        else
        {
            if (cls != "T")
            {
                cTotalDisb += (decimal)princDisb;
            }
            else                                   // T: running fee sum
            {
                // A T row's principal counts twice: once in the fee sum and once in the principal
                // total. TotalDisbursed adds cTotalDisbTRS again, so the fee appears there on top
                // of the principal total.
                cTotalDisbTRS += princDisb;
                cTotalDisb += (decimal)princDisb;
            }

            cTotalInt += (decimal)intDisb;

            // A row counts as no-fee when it is class C without modify F, modify X, class T, or
            // class R whose fee flag is not Y.
            if ((cls == "C" && mod != "F") || mod == "X" || cls == "T" || (cls == "R" && fee != "Y"))
            {
                cTotalNoFeeDisb += (decimal)(princDisb + intDisb);
            }

            if (cls == "T")
            {
                cTrusteeFee += (decimal)princDisb;
            }
        }

        string payeeName;
        // A negative T-class principal is a fee reversal, so the payee label replaces the creditor
        // name.
        if (princDisb < 0 && cls == "T")
        {
            payeeName = "Reversed Fee Included in Refund";
        }
        else
        {
            payeeName = Pas.TrimRight(name);
        }

        // P rows show as liens but still accumulate as disbursed, unlike O and S.
        var isLien = objRfd == "S" || objRfd == "O" || objRfd == "P";

        decimal? shortageDisplay;
        var showAmtToPay = false;
        // The shortage is shown for any class except T when the amount to pay is positive.
        if ((cls != "T" && cls != "C" && amtToPay > 0) || (cls == "C" && amtToPay > 0))
        {
            shortageDisplay = (decimal)shortage;
        }
        else if (cls == "C" && amtToPay == 0)
        {
            // Class C with zero to pay shows no number; ShowAmountToPay carries the "None" case
            // instead.
            shortageDisplay = null;   // "None"
            showAmtToPay = true;
        }
        else
        {
            // This covers T rows and any row with a negative amount to pay.
            shortageDisplay = null;   // blank
        }

        var row = new DisplayRow(
            ClaimNumber: claimNo,
            CreditorName: payeeName,
            Principal: (decimal)princDisb,
            Interest: (decimal)intDisb,
            Disbursed: (decimal)(princDisb + intDisb),
            IsLien: isLien,
            Obj: objRfd,
            Class: cls,
            Modify: mod,
            Seq: pay,
            Shortage: shortageDisplay,
            ShowAmountToPay: showAmtToPay,
            RowPrinArrears: (decimal)refunds,
            RowAccruedInterest: (decimal)intAcc);

        _rows.Add(row);
        return row;
    }

    /// <summary>
    /// The <c>FillDisbursements</c> <c>AssignDetailHeaderTotals</c> calls: the fee-on-receipts
    /// net undisbursed funds pair and <c>TotDisbs</c> on one <see cref="DisplayTotals"/>.
    /// </summary>
    public DisplayTotals Totals(decimal preTotDisb, decimal beginFunds, int trusteeFeeOnReceipts)
    {
        decimal undisbursed;
        // With fee-on-receipts (1) the T-class fee sum is added back to the undisbursed funds.
        // Example: begin 2000, held 105, disbursed 800, interest 20, fee 40 gives
        // 2000-105-800-20+40 = 1115. Any other value gives 1075.
        if (trusteeFeeOnReceipts == 1)   // net includes cTotalDisbTRS add-back
            undisbursed = beginFunds - cTotalHeld - cTotalIntH - cTotalDisb - cTotalInt + (decimal)cTotalDisbTRS;
        else
            undisbursed = beginFunds - cTotalHeld - cTotalIntH - cTotalDisb - cTotalInt;

        return new DisplayTotals(
            TotalPrincipal: cTotalDisb,
            TotalInterest: cTotalInt,
            TotalHeldPrincipal: cTotalHeld,
            TotalHeldInterest: cTotalIntH,
            TotalDisbursed: cTotalDisb + cTotalInt + preTotDisb + (decimal)cTotalDisbTRS,   // TotDisbs
            Undisbursed: undisbursed);
    }
}
