/*
 * Sets up a trial-disbursement run. Connect opens the three connections and builds the close-code
 * list from the select connection. It then sizes every per-claim array from the largest number of
 * claims that any one case holds. LoadConfiguration copies ControlRecord, DisburseControl and
 * check-header settings into the engine's fields, replacing many blank values with fixed defaults
 * as it reads them. LoadConfiguration and ReadControl both query through the select connection, so
 * Connect must run before either of them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using MiroZo.Server.TrialDisbursement.ArrearsInterest;
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Delinquency;
using MiroZo.Server.TrialDisbursement.GradClaimPayment;
using MiroZo.Server.TrialDisbursement.MinToUnsecured;
using MiroZo.Server.TrialDisbursement.Support;

namespace MiroZo.Server.TrialDisbursement.Engine;

/// <summary>
/// The trial-disbursement run.  It works over three
/// <see cref="DbConnection"/>s:
/// <list type="bullet">
/// <item><term>SelectConnection</term>
///   <description>The control-record reads and the claim-count
///   query run on it.</description></item>
/// <item><term>SubSelectConnection</term>
///   <description>The sub-selects.</description></item>
/// <item><term>ExecConnection</term>
///   <description>The run's work, in the temp schema
///   <c>TWTemp.</c>.</description></item>
/// </list>
/// </summary>
public sealed partial class TrialDisburseEngine : IDisposable
{
    /// <summary>
    /// Opened in Connect. The close-code list, the claim-count query, the settings reads in
    /// LoadConfiguration and ReadControl all run on it, so it must be set before any of them.
    /// </summary>
    private TrusteeConnection? fSelectConnection;
    /// <summary>
    /// Opened in Connect with the same default command timeout as the other two, but none of the
    /// methods here issue a command on it.
    /// </summary>
    private TrusteeConnection? fExecConnection;
    private TrusteeConnection? fSubSelectConnection;
    private RunTimer? fTiming;
    /// <summary>
    /// Built in Connect over the select connection, so it exists only after Connect has run.
    /// </summary>
    private CloseCodeList? fClosedCodeList;
    /// <summary>
    /// Starts as an empty list, never null, so entries can be added without a prior check.
    /// </summary>
    private List<string> fSErrorList = new();

    // The sibling algorithms whose updates are part of this run.
    private readonly IGradClaimPaymentUpdater fGradClaimPaymentUpdater;
    private readonly IMinToUnsecuredAdjuster fMinToUnsecuredAdjuster;
    private readonly IArrearsInterestRecalculator fArrearsInterestRecalculator;
    private readonly IDelinquencyUpdater fDelinquencyUpdater;

    // -- Period & configuration ------------------------------------------
    private double fToday;
    /// <summary>
    /// Read from ControlRecord.TrusteeRate as a real number by LoadConfiguration.
    /// </summary>
    private double fTrusteeRate;
    private int fUsingSQL2005;
    private decimal fCurrInterest;
    private int fInterestStartAdjustment;
    private bool fLimitHeldRlsdtoArrears;
    private decimal fTotalIntPd;
    private decimal fClmGradPmtAmt;
    private decimal fClmOrigArrears;
    private double fConfirmedDate;

    // -- Back-out cash records (ControlRecord) ----------------------------
    private int fBackOutNumDays;
    /// <summary>
    /// Both back-out values are read as integers from ControlRecord by LoadConfiguration.
    /// </summary>
    private int fBackOutAfterDay;

    // -- Case / claim state ----------------------------------------------
    private bool fClmsPmtSchedule;
    private bool fDisburseOk;
    private bool fCaseRecalc;
    private bool fNegArrears;
    private int fiJrnlCnt, fiJrnlYM, fiJrnlMo, fiJrnlYMW, fiJrnlMoW;
    private int fiDaystoBackout;

    private decimal fTrusteeFee;
    private bool fNegativeDisburse, fNegativeClmDisburse, fAccruedIntError,
        fTrusteeFeeAudit, fCreditorMissing, fCheckDisbursement, fRecalculate;
    private decimal cCurrentPayment;

    // -- Journal totals ---------------------------------------------------
    private AdoRecordset? fRsControl;
    private decimal fRefundBalance;
    private bool fRClaimsExist;

    // -- Subscript globals -----------------------------------------------
    private int fiClmidx, fix, fihix, filix, fiClmcnt,
                fisvix, fisvlix, fisvhix, fixw, fiNumPass, fiFwdIdxWk,
                fiNumDebtorPmts, fiClmPmtIdx, fiCaseCount;
    private double frTruWkRate, frTruRate, frTruDivRate, frTruMtgRate,
                   frPayPercent, frPmtFreqNum, frDisbPct, fgRFeeRate,
                   frConfirmedDate, frBarDate, frGovtBarDate, frClmDateFiled,
                   frMortgageFeeDate, frFiledDate, frStartPmtDate;
    private int fmIPayCBalanceOnPaidOut, fmIAllowCtoPayasSecured;
    private bool fbSingleCase, fbTotalRcptsAfter, fbTrialRun, fbClosed, fbClosing,
                 fbDisburse, fbConfirmed, fbDbtrRfd, fbCaseFirstPassMade, fbPayOff,
                 fbReadNext, fbReturnFunds, fbClmNoPay, fbPayClm, fbUpdtClms,
                 fbPrtdHdr, fbAccrueInt, fbPayOutBase, fbArrears,
                 fbArrearsPass, fbPaySecuredFirstArrearsClear, fbFirstPage, fbCredUnder,
                 fbCClaimsExist, fgbTaxRefundUnsecuredRerun, fgbUseFundsAvailUnsecured, fgbNoFeeClaimsExist,
                 fgbNoFeeClaimsPass2, fgbReleased, fgbBaseRcptExceeded, fgbBaseDisbExceeded,
                 fgbBaseDisb2Exceeded, fgbHoldUnsecured, fgCorXPass2, fgbFixedArrearsExist,
                 fgbGradClmPmtsExist, fgbRcptsAfter, fgbFundsAvailZero, fgbBaseHardStop,
                 fgbCalcPass1Done, fgbFundsAvailUnsecuredPresent, fgbFixedPmtsExist, fgbErr1,
                 fgbQExists;

    // Running total of distributions moved to unsecured.
    private decimal fgcMintoUnsecured;

    // -- Debtor distribution globals (gc*) --------------------------------
    private decimal fgcCurrDebtorRfd, fgcUnSecPaid, fgcAPMintoDisburse,
                    fgcDebtorMintoDisburse, fgcCurrentPayment, fgcTotObjdAmt,
                    fgcTotalRcptsAfter, fgcIntialOnHand, fgcIntialHeld,
                    fgcOrigAmtOverBase, fgcCtotalamount, fgSPayOffEarlyLimit,
                    fgcClmArrearswNeg, fgcCArrtotalamount;

    // -- General (not globals) --------------------------------------------
    private decimal fcAmtRemng, fcAmtDisbursable, fcAmtHoldInCase,
                    fcCnstMinDisbAmt, fcRtnMinAmtinCase, fcRtnCaseMinAmt,
                    fcCurrClmdisbmt, fcAmtOverBase, fcAmtOverBaseOriginal,
                    fcBaseToDisburse, fcBaseAmount, fcAddtlAmt, fcTotBaseAmt,
                    fcPayPct, fcPmtAmtTotal, fcTotalDisbursed, fcTotalRefundAmt,
                    fcTotalCurrentRefunds, fcPreTotDisb, fcTotalPdDirect,
                    fcTotalRcpts, fcTotalDuetoDate, fcRsrvforFee, fcRsrvforFeeWk,
                    fcCurrentFee, fcCurrTotPd, fcCurrTotConPd, fcAmtToDisburse,
                    fcCaseFundAvail, fcCaseFundAvailUnsecured, fcFundsHeldBack,
                    fcCurrIntAmt, fcClmTotlDebt, fcClmIntRate, fcClmFixedPmt,
                    fcClmInitPmt, fcClmAmtDue, fcClmAmtSched, fcClmProofAmt,
                    fcClmAmtToPay, fcClmIntPd, fcClmBalance, fcClmPrinPdToDate,
                    fcClmObjAmount, fcClmOrigObjAmount, fcClmAccruedIntAmt,
                    fcClmArrearsAmt, fcCurrDisbAmt, fcCurrDisbInt, fcClmIntPdToDate,
                    fcFeePdToDate, fcTotalDebt, fcTotlBalDue, fcTotlBalDueTRS,
                    fcTotObjHeld, fcTotObjHeldOut, fcTotObjHeldIn, fcTotObjHeldInput,
                    fcTotalHeldRlsd, fcTotRlsdAmt, fcTotalArrears, fcTotalFixedPmts,
                    fcCurrRcpts, fcwTotlFixdPmts, fcwTotlArrFixdPmts, fcwTotlDebtAmt,
                    fcwTotlArrears, fcwkTotlArrears, fcwgTotlArrears, fcwTotlAccrInt,
                    fcwTotlClmBal, fcwTotlPaid, fcwTotlTTEPaid, fcwTotObjHeldInput,
                    fgcTotalFeeAfter, fcTotalUnsecuredBal, fcwMinPmtTotl,
                    fcwBaseAmount, fcRvrsdFee, fcPmtAmt, fcMinPmtAmt, fcMinDisburse,
                    fcTrusteRate, fcSecBalance, fcSecHeldAmt, fcSecFixedPmts,
                    fcSecIntPd, fcSecPrBalance, fcConFixedPmts, fcFwdIdx,
                    fcBeginFunds, fcAccumFee, fcTotFeePd, fcFeeRmng, fcFeePaid,
                    fcOverTotal, fcOrigCaseFundAvail;
    private double fcPmtPct;
    private int fiTerm, fiIBackOutNumDays, fypos, fyVertSpace, fbtmpos, fiPgNum, fiPgWide,
                fiPxlprn, fixPos1, fixPos2, fixPos3, fixPos4, fxRA,
                fgiNumberofCurrentPmt, fiTrusteeFeeOnReceipts;

    private const int BLACK_BRUSH = 4;

    /// <summary>Open the three connections, load the close codes and size
    /// the claim arrays from the largest claim count.</summary>
    public void Connect(DbConnection selectConnection, DbConnection execConnection,
                        DbConnection subSelectConnection)
    {
        // The select connection is opened with the second argument true and the other two with
        // false; all three use the default command timeout.
        fSelectConnection = TrusteeConnection.Open(selectConnection, true, TrusteeConnection.DefaultCommandTimeoutSeconds);
        fExecConnection = TrusteeConnection.Open(execConnection, false, TrusteeConnection.DefaultCommandTimeoutSeconds);
        fSubSelectConnection = TrusteeConnection.Open(subSelectConnection, false, TrusteeConnection.DefaultCommandTimeoutSeconds);
        // The close-code list is built before the claim-count query runs on the same select
        // connection.
        fClosedCodeList = new CloseCodeList(fSelectConnection);
        // Counts claims per case, takes the largest count and adds one. For example, if the
        // busiest case holds 7 claims, the query returns 8 and maxCount below becomes 18.
        AdoRecordset maxClaims = fSelectConnection.Execute(
            "select max(claimcount) + 1 as clmcount from (select caseid, count(*) as claimcount from claims group by caseid) a");
        // 10 guard slots.
        int maxCount = DbValue.GetInteger(maxClaims, "clmcount", false) + 10;
        // The recordset is closed as soon as the count is read, before any array is built.
        maxClaims.Close();
        // Every per-claim array gets this same length, so a claim subscript that is valid for one
        // array is valid for all of them.
        AllocateArrays(maxCount);
    }

    /// <summary>
    /// Assigns fresh arrays on each call, so calling it again drops any claim data already held.
    /// Indices run from zero up to maxCount - 1.
    /// </summary>
    private void AllocateArrays(int maxCount)
    {
        fSzCharArray = new char[maxCount];
        faClmNumber = new string[maxCount]; faClmPmtSeq = new string[maxCount];
        faClmCurrPmtNum = new string[maxCount]; faClmClass = new string[maxCount];
        faClmModfy = new string[maxCount]; faClmNoFee = new string[maxCount];
        faClmHoldObj = new string[maxCount]; faClmHoldPObj = new string[maxCount];
        faClmAPCode = new string[maxCount]; faCredNum = new string[maxCount];
        faClmSplit = new string[maxCount]; faClmSplitSv = new string[maxCount];
        faClmSplitSvQ = new string[maxCount]; faClmObjAmt = new decimal[maxCount];
        faClmAmtToPay = new decimal[maxCount]; faClmDispCd = new string[maxCount];
        faClmIntPdToDate = new decimal[maxCount]; faClmDirectAmt = new decimal[maxCount];
        faClmPrinPaidToDate = new decimal[maxCount]; faClmBalance = new decimal[maxCount];
        faTotalClmBalance = new decimal[maxCount]; faClmOrgBalance = new decimal[maxCount];
        faClmTotlDebt = new decimal[maxCount]; faClmArrears = new decimal[maxCount];
        faClmSvArrears = new decimal[maxCount]; faClmAccruedIntAmt = new decimal[maxCount];
        faClmSvAccruedIntAmt = new decimal[maxCount]; faClmCurrntPmt = new decimal[maxCount];
        faClmCurrIntPaid = new decimal[maxCount]; faClmIntRate = new decimal[maxCount];
        faClmFixedPmt = new decimal[maxCount]; faClmOrgFixedPmt = new decimal[maxCount];
        faClmInitPmt = new decimal[maxCount]; faClmStatus = new string[maxCount];
        faClmTypeCode = new string[maxCount]; faClmWorkAmt = new decimal[maxCount];
        faClmRlsdAmt = new decimal[maxCount]; faOrigRlsdAmt = new decimal[maxCount];
        faClmRlsdFlag = new string[maxCount]; faClmDisbPct = new decimal[maxCount];
        faStartPmtDate = new double[maxCount]; faClmOrgArrears = new decimal[maxCount];
        faClmWkArrears = new decimal[maxCount]; faClmAmttoEqualize = new decimal[maxCount];
        faClmPrinIntTotaled = new string[maxCount]; faClmObjHeldAmt = new decimal[maxCount];
        // The grad-payment schedule is fixed at 130 entries and does not grow with the claim
        // count.
        faGradPmtSchedule = new decimal[130];
        // String arrays start out blank rather than null.
        void FillStrings(string[] a) => Array.Fill(a, "");
        // Every string array allocated above is filled here. The decimal, double and char arrays
        // need no fill because C# already zeroes new arrays.
        FillStrings(faClmNumber); FillStrings(faClmPmtSeq); FillStrings(faClmCurrPmtNum);
        FillStrings(faClmClass); FillStrings(faClmModfy); FillStrings(faClmNoFee);
        FillStrings(faClmHoldObj); FillStrings(faClmHoldPObj); FillStrings(faClmAPCode);
        FillStrings(faCredNum); FillStrings(faClmSplit); FillStrings(faClmSplitSv);
        FillStrings(faClmSplitSvQ); FillStrings(faClmDispCd); FillStrings(faClmStatus);
        FillStrings(faClmTypeCode); FillStrings(faClmRlsdFlag); FillStrings(faClmPrinIntTotaled);
    }

    /// <summary>
    /// Read the ControlRecord (key '01'), DisburseControl and the check
    /// header into the engine's globals, and set the run's work-table token
    /// from <paramref name="workTableToken"/>, sanitised.  Null (the
    /// default) uses the current user name; a given token that sanitises to
    /// nothing is rejected.
    /// </summary>
    public void LoadConfiguration(string? workTableToken = null)
    {
        // The current user name is used only when no token is given, and both paths go through
        // WorkTableSuffix.Sanitize.
        fUserID = WorkTableSuffix.Sanitize(workTableToken ?? Environment.UserName);
        // Only an explicitly given token is rejected when it sanitises to nothing. A user name
        // that sanitises to nothing leaves fUserID empty and raises no exception.
        if (workTableToken is not null && fUserID.Length == 0)
            throw new ArgumentException(
                "The work-table token must contain at least one letter or digit.",
                nameof(workTableToken));

        // The null-forgiving operator does not check the connection, so calling this before
        // Connect fails with a NullReferenceException.
        AdoRecordset ctl = fSelectConnection!.Execute("SELECT * FROM ControlRecord WHERE ControlKey = '01'");
        fCaseDashPos = DbValue.GetString(ctl, "CaseDashPos", true);
        fTrusteeRate = DbValue.GetReal(ctl, "TrusteeRate", false);
        fTruFeeCalc = DbValue.GetString(ctl, "TrusteeCalcMthd", true);
        fBackoutTypes = DbValue.GetString(ctl, "BackOutCodes", true);
        fBackOutNumDays = DbValue.GetInteger(ctl, "NumDaysBackOutCash", false);
        fBackOutAfterDay = DbValue.GetInteger(ctl, "BackOutAfterDay", false);
        fArrearsDefault = DbValue.GetString(ctl, "ArrearsDefault", true);
        fInterestDefault = DbValue.GetString(ctl, "InterestDefault", true);
        fInterestUseStartDay = DbValue.GetString(ctl, "InterestUseStartDay", true);
        // A blank value is replaced by its default right after it is read. Settings read without
        // such a line, such as CaseDashPos, TrusteeCalcMthd or BackOutCodes, stay blank when the
        // column is blank.
        if (fInterestUseStartDay == "") fInterestUseStartDay = "N";
        fUseCloseStatus = DbValue.GetString(ctl, "UseCloseStatus", true);
        fUseOkay2Pay = DbValue.GetString(ctl, "UseOkay2Pay", true);
        fPayNegativeBal = DbValue.GetString(ctl, "PayNegativeBalanceCases", true);
        fPreConfPayALT = DbValue.GetString(ctl, "PreConfPayAdmLgl", true);
        fChapter = DbValue.GetString(ctl, "Chapter", true);
        fPerMoPMtonClosed = DbValue.GetString(ctl, "PerMoPMtonClosed", true);
        // Unlike the neighbouring flags, a blank PerMoPMtonClosed defaults to Y rather than N.
        if (fPerMoPMtonClosed == "") fPerMoPMtonClosed = "Y";
        fUseNegativeArrears = DbValue.GetString(ctl, "UseNegativeArrears", true);
        if (fUseNegativeArrears == "") fUseNegativeArrears = "N";
        fAddCurrentInttoBal = DbValue.GetString(ctl, "AddCurrentInttoBal", true);
        if (fAddCurrentInttoBal == "") fAddCurrentInttoBal = "N";
        fAddCurrentConttoBal = DbValue.GetString(ctl, "AddCurrentConttoBal", true);
        if (fAddCurrentConttoBal == "") fAddCurrentConttoBal = "N";
        fRecalcArrearsandInterest = DbValue.GetString(ctl, "RecalcArrearsandInterest", true);
        if (fRecalcArrearsandInterest == "") fRecalcArrearsandInterest = "N";
        fUsingSQL2005 = DbValue.GetInteger(ctl, "UsingSQL2005", false);
        fClrObjAmtonNoPay = DbValue.GetString(ctl, "ClrObjAmtonNoPay", true);
        fRlsObjatClose = DbValue.GetString(ctl, "RlsObjatClose", true);
        // ControlRecord is closed before DisburseControl is queried, so only one settings
        // recordset is open at a time.
        ctl.Close();

        AdoRecordset disburse = fSelectConnection.Execute("SELECT * FROM DisburseControl");
        fPayFixedPmtFirst = DbValue.GetString(disburse, "PayFixedPmtFirst", true);
        if (fPayFixedPmtFirst == "") fPayFixedPmtFirst = "N";
        fHoldForwardPayment = DbValue.GetString(disburse, "HoldForwardPayment", true);
        if (fHoldForwardPayment == "") fHoldForwardPayment = "N";
        // InterestStartAdjustment is read as an integer and gets no separate default line.
        fInterestStartAdjustment = DbValue.GetInteger(disburse, "InterestStartAdjustment", false);
        fPayInterestonPreconf = DbValue.GetString(disburse, "PayInterestonPreconf", true);
        if (fPayInterestonPreconf == "") fPayInterestonPreconf = "N";
        fAdjForMintoUnsec = DbValue.GetString(disburse, "AdjForMintoUnsec", true);
        if (fAdjForMintoUnsec == "") fAdjForMintoUnsec = "N";
        fPostConfAdeqProtSeq = DbValue.GetString(disburse, "PostConfAdeqProtSeq", true);
        // A blank PostConfAdeqProtSeq defaults to the two-character code 03, not to a Y or N flag.
        if (fPostConfAdeqProtSeq == "") fPostConfAdeqProtSeq = "03";
        fAdeqProtCUseRegFixedPmt = DbValue.GetString(disburse, "AdeqProtCUseRegFixedPmt", true, true);
        if (fAdeqProtCUseRegFixedPmt == "") fAdeqProtCUseRegFixedPmt = "N";
        fPayArrearsperClaimSchedule = DbValue.GetString(disburse, "PayArrearsperClaimSchedule", true, true);
        if (fPayArrearsperClaimSchedule == "") fPayArrearsperClaimSchedule = "N";
        fBackoutCrRefunds = DbValue.GetString(disburse, "BackoutCrRefunds", true, true);
        if (fBackoutCrRefunds == "") fBackoutCrRefunds = "N";
        fIncludePInSecuredTotal = DbValue.GetString(disburse, "IncludePInSecuredTotal", true);
        fIncludeLInSecuredTotal = DbValue.GetString(disburse, "IncludeLInSecuredTotal", true, true);
        // IncludeLInSecuredTotal defaults to Y when blank. IncludePInSecuredTotal and
        // IncludeCInSecuredTotal get no default and stay blank.
        if (fIncludeLInSecuredTotal == "") fIncludeLInSecuredTotal = "Y";
        fIncludeCInSecuredTotal = DbValue.GetString(disburse, "IncludeCInSecuredTotal", true, true);
        fPaySecuredAfterBase = DbValue.GetString(disburse, "PaySecuredAfterBase", true, true);
        if (fPaySecuredAfterBase == "") fPaySecuredAfterBase = "N";
        // This flag is only ever set to true here. Any other column value leaves the field as it
        // was, so a repeated LoadConfiguration call never clears an earlier true.
        if (DbValue.GetString(disburse, "LimitHeldRlsdtoArrears", true, true) == "Y")
            fLimitHeldRlsdtoArrears = true;
        // Likewise, fArrearsRecalconGradClms is assigned only when the column is Y; otherwise it
        // keeps whatever value it already had.
        if (DbValue.GetString(disburse, "ArrearsRecalconGradClms", true, true) == "Y")
            fArrearsRecalconGradClms = "Y";
        fPayCMortgagePastTerm = DbValue.GetString(disburse, "PayCMortgagePastTerm", true, true);
        if (fPayCMortgagePastTerm == "") fPayCMortgagePastTerm = "N";
        disburse.Close();

        // A Chapter value of 12 selects the 12C check header. Every other Chapter value, including
        // blank, selects 13C.
        AdoRecordset check = fChapter == "12"
            ? fSelectConnection.Execute("SELECT * FROM CheckHeader Where CheckTypeCode = '12C'")
            : fSelectConnection.Execute("SELECT * FROM CheckHeader Where CheckTypeCode = '13C'");
        // Only PrintNumMonthsonC is taken from the check header before it is closed.
        fPrtNumMonthsonC = DbValue.GetString(check, "PrintNumMonthsonC", true);
        check.Close();

        // The schema name keeps its trailing dot, so appending a table name directly gives a
        // schema-qualified name.
        fTempSchema = "TWTemp.";
    }

    /// <summary>Open the ControlRecord (key '01') into fRsControl.</summary>
    private void ReadControl() =>
        fRsControl = fSelectConnection!.Execute("SELECT * FROM ControlRecord WHERE ControlKey = '01'");
}
