/*
 * Records trial disbursements for one case and settles the trustee fee. WriteDisb works out the
 * fee on one claim payment, applies holds and limits, and then either inserts a row or adds to a
 * matching row in CurrDisburse (at month end) or in the per-user CurrDisburseWk table under
 * fTempSchema. The engine fields shared between the two methods are the index fixw into the fa*
 * claim arrays and the running case totals: fcTotFeePd, fcCurrTotPd, fcAmtRemng, fcTotObjHeldOut,
 * fcTotalCurrentRefunds and the fee reserves. EndFeeCalc reads the totals that the WriteDisb calls
 * have built up. It reconciles the fee against them, corrects stored fee amounts, writes the TRS0
 * fee row through WriteDisb and clears the case state.
 */
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Support;

namespace MiroZo.Server.TrialDisbursement.Engine;

/// <summary>
/// Trustee trial disbursement engine (main fee-calc + WriteDisb methods).
/// </summary>
public sealed partial class TrialDisburseEngine : IDisposable
{
    /// <summary>
    /// Doubles each single quote so the value can sit inside a '...' SQL string literal. A null
    /// value becomes an empty literal.
    /// </summary>
    private static string QuoteSqlText(string value)
    {
        return (value ?? "").Replace("'", "''");
    }

    /// <summary>
    /// Doubles each closing bracket so the value can sit inside a [...] identifier. It is used for
    /// the user id in the work table name.
    /// </summary>
    private static string QuoteSqlName(string value)
    {
        return (value ?? "").Replace("]", "]]");
    }

