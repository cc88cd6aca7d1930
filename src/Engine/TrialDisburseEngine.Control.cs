/*
 * Sets up a disbursement engine that keeps its run settings, case data and per-claim figures as
 * fields, and loads those settings from the control tables before any calculation. The constructor
 * takes four collaborator services and rejects a null for each one. The caller supplies the
 * progress callback, the message handler and the report sink through settable properties.
 * ControlData reads the control row through fRsControl and gives blank flags a default. It then
 * works out the trustee fee rates, optionally from the dated fee-rate table through
 * GetEffectiveFeeRate, and checks the cash codes list to decide whether funds may go to unsecured
 * claims. Dispose closes the open recordset and releases the three connections the engine holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.GradClaimPayment;
using MiroZo.Server.TrialDisbursement.ArrearsInterest;
using MiroZo.Server.TrialDisbursement.Delinquency;
using MiroZo.Server.TrialDisbursement.MinToUnsecured;
using MiroZo.Server.TrialDisbursement.Support;

namespace MiroZo.Server.TrialDisbursement.Engine;

public sealed partial class TrialDisburseEngine : IDisposable
{
    /// <summary>
    /// Options for the current run. ControlData reads RunForDate and DisbUnconf from here, so the
    /// run's values should be in place before ControlData is called.
    /// </summary>
    private TrialDisburseOptions fOptions = new();
    private readonly TrialDisburseResults fResults = new();
    /// <summary>
    /// Starts as a NullSAPrintReport, so report calls have a target even when the caller never
    /// assigns SAPrint.
    /// </summary>
    private ISAPrintReport fSAPrint = new NullSAPrintReport();

    /// <summary>
    /// Warnings gathered during the run, which callers read through the Warnings property.
    /// </summary>
    private readonly List<string> fWarnings = new();

    /// <summary>
    /// Run-wide settings kept as strings. ControlData gives several of them "N" or "Y" when their
    /// control column is blank, and compares some of them against "Y" or "S".
    /// </summary>
    private string fUserID = string.Empty;
    private string fTempSchema = string.Empty;
    private string fSToday = string.Empty;
    private string fChapter = string.Empty;
    private string fTruFeeCalc = string.Empty;
    private string fPostConfAdeqProtSeq = string.Empty;
    private string fPayNegativeBal = string.Empty;
    private string fJrnlMo = string.Empty;
    private string fJrnlYM = string.Empty;
    private string fAddCurrentInttoBal = string.Empty;
    private string fAddCurrentConttoBal = string.Empty;
    private string fClrObjAmtonNoPay = string.Empty;
    private string fRlsObjatClose = string.Empty;
    private string fArrearsDefault = string.Empty;
    private string fInterestDefault = string.Empty;
    private string fInterestUseStartDay = string.Empty;
    private string fAdeqProtCUseRegFixedPmt = string.Empty;
    private string fPreConfPayALT = string.Empty;
    private string fPayArrearsperClaimSchedule = string.Empty;
    private string fBackoutTypes = string.Empty;
    private string fCaseDashPos = string.Empty;
    private string fUseCloseStatus = string.Empty;
    private string fUseOkay2Pay = string.Empty;
    private string fBackoutCrRefunds = string.Empty;
    private string fConfirmCode = string.Empty;
    private string fHoldStatus = string.Empty;
    private string fPerMoPMtonClosed = string.Empty;
    private string fUseNegativeArrears = string.Empty;
    private string fPayInterestonPreconf = string.Empty;
    private string fAdjForMintoUnsec = string.Empty;
    private string fPayFixedPmtFirst = string.Empty;
    private string fHoldForwardPayment = string.Empty;
    private string fPaySecuredAfterBase = string.Empty;
    private string fArrearsRecalconGradClms = string.Empty;
    private string fRecalcArrearsandInterest = string.Empty;
    private string fPayCMortgagePastTerm = string.Empty;
    private string fIncludePInSecuredTotal = string.Empty;
    private string fIncludeLInSecuredTotal = string.Empty;
    private string fIncludeCInSecuredTotal = string.Empty;
    private string fPrtNumMonthsonC = string.Empty;
    private string sClmTypeCode = string.Empty;
    private string fSJrnlMo = string.Empty;
    private string fSJrnlYMW = string.Empty;
    private string fSJrnlMoW = string.Empty;
    private string fFileTest = string.Empty;
    private string fLastCheckNum = string.Empty;
    private string fTellevoConversion = string.Empty;
    private string fPayFixedPmtFirstCalc = string.Empty;
    private string fProrateAllArrears = string.Empty;
    /// <summary>
    /// Starts as an empty array rather than null, so any read of its Length sees zero before it is
    /// filled.
    /// </summary>
    private char[] fSzCharArray = Array.Empty<char>();

    /// <summary>
    /// Claim-level values kept in separate arrays. Each starts empty, with length zero, rather than
    /// null.
    /// </summary>
    private string[] faClmNumber = Array.Empty<string>();
    private string[] faClmPmtSeq = Array.Empty<string>();
    private string[] faClmClass = Array.Empty<string>();
    private string[] faClmModfy = Array.Empty<string>();
    private string[] faClmNoFee = Array.Empty<string>();
    private string[] faClmHoldObj = Array.Empty<string>();
    private string[] faClmHoldPObj = Array.Empty<string>();
    private string[] faClmAPCode = Array.Empty<string>();

    private string[] faCredNum = Array.Empty<string>();

    private string[] faClmSplit = Array.Empty<string>();
    private string[] faClmSplitSv = Array.Empty<string>();
    private string[] faClmSplitSvQ = Array.Empty<string>();
    private decimal[] faClmAmtToPay = Array.Empty<decimal>();
    private decimal[] faClmObjAmt = Array.Empty<decimal>();
    private string[] faClmDispCd = Array.Empty<string>();
    private decimal[] faClmPrinPaidToDate = Array.Empty<decimal>();
    private decimal[] faClmDirectAmt = Array.Empty<decimal>();
    private decimal[] faClmIntPdToDate = Array.Empty<decimal>();
    private decimal[] faClmBalance = Array.Empty<decimal>();
    private decimal[] faTotalClmBalance = Array.Empty<decimal>();
    private decimal[] faClmOrgBalance = Array.Empty<decimal>();
    private decimal[] faClmTotlDebt = Array.Empty<decimal>();
    private decimal[] faClmArrears = Array.Empty<decimal>();
    private decimal[] faClmSvArrears = Array.Empty<decimal>();
    private decimal[] faClmAccruedIntAmt = Array.Empty<decimal>();
    private decimal[] faClmSvAccruedIntAmt = Array.Empty<decimal>();
    private decimal[] faClmCurrntPmt = Array.Empty<decimal>();
    private decimal[] faClmIntRate = Array.Empty<decimal>();
    private decimal[] faClmFixedPmt = Array.Empty<decimal>();
    private decimal[] faClmOrgFixedPmt = Array.Empty<decimal>();
    private decimal[] faClmInitPmt = Array.Empty<decimal>();
    private string[] faClmStatus = Array.Empty<string>();
    private decimal[] faClmWorkAmt = Array.Empty<decimal>();
    private decimal[] faClmRlsdAmt = Array.Empty<decimal>();
    private decimal[] faOrigRlsdAmt = Array.Empty<decimal>();
    private string[] faClmRlsdFlag = Array.Empty<string>();
    private decimal[] faClmDisbPct = Array.Empty<decimal>();
    private double[] faStartPmtDate = Array.Empty<double>();
    private decimal[] faClmOrgArrears = Array.Empty<decimal>();
    private decimal[] faClmWkArrears = Array.Empty<decimal>();
    private decimal[] faClmAmttoEqualize = Array.Empty<decimal>();
    private decimal[] faGradPmtSchedule = Array.Empty<decimal>();
    private string[] faClmPrinIntTotaled = Array.Empty<string>();
    private decimal[] faClmCurrIntPaid = Array.Empty<decimal>();
    private string[] faClmCurrPmtNum = Array.Empty<string>();
    private string[] faClmTypeCode = Array.Empty<string>();
    private decimal[] faClmObjHeldAmt = Array.Empty<decimal>();

    /// <summary>
    /// Trustee, case and claim settings. Most of the fs and fgS flags here are filled by
    /// ControlData from the control row.
    /// </summary>
    private string fsTrusteeRptTitle = string.Empty;
    private string fsTruDivName = string.Empty;
    private string fsTrusteeNum = string.Empty;
    private string fsTrusteeId = string.Empty;
    private string fsFwdProrateOver = string.Empty;
    private string fsPaySecFirst = string.Empty;
    private string fsFwdProrateAllow = string.Empty;
    private string fsShowBaseAmt = string.Empty;
    private string fsRlsObjatClose = string.Empty;
    private string fsRetainMinatClose = string.Empty;
    private string fsPayOffCloseSec = string.Empty;
    private string fsProrateEven = string.Empty;
    private string fsUnderDollartoTrustee = string.Empty;
    private string fsUseDStartPmtDate = string.Empty;
    private string fsNoAddDbtrRfds = string.Empty;
    private string fsModUseDates = string.Empty;
    private string fsTaxRefundPay = string.Empty;
    /// <summary>
    /// Exposed to callers through the CaseNo property.
    /// </summary>
    private string fCaseNo = string.Empty;
    private string fsDiv = string.Empty;
    private string fsCaseWork = string.Empty;
    private string fsCasekey = string.Empty;
    private string fsDebtorName = string.Empty;
    private string fsStatus = string.Empty;
    private string fsPmtFreq = string.Empty;
    private string fsCaseHoldStatus = string.Empty;
    private string fsClmNum = string.Empty;
    private string fsClmSplit = string.Empty;
    private string fsClmNumId = string.Empty;
    private string fswClmNumber = string.Empty;
    private string fsClassCode = string.Empty;
    private string fsClassName = string.Empty;
    private string fsStatCode = string.Empty;
    private string fsCredNum = string.Empty;
    private string fsClmDescrp = string.Empty;
    private string fsClmAcctno = string.Empty;
    private string fsClmStatus = string.Empty;
    private string fClmClsCd = string.Empty;
    private string fsClmModify = string.Empty;
    private string fsClmHoldObj = string.Empty;
    private string fsClosingStatus = string.Empty;
    private string fsPendingStatus = string.Empty;
    private string fsClmPmtSeq = string.Empty;
    private string fsvClmPmtSeq = string.Empty;
    private string fsCHoldAfterAmttoPay = string.Empty;
    private string fsHoldOnNoClmFiledDate = string.Empty;
    private string fsClmNoFee = string.Empty;
    private string fsClmAdeqProtCode = string.Empty;
    private string fsClmOut = string.Empty;
    private string fsDisbType = string.Empty;
    private string fsAllowProrateSec = string.Empty;
    private string fsAllowProrateMtg = string.Empty;
    private string fsCnstHoldMinPmt = string.Empty;
    private string fsPayTrsonClosed = string.Empty;
    private string fswObjFlag = string.Empty;
    private string fsTruFeeCalcCalc = string.Empty;
    private string fsCategory = string.Empty;
    private string fsAttyFwdProrate = string.Empty;
    private string fsPreConfPayALT = string.Empty;
    private string fsChapter = string.Empty;
    private string fsFwdProrateMtg = string.Empty;
    private string fgSMaxtoUnsecured = string.Empty;
    private string fgSUseNegativeArrears = string.Empty;
    private string fgSFeeonRefunds = string.Empty;
    private string fgSFeeonRefundsSv = string.Empty;
    private string fgSPayUnsecBeforeBarDate = string.Empty;
    private string fgSAutoRefundClosed = string.Empty;
    private string fgSPayCafterBase = string.Empty;
    private string fgSForcePforC100 = string.Empty;
    private string fgSRcptsAfter = string.Empty;
    private string fgSFeeMultnotDiv = string.Empty;
    private string fgSPayOffSecEarlyAutomatic = string.Empty;
    private string fgSPayCMortgagePastTerm = string.Empty;
    private string fgSHoldLowBalancePayments = string.Empty;
    private string fsDelqUseAllRcpts = string.Empty;
    private string fsProcessMo = string.Empty;
    private string fsProcessYr = string.Empty;
    private string fsAttyName = string.Empty;
    private string fsIgnorePaidAhead = string.Empty;
    private string fsClmDispCd = string.Empty;

    /// <summary>
    /// Stores the four collaborator services. Each one is required, and a null argument throws
    /// ArgumentNullException naming that parameter, so the engine can't be built with one missing.
    /// </summary>
    public TrialDisburseEngine(
        IGradClaimPaymentUpdater gradClaimPaymentUpdater,
        IMinToUnsecuredAdjuster minToUnsecuredAdjuster,
        IArrearsInterestRecalculator arrearsInterestRecalculator,
        IDelinquencyUpdater delinquencyUpdater)
    {
        fGradClaimPaymentUpdater = gradClaimPaymentUpdater 
            ?? throw new ArgumentNullException(nameof(gradClaimPaymentUpdater));
        fMinToUnsecuredAdjuster = minToUnsecuredAdjuster
            ?? throw new ArgumentNullException(nameof(minToUnsecuredAdjuster));
        fArrearsInterestRecalculator = arrearsInterestRecalculator
            ?? throw new ArgumentNullException(nameof(arrearsInterestRecalculator));
        fDelinquencyUpdater = delinquencyUpdater
            ?? throw new ArgumentNullException(nameof(delinquencyUpdater));
    }

    /// <summary>
    /// Progress callback that receives a message and a level. SetProgress skips it when it is null.
    /// </summary>
    public DisbProgressEvent? OnProgress { get; set; }
    
    /// <summary>
    /// When this is set, ShowMessage sends messages here instead of to the progress callback.
    /// </summary>
    public Action<string>? OnShowMessage { get; set; }

    public ISAPrintReport SAPrint
    {
        get => fSAPrint;
        set => fSAPrint = value;
    }

    /// <summary>
    /// Only the engine can change this flag; callers can only read it.
    /// </summary>
    public bool TerminateRequested { get; private set; }

    /// <summary>
    /// Returns the internal list typed as IReadOnlyList, so callers read the warnings without an
    /// Add method on that interface.
    /// </summary>
    public IReadOnlyList<string> Warnings => fWarnings;

    /// <summary>
    /// Closes the recordset first, then disposes the select, exec and sub-select connections. The
    /// null-conditional calls let Dispose run when a connection was never opened, and clearing the
    /// fields keeps a second Dispose from disposing the same connections again.
    /// </summary>
    public void Dispose()
    {
        fRsControl?.Close();
        fSelectConnection?.Dispose();
        fExecConnection?.Dispose();
        fSubSelectConnection?.Dispose();
        fSelectConnection = null;
        fExecConnection = null;
        fSubSelectConnection = null;
    }

    /// <summary>
    /// Read-only views of engine fields. TempSchema, for example, is empty until ControlData runs
    /// and then reads "TWTemp.".
    /// </summary>
    public string TempSchema => fTempSchema;
    public string UserID => fUserID;
    public string ConfirmCode => fConfirmCode;
    public string CaseNo => fCaseNo;
    public string DebtorName => fsDebtorName;
    public string PendingStatus => fsPendingStatus;
    public decimal InitialOnHand => fgcIntialOnHand;
    public decimal InitialHeld => fgcIntialHeld;
    public decimal TotBaseAmt => fcTotBaseAmt;
    public decimal PreTotDisb => fcPreTotDisb;
    public decimal AmtHoldInCase => fcAmtHoldInCase;
    public double ConfirmedDate => frConfirmedDate;
    public decimal CaseFundAvail => fcCaseFundAvail;
    public decimal TotObjHeldIn => fcTotObjHeldIn;
    public decimal BeginFunds => fcBeginFunds;
    public bool BaseDisbExceeded => fgbBaseDisbExceeded;
    public bool BaseDisb2Exceeded => fgbBaseDisb2Exceeded;
    public bool BaseRcptExceeded => fgbBaseRcptExceeded;
    public IReadOnlyList<string> ErrorList => fSErrorList;
    /// <summary>
    /// Return the same fields as InitialOnHand and InitialHeld under a second spelling.
    /// </summary>
    public decimal IntialOnHand => fgcIntialOnHand;
    public decimal IntialHeld => fgcIntialHeld;
    /// <summary>
    /// Holds the TrusteeFeeOnReceipts control value. When it equals 1, ControlData takes the fee
    /// rate from the dated table.
    /// </summary>
    public int TrusteeFeeOnReceipts => fiTrusteeFeeOnReceipts;
    public bool DisburseOk => fDisburseOk;

    /// <summary>
    /// Forwards the message to OnProgress when a handler is attached. The level defaults to 0.
    /// </summary>
    private void SetProgress(string s, int iLevel = 0)
    {
        OnProgress?.Invoke(s, iLevel);
    }

    /// <summary>
    /// Prefers the OnShowMessage handler. Without one, the message goes to the progress callback at
    /// level 9, so it still reaches the caller.
    /// </summary>
    private void ShowMessage(string message)
    {
        if (OnShowMessage != null)
        {
            OnShowMessage(message);
        }
        else
        {
            SetProgress(message, 9);
        }
    }

    /// <summary>
    /// Creates the error list on first use, so adding an error works even if the list was never set
    /// up.
    /// </summary>
    private void AddToErrorList(string sErrorString)
    {
        fSErrorList ??= new List<string>();
        fSErrorList.Add(sErrorString);
    }

    // Reads the disbursement control settings into the engine's fields.
    private void ControlData()
    {
        // Reset before reading so values from an earlier call don't carry over. The hard stop
        // becomes true below only when PayAllSecFirst is "S".
        fgbBaseHardStop = false;
        fmIAllowCtoPayasSecured = 0;

        // ReadControl must leave fRsControl open on the control row, because every Get call below
        // reads from it.
        ReadControl();

        fCaseDashPos = fRsControl.GetString("CaseDashPos");
        frTruRate = fRsControl.GetReal("TrusteeRate");
        frTruMtgRate = fRsControl.GetReal("TrusteeMtgRate");
        fsTruFeeCalcCalc = fRsControl.GetString("TrusteeCalcMthd");
        fsTrusteeRptTitle = fRsControl.GetString("TrusteeRptTitle");
        fsTruDivName = fRsControl.GetString("DivisionName");
        // Computed from the control-table rate before the receipt-fee branch below may set
        // frTruRate to zero, so it keeps this value. For example, a TrusteeRate of 0.1 gives 0.9.
        frTruDivRate = 1d - frTruRate;
        fsTrusteeId = fRsControl.GetString("TrusteeID");
        fsTrusteeNum = fRsControl.GetString("TrusteeCredtrNum");
        fsProcessMo = fRsControl.GetString("CurrentMo");
        fsProcessYr = fRsControl.GetString("CurrentYr");
        fcMinPmtAmt = fRsControl.GetCurrency("MinimumClmPmtAmt");
        fcMinDisburse = fRsControl.GetCurrency("MinAmttoDisburse");
        fcRtnMinAmtinCase = fRsControl.GetCurrency("RetainMinAmtinCase");
        fsAllowProrateSec = fRsControl.GetString("AllowProrateSecured");
        fsAllowProrateMtg = fRsControl.GetString("AllowProrateMortgage");
        fsCnstHoldMinPmt = fRsControl.GetString("HoldPmtsLessThanMin");
        fsPaySecFirst = fRsControl.GetString("PayAllSecFirst");
        // "S" is a stronger form of "Y": it turns on the base hard stop and is then stored as "Y".
        // Later checks of fsPaySecFirst therefore see "Y" in both cases.
        if (fsPaySecFirst == "S")
        {
            fgbBaseHardStop = true;
            fsPaySecFirst = "Y";
        }
        fsFwdProrateOver = fRsControl.GetString("FwdProrateOver");
        fsFwdProrateAllow = fRsControl.GetString("FwdProrateAllow");
        fsShowBaseAmt = fRsControl.GetString("ShowBaseAmtFld");
        fsPayTrsonClosed = fRsControl.GetString("PayTrusteeOnClosed");
        fUseCloseStatus = fRsControl.GetString("UseCloseStatus");
        fUseOkay2Pay = fRsControl.GetString("UseOkay2Pay");
        fsRlsObjatClose = fRsControl.GetString("RlsObjatClose");
        fsRetainMinatClose = fRsControl.GetString("RetainMinatClose");
        fsPayOffCloseSec = fRsControl.GetString("PayOffCloseSec");
        fsProrateEven = fRsControl.GetString("ProrateEven");
        fsAttyFwdProrate = fRsControl.GetString("AttyFwdProrate");
        fsUnderDollartoTrustee = fRsControl.GetString("Putless1DollartoTrustee");
        fClrObjAmtonNoPay = fRsControl.GetString("ClrObjAmtonNoPay");
        fsUseDStartPmtDate = fRsControl.GetString("UseDStartPmtDate");
        fsPreConfPayALT = fRsControl.GetString("PreConfPayAdmLgl");
        frMortgageFeeDate = fRsControl.GetDateTime("MortgageFeeAfterDate");
        fsChapter = fRsControl.GetString("Chapter");
        fsFwdProrateMtg = fRsControl.GetString("FwdProrateMortgage");
        fgSMaxtoUnsecured = fRsControl.GetString("MaxtoUnsecured");
        fsCHoldAfterAmttoPay = fRsControl.GetString("ContinuingHoldAfterAmttoPay");
        fiIBackOutNumDays = fRsControl.GetInteger("NumDaysBackOutCash");
        fgSFeeonRefunds = fRsControl.GetString("FeeonRefunds");
        // A blank FeeonRefunds becomes "N", and the copy taken on the next line holds that
        // defaulted value.
        if (fgSFeeonRefunds == "") fgSFeeonRefunds = "N";
        fgSFeeonRefundsSv = fgSFeeonRefunds;
        fgSUseNegativeArrears = fRsControl.GetString("UseNegativeArrears");
        if (fgSUseNegativeArrears == "") fgSUseNegativeArrears = "N";
        fsHoldOnNoClmFiledDate = fRsControl.GetString("HoldOnNoClmFiledDate");
        if (fsHoldOnNoClmFiledDate == "") fsHoldOnNoClmFiledDate = "N";
        fPerMoPMtonClosed = fRsControl.GetString("PerMoPMtonClosed");
        fsModUseDates = fRsControl.GetString("ModUseDates");
        fUsingSQL2005 = fRsControl.GetInteger("UsingSQL2005");
        fsNoAddDbtrRfds = fRsControl.GetString("NoAddDebtrRfds");
        if (fsNoAddDbtrRfds == "") fsNoAddDbtrRfds = "N";
        // A value of 1 selects the fee-on-receipts branch after the recordset is closed.
        fiTrusteeFeeOnReceipts = fRsControl.GetInteger("TrusteeFeeOnReceipts");
        fsTaxRefundPay = fRsControl.GetString("TaxRefundPay");
        fsDelqUseAllRcpts = fRsControl.GetString("DelqUseAllRcpts");
        // Closed here because fRsControl is reopened on DisburseControl after the fee-rate lookup.
        fRsControl.Close();

        // Handle TrusteeFeeOnReceipts
        if (fiTrusteeFeeOnReceipts == 1)
        {
            // When fees are taken on receipts, the disbursement trustee rate is set to zero and
            // the fee rate comes from the dated fee-rate table instead.
            frTruRate = 0;
            // RunForDate is parsed to an OLE Automation date number and converted back to a
            // DateTime for the query parameter.
            var closingDate = DateTime.FromOADate(DelphiDate.StrToDate(fOptions.RunForDate));
            var rateRow = GetEffectiveFeeRate(fSelectConnection.Underlying, closingDate);
            // When no row qualifies, or its rate is null, fgRFeeRate keeps whatever value it had
            // before this call.
            if (rateRow != null)
            {
                fgRFeeRate = (double)rateRow.Value.FeeRate;
                // Rates stored as percentages are scaled to fractions. A stored 10 becomes 0.10
                // and a stored 1 becomes 0.01, while 0.10 stays as it is.
                if (fgRFeeRate >= 1) fgRFeeRate = fgRFeeRate / 100;
                if (fsTruFeeCalcCalc == "3")
                {
                    // With calc method "3" the rate becomes a multiplier. A rate of 0.10 gives
                    // 1/1.10, about 0.909, and 110 times that gives back 100, the amount before a
                    // 10 percent fee.
                    fgRFeeRate = 1 / (1 + fgRFeeRate);
                }
            }
        }

        // Read additional control fields
        fRsControl = fSelectConnection.Execute("SELECT * FROM DisburseControl");
        fPayFixedPmtFirstCalc = fRsControl.GetString("PayFixedPmtFirst");
        fIncludePInSecuredTotal = fRsControl.GetString("IncludePInSecuredTotal");
        fIncludeLInSecuredTotal = fRsControl.GetString("IncludeLInSecuredTotal", true, true);
        // A blank IncludeLInSecuredTotal defaults to "Y". The neighbouring P and C columns get no
        // default and are kept exactly as read.
        if (fIncludeLInSecuredTotal == "") fIncludeLInSecuredTotal = "Y";
        fIncludeCInSecuredTotal = fRsControl.GetString("IncludeCInSecuredTotal", true, true);
        fProrateAllArrears = fRsControl.GetString("ProrateAllArrears", true, true);
        fgSPayUnsecBeforeBarDate = fRsControl.GetString("PayUnsecBeforeBarDate", true, true);
        
        fgcAPMintoDisburse = fRsControl.GetCurrency("APMintoDisburse", true);
        // A zero APMintoDisburse falls back to the minimum claim payment read earlier, so
        // fcMinPmtAmt must already be loaded at this point.
        if (fgcAPMintoDisburse == 0.0M)
        {
            fgcAPMintoDisburse = fcMinPmtAmt;
        }
        
        fgcDebtorMintoDisburse = fRsControl.GetCurrency("DebtorMintoDisburse", true);
        // Zero counts as unset here and gives a debtor minimum of 0.05.
        if (fgcDebtorMintoDisburse == 0.0M)
        {
            fgcDebtorMintoDisburse = 0.05M;
        }

        // Additional control fields
        var limitHeldRlsdText = fRsControl.GetString("LimitHeldRlsdtoArrears", true, true);
        // Only "Y" sets the flag. Any other value leaves fLimitHeldRlsdtoArrears as it was before
        // this call, since nothing here sets it back to false.
        if (limitHeldRlsdText == "Y")
        {
            fLimitHeldRlsdtoArrears = true;
        }
        
        fPayArrearsperClaimSchedule = fRsControl.GetString("PayArrearsperClaimSchedule", true, true);
        if (fPayArrearsperClaimSchedule == "") fPayArrearsperClaimSchedule = "N";
        
        fPaySecuredAfterBase = fRsControl.GetString("PaySecuredAfterBase", true, true);
        if (fPaySecuredAfterBase == "") fPaySecuredAfterBase = "N";
        
        fsIgnorePaidAhead = fRsControl.GetString("IgnorePaidAhead", true, true);
        if (fsIgnorePaidAhead == "") fsIgnorePaidAhead = "N";
        
        fgSAutoRefundClosed = fRsControl.GetString("AutoRefundClosedReceipts", true, true);
        if (fgSAutoRefundClosed == "") fgSAutoRefundClosed = "N";
        
        fgSPayCafterBase = fRsControl.GetString("PayCafterBase", true, true);
        if (fgSPayCafterBase == "") fgSPayCafterBase = "N";
        
        fgSForcePforC100 = fRsControl.GetString("ForcePforC100", true, true);
        if (fgSForcePforC100 == "") fgSForcePforC100 = "N";
        
        fgSFeeMultnotDiv = fRsControl.GetString("FeeMultnotDiv", true, true);
        if (fgSFeeMultnotDiv == "") fgSFeeMultnotDiv = "N";
        
        fgSPayOffSecEarlyAutomatic = fRsControl.GetString("PayOffSecEarlyAutomatic", true, true);
        if (fgSPayOffSecEarlyAutomatic == "") fgSPayOffSecEarlyAutomatic = "N";
        
        // Gets no default, so a zero or blank value is kept as read.
        fgSPayOffEarlyLimit = fRsControl.GetCurrency("PayOffEarlyLimit", true);

        fgSPayCMortgagePastTerm = fRsControl.GetString("PayCMortgagePastTerm", true, true);
        if (fgSPayCMortgagePastTerm == "") fgSPayCMortgagePastTerm = "N";

        // Read with the single-argument GetString, unlike the columns above that pass the two
        // extra flags.
        fPayInterestonPreconf = fRsControl.GetString("PayInterestonPreconf");
        if (fPayInterestonPreconf == "") fPayInterestonPreconf = "N";

        fgSHoldLowBalancePayments = fRsControl.GetString("HoldLowBalancePayments");
        // Unlike the other flags in this block, a blank HoldLowBalancePayments defaults to "Y".
        if (fgSHoldLowBalancePayments == "") fgSHoldLowBalancePayments = "Y";

        fmIPayCBalanceOnPaidOut = fRsControl.GetInteger("PayCBalanceOnPaidOut", true);
        // Overwrites the zero set at the top of this method with the control value.
        fmIAllowCtoPayasSecured = fRsControl.GetInteger("AllowCtoPayasSecured", true);
        
        // Handle reportOption overrides
        if (fOptions.DisbUnconf)
        {
            // When DisbUnconf is set, both minimums take the AP minimum. This has to follow the
            // APMintoDisburse fallback: if the AP minimum was zero, fcMinPmtAmt stays the same and
            // fcMinDisburse is set equal to it.
            fcMinPmtAmt = fgcAPMintoDisburse;
            fcMinDisburse = fgcAPMintoDisburse;
        }

        // Fixed value, trailing dot included, that callers read through TempSchema.
        fTempSchema = "TWTemp.";

        // Funds may go to unsecured claims when any cash code is marked 'U'.
        fRsControl.Close();
        // A single matching row is enough. Only Eof is tested, so the row contents and the row
        // count don't matter.
        fRsControl = fSelectConnection.Execute("select * from codeslist where codeskey like 'CASH%' and additionalcodes = 'U'");
        if (fRsControl.Eof)
        {
            fgbUseFundsAvailUnsecured = false;
        }
        else
        {
            fgbUseFundsAvailUnsecured = true;
        }
        fRsControl.Close();
    }

    /// <summary>
    /// Returns the fee rate whose start date is the latest one on or before asOf. Rows that start
    /// after asOf are left out, and among the earlier rows the most recent wins. Returns null when
    /// no row qualifies or when that row's rate is null.
    /// </summary>
    internal static (DateTime EffectiveDate, decimal FeeRate)? GetEffectiveFeeRate(DbConnection connection,
        DateTime asOf)
    {
        const string sql = """
                           SELECT TOP 1 startdate AS StartDate, feerate AS FeeRate FROM trusteefeerate WHERE startdate <= @asOfDate ORDER BY startdate DESC
                           """;

        // The using declarations dispose the command and the reader when the method exits. The
        // connection itself stays open for the caller.
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        // Uses the shared default timeout instead of the provider's own default.
        cmd.CommandTimeout = TrusteeConnection.DefaultCommandTimeoutSeconds;

        // The date goes in as a typed DateTime parameter rather than as text, so no date
        // formatting or quoting enters the SQL.
        var asOfParameter = cmd.CreateParameter();
        asOfParameter.ParameterName = "@asOfDate";
        asOfParameter.DbType = DbType.DateTime;
        asOfParameter.Value = asOf;
        cmd.Parameters.Add(asOfParameter);

        using var reader = cmd.ExecuteReader();
        if (!reader.Read())
        {
            return null;
        }

        var feeRateOrdinal = reader.GetOrdinal("FeeRate");
        // A null rate is treated the same as a missing row, so callers need only one null check.
        if (reader.IsDBNull(feeRateOrdinal))
        {
            return null;
        }

        var startDate = reader.GetDateTime(reader.GetOrdinal("StartDate"));
        // Converted with the invariant culture whatever numeric type the column returns, so the
        // result doesn't depend on the machine's regional settings.
        var feeRate = Convert.ToDecimal(reader.GetValue(feeRateOrdinal), CultureInfo.InvariantCulture);
        return (startDate, feeRate);
    }
}
