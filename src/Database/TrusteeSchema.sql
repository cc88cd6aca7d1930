-- The trustee database tables the trial disbursement reads and writes, in plain T-SQL. Code and
-- flag columns are char(n): the code compares them with both '' and ' ', which char(n) treats alike.
CREATE SCHEMA TWTemp;

CREATE TABLE ControlRecord (
    ControlKey char(2), Chapter char(2), CaseDashPos char(1), BackOutCodes varchar(40),
    TrusteeRate float, TrusteeMtgRate float, TrusteeCalcMthd char(1), TrusteeFeeOnReceipts int,
    TrusteeRptTitle varchar(60), DivisionName varchar(40), TrusteeID varchar(10), TrusteeCredtrNum varchar(10),
    CurrentMo char(2), CurrentYr char(4), MinimumClmPmtAmt money, MinAmttoDisburse money, RetainMinAmtinCase money,
    NumDaysBackOutCash int, BackOutAfterDay int, UsingSQL2005 int, MortgageFeeAfterDate datetime,
    Putless1DollartoTrustee varchar(5), UseCloseStatus char(1), UseOkay2Pay char(1), PayNegativeBalanceCases char(1),
    PreConfPayAdmLgl char(1), PerMoPMtonClosed char(1), UseNegativeArrears char(1), AddCurrentInttoBal char(1),
    AddCurrentConttoBal char(1), RecalcArrearsandInterest char(1), ClrObjAmtonNoPay char(1), RlsObjatClose char(1),
    InterestUseStartDay char(1), ArrearsDefault char(1), InterestDefault char(1), AllowProrateSecured char(1),
    AllowProrateMortgage char(1), HoldPmtsLessThanMin char(1), PayAllSecFirst char(1), FwdProrateOver char(1),
    FwdProrateAllow char(1), ShowBaseAmtFld char(1), PayTrusteeOnClosed char(1), RetainMinatClose char(1),
    PayOffCloseSec char(1), ProrateEven char(1), AttyFwdProrate char(1), UseDStartPmtDate char(1),
    FwdProrateMortgage char(1), MaxtoUnsecured char(1), ContinuingHoldAfterAmttoPay char(1), FeeonRefunds char(1),
    HoldOnNoClmFiledDate char(1), ModUseDates char(1), NoAddDebtrRfds char(1), TaxRefundPay char(1),
    DelqUseAllRcpts char(1));

CREATE TABLE DisburseControl (
    PayFixedPmtFirst char(1), HoldForwardPayment char(1), PayInterestonPreconf char(1), AdjForMintoUnsec char(1),
    PostConfAdeqProtSeq char(2), InterestStartAdjustment int, AdeqProtCUseRegFixedPmt char(1),
    PayArrearsperClaimSchedule char(1), BackoutCrRefunds char(1), IncludePInSecuredTotal char(1),
    IncludeLInSecuredTotal char(1), IncludeCInSecuredTotal char(1), PaySecuredAfterBase char(1),
    LimitHeldRlsdtoArrears char(1), ArrearsRecalconGradClms char(1), PayCMortgagePastTerm char(1),
    ProrateAllArrears char(1), PayUnsecBeforeBarDate char(1), IgnorePaidAhead char(1),
    AutoRefundClosedReceipts char(1), PayCafterBase char(1), ForcePforC100 char(1), FeeMultnotDiv char(1),
    PayOffSecEarlyAutomatic char(1), HoldLowBalancePayments char(1), APMintoDisburse money,
    DebtorMintoDisburse money, PayOffEarlyLimit money, PayCBalanceOnPaidOut int, AllowCtoPayasSecured int);

CREATE TABLE CheckHeader (CheckTypeCode char(3), PrintNumMonthsonC char(1));

CREATE TABLE codeslist (CodesKey varchar(10), CodesDescrp varchar(40), CodesAction char(1), AdditionalCodes char(1));

CREATE TABLE receiptbackoutcodes (cashcode char(2), numdays int);

CREATE TABLE trusteefeerate (startdate datetime, feerate decimal(9,4));