    /// <summary>
    /// The row key is case number, claim number, objection/refund flag and fee flag. If a row with
    /// that key already exists, the new amounts are added to it, so several calls for one claim
    /// merge into one row. The caller must set fixw to the claim's slot before the call, because
    /// every fa* array is read and written at that index.
    /// </summary>
    private void WriteDisb(
            string credNum,
            string caseWork,
            string clmNum,
            decimal currDisbAmt,
            decimal currIntAmt,
            string objrfdflag,
            decimal Arrears,
            decimal AccruedInt,
            string FeeFlag,
            string TranType,
            decimal TotalFeeAfter)
    {

        // sql builds the INSERT, sqlSelect the lookup and sqlUpdate both UPDATE statements. The
        // hold UPDATE clears sqlUpdate before it can be reused.
        SqlList sql      = new SqlList();
        SqlList sqlSelect = new SqlList();
        SqlList sqlUpdate = new SqlList();

        AdoRecordset fRstCurrDisbK;

        string fsCredNum;
        string fsPmtSeq;
        string fsClass;
        string fsModify;
        string fsNewFee           = "N";
        string fsTranType;
        string fsCurrPmtNum;

        decimal fcRlsdFunds;
        decimal fcFee;
        decimal fcAmount;

        // Arrears start from the argument. On the update path they are replaced by the stored
        // DArrears value.
        decimal fcArrears     = Arrears;
        decimal fcAccruedInt  = AccruedInt;

        fsNewFee   = FeeFlag;
        fsTranType = TranType;

        // Only write when there is something to disburse
        if (currDisbAmt > 0.0m ||
            currIntAmt > 0.0m ||
            fcArrears != 0.0m ||
            fbArrears ||
            fcAccruedInt > 0.0m ||
            faOrigRlsdAmt[fixw] > decimal.Zero ||
            FeeFlag == "X")
        {
            // A fee flag of "X" only forces a row to be written when every amount is zero. After
            // that it is stored as "N".
            if (FeeFlag == "X")
            {
                FeeFlag    = "N";
                fsNewFee   = FeeFlag;
            }

            fsCredNum = credNum;
            fsCredNum = Pas.Copy(fsCredNum, 1, 10);
            fsClass   = faClmClass[fixw];
            fsModify  = faClmModfy[fixw];
            fsClmNoFee = faClmNoFee[fixw];
            fsPmtSeq  = faClmPmtSeq[fixw];
            fsCurrPmtNum = faClmCurrPmtNum[fixw];

            // Hold low balance payments
            if (fgSHoldLowBalancePayments != "N" &&
                fcCurrIntAmt == decimal.Zero &&
                faClmIntPdToDate[fixw] > decimal.Zero &&
                faClmBalance[fixw] < fcMinPmtAmt &&
                faClmBalance[fixw] > 0.00m &&
                !fbClosing &&
                faClmDispCd[fixw] == "")
            {
                // The payment is held with flag "S", and any rows of this claim that are not yet
                // flagged are marked "S" as well. The test reads the field fcCurrIntAmt, not the
                // currIntAmt argument, and it applies only when the balance is above zero but
                // below fcMinPmtAmt.
                objrfdflag = "S";

                AddToErrorList(
                    "W Payment(s) that result in balance < Minimum Amount are held " +
                    fsCasekey + " Clm# " + faClmNumber[fixw]);

                // fOptions.MthEnd chooses the real CurrDisburse table. Otherwise the work table of
                // this user is used. Every statement in this method and in EndFeeCalc makes the
                // same choice.
                if (fOptions.MthEnd)
                {
                    sqlUpdate.Add("UPDATE CurrDisburse ");
                }
                else
                {
                    sqlUpdate.Add("UPDATE " + fTempSchema + "[CurrDisburseWk" + QuoteSqlName(fOptions.UserID) + "] ");
                }

                sqlUpdate.Add("SET dobjrfd = '" + QuoteSqlText(objrfdflag) + "'");
                sqlUpdate.Add("WHERE DCaseNum = '" + QuoteSqlText(caseWork) + "'");
                sqlUpdate.Add("AND DClmNum = '" + QuoteSqlText(clmNum) + "' AND dobjrfd = ''");
                fSelectConnection.Execute(sqlUpdate.Text);
                sqlUpdate.Clear();
            }

            // A claim with no fee gets "X" in DModify, and it also skips the fee calculation
            // below.
            if (fsClmNoFee == "Y")
            {
                fsModify = "X";
            }

            // ---- Released funds calculation ----
            fcRlsdFunds   = faOrigRlsdAmt[fixw];
            fcClmFixedPmt = faClmFixedPmt[fixw];
            fcAmount = currDisbAmt + currIntAmt;
            fcFee = 0.0m;
            // The divisor turns a net payment into the fee on its gross amount. For example, with
            // frTruDivRate 0.9 the divisor is 1/0.9 - 1 ≈ 0.1111, so a payment of 90.00 carries a
            // fee of 10.00, which is 10% of a gross of 100.
            double divisor = (1d / frTruDivRate) - 1d;  // 1/ frTruDivRate - 1

            // TRS0 is the fee row that EndFeeCalc writes. Taking this branch skips the fee
            // calculation, so no fee is charged on the fee itself.
            if (clmNum == "TRS0")
            {
                fsClass   = "T";
                fsPmtSeq  = "00";
            }
            else if (fsClass == "R" && fgSFeeonRefunds != "Y" && fgSFeeonRefunds != "C" || fsClmNoFee == "Y")
            {
                // Refunds (class "R") carry no fee unless fgSFeeonRefunds is "Y" or "C", and
                // neither do claims marked no-fee. A "J" fee flag is kept as it is, and every
                // other flag becomes "N".
                if (fsNewFee != "J")
                    fsNewFee = "N";
            }
            else if (fsNewFee != "N")
            {
                // Calculation method "3" applies frTruWkRate directly to the amount. Other methods
                // use the gross-up divisor. Either fee is capped at what remains in
                // fcRsrvforFeeWk, and the reserve is then reduced by the fee taken.
                if (fTruFeeCalc == "3")
                    fcFee = MiscFunctions.Decimal2(Pas.ToCurrency((double)fcAmount * frTruWkRate));
                else
                    fcFee = MiscFunctions.Decimal2(Pas.ToCurrency((double)fcAmount * divisor));

                if (fcRsrvforFeeWk < fcFee)
                    fcFee = fcRsrvforFeeWk;

                fcRsrvforFeeWk = fcRsrvforFeeWk - fcFee;
            }

            // ---- Limit the fee to the funds available ----
            if (fcCurrTotPd > fcBeginFunds && fcBeginFunds > decimal.Zero)
            {
                // If the case total already exceeds the opening funds, the fee gives up the
                // overshoot. For example, with a disbursement of 95, a fee of 10 and 100
                // available, the overshoot is 5 and the fee becomes 5. The fee never drops below
                // zero.
                fcAmount = currDisbAmt + currIntAmt + fcFee - fcOrigCaseFundAvail;
                if (fcAmount > decimal.Zero)
                    fcFee = fcFee - fcAmount;
                if (fcFee < decimal.Zero)
                    fcFee = 0.0m;
            }

            // ---- Held payments carry their fee in the disbursement amount ----
            if (objrfdflag == "O" || objrfdflag == "S" || objrfdflag == "C")
            {
                // For held payments (O, S, C), the part of disbursement plus fee above the
                // released amount is cut from the fee and returned to the working reserve. The
                // remaining fee is then added into the held principal and taken from fcRsrvforFee,
                // and fcFee is set to zero, so a held row stores no DFeeAmount.
                if (faOrigRlsdAmt[fixw] > decimal.Zero &&
                    currDisbAmt + currIntAmt + fcFee > faOrigRlsdAmt[fixw])
                {
                    fcAmount = currDisbAmt + currIntAmt + fcFee - faOrigRlsdAmt[fixw];
                    fcFee = fcFee - fcAmount;
                    if (fcFee < decimal.Zero)
                        fcFee = 0.0m;
                    fcRsrvforFeeWk = fcRsrvforFeeWk + fcAmount;
                }

                currDisbAmt = currDisbAmt + fcFee;
                fcRsrvforFee = fcRsrvforFee - fcFee;
                if (fcRsrvforFee < decimal.Zero)
                {
                    fcFee = fcFee + fcRsrvforFee;
                    fcRsrvforFee = 0.0m;
                }
                fcFee = 0.0m;
            }

            // For an unflagged payment when fgbFundsAvailZero is set, the fee is trimmed so that
            // principal, interest and fee do not exceed the released funds. For example, released
            // 100 with a payment of 95 and a fee of 8 trims the fee to 5.
            if (objrfdflag == "" && fgbFundsAvailZero && fcRlsdFunds > decimal.Zero &&
                currDisbAmt + currIntAmt + fcFee > fcRlsdFunds)
            {
                fcAmount = currDisbAmt + currIntAmt + fcFee - fcRlsdFunds;
                fcFee = fcFee - fcAmount;
                if (fcFee < decimal.Zero)
                    fcFee = 0.0m;
            }

            // This running fee total is what EndFeeCalc compares with the case fee and the
            // reserve.
            fcTotFeePd = fcTotFeePd + fcFee;

            // ---- Reset objrfdflag if not valid ----
            if (objrfdflag != "O" && objrfdflag != "S" && objrfdflag != "C" && objrfdflag != "P")
                objrfdflag = "";

            // By this point any flag other than O, S, C or P, such as the " " that EndFeeCalc
            // passes, has been turned into "". Held amounts on claims that are not refunds are
            // added to fcTotObjHeldOut, which is part of EndFeeCalc's funds-left sum.
            if (objrfdflag != "" && fsClass != "R")
                fcTotObjHeldOut = fcTotObjHeldOut + currDisbAmt + currIntAmt;

            // Negative arrears are stored only when fgSUseNegativeArrears is "Y".
            if (fcArrears < decimal.Zero && fgSUseNegativeArrears != "Y")
                fcArrears = 0.0m;

            // The claim's original released amount is used up here, so a later call for the same
            // slot finds none left. For a case on hold ("H" or "Y"), the released funds recorded
            // equal this disbursement.
            faOrigRlsdAmt[fixw] = 0.0m;
            if (fsCaseHoldStatus == "H" || fsCaseHoldStatus == "Y")
                fcRlsdFunds = currDisbAmt;

            // ---- Claim number manipulation ----
            if (fgbQExists)
            {
                if (Pas.Copy(clmNum, 4, 1) == "9")      clmNum = Pas.Copy(clmNum, 1, 3) + "0";
                else if (Pas.Copy(clmNum, 4, 1) == "A")  clmNum = Pas.Copy(clmNum, 1, 3) + "1";
                else if (Pas.Copy(clmNum, 4, 1) == "B")  clmNum = Pas.Copy(clmNum, 1, 3) + "2";
                else if (Pas.Copy(clmNum, 4, 1) == "C")  clmNum = Pas.Copy(clmNum, 1, 3) + "3";
                else if (Pas.Copy(clmNum, 4, 1) == "D")  clmNum = Pas.Copy(clmNum, 1, 3) + "4";
                else if (Pas.Copy(clmNum, 4, 1) == "E")  clmNum = Pas.Copy(clmNum, 1, 3) + "5";
                else if (Pas.Copy(clmNum, 4, 1) == "F")  clmNum = Pas.Copy(clmNum, 1, 3) + "6";
                else if (Pas.Copy(clmNum, 4, 1) == "G")  clmNum = Pas.Copy(clmNum, 1, 3) + "7";
                else if (Pas.Copy(clmNum, 4, 1) == "H")  clmNum = Pas.Copy(clmNum, 1, 3) + "8";
                else if (Pas.Copy(clmNum, 4, 1) == "I")  clmNum = Pas.Copy(clmNum, 1, 3) + "9";
            }

            // ---- Look up existing disbursement ----
            if (fOptions.MthEnd)
            {
                // The lookup uses the same four-part key as the UPDATE further on. A row found
                // under another flag or fee value does not match, and a new row is inserted
                // instead.
                sqlSelect.Add("SELECT * From CurrDisburse  ");
            }
            else
            {
                sqlSelect.Add("SELECT * From " + fTempSchema + "[CurrDisburseWk" + QuoteSqlName(fOptions.UserID) + "]");
            }

            sqlSelect.Add("WHERE DCaseNum = '" + QuoteSqlText(caseWork) + "'");
            sqlSelect.Add("AND DClmNum = '" + QuoteSqlText(clmNum) + "' AND dobjrfd = '" + QuoteSqlText(objrfdflag) + "'");
            sqlSelect.Add("AND DFee = '" + QuoteSqlText(fsNewFee) + "'");

            fRstCurrDisbK = fSelectConnection.Execute(sqlSelect.Text);

            // Eof means no row has this key, so a new row is inserted. The recordset is closed
            // before the INSERT runs on the same connection.
            if (fRstCurrDisbK.Eof)
            {
                fRstCurrDisbK.Close();
                // INSERT new disbursement
                if (fsClass == "R")
                    fcTotalCurrentRefunds = fcTotalCurrentRefunds + currDisbAmt;

                if (fOptions.MthEnd)
                    sql.Add("INSERT INTO CurrDisburse  ");
                else
                    sql.Add("INSERT INTO " + fTempSchema + "[CurrDisburseWk" + QuoteSqlName(fOptions.UserID) + "]");

                // The column list and the value lines that follow must stay in the same order,
                // since the VALUES clause is built field by field.
                sql.Add("(DCredNumb, DCaseNum,");
                sql.Add("DClmNum, DDisbPrinAmt, DDisbIntAmt, DObjRfd,DClass,");
                sql.Add("DModify,DUnCfmd,");
                sql.Add("DArrears,DAccruInt,DRlsdFunds,");
                sql.Add("DFeeAmount,DcaseStatus,DPmtSeq,DFee,DCurrMthPaid,DTranType,");
                sql.Add("DunsecuredPaidTR,DunsecuredPaidIntTR,BasetoDisburseZero,BaseExceeded, FeeAfterClose,TaxRfdDisburse)");
                sql.Add("VALUES ('" + QuoteSqlText(fsCredNum) + "', '" + QuoteSqlText(caseWork) + "',");
                sql.Add("'" + QuoteSqlText(clmNum) + "', ");
                sql.Add("CONVERT(money, '" + Pas.CurrToStr(currDisbAmt) + "'),");
                sql.Add("CONVERT(money, '" + Pas.CurrToStr(currIntAmt) + "'),");
                sql.Add("'" + QuoteSqlText(objrfdflag) + "',");

                // An empty or blank class or modify code is stored as a single space.
                if (Pas.Trim(fsClass) == "")
                    sql.Add("' ',");
                else
                    sql.Add("'" + QuoteSqlText(fsClass) + "',");

                if (Pas.Trim(fsModify) == "")
                    sql.Add("' ',");
                else
                    sql.Add("'" + QuoteSqlText(fsModify) + "',");

                sql.Add("'" + QuoteSqlText(fConfirmCode) + "',");
                sql.Add("CONVERT(money, '" + Pas.CurrToStr(fcArrears) + "'),");
                sql.Add("CONVERT(money, '" + Pas.CurrToStr(fcAccruedInt) + "'),");
                sql.Add("CONVERT(money, '" + Pas.CurrToStr(fcRlsdFunds) + "'),");
                sql.Add("CONVERT(money, '" + Pas.CurrToStr(fcFee) + "'),");
                sql.Add("'" + QuoteSqlText(fsPendingStatus) + "',");
                sql.Add("'" + QuoteSqlText(fsPmtSeq) + "',");
                sql.Add("'" + QuoteSqlText(fsNewFee) + "',");
                sql.Add("'" + QuoteSqlText(fsCurrPmtNum) + "',");
                sql.Add("'" + QuoteSqlText(fsTranType) + "',");

                // The unsecured tax-refund columns receive this payment only on a tax-refund rerun
                // for class "U" claims. In every other case they start at zero, and the update
                // path adds to them later.
                if (fgbTaxRefundUnsecuredRerun && fsClass == "U")
                {
                    sql.Add("CONVERT(money, '" + Pas.CurrToStr(currDisbAmt) + "'),");
                    sql.Add("CONVERT(money, '" + Pas.CurrToStr(currIntAmt) + "'),");
                }
                else
                {
                    sql.Add("CONVERT(money, '" + Pas.CurrToStr(0.0m) + "'),");
                    sql.Add("CONVERT(money, '" + Pas.CurrToStr(0.0m) + "'),");
                }

                // BasetoDisburseZero is "1" only when fcBaseToDisburse is zero. BaseExceeded is
                // always written as "0".
                if (fcBaseToDisburse == decimal.Zero)
                    sql.Add("'1',");
                else
                    sql.Add("'0',");

                sql.Add("'0',");
                sql.Add("CONVERT(money, '" + Pas.CurrToStr(TotalFeeAfter) + "'),");

                if (fgbTaxRefundUnsecuredRerun)
                    sql.Add("'P')");
                else
                    sql.Add("' ')");

                fSelectConnection.Execute(sql.Text);

                // Reduce fcTotRlsdAmt
                if (fcRlsdFunds >= currDisbAmt + currIntAmt)
                    fcTotRlsdAmt = fcTotRlsdAmt - fcRlsdFunds;
                else if (fcRlsdFunds > decimal.Zero && fcRlsdFunds < currDisbAmt + currIntAmt)
                    fcTotRlsdAmt = fcTotRlsdAmt - (currDisbAmt + currIntAmt);

                // Just before this, the released pool fcTotRlsdAmt is reduced. It loses the whole
                // released amount when that amount covers the payment, and the payment amount when
                // the release is only partial. For example, released 50 against a payment of 40
                // takes 50, while released 30 against a payment of 40 takes 40. The pool is then
                // kept from going below zero.
                if (fcTotRlsdAmt < decimal.Zero)
                    fcTotRlsdAmt = 0.0m;

                // The claim slot keeps only the interest from this call, not the row total.
                faClmCurrIntPaid[fixw] = currIntAmt;
            }
            else
            {
                // UPDATE existing disbursement
                decimal currRlsdFunds = 0m;
                decimal uPaidTR = 0m, uPaidIntTR = 0m, feeAmt = 0m;

                // Stored amounts are read before the recordset is closed. Released funds and fees
                // are added to, while DArrears replaces the arrears passed in.
                fcCurrDisbAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(fRstCurrDisbK, "DDisbPrinAmt", false));
                fcCurrIntAmt  = MiscFunctions.Decimal2(DbValue.GetCurrency(fRstCurrDisbK, "DDisbIntAmt", false));
                currRlsdFunds = MiscFunctions.Decimal2(DbValue.GetCurrency(fRstCurrDisbK, "DRlsdFunds", false));
                uPaidTR       = MiscFunctions.Decimal2(DbValue.GetCurrency(fRstCurrDisbK, "DunsecuredPaidTR", false));
                uPaidIntTR    = MiscFunctions.Decimal2(DbValue.GetCurrency(fRstCurrDisbK, "DunsecuredPaidIntTR", false));
                currRlsdFunds = currRlsdFunds + fcRlsdFunds;
                feeAmt        = MiscFunctions.Decimal2(DbValue.GetCurrency(fRstCurrDisbK, "DFeeAmount", false));
                fcArrears     = MiscFunctions.Decimal2(DbValue.GetCurrency(fRstCurrDisbK, "DArrears", false));
                fRstCurrDisbK.Close();

                // Arrears are reduced by this payment unless it is held with "O" or "S".
                if (objrfdflag != "O" && objrfdflag != "S" && fcArrears > decimal.Zero)
                    fcArrears = fcArrears - currDisbAmt - currIntAmt;

                // Negative arrears are kept only when fgSUseNegativeArrears is "Y", the original
                // fixed payment is above zero, and fbPaySecuredFirstArrearsClear is not set. Every
                // other negative value becomes zero.
                if (fcArrears < decimal.Zero && fgSUseNegativeArrears == "Y" && faClmOrgFixedPmt[fixw] == decimal.Zero)
                {
                    fcArrears = 0.0m;
                }
                else if (fcArrears < decimal.Zero)
                {
                    if (fgSUseNegativeArrears != "Y" || faClmOrgFixedPmt[fixw] == decimal.Zero)
                    {
                        fcArrears = 0.0m;
                    }
                    else if (fbPaySecuredFirstArrearsClear && faClmOrgFixedPmt[fixw] > decimal.Zero)
                    {
                        fcArrears = 0.0m;
                    }
                }

                if (fgbTaxRefundUnsecuredRerun)
                {
                    uPaidTR    = uPaidTR + currDisbAmt;
                    uPaidIntTR = uPaidIntTR + currIntAmt;
                }

                fcCurrDisbAmt = fcCurrDisbAmt + currDisbAmt;
                fcCurrIntAmt = fcCurrIntAmt + currIntAmt;

                feeAmt = feeAmt + fcFee;

                // Reduce fcTotRlsdAmt
                if (fcRlsdFunds >= currDisbAmt + currIntAmt)
                    fcTotRlsdAmt = fcTotRlsdAmt - fcRlsdFunds;
                else if (fcRlsdFunds > decimal.Zero && fcRlsdFunds < currDisbAmt + currIntAmt)
                    fcTotRlsdAmt = fcTotRlsdAmt - (currDisbAmt + currIntAmt);

                // A merged total below fcMinPmtAmt for a claim that is not fully paid sets
                // fswObjFlag to "S". The row written below does not use that field.
                if (fcCurrDisbAmt + fcCurrIntAmt < fcMinPmtAmt &&
                    fcCurrDisbAmt < fcClmBalance &&
                    !fbClosing)
                {
                    fswObjFlag = "S";
                }

                // A merged principal above the original balance is cut back to that balance. For
                // example, a balance of 100 against a total of 120 leaves an excess of 20; with a
                // divisor of 0.1111 its fee of 2.22 is backed out of the fee totals and the stored
                // fee and returned to the working reserve. The 20 moves to fcAmtRemng and comes
                // off fcCurrTotPd.
                if (fcCurrDisbAmt > faClmOrgBalance[fixw] &&
                    faClmOrgBalance[fixw] > decimal.Zero &&
                    objrfdflag != "O" && objrfdflag != "S" && objrfdflag != "C" &&
                    !fgbRcptsAfter && faClmDispCd[fixw] != "Q")
                {
                    fcAmount = fcCurrDisbAmt - faClmOrgBalance[fixw];
                    if (fcAmount < decimal.Zero)
                        fcAmount = 0.0m;

                    fcFee = MiscFunctions.Decimal2(Pas.ToCurrency((double)fcAmount * divisor));

                    fcFeePdToDate = fcFeePdToDate - fcFee;
                    fcRsrvforFeeWk = fcRsrvforFeeWk + fcFee;
                    fcAccumFee = fcAccumFee - fcFee;
                    feeAmt = feeAmt - fcFee;
                    fcAmtRemng = fcAmtRemng + fcAmount;
                    fcCurrDisbAmt = fcCurrDisbAmt - fcAmount;
                    fcCurrTotPd = fcCurrTotPd - fcAmount;
                    if (fcCurrTotPd < decimal.Zero)
                        fcCurrTotPd = 0.0m;
                }

                // For fixed-payment claims that are not held, arrears cannot exceed the original
                // balance.
                if (faClmFixedPmt[fixw] > decimal.Zero &&
                    fcArrears > faClmOrgBalance[fixw] &&
                    objrfdflag != "O" && objrfdflag != "S" && objrfdflag != "C")
                {
                    fcArrears = faClmOrgBalance[fixw];
                }

                faClmCurrIntPaid[fixw] = currIntAmt;

                string tempObjrfd = objrfdflag;
                // On a tax-refund rerun, a total below the minimum disbursement is flagged "P".
                // The update still matches the row by the flag it was found under.
                if (fgbTaxRefundUnsecuredRerun && fcCurrDisbAmt < fcMinDisburse &&
                    objrfdflag != "O" && objrfdflag != "S")
                {
                    objrfdflag = "P";
                }

                if (fOptions.MthEnd)
                {
                    sqlUpdate.Add("UPDATE CurrDisburse ");
                }
                else
                {
                    sqlUpdate.Add("UPDATE " + fTempSchema + "[CurrDisburseWk" + QuoteSqlName(fOptions.UserID) + "] ");
                }

                sqlUpdate.Add("SET DDisbPrinAmt = CONVERT(money, '" + Pas.CurrToStr(fcCurrDisbAmt) + "'),");
                sqlUpdate.Add("DDisbIntAmt = CONVERT(money, '" + Pas.CurrToStr(fcCurrIntAmt) + "'),");
                sqlUpdate.Add("DArrears = CONVERT(money, '" + Pas.CurrToStr(fcArrears) + "'),");
                sqlUpdate.Add("DAccruInt = CONVERT(money, '" + Pas.CurrToStr(fcAccruedInt) + "'),");
                sqlUpdate.Add("DRlsdFunds = CONVERT(money, '" + Pas.CurrToStr(currRlsdFunds) + "'),");

                // On a recalculation the stored tax-refund columns are left unchanged.
                if (!fRecalculate)
                {
                    sqlUpdate.Add("DunsecuredPaidTR = CONVERT(money, '" + Pas.CurrToStr(uPaidTR) + "'),");
                    sqlUpdate.Add("DunsecuredPaidIntTR = CONVERT(money, '" + Pas.CurrToStr(uPaidIntTR) + "'),");
                }

                sqlUpdate.Add("DObjRfd = '" + QuoteSqlText(objrfdflag) + "',");
                sqlUpdate.Add("DFeeAmount = CONVERT(money, '" + Pas.CurrToStr(feeAmt) + "')");
                sqlUpdate.Add("WHERE DCaseNum = '" + QuoteSqlText(caseWork) + "'");
                sqlUpdate.Add("AND DClmNum = '" + QuoteSqlText(clmNum) + "' AND dobjrfd = '" + QuoteSqlText(tempObjrfd) + "'");
                sqlUpdate.Add("AND DFee = '" + QuoteSqlText(fsNewFee) + "'");
                fSelectConnection.Execute(sqlUpdate.Text);
            }
        }

