-- A small sample trustee: its control rows, creditors and one confirmed case, 13-00001, with
-- 1,000.00 on hand, a priority claim and two unsecured claims.
INSERT INTO ControlRecord (ControlKey, Chapter, CaseDashPos, BackOutCodes, TrusteeRate, TrusteeMtgRate,
    TrusteeCalcMthd, TrusteeFeeOnReceipts, TrusteeRptTitle, DivisionName, TrusteeID, TrusteeCredtrNum, CurrentMo,
    CurrentYr, MinimumClmPmtAmt, MinAmttoDisburse, RetainMinAmtinCase, NumDaysBackOutCash, BackOutAfterDay,
    UsingSQL2005, Putless1DollartoTrustee, UseCloseStatus, UseOkay2Pay, PayNegativeBalanceCases, PreConfPayAdmLgl,
    PerMoPMtonClosed, UseNegativeArrears, AddCurrentInttoBal, AddCurrentConttoBal, RecalcArrearsandInterest,
    ClrObjAmtonNoPay, RlsObjatClose, InterestUseStartDay, ArrearsDefault, InterestDefault, AllowProrateSecured,
    AllowProrateMortgage, HoldPmtsLessThanMin, PayAllSecFirst, FwdProrateOver, FwdProrateAllow, ShowBaseAmtFld,
    PayTrusteeOnClosed, RetainMinatClose, PayOffCloseSec, ProrateEven, AttyFwdProrate, UseDStartPmtDate,
    FwdProrateMortgage, MaxtoUnsecured, ContinuingHoldAfterAmttoPay, FeeonRefunds, HoldOnNoClmFiledDate,
    ModUseDates, NoAddDebtrRfds, TaxRefundPay, DelqUseAllRcpts)
VALUES ('01', '13', '3', '', 0.10, 0.10, '1', 0, 'Chapter 13 Standing Trustee', 'Central Division', 'T01',
    'TRUSTEE', '03', '2024', 1.00, 0, 0, 0, 0, 1, 'N', 'N', 'N', 'N', 'N', 'Y', 'N', 'N', 'N', 'N', 'N', 'N',
    'N', 'C', 'C', 'Y', 'Y', 'N', 'N', 'N', 'N', 'N', 'Y', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N',
    'N', 'N', 'B', 'Y');

INSERT INTO DisburseControl (PayFixedPmtFirst, HoldForwardPayment, PayInterestonPreconf, AdjForMintoUnsec,
    PostConfAdeqProtSeq, InterestStartAdjustment, IncludePInSecuredTotal, PaySecuredAfterBase,
    HoldLowBalancePayments, APMintoDisburse, DebtorMintoDisburse)
VALUES ('N', 'N', 'N', 'N', '03', 0, 'N', 'N', 'N', 0, 0);

INSERT INTO CheckHeader (CheckTypeCode, PrintNumMonthsonC) VALUES ('13C', '0');

INSERT INTO codeslist (CodesKey, CodesDescrp, CodesAction, AdditionalCodes) VALUES
    ('CLOSD', 'Dismissed', 'D', ' '), ('CLOSC', 'Converted', 'C', ' '), ('CLOSP', 'Paid in full', 'P', ' '),
    ('CASH01', 'Debtor payment', ' ', ' ');

INSERT INTO Creditors (CreditorNum, Name, FundstoClerk) VALUES
    ('TRUSTEE', 'Chapter 13 Trustee', ' '), ('IRS', 'Internal Revenue Service', ' '),
    ('BANK1', 'First Bank', ' '), ('CARD1', 'Card Services', ' ');

INSERT INTO Casemaster (CaseNumber, DebtorName, Status, ClosingStatus, PendingStatus, ConfirmCode, HoldStatus,
    Category, Okay2Pay, PmtFreq, Term, ConfirmDate, FirstMtgDate, BarDate, GovtBarDate, FiledDate, PlanFiledDate,
    lastdisbdate, FundsAvail, FundsAvailUnsecured, TotalObjectn, BaseAmt, AddtlAmtToPay, RetainCaseMinAmt,
    PmtAmtTotal, PayPct, TotalRcpts, TotalDuetoDate, TotalDisbursed, TotalDebt, TotalIntPd, TotalPrinPd,
    TotalPdDirect, TotalNoFeeAmt, TotalCurrentInt, TotalBalDue, TotalBalDueTRS, CurrRcpts, TotalUnsecuredBal,
    TotalUnsecPaid, TotalRefundAmt, TotalSecuredBalance, TotalPriorAccruedInt, mintopayunsec)
VALUES ('13-00001', 'Jane Doe', 'A', ' ', ' ', 'C', 'N', 'P', 'Y', 'M', 60, '01/15/2024', '11/20/2023',
    '01/10/2024', '01/10/2024', '10/16/2023', '10/16/2023', '02/15/2024', 1000, 0, 0, 0, 0, 0, 500, 100, 2500,
    2500, 1500, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0);

INSERT INTO Claims (CaseId, ClaimNumber, SplitCode, ClassCd, ClassModfy, PmtSeq, AmtToPay, DateFiled, Creditor,
    HoldCode, FixedPmtAmt, DisbPct, IntRate, AccruedIntAmt, PrinPdtoDate, IntPdToDate, ObjAmount, DirectAmt,
    ArrearsAmt, InitialPmtAmt, AdeqProtCode, AdeqProtPmtAmt, DispCode, NoFee, ClmType)
VALUES
    ('13-00001', 'TRS', '0', 'T', ' ', '00', 0, '10/16/2023', 'TRUSTEE', ' ', 0, 0, 0, 0, 150, 0, 0, 0, 0, 0, ' ', 0, ' ', ' ', ' '),
    ('13-00001', '001', '0', 'P', ' ', '15', 300, '11/01/2023', 'IRS', ' ', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, ' ', 0, ' ', ' ', ' '),
    ('13-00001', '002', '0', 'U', ' ', '20', 3000, '11/02/2023', 'BANK1', ' ', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, ' ', 0, ' ', ' ', ' '),
    ('13-00001', '003', '0', 'U', ' ', '20', 1500, '11/03/2023', 'CARD1', ' ', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, ' ', 0, ' ', ' ', ' ');

INSERT INTO RcptsHist (RcptHistCaseKey, RcptHistAmt, RcptHistTranDate, RcptHistFeeTakenAmt, RcptHistSrcType)
VALUES ('13-00001', 500, '02/20/2024', 0, '01'), ('13-00001', 500, '03/05/2024', 0, '01');