CREATE TABLE Casemaster (
    CaseNumber varchar(12), DebtorName varchar(60), Status char(1), ClosingStatus char(1), PendingStatus char(1),
    ConfirmCode char(1), HoldStatus char(1), Category char(1), Okay2Pay char(1), PmtFreq char(1), Term int,
    ConfirmDate datetime, FirstMtgDate datetime, BarDate datetime, GovtBarDate datetime, FiledDate datetime,
    PlanFiledDate datetime, ClosedDate datetime, StartPmtDate datetime, ClmsOrderApprvdDate datetime,
    lastdisbdate datetime, FundsAvail money, FundsAvailUnsecured money, TotalObjectn money, BaseAmt money,
    AddtlAmtToPay money, RetainCaseMinAmt money, PmtAmtTotal money, PayPct money, TotalRcpts money,
    TotalDuetoDate money, TotalDisbursed money, TotalDebt money, TotalIntPd money, TotalPrinPd money,
    TotalPdDirect money, TotalNoFeeAmt money, TotalCurrentInt money, TotalBalDue money, TotalBalDueTRS money,
    CurrRcpts money, TotalUnsecuredBal money, TotalUnsecPaid money, TotalRefundAmt money,
    TotalSecuredBalance money, TotalPriorAccruedInt money, mintopayunsec money);

CREATE TABLE Claims (
    CaseId varchar(12), ClaimNumber char(3), SplitCode char(1), CourtClmNum varchar(10), ClassCd char(1),
    ClassModfy char(1), PmtSeq char(2), AmtOnSchedule money, AmtProofofClm money, AmtToPay money,
    DateFiled datetime, Creditor varchar(10), HoldCode char(1), Descrp1 varchar(40), AccountNo varchar(30),
    CollatrlVal money, FixedPmtAmt money, DisbPct float, IntRate decimal(9,6), AccruedIntAmt money,
    PrinPdtoDate money, IntPdToDate money, ObjAmount money, DirectAmt money, ArrearsAmt money, LimitAmt money,
    HoldAmt money, SurrenderDate datetime, MonthstoCvt int, Intrvnr varchar(10), Status char(1),
    LastPdDate datetime, StartPmtDate datetime, ChgPmtDate datetime, ChgPmtCode char(1), casestatus char(1),
    DispCode char(1), DebtAmt money, SplitCdSv char(1), ClPhysUpdtDate datetime, ClLastUpdateBy varchar(20),
    ClLastUpdate datetime, NoFee char(1), InitialPmtAmt money, AdeqProtCode char(1), AdeqProtPmtAmt money,
    AdeqProtPmtSeq char(2), ClmType char(1), ArrearsIntRecalcFlag char(1), StartIntDate datetime);

CREATE TABLE Creditors (CreditorNum varchar(10), Name varchar(60), FundstoClerk char(1));

CREATE TABLE CreditorPetitionNames (CredPetnCaseid varchar(12), CredPetnClaimNumber char(3), CredPetnName varchar(60));

CREATE TABLE RcptsHist (
    RcptHistCaseKey varchar(12), RcptHistAmt money, RcptHistTranDate datetime, RcptHistFeeTakenAmt money,
    RcptHistSrcType char(2));

CREATE TABLE TranInput (
    TWCaseNum varchar(12), TWClaimNum varchar(5), TWPrincipalAmt money, TWInterestAmt money, TWTruFee money,
    TWDate datetime, TWTypeFunds char(2), TWHoldFunds char(1));

CREATE TABLE DisburseRun (DisbRunDate datetime, DisbRunSwitches varchar(200), DisbRunProgramVersion varchar(25));

CREATE TABLE DisburseRunProgress (
    RunAsofDate varchar(10), RunDateTime varchar(20), Switches varchar(200), UserId varchar(40),
    CurrentDateTime varchar(20), Program varchar(40), RunStatus varchar(60));

CREATE TABLE CurrDisburse (
    DCredNumb varchar(10), DCaseNum varchar(12), DClmNum char(4), DDisbPrinAmt money, DDisbIntAmt money,
    DObjRfd char(1), DClass char(1), DModify char(1), DUnCfmd char(1), DArrears money, DAccruInt money,
    DRlsdFunds money, DFeeAmount money, DcaseStatus char(1), DPmtSeq char(2), DFee char(1), DCurrMthPaid varchar(4),
    DTranType char(1), DunsecuredPaidTR money, DunsecuredPaidIntTR money, BasetoDisburseZero char(1),
    BaseExceeded char(1), FeeAfterClose money, TaxRfdDisburse char(1), DChapter char(2), DAdjustCode char(1));

CREATE TABLE disburseErrorList (Casenumber varchar(12), Errors varchar(240));

CREATE TABLE DisbXFeeWork (
    Casenumber varchar(12), Amt money, FeeAmt money, FeeCode char(1), Category char(1), TranType char(1),
    BaseExceeded char(1), BasetoDisburseZero char(1), FeeAfterClose money);

-- Single-case runs without fee on receipts read the shared fee work table, empty.
SELECT * INTO TWTemp.DisbXFeeWork FROM DisbXFeeWork WHERE 1 <> 1;