        // ---- Held-claims flags ----
        if (objrfdflag == "O" || objrfdflag == "S" || objrfdflag == "C")
        {
            // This runs whether or not a row was written. The held amount of the claim is
            // recorded, and fcCurrDisbAmt is then set back to this call's principal.
            faClmObjHeldAmt[fixw] = fcCurrDisbAmt + fcCurrIntAmt;
            fcCurrDisbAmt = currDisbAmt;
        }

        // The final arrears are passed on through fcClmArrearsAmt.
        fcClmArrearsAmt = fcArrears;
    }

    /// <summary>
    /// The fee is calculated here only when fiTrusteeFeeOnReceipts is zero. The case fee is
    /// reconciled with the per-claim fees already written, the fee reserve and the funds left over,
    /// and then saved as claim TRS0. The per-case totals and flags at the end are reset in every
    /// case.
    /// </summary>
    private void EndFeeCalc()
    {
        SqlList sql = new SqlList();
        if (fiTrusteeFeeOnReceipts == 0)
        {
            // The fee basis is the total paid, less refunds when fgSFeeonRefunds is "N", and never
            // below zero.
            decimal feeBasis = fcCurrTotPd;
            if (fgSFeeonRefunds == "N")
                feeBasis = fcCurrTotPd - fcTotalCurrentRefunds;
            if (feeBasis < decimal.Zero)
                feeBasis = 0.0m;

            // Fee calc
            if (fTruFeeCalc == "3")
            {
                // Method "3" applies frTruRate directly. Otherwise the basis is grossed up first.
                // For example, a basis of 900 with frTruDivRate 0.9 and frTruRate 0.1 gives a fee
                // of 100.
                fcCurrentFee = Pas.ToCurrency((double)feeBasis * frTruRate);
            }
            else
            {
                fcCurrentFee = Pas.ToCurrency((double)feeBasis / frTruDivRate * frTruRate);
            }
            fcCurrentFee = MiscFunctions.Decimal2(fcCurrentFee);

            if (fcRsrvforFee < decimal.Zero)
                fcRsrvforFee = 0.0m;

            // fundsLeft is what is left of the opening funds after principal, fees, remainders,
            // held objections and receipts-after are all counted. A positive value is unspent
            // money and a negative value means more was paid out than there was.
            decimal fundsLeft = fcBeginFunds -
                (fcCurrTotPd + fcTotFeePd + fcAmtRemng + fcTotObjHeldOut + fgcTotalRcptsAfter);

            // If less than ten cents of the opening funds is unspent, the remainder is folded into
            // the fee, and into the reserve if the fee is below it, and is then cleared.
            if (fundsLeft > 0.0m && fundsLeft < 0.10m)
            {
                fcCurrentFee = fcCurrentFee + fcAmtRemng;
                if (fcCurrentFee < fcRsrvforFee)
                    fcRsrvforFee = fcRsrvforFee + fcAmtRemng;
                fcAmtRemng = 0.0m;
            }

            // An overspend is pushed into the remainder as a negative amount.
            if (fundsLeft < 0.0m)
                fcAmtRemng = fcAmtRemng + fundsLeft;

            // A remainder just below zero (between -0.10 and 0) resets the fee to the per-claim
            // fees less that shortfall.
            if (fcAmtRemng < 0.0m &&
                fcAmtRemng > -0.10m)
            {
                fcCurrentFee = fcTotFeePd;
                fcCurrentFee = fcCurrentFee + fcAmtRemng;
                if (fcCurrentFee < fcRsrvforFee)
                    fcRsrvforFee = fcRsrvforFee + fcAmtRemng;
                fcAmtRemng = 0.0m;
            }

            // With no reserve and no positive remainder, no fee is charged.
            if (fcRsrvforFee <= decimal.Zero && fcAmtRemng <= 0.0m)
                fcCurrentFee = 0.0m;

            // If the fee exceeds the reserve or funds were overspent, fcTotFeePd is lowered to the
            // reserve. The difference is taken from the stored fee of the claim with the largest
            // disbursement that is not a refund. For example, fees of 12 against a reserve of 10
            // take 2 off a stored fee of 8, leaving 6.
            if (fcCurrentFee > fcRsrvforFee || fundsLeft < 0.0m)
            {
                if (fcRsrvforFee > decimal.Zero)
                {
                    decimal feeTemp = fcTotFeePd - fcRsrvforFee;
                    fcTotFeePd = fcTotFeePd - feeTemp;

                    // SQL Server's SET ROWCOUNT 1 limits both the lookup and the following UPDATE
                    // to one row, so only one of two rows with equal fees is changed. It is turned
                    // off again with rowcount 0.
                    fSelectConnection.Execute("set rowcount 1");

                    // Find claim with highest disbursement

                    AdoRecordset q;
                    if (fOptions.MthEnd)
                    {
                        sql.Add("select DCaseNum,Dclmnum,DFeeAmount from CurrDisburse  ");
                    }
                    else
                    {
                        sql.Add("select DCaseNum,Dclmnum,DFeeAmount from " + fTempSchema + "[CurrDisburseWk" + QuoteSqlName(fOptions.UserID) + "]");
                    }

                    sql.Add("where dcasenum = '" + QuoteSqlText(fsCaseWork) + "'");
                    sql.Add("AND dclass <> 'R' AND DfeeAmount > 0.00");
                    sql.Add("order by (DDisbPrinAmt + DDisbIntAmt)desc");
                    q = fSelectConnection.Execute(sql.Text);

                    string clmNum = DbValue.GetString(q, "Dclmnum", true, false);
                    decimal amount = DbValue.GetCurrency(q, "DFeeAmount", false);
                    // feeTemp now holds the new stored fee of that claim, which is its old fee
                    // less the excess.
                    feeTemp = amount - feeTemp;
                    q.Close();
                    sql.Clear();

                    if (fOptions.MthEnd)
                    {
                        sql.Add("UPDATE CurrDisburse  ");
                    }
                    else
                    {
                        sql.Add("UPDATE " + fTempSchema + "[CurrDisburseWk" + QuoteSqlName(fOptions.UserID) + "]");
                    }

                    sql.Add("SET DFeeAmount = convert(money,'" + Pas.CurrToStr(feeTemp) + "') where dcasenum = '" + QuoteSqlText(fsCaseWork) + "'");
                    sql.Add("AND Dclmnum = '" + QuoteSqlText(clmNum) + "'");
                    sql.Add("AND DFeeAmount = convert(money,'" + Pas.CurrToStr(amount) + "')");
                    fSelectConnection.Execute(sql.Text);
                    sql.Clear();

                    fSelectConnection.Execute("set rowcount 0");

                    fcCurrentFee = fcRsrvforFee;
                }
            }

            // A fee that falls short of the reserve by less than five cents is raised to the
            // reserve.
            if (fcCurrentFee < fcRsrvforFee &&
                fcRsrvforFee - fcCurrentFee < 0.05m)
            {
                fcCurrentFee = fcRsrvforFee;
            }

            // If the case fee is now below the per-claim fees, the difference is taken from the
            // largest row that has a fee, refunds included this time. The reduced stored fee is
            // kept from going below zero.
            if (fcCurrentFee < fcTotFeePd && fcTotFeePd > decimal.Zero)
            {
                decimal feeNeg = fcTotFeePd - fcCurrentFee;

                fSelectConnection.Execute("set rowcount 1");

                SqlList feeSql = new SqlList();

                AdoRecordset q;
                if (fOptions.MthEnd)
                {
                    feeSql.Add("select DCaseNum,Dclmnum,DFeeAmount from CurrDisburse  ");
                }
                else
                {
                    feeSql.Add("select DCaseNum,Dclmnum,DFeeAmount from " + fTempSchema + "[CurrDisburseWk" + QuoteSqlName(fOptions.UserID) + "]");
                }

                // The word claims after the table name acts as a table alias.
                feeSql.Add("claims where dcasenum = '" + QuoteSqlText(fsCaseWork) + "'");
                feeSql.Add("AND DfeeAmount > 0.00");
                feeSql.Add("order by (DDisbPrinAmt + DDisbIntAmt)desc");
                q = fSelectConnection.Execute(feeSql.Text);

                string clmNum = DbValue.GetString(q, "Dclmnum", true, false);
                decimal storedFee = DbValue.GetCurrency(q, "DFeeAmount", false);
                feeNeg = storedFee - feeNeg;
                if (feeNeg < decimal.Zero)
                    feeNeg = 0.0m;

                q.Close();
                feeSql.Clear();

                if (fOptions.MthEnd)
                {
                    feeSql.Add("UPDATE CurrDisburse  ");
                }
                else
                {
                    feeSql.Add("UPDATE " + fTempSchema + "[CurrDisburseWk" + QuoteSqlName(fOptions.UserID) + "]");
                }

                feeSql.Add("SET DFeeAmount = convert(money,'" + Pas.CurrToStr(feeNeg) + "') where dcasenum = '" + QuoteSqlText(fsCaseWork) + "'");
                feeSql.Add("AND Dclmnum = '" + QuoteSqlText(clmNum) + "'");
                feeSql.Add("AND DFeeAmount = convert(money,'" + Pas.CurrToStr(storedFee) + "')");
                fSelectConnection.Execute(feeSql.Text);
                feeSql.Clear();

                fSelectConnection.Execute("set rowcount 0");
            }

            // Funds left is worked out again after the corrections. Any surplus is moved into the
            // remainder. An overspend comes off the fee, and the remainder is restored to its
            // earlier value.
            fundsLeft = fcBeginFunds - (fcCurrTotPd + fcTotFeePd + fcAmtRemng + fcTotObjHeldOut + fgcTotalRcptsAfter);
            fcAmtRemng = fcAmtRemng + fundsLeft;

            if (fundsLeft < decimal.Zero)
            {
                fcCurrentFee = fcCurrentFee + fundsLeft;
                fcAmtRemng = fcAmtRemng - fundsLeft;
            }

            // A remainder of up to five cents goes into the fee instead of being left over.
            if (fcAmtRemng > 0.0m && fcAmtRemng <= 0.05m)
            {
                fcCurrentFee = fcTotFeePd + fcAmtRemng;
                fcAmtRemng = 0.0m;
            }

            fcCurrIntAmt = 0.0m;

            // The last slot of the claim arrays holds the trustee's own row, so the TRS0 write
            // uses that slot, with the trustee number and fee-to-date as its principal paid.
            fixw = faClmNumber.Length - 1;
            faCredNum[fixw] = fsTrusteeNum;

            fcFeePdToDate = fcFeePdToDate + fcCurrentFee;
            faClmPrinPaidToDate[fixw] = fcFeePdToDate;

            // The fee is written as principal on claim TRS0. The fee flag is "Y" when the fee is
            // positive and "N" otherwise, and the " " flag is cleared to "" inside WriteDisb. The
            // call still writes when the fee is zero only if some other WriteDisb condition holds.
            if (fcCurrentFee > decimal.Zero)
                WriteDisb(faCredNum[fixw], fsCaseWork, "TRS0", fcCurrentFee, fcCurrIntAmt,
                    " ", fcCurrIntAmt, 0.0m, "Y", fgSRcptsAfter, fgcTotalFeeAfter);
            else
                WriteDisb(faCredNum[fixw], fsCaseWork, "TRS0", fcCurrentFee, fcCurrIntAmt,
                    " ", fcCurrIntAmt, 0.0m, "N", fgSRcptsAfter, fgcTotalFeeAfter);
        }

        // Case totals and flags are cleared whether or not the fee was calculated.
        fcCurrIntAmt = 0.0m;
        fcCurrTotPd = 0.0m;
        fbCaseFirstPassMade = false;
        fbPayClm = false;
        fcAccumFee = 0.0m;
    }
}
