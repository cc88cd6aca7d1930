/*
 * Distributes the funds left for one range of claims (from filix up to the value of fix on entry)
 * by rewriting per-claim arrays such as balance, fixed payment, arrears, current payment and
 * released amount, then handing the results to MakePayments, Make1Payment and WriteDisb. It first
 * reads the secured fixed-payment total from the temporary claim table and seeds fixed payments
 * and arrears. It may then leave early on the payoff, no-proration, second-disbursement or
 * nothing-due routes. The main do/while walks the claims: released funds are applied, then
 * debtor-refund, initial-payment and percent-of-funds claims are paid, and the rest go through
 * either a fixed-payment and arrears pass with optional pay-forward, or a pro rata pass. Between
 * steps TotalPmts is called so the fcwTotl totals tested next are read after the arrays change,
 * and passes repeat while funds remain and fiNumPass stays below 80.
 */
using System;


using System.Data.Common;

using MiroZo.Server.TrialDisbursement.Support;
using MiroZo.Server.TrialDisbursement.Data;

namespace MiroZo.Server.TrialDisbursement.Engine
{
    public sealed partial class TrialDisburseEngine : IDisposable
    {
        /// <summary>
        /// All state is kept in instance fields. The incoming fix marks the end of the claim range
        /// and filix its start. fcAmtRemng holds the funds still to distribute and is read again
        /// after each payment call. Once fbDisburse is false, the passes that test it stop. The
        /// faClm arrays for the whole range must be loaded before the call, since every loop
        /// indexes them from filix up to fihix.
        /// </summary>
        private void PayClaims()
        {
            String lsCaseNum;
            String lsSqlStmt;
            String lsChargeFee = "";
            String lsFeeFlag;

            // Set when the fixed-payment route is chosen for a claim. Once true it keeps the pro
            // rata branch from running and fails the plain pro rata repeat test at the end of a
            // pass.
            Boolean lbReverseFee;
            Boolean lbPassOne;
            // Drives the outer do/while: it is cleared at the top of each pass and set again only
            // by the repeat decisions after the claim loop.
            Boolean lbRepeatClaim;
            // Set by a repeat decision so that the first claim of the next pass skips the
            // per-claim reset block; it is cleared right after that check.
            Boolean lbThisPassTsr;
            Boolean lbFixedPmtPass;
            Boolean lbProrateClaims;
            Boolean lbMaxAmtToPay;
            Boolean lbPayArrears;
            // False during the first pro rata pass and true on later ones within this call, so the
            // few-funds, claim-by-claim payout can only run on a repeat pass.
            Boolean lbClaimsPaidFirst;
            Boolean lbSkipCArrears;
            Boolean lbCClmPmt;
            Boolean lbOverBasePaid;

            int liPmtCnt;
            int liClmIdx = 0;
            int liNumPmts;

            // Receives the amount still needed to reach the unsecured minimum when the
            // max-to-unsecured cap applies.
            decimal lfwOverRideUnsecFixedPayment;
            decimal lcRvrsdFee;
            decimal lcWork;
            decimal lcAmtDue;
            // Holds funds set aside from fcAmtRemng under the max-to-unsecured cap; they are added
            // back to fcAmtRemng after each pro rata pass.
            decimal lcClmFee;
            decimal lcPmtRatio;
            decimal lcSvBalance;
            decimal lcWrkSecPmt;
            // Working copy of fcFwdIdx. It is copied at each claim reset, lowered by one after the
            // scheduled pass, and then used as the count of pay-forward rounds and in the repeat
            // test.
            decimal lcFwdIdx = 0m;
            decimal lcSecFixedPmts;
            decimal lcWrkPmt;
            decimal lcSaveArrears;

            // lfDist is one claim's paid-to-owed ratio during even proration; lfFwdIdx keeps the
            // highest such ratio.
            double lfDist;
            double lfFwdIdx;

            //Pay claims

            if (fsCaseHoldStatus == "H" || fsCaseHoldStatus == "S")
            {
                // A case with hold status H or S is processed only when there is held input to
                // release. With fcTotObjHeldIn at zero or below, the method returns before any
                // array or field is touched.
                if (fcTotObjHeldIn <= 0)
                    return;
            }
            
            
            // The incoming fix becomes fihix, the exclusive end of the range, and fix restarts at
            // filix. For filix 3 and fix 7, claims 3, 4, 5 and 6 are handled by every loop below.
            fihix = fix;
            fix = filix;

            // Starts false here; it is raised around single WriteDisb calls and arrears passes,
            // and cleared again at each claim reset and each repeat pass.
            fbArrears = false;

            //Total all payments due in claim & save to secured etc

            lsCaseNum = faClmPmtSeq[filix];

            // Reset for this range, then replaced by the SecFixedPmts sum read back from the
            // query.
            fcSecFixedPmts = 0m;

            // The select is assembled in three pieces: the sums and count, the table name built
            // from fTempSchema and fUserID, and a WHERE clause built up in lsSqlStmt.
            SqlList sqlList = new SqlList();
            sqlList.Clear();
            
            // Of the four columns selected, only SecFixedPmts and CaseCnt are read back after the
            // query runs.
            sqlList.Add("select SecBalance = sum(amttopay - prinpdtodate - directamt),SecHeldAmt = sum(objamount),SecFixedPmts = sum(FixedPmtAmt)");
            sqlList.Add(", CaseCnt = Count(Caseid) FROM " + fTempSchema + "[TrialClaim" + fUserID + "]");

            // Rows are limited to this case, to hold codes blank, S or O, and to payment sequences
            // below 90. Each single quote in the case number is doubled before it is placed inside
            // the quoted literal.
            lsSqlStmt = @"WHERE Caseid = '" + Convert.ToString(fCaseNo)?.Replace("'", "''") + "' AND HoldCode In (' ', 'S', 'O')";
            lsSqlStmt += " AND PmtSeq < '90'";
            // Classes S and A are always counted. P joins only when fIncludePInSecuredTotal is Y,
            // while L and C join unless their flags are N, so a blank flag includes L and C but
            // leaves out P.
            lsSqlStmt += @"AND ( Classcd = 'S' ";
            lsSqlStmt += " OR Classcd = 'A' ";

            if (fIncludePInSecuredTotal == "Y")
                lsSqlStmt += @"OR Classcd = 'P' ";

            if (fIncludeLInSecuredTotal != "N")
                lsSqlStmt += " OR Classcd = 'L' ";

            if (fIncludeCInSecuredTotal != "N")
                lsSqlStmt += @"OR Classcd = 'C' ";

            lsSqlStmt += ") ";

            // The sequence compared here is the payment sequence of the first claim in the range,
            // so only claims that share it contribute to the total.
            lsSqlStmt += " AND PmtSeq = '" + lsCaseNum?.Replace("'", "''") + "'";
            // Only claims with a positive amount to pay and a positive unpaid amount count, where
            // unpaid means amount to pay less principal paid and direct payments. Rows with a
            // saved split code are left out.
            lsSqlStmt += " AND (amttopay > 0) AND ((amttopay - prinpdtodate - directamt) > 0)";
            lsSqlStmt += " AND (Splitcdsv = ''   OR Splitcdsv is null) ";

            sqlList.Add(lsSqlStmt);

            // Both values are read by column name from the single aggregate row, and the recordset
            // is closed right after the two reads.
            AdoRecordset rs = fSelectConnection.Execute(sqlList.Text);

            fcSecFixedPmts = DbValue.GetCurrency(rs, "SecFixedPmts", false);
            fiCaseCount = DbValue.GetInteger(rs, "CaseCnt", false);
            rs.Close();

            // When secured fixed payments exist and funds remain on a first disbursement, each
            // claim with no fixed payment and no Z hold pays its whole balance as both fixed
            // payment and arrears. This applies only while frStartPmtDate is not after fToday.
            fixw = filix;
            if (fcSecFixedPmts > 0
                && fcAmtRemng > 0
                && fOptions.SecondDisb == false)
            {
                while (fixw < fihix)
                {
                    if (fcSecFixedPmts > 0
                        && faClmFixedPmt[fixw] == 0
                        && frStartPmtDate <= fToday
                        && faClmHoldObj[fixw] != "Z")
                    {
                        faClmFixedPmt[fixw] = faClmBalance[fixw];
                        faClmArrears[fixw] = faClmBalance[fixw];
                    }

                    // A fixed payment at or above the balance would pay the claim off, so arrears
                    // are set to the balance. A balance of 40 with a fixed payment of 100 gives
                    // arrears of 40.
                    if (faClmFixedPmt[fixw] > 0)
                    {
                        if (faClmBalance[fixw] <= faClmFixedPmt[fixw]
                            || faClmBalance[fixw] == faClmFixedPmt[fixw])
                            faClmArrears[fixw] = faClmBalance[fixw];
                    }

                    fixw++;
                }
            }

            // TotalPmts runs before the fcwTotl and fgc totals are tested, and it is called again
            // after each block that rewrites the claim arrays.
            TotalPmts();

            // A positive C arrears total marks that C claims exist and zero clears the flag. A
            // negative total leaves fbCClaimsExist as it was.
            if (fgcCArrtotalamount == 0)
            {
                fbCClaimsExist = false;
            }
            else if (fgcCArrtotalamount > 0)
            {
                fbCClaimsExist = true;
            }

            // Payoff route. It runs when the funds cover the total claim balance and accrued
            // interest is due, and either automatic early payoff of secured claims is on or there
            // are no fixed payments. Each eligible claim then takes its full balance as fixed
            // payment and arrears.
            if ((fcwTotlClmBal > 0 && fcAmtRemng >= fcwTotlClmBal && fcwTotlAccrInt > 0 &&
                    fgSPayOffSecEarlyAutomatic == "Y" &&
                  (fgbFixedPmtsExist == true || fgbGradClmPmtsExist == true || fcwTotlAccrInt > 0)) ||
                (fcwTotlClmBal > 0 && fcAmtRemng >= fcwTotlClmBal && fcwTotlAccrInt > 0 && !fgbFixedPmtsExist))
            {
                fixw = filix;

                while (fixw < fihix)
                {
                    // A class C claim takes part in the payoff only when fmIAllowCtoPayasSecured
                    // is 1.
                    if (faClmClass[fixw] != "C" 
                        || fmIAllowCtoPayasSecured == 1)
                    {
                        lcWork = 0m;

                        if (faClmSplitSvQ[fixw] == "")
                            lcWork = faClmBalance[fixw];
                        else
                            lcWork = faClmBalance[fixw];

                        // The balance is added to existing arrears and the sum is capped at the
                        // balance: arrears of 30 on a balance of 100 become 130, then 100.
                        faClmArrears[fixw] = faClmArrears[fixw] + lcWork;
                        faClmFixedPmt[fixw] = lcWork;

                        if (faClmArrears[fixw] > faClmBalance[fixw])
                            faClmArrears[fixw] = faClmBalance[fixw];
                    }

                    fixw++;
                }

                TotalPmts();

            }
            else if ((fcwTotlFixdPmts > (fcAmtRemng + fcTotRlsdAmt) &&
                      fbCClaimsExist == true &&
                      fsAllowProrateMtg != "Y" &&
                      fgcCArrtotalamount > 0 && !fbClosing) ||
                     (fcwTotlFixdPmts > (fcAmtRemng + fcTotRlsdAmt) &&
                      fsAllowProrateSec != "Y" &&
                      fOptions.SecondDisb == false && !fbClosing))
            {
                // Shortfall route where proration is forbidden. It runs when fixed payments exceed
                // remaining plus released funds on a case that is not closing, and either C claims
                // with arrears exist without mortgage proration, or secured proration is off on a
                // first disbursement. Each claim with arrears gets one WriteDisb call carrying its
                // arrears.
                fixw = filix;
                while (fixw < fihix)
                {
                    if (faClmArrears[fixw] != 0)
                    {
                        fcCurrDisbAmt = 0m;
                        fcCurrIntAmt = 0m;
                        fsClmOut = faClmNumber[fixw];
                        fcClmArrearsAmt = faClmArrears[fixw];
                        fcClmAccruedIntAmt = faClmAccruedIntAmt[fixw];
                        fsDisbType = faClmHoldObj[fixw];

                        // Only a positive released amount is passed as the disbursement. Otherwise
                        // the call carries zero along with the arrears and accrued interest.
                        if (faClmRlsdAmt[fixw] > 0)
                            fcCurrDisbAmt = faClmRlsdAmt[fixw];

                        WriteDisb(faCredNum[fixw],
                                  fsCaseWork,
                                  fsClmOut,
                                  fcCurrDisbAmt,
                                  fcCurrIntAmt,
                                  fsDisbType,
                                  fcClmArrearsAmt,
                                  fcClmAccruedIntAmt,
                                  "Y",
                                  fgSRcptsAfter,
                                  fgcTotalFeeAfter);
                    }

                    fixw++;
                }
                // Dropping the funds and clearing fbDisburse does not return here; processing
                // continues, and the later steps test both values.
                fbDisburse = false;
                fcAmtRemng = 0;
            }

            fixw = filix;

            fiNumPass = 1;
            lbReverseFee = false;
            lbPassOne = true;
            lbClaimsPaidFirst = false;
            lbSkipCArrears = false;

            fbArrearsPass = false;

            // Starts at zero; only the max-to-unsecured cap puts funds into it.
            lcClmFee = 0.0m;

            // The hold and adequate-protection codes are taken from the first claim of the range.
            fswObjFlag = faClmHoldObj[fixw];
            fsClmAdeqProtCode = faClmAPCode[fixw];

            // When nothing beyond the trustee fees paid has been disbursed, and arrears and fixed
            // payments exist without graduated schedules, the forward index drops by arrears over
            // fixed payments and is floored at zero. An index of 3 with arrears of 200 on fixed
            // payments of 100 becomes 1.
            if (fcTotalDisbursed - fcwTotlTTEPaid == 0 &&
                fcwTotlArrears > 0 &&
                fcwTotlFixdPmts > 0 &&
                !fgbGradClmPmtsExist)
            {
                fcFwdIdx = Pas.ToCurrency((double)fcFwdIdx - ((double)fcwTotlArrears / (double)fcwTotlFixdPmts));

                if (fcFwdIdx < 0)
                    fcFwdIdx = 0;
            }

            // The trustee fee inside the over total is added to both reserve fields. The current
            // funds are saved in fcAmtDisbursable, which the percent-of-funds claims use as their
            // base.
            if (fcwTotlFixdPmts == 0 && fcOverTotal > 0)        // Payoff claim
            {
                // Fee calc 3 treats the over total as a net part plus a fee. For 105.00 at a rate
                // of 0.05, the net part is 105.00 / 1.05 = 100.00 before the half cent and the
                // rounding, and the fee is 105.00 less that rounded net part.
                if (fTruFeeCalc == "3")
                {
                    // over = arrears / (1 + trufeerate)
                    decimal wOver = Pas.ToCurrency((double)fcOverTotal / (1.0 + frTruWkRate));
                    // if due to rounding amt is one cent off, add 1/2 cent
                    wOver = wOver + .005m;
                    // must round or the decimal place will have greater precision
                    wOver = MiscFunctions.Decimal2(wOver);

                    // The fee is the over total less its net part.
                    lcRvrsdFee = fcOverTotal - wOver;
                }
                else
                {
                    // With any other fee calc, 100.00 at a rate of 0.05 gives a fee of 5.00.
                    lcRvrsdFee = MiscFunctions.Decimal2(Pas.ToCurrency((double)fcOverTotal * frTruWkRate));    // fee = over * trufeerate
                }

                // The reserve and its working copy both grow by the fee, but only fcRsrvforFee is
                // rounded to cents.
                fcRsrvforFee += lcRvrsdFee;
                fcRsrvforFee = MiscFunctions.Decimal2(fcRsrvforFee);
                fcRsrvforFeeWk += lcRvrsdFee;

                fcAmtDisbursable = fcAmtRemng;                      // Save Current funds
            }

            

            // Second disbursement: pay out the held/released funds only
            if ((fOptions.SecondDisb == true                        // allow second disb
                && fcwTotlArrears > 0
                && fcwTotObjHeldInput > 0
                && faClmClass[fix] == "U"                           // and Unsec is redistributed
                && faClmModfy[fix] != "1"                           // no min to unsec
                && faClmModfy[fix] != "9"
                && fcTotObjHeldInput - fcFundsHeldBack > fcwTotlArrears)
                || (fOptions.SecondDisb == true
                && fcwTotlArrears <= 0
                && fcSecBalance > 0
                && fcSecBalance < fcSecHeldAmt))
            {
                // Second-disbursement exit. It runs when held input, less the funds held back,
                // exceeds arrears on a redistributed unsecured claim, or when no arrears remain
                // and the secured balance lies between zero and the secured held amount. Every
                // claim's current payment is cleared and Make1Payment runs once per claim, then
                // the method returns with fix at fihix and without calling ClearArrays.
                fixw = filix;
                while (fixw < fihix)
                {
                    faClmCurrntPmt[fixw] = 0m;

                    fcCurrDisbAmt = 0m;
                    fcCurrIntAmt = 0m;
                    Make1Payment(fixw);
                    fixw++;
                }

                fbDisburse = false;
                fix = fihix;
                return;
            }

            // Set when a C claim with a fixed payment is met that may not pay as secured. It then
            // keeps the arrears proration branches from running and changes several early-stop
            // tests.
            lbCClmPmt = false;
            fcOverTotal = 0m;
            
            // From here on, the inner while walks the claims of one pass and the do/while repeats
            // whole passes while lbRepeatClaim is set.
            fix = filix;

            lbThisPassTsr = false;
            do
            {
                // Cleared at the top of each pass. Only the repeat decisions after the claim loop
                // set it again, so a pass ends the loop unless one of them fires.
                lbRepeatClaim = false;

                // Many branches end this loop by setting fix to fihix or fihix + 1 rather than by
                // breaking, so the steps after the loop still run.
                while (fix < fihix)                                                 // Just a loop for prorating claims
                {
                    lbFixedPmtPass = false;
                    lbProrateClaims = false;

                    // On a repeat pass the first claim skips this reset of flags, current amounts
                    // and lcFwdIdx, so lcFwdIdx keeps the value the previous pass lowered it to.
                    if (!lbThisPassTsr)
                    {
                        fbArrears = false;
                        fbPaySecuredFirstArrearsClear = false;

                        fcCurrDisbAmt = 0m;
                        fcCurrIntAmt = 0m;

                        lcFwdIdx = fcFwdIdx;

                        if (faClmClass[fix] != "C")
                        {
                            // Once base receipts are exceeded on a case that is not closing, a
                            // non-C claim with nothing held or objected has its balance zeroed and
                            // is skipped.
                            if (fgbBaseRcptExceeded == true &&                  // Exceeded base receipts &
                                fsClosingStatus != "Y")
                            {
                                if (faClmObjAmt[fix] == 0m)
                                {
                                    faClmBalance[fix] = 0m;                         // Payoff claim if no held/objected amt
                                    fix++;                                          // next claim
                                    continue;
                                }
                            }
                        }
                    }

                    lbThisPassTsr = false;

                    // For an unsecured claim that is neither min-to-unsecured nor restricted, the
                    // fee on the total released amount is worked out first and rounded to cents.
                    if (faClmClass[fix] == "U" &&                                       // unsecured claims
                        faClmModfy[fix] != "1" &&                                       // min to unsec
                        faClmModfy[fix] != "9")                                         // not restricted
                    {
                        if (fTruFeeCalc == "3")
                        {
                            lcRvrsdFee = Pas.ToCurrency((double)fcTotRlsdAmt * frTruRate);
                        }
                        else
                        {
                            // fee = received * trufeerate
                            lcRvrsdFee = Pas.ToCurrency((double)fcTotRlsdAmt * frTruRate);
                        }

                        lcRvrsdFee = MiscFunctions.Decimal2(lcRvrsdFee);              // Clean up rounding errors

                        // If secured claims are paid first, this is not a tax-refund rerun, and
                        // the secured balance still exceeds the released total net of fee, each
                        // claim with an original released amount gets one payment and that amount
                        // is cleared. filix and fix both become fihix, so the inner loop ends and
                        // each later loop over filix to fihix in this call runs no claims.
                        if (fgbTaxRefundUnsecuredRerun == false &&
                            fcSecBalance - (fcTotRlsdAmt - lcRvrsdFee) > 0 &&
                            fsPaySecFirst == "Y")
                        {
                            fixw = filix;
                            while (fixw < fihix)
                            {
                                if (faOrigRlsdAmt[fixw] > 0)
                                {
                                    fsClmHoldObj = faClmHoldObj[fixw];
                                    Make1Payment(fixw);
                                    faOrigRlsdAmt[fixw] = 0m;
                                }
                                fixw++;
                            }
                            filix = fihix;
                            fix = fihix;
                            continue;
                        }
                        else
                        {
                            // The claim count (fihix less filix) is compared with the funds. With
                            // 5 claims and 3.00 left on a case that is not closing, fbDisburse is
                            // cleared and the passes that test it stop.
                            if (fcAmtRemng < (fihix - filix) && fbClosing == false)    // if funds are small, don't set up for min to unsec
                            {
                                fbDisburse = false;
                            }
                        }
                    }

                    // From the current claim onward, any claim whose start date is after today has
                    // its balance, fixed payment and arrears zeroed, so it takes no part in this
                    // run.
                    fixw = fix;
                    while (fixw < fihix)
                    {
                        if (faStartPmtDate[fixw] > fToday)          // remove arrears/CP if stp dt is grt than today
                        {
                            faClmBalance[fixw] = 0m;
                            faClmFixedPmt[fixw] = 0m;
                            faClmArrears[fixw] = 0m;
                        }

                        fixw++;
                    }

                    // This flag, once set, stays set for the rest of the call; no later step
                    // clears it.
                    if (faClmClass[fix] == "C" &&                                     // If its CLASS C and there is Fixed Pmt
                        faClmFixedPmt[fix] > 0 &&
                        fmIAllowCtoPayasSecured == 0)
                    {
                        lbCClmPmt = true;
                    }

                    // The claim's released amount is taken only when positive. Otherwise
                    // fcClmObjAmount keeps the value it already had.
                    if (faClmRlsdAmt[fix] > 0)
                    {
                        fcClmObjAmount = faClmRlsdAmt[fix];
                    }

                    // The current claim's accrued interest feeds the nothing-due test that
                    // follows.
                    fcClmAccruedIntAmt = faClmAccruedIntAmt[fix];

                    // Nothing is due when the total claim balance is zero and the claim is not
                    // class R. It is also the case when, outside closing, funds and released
                    // amounts are both gone and the claim has no accrued interest. Setting fix
                    // past fihix ends the inner loop.
                    if ((fcwTotlClmBal <= 0.0m && faClmClass[fix] != "R")
                        || (fsClosingStatus != "Y" 
                        && fcAmtRemng + fcTotRlsdAmt <= 0.0m 
                        && fcClmAccruedIntAmt == 0))
                    {
                        // all claims have nothing due
                        fix = fihix + 1;
                        continue;
                    }


                    // With no released funds and no remaining funds on a non-R claim, WriteDisb is
                    // called for every claim from here on with zero amounts plus its arrears and
                    // accrued interest. The range is then finished.
                    if (fcTotRlsdAmt <= 0.0m && fcAmtRemng <= 0.0m && faClmClass[fix] != "R")      // all recurr objections only at full scheduled pmts
                    {
                        fixw = fix;
                        while (fixw < fihix)
                        {
                            fcCurrDisbAmt = 0m;
                            fcCurrIntAmt = 0m;

                            fsClmOut = faClmNumber[fixw];
                            fcClmArrearsAmt = faClmArrears[fixw];
                            fcClmAccruedIntAmt = faClmAccruedIntAmt[fixw];
                            fsDisbType = faClmHoldObj[fixw];

                            WriteDisb(faCredNum[fixw],
                                      fsCaseWork,
                                      fsClmOut,
                                      fcCurrDisbAmt,
                                      fcCurrIntAmt,
                                      fsDisbType,
                                      fcClmArrearsAmt,
                                      fcClmAccruedIntAmt,
                                      "Y",
                                      fgSRcptsAfter,
                                      fgcTotalFeeAfter);

                            fixw++;
                        }

                        fix = fihix + 1;                                      // next Case
                        continue;
                    }

                    // A negative balance is clamped to zero and the claim is skipped. All further
                    // work in this pass happens in the else branch, starting at the first claim
                    // with a balance.
                    if (faClmBalance[fix] <= 0m)                          // if BAL=0
                    {
                        faClmBalance[fix] = 0.0m;
                        fix++;
                    }
                    else
                    {

                        // When held input exists, every claim in the range is visited and its
                        // released amount is applied before the pass picks a payment route.
                        if (fcTotObjHeldIn > 0)                           // If fcWrkObjHeldIn was used & We have RLSDAmt
                        {
                            fixw = filix;
                            while (fixw < fihix)
                            {
                                // Each claim's current payment is cleared before its released
                                // amount is considered.
                                faClmCurrntPmt[fixw] = 0m;

                                if (faOrigRlsdAmt[fixw] > 0)
                                    fcClmObjAmount = faOrigRlsdAmt[fixw];

                                // Since && binds before ||, there are three cases. The first is a
                                // non-C claim whose release covers its fixed payment while funds
                                // remain. The second is a non-C claim with a release, no fixed
                                // payment and more than 0.10 remaining. The third is a C claim
                                // whose release covers its fixed payment.
                                if (faClmRlsdAmt[fixw] > 0
                                    && fcAmtRemng > 0
                                    && faClmClass[fixw] != "C"
                                    && faClmRlsdAmt[fixw] >= faClmFixedPmt[fixw]

                                    || (faClmRlsdAmt[fixw] > 0
                                    && fcAmtRemng > 0.10m
                                    && faClmClass[fixw] != "C"
                                    && faClmFixedPmt[fixw] == 0)

                                    || (faClmClass[fixw] == "C" && faClmRlsdAmt[fixw] >= faClmFixedPmt[fixw])
                                    )
                                {
                                    fcCurrDisbAmt = 0m;

                                    // Collects released funds trimmed off the claim; they are
                                    // added back into fcAmtRemng below so the excess can be spread
                                    // to other claims.
                                    var tempAmt = 0m;

                                    /*4876 - limit payment to obj when arrears + fixed pmt - 08/2020 */
                                    if (fLimitHeldRlsdtoArrears == true
                                        && faClmRlsdAmt[fixw] >= (faClmArrears[fixw] - faClmFixedPmt[fixw])
                                        && faClmFixedPmt[fixw] > 0
                                        && (faClmHoldObj[fixw] != "O"
                                        && faClmHoldObj[fixw] != "S"
                                        && faClmHoldObj[fixw] != "C")
                                        && faClmArrears[fixw] + faClmFixedPmt[fixw] > 0)        // arrears + fixedpmt
                                    {
                                        // When arrears plus fixed payment stay below the balance,
                                        // the release is cut to arrears less fixed payment.
                                        // Released 300 with arrears 200 and fixed 50 leaves 150
                                        // released and 150 in tempAmt. If arrears do not exceed
                                        // the fixed payment, the release becomes the arrears and
                                        // tempAmt shrinks by that amount.
                                        if(faClmArrears[fixw] + faClmFixedPmt[fixw] < faClmBalance[fixw])          
                                        {
                                            tempAmt = faClmRlsdAmt[fixw] - (faClmArrears[fixw] - faClmFixedPmt[fixw]);
                                            
                                            if (faClmArrears[fixw] > faClmFixedPmt[fixw])
                                                faClmRlsdAmt[fixw] = faClmArrears[fixw] - faClmFixedPmt[fixw];
                                            else
                                            {
                                                tempAmt -= faClmArrears[fixw];
                                                faClmRlsdAmt[fixw] = faClmArrears[fixw];
                                            }
                                        }
                                        else if(faClmArrears[fixw] >= faClmBalance[fixw] && faClmRlsdAmt[fixw] > faClmBalance[fixw])
                                        {
                                            // When the arrears already cover the balance, any
                                            // release beyond the balance is excess: 120 released
                                            // on a balance of 100 leaves 100 and puts 20 in
                                            // tempAmt.
                                            tempAmt = faClmRlsdAmt[fixw] - faClmBalance[fixw];
                                            faClmRlsdAmt[fixw] = faClmBalance[fixw];
                                        }
                                    }                                                       /*4876 --------------------*/

                                    // A release at or above the original balance, on a claim that
                                    // still has a balance, is trimmed to the current balance when
                                    // accrued interest exists. tempAmt is floored at zero and the
                                    // release never goes below zero.
                                    if ( faClmRlsdAmt[fixw] >= faClmOrgBalance[fixw]
                                        && faClmRlsdAmt[fixw] > 0 && faClmBalance[fixw] > 0)
                                    {
                                        if (faClmAccruedIntAmt[fixw] > 0)
                                        {
                                            tempAmt = faClmRlsdAmt[fixw] - faClmBalance[fixw];
                                        }

                                        if (tempAmt < 0)
                                            tempAmt = 0;

                                        faClmRlsdAmt[fixw] -= tempAmt;
                                        
                                        if (faClmRlsdAmt[fixw] < 0)
                                            faClmRlsdAmt[fixw] = 0;
                                    }

                                    // Trimmed funds rejoin the funds to distribute; tempAmt stays
                                    // zero when no limit applied.
                                    fcAmtRemng += tempAmt;

                                    // frStartPmtDate is a shared field, so it now holds this
                                    // claim's start date for the schedule calls below.
                                    frStartPmtDate = faStartPmtDate[fixw];

                                    if (faClmArrears[fixw] > 0)
                                    {
                                        // For claims on per-claim schedules, or C claims when
                                        // fPrtNumMonthsonC is 1, HowManyClaimPayments is given
                                        // parts of the claim number, the arrears and the amount
                                        // paid to date. When it returns true and fgcCurrentPayment
                                        // exceeds the fixed payment, the fixed payment is raised
                                        // to that value and fiClmPmtIdx is stored as the payment
                                        // number.
                                        if (fPayArrearsperClaimSchedule == "Y" ||
                                            ((faClmClass[fixw] == "C") && (fPrtNumMonthsonC == "1")))
                                        {
                                            if (faClmFixedPmt[fixw] > 0
                                                || fgbGradClmPmtsExist == true)     // Leave alone
                                                fcClmFixedPmt = faClmOrgFixedPmt[fixw];

                                            if (HowManyClaimPayments(fCaseNo,
                                                              Pas.Copy(faClmNumber[fixw], 1, 3),
                                                              Pas.Copy(faClmNumber[fixw], 4, 1),
                                                              fClmClsCd,
                                                              faClmArrears[fixw],
                                                              faClmPrinPaidToDate[fixw] + faClmIntPdToDate[fixw] + faClmDirectAmt[fixw],
                                                              frStartPmtDate,
                                                              ref faClmOrgFixedPmt[fixw]))
                                            {
                                                if (faClmFixedPmt[fixw] < fgcCurrentPayment)
                                                {
                                                    faClmFixedPmt[fixw] = fgcCurrentPayment;
                                                    faClmCurrPmtNum[fixw] = Pas.IntToStr(fiClmPmtIdx);
                                                }
                                            }
                                        }
                                    }

                                    // A claim without a fixed payment takes its release as the
                                    // current disbursement, and the same amount is added to
                                    // fcAmtRemng before Make1Payment runs.
                                    if (faClmFixedPmt[fixw] == 0)
                                    {
                                        fcCurrDisbAmt = faClmRlsdAmt[fixw];
                                        fcAmtRemng += faClmRlsdAmt[fixw];
                                    }

                                    // Held true only around the Make1Payment call below and
                                    // cleared again afterwards.
                                    fgbReleased = true;

                                    if (fgbTaxRefundUnsecuredRerun == true
                                        && fcClmObjAmount != 0)          // Force to unsecured
                                    {
                                        // Codes set to P here are put back from faClmHoldPObj
                                        // after TotalPmts, for every claim still holding P.
                                        faClmHoldPObj[fixw] = faClmHoldObj[fixw]; // save hold code
                                        faClmHoldObj[fixw] = "P";           // treat as full pay

                                        if (faClmClass[fixw] != "U")            // don't change bal for unsecured
                                            faClmBalance[fixw] = fcClmObjAmount;    // Use the entire obj amount
                                    }

                                    // After the payment, the schedule is checked again with the
                                    // updated amounts paid. A larger fgcCurrentPayment replaces
                                    // both the fixed payment and the original fixed payment.
                                    Make1Payment(fixw);


                                    if (HowManyClaimPayments(fCaseNo,
                                                          Pas.Copy(faClmNumber[fixw], 1, 3),
                                                          Pas.Copy(faClmNumber[fixw], 4, 1),
                                                          fClmClsCd,
                                                          faClmArrears[fixw],
                                                          faClmPrinPaidToDate[fixw] + faClmIntPdToDate[fixw] + faClmDirectAmt[fixw],
                                                          frStartPmtDate,
                                                          ref faClmOrgFixedPmt[fixw]))
                                    {
                                        if (faClmFixedPmt[fixw] < fgcCurrentPayment)
                                        {
                                            faClmFixedPmt[fixw] = fgcCurrentPayment;
                                            faClmCurrPmtNum[fixw] = Pas.IntToStr(fiClmPmtIdx);
                                            faClmOrgFixedPmt[fixw] = fgcCurrentPayment;
                                            faClmFixedPmt[fixw] = fgcCurrentPayment;
                                        }
                                    }
                                    // The original release is cleared so the claim is not paid
                                    // from it again, and the fixed payment returns to the original
                                    // value, which may have just been raised.
                                    faOrigRlsdAmt[fixw] = 0m;
                                    fgbReleased = false;
                                    faClmFixedPmt[fixw] = faClmOrgFixedPmt[fixw];
                                }
                                else if (faOrigRlsdAmt[fixw] > 0)
                                {
                                    // A release that failed the tests above but still has an
                                    // original released amount is paid anyway: it is added to
                                    // fcAmtRemng, Make1Payment runs, and arrears are copied into
                                    // the working arrears.
                                    fcCurrDisbAmt = faOrigRlsdAmt[fixw];

                                    if (fgbTaxRefundUnsecuredRerun == true && fcClmObjAmount != 0 && faClmClass[fixw] == "U")          // Force to unsecured
                                    {
                                        faClmHoldPObj[fixw] = faClmHoldObj[fixw]; // save hold code
                                        faClmHoldObj[fixw] = "P";           // treat as full pay
                                    }

                                    fcAmtRemng += fcCurrDisbAmt;
                                    Make1Payment(fixw);
                                    faOrigRlsdAmt[fixw] = 0m;
                                    faClmWkArrears[fixw] = faClmArrears[fixw];

                                    fgbReleased = false;
                                }
                                else
                                {
                                    // With nothing released, the working arrears simply mirror the
                                    // arrears.
                                    faClmWkArrears[fixw] = faClmArrears[fixw];

                                    // For a C claim, the release is cleared when the funds fall
                                    // short of its fixed payment.
                                    if (faClmClass[fixw] == "C")
                                    {
                                        fcAmtRemng += faOrigRlsdAmt[fixw];

                                        if (fcAmtRemng < faClmFixedPmt[fixw])
                                        {
                                            faClmRlsdAmt[fixw] = 0m;
                                        }
                                    }
                                }

                                fixw++;
                            }
                        }
                        else
                        {
                            // Without held input, working arrears are copied from arrears for
                            // every claim; the arrears proration steps read these copies.
                            fixw = filix;
                            while (fixw < fihix)
                            {
                                faClmWkArrears[fixw] = faClmArrears[fixw];

                                fixw++;
                            }
                        }

                        TotalPmts();

                        // Hold codes switched to P for the tax-refund rerun are restored once the
                        // totals have been recomputed.
                        if (fgbTaxRefundUnsecuredRerun == true)             // restore saved hold codes
                        {
                            fixw = filix;
                            while (fixw < fihix)
                            {
                                if (faClmHoldObj[fixw] == "P")
                                    faClmHoldObj[fixw] = faClmHoldPObj[fixw];

                                fixw++;
                            }
                        }

                        // When fixed payments exist without graduated schedules, forward mortgage
                        // proration is on and there are no C claims, a claim with no fixed payment
                        // is handled here. If it is not held with Z, O or S, its whole balance is
                        // treated as arrears.
                        if (fcwTotlFixdPmts > 0 || fgbGradClmPmtsExist == true)
                        {
                            fixw = filix;
                            while (fixw < fihix)
                            {
                                if (faClmFixedPmt[fixw] == 0
                                    && faClmHoldObj[fixw] != "Z"
                                    && faClmHoldObj[fixw] != "O"
                                    && faClmHoldObj[fixw] != "S"
                                    && fgbGradClmPmtsExist == false
                                    && fsFwdProrateMtg == "Y"
                                    && fbCClaimsExist == false)
                                {
                                    faClmArrears[fixw] = faClmBalance[fixw];
                                }

                                fixw++;
                            }
                        }

                        fbDbtrRfd = false;

                        // With nothing over base and nothing remaining, whatever current payments
                        // are set are paid, the arrays are cleared and the method returns.
                        if (fcAmtOverBase == 0 && fcAmtRemng == 0)
                        {
                            MakePayments();
                            ClearArrays();
                            return;
                        }

                        // On a case whose confirm code is not C, a claim with a blank
                        // adequate-protection code and a positive fcClmObjAmount is skipped.
                        if (fConfirmCode != "C"
                            && Pas.Trim(faClmAPCode[fix]) == ""
                            && fcClmObjAmount > 0)
                        {
                            fix++;
                        }
                        else
                        {
                            if (faClmClass[fix] == "R")                         // Debtor refunds
                            {
                                // Records that a refund was paid from funds over base, which
                                // changes how fcAmtRemng is reduced after the payment.
                                lbOverBasePaid = false;

                                // Leading claims with a zero balance are passed over while claims
                                // remain in the range.
                                if (faClmBalance[fix] == 0 && fihix > fix)
                                {
                                    while (faClmBalance[fix] == 0 && fihix > fix)
                                        fix++;
                                }

                                // Refunds are paid only on closing or when fsClmModify is A. Each
                                // iteration handles one claim and moves fix on at its end.
                                if (fsClosingStatus == "Y" || fsClmModify == "A")
                                {
                                    fixw = filix;
                                    while (fix < fihix)
                                    {
                                        lsChargeFee = "Y";
                                        fcRvrsdFee = 0m;
                                        fcCurrDisbAmt = 0m;
                                        fbDbtrRfd = true;
                                        lbPassOne = false;

                                        // Funds over base and remaining funds are reconciled
                                        // first. A larger over-base amount replaces the remaining
                                        // funds, or, when remaining plus reserved fee exceeds over
                                        // base, over base is cut to the remaining funds. The
                                        // result is saved in fcAmtOverBaseOriginal.
                                        if (fcAmtOverBase > 0 && fcAmtOverBase > fcAmtRemng)
                                        {
                                            fcAmtRemng = fcAmtOverBase;
                                        }
                                        else if (fcAmtOverBase > 0 && fcAmtRemng + fcRsrvforFee > fcAmtOverBase)
                                        {
                                            fcAmtOverBase = fcAmtRemng;
                                        }

                                        fcAmtOverBaseOriginal = fcAmtOverBase;

                                        // When refunds carry no fee (fgSFeeonRefunds neither Y nor
                                        // C), part of the reserved fee is computed for return to
                                        // the funds. The method depends on fTruFeeCalc, on whether
                                        // the balance is large or beyond reach of the funds, and
                                        // on fgSFeeMultnotDiv.
                                        if (fcAmtRemng > 0)
                                        {
                                            if (fcAmtOverBase < faClmBalance[fix]
                                                && fcAmtRemng > 0
                                                && fgSFeeonRefunds != "Y"
                                                && fgSFeeonRefunds != "C")
                                            {
                                                // When the balance is large or not reached by over
                                                // base, funds and fee, the fee is taken on the
                                                // remaining funds. Calc 3 multiplies by frTruRate;
                                                // the divide form grosses up, so 90.00 / 0.90 −
                                                // 90.00 gives 10.00, unless multiplication by
                                                // fgRFeeRate is chosen.
                                                if (faClmBalance[fix] >= 800000.00m
                                                    || fcAmtOverBase + fcAmtRemng + fcRvrsdFee < faClmBalance[fix])
                                                {
                                                    if (fTruFeeCalc == "3")
                                                    {
                                                        fcRvrsdFee = Pas.ToCurrency((double)fcAmtRemng * frTruRate);
                                                    }
                                                    else if (fcAmtRemng > 0 && fcAmtRemng + fcRsrvforFee <= faClmBalance[fix])
                                                    {
                                                        if (fgSFeeMultnotDiv != "Y")
                                                            fcRvrsdFee = Pas.ToCurrency((double)fcAmtRemng / frTruDivRate - (double)fcAmtRemng);
                                                        else
                                                            fcRvrsdFee = Pas.ToCurrency((double)fcAmtRemng * fgRFeeRate);
                                                    }
                                                    else if (faClmBalance[fix] >= 800000.00m)
                                                    {
                                                        fcRvrsdFee = Pas.ToCurrency((double)fcAmtRemng * frTruRate);
                                                    }
                                                    else
                                                    {
                                                        fcRvrsdFee = Pas.ToCurrency((double)faClmBalance[fix] * frTruRate);
                                                    }
                                                }
                                                else if (fsCategory == "P")
                                                {
                                                    // Category P refunds take the fee on the whole claim
                                                    // balance.
                                                    fcRvrsdFee = Pas.ToCurrency((double)faClmBalance[fix] * frTruRate);
                                                }
                                                else if (faClmBalance[fix] == fcBaseToDisburse + fcAmtOverBase)
                                                {
                                                    // When the balance equals base to disburse plus over
                                                    // base, over base grows to that sum and becomes the
                                                    // remaining funds.
                                                    fcAmtOverBase = fcBaseToDisburse + fcAmtOverBase;
                                                    fcAmtRemng = fcAmtOverBase;
                                                }

                                                fcRvrsdFee = MiscFunctions.Decimal2(fcRvrsdFee);
                                            }
                                        }
                                        else
                                        {
                                            // With no remaining funds, the fee is taken on the
                                            // claim balance when funds plus reserve cover the
                                            // balance and the refund is fee-free, pending, marked
                                            // no-fee or confirmed with fees on refunds. Otherwise,
                                            // when remaining plus working reserve is not zero, the
                                            // fee on the remaining funds is computed.
                                            if (fcAmtRemng + fcRsrvforFee >= faClmBalance[fix]
                                                && (fgSFeeonRefunds != "Y" && fgSFeeonRefunds != "C"
                                                    || (fsPendingStatus == "P"
                                                        || faClmNoFee[fix] == "Y"
                                                        || fgSFeeonRefunds == "Y" && fbConfirmed)))
                                            {
                                                fcRvrsdFee = Pas.ToCurrency((double)faClmBalance[fix] * frTruRate);
                                                fcRvrsdFee = MiscFunctions.Decimal2(fcRvrsdFee);
                                            }
                                            else if (fcAmtRemng + fcRsrvforFeeWk != 0
                                                && fgSFeeonRefunds != "Y"
                                                && fgSFeeonRefunds != "C")
                                            {
                                                if (fTruFeeCalc == "3")
                                                    fcRvrsdFee = Pas.ToCurrency((double)fcAmtRemng * frTruRate);
                                                else
                                                    fcRvrsdFee = Pas.ToCurrency((double)fcAmtRemng / (1.0 - frTruRate) - (double)fcAmtRemng);
                                            }
                                        }

                                        // Unless the fee is taken on receipts, the reversed fee is
                                        // capped at the reserve (except for modification X), taken
                                        // out of the reserve and added to the funds. A negative
                                        // reserve cancels the reversal.
                                        if (fiTrusteeFeeOnReceipts != 1)
                                        {
                                            if (fgSFeeonRefunds != "Y" && fgSFeeonRefunds != "C"
                                                || (fsPendingStatus == "P"
                                                    || faClmNoFee[fix] == "Y"
                                                    || fgSFeeonRefunds == "Y" && fbConfirmed))
                                            {
                                                fcRvrsdFee = MiscFunctions.Decimal2(fcRvrsdFee);

                                                if (fcRvrsdFee > fcRsrvforFee && faClmModfy[fix] != "X")
                                                    fcRvrsdFee = fcRsrvforFee;

                                                fcRsrvforFee -= fcRvrsdFee;

                                                if (fcRsrvforFee < 0)
                                                {
                                                    fcRsrvforFee = 0m;
                                                    fcRvrsdFee = 0m;
                                                }

                                                if (fcRsrvforFee < .05m && fcRsrvforFee > 0)     // leftover cents go with the refund
                                                {
                                                    fcRvrsdFee += fcRsrvforFee;
                                                    fcRsrvforFee = 0m;
                                                }

                                                // Funds are rounded to cents before the reversed fee
                                                // joins them.
                                                fcAmtRemng = MiscFunctions.Decimal2(fcAmtRemng);
                                                fcAmtRemng += fcRvrsdFee;
                                            }
                                        }

                                        // The refund amount is chosen in this order. Over base
                                        // goes to X or no-fee claims. The whole balance is paid
                                        // when funds cover it and nothing is over base. Next comes
                                        // over base capped at the balance, and finally all
                                        // remaining funds for a very large, zero or unreached
                                        // balance.
                                        fixw = fix;

                                        // If over base now exceeds the remaining funds, it reverts
                                        // to the saved original.
                                        if (fcAmtOverBase > 0 && fcAmtOverBase > fcAmtRemng)
                                            fcAmtOverBase = fcAmtOverBaseOriginal;

                                        if (fcAmtOverBase > 0
                                            && faClmBalance[fixw] >= fcAmtOverBase
                                            && (fsClmModify == "X" || fsClmNoFee == "Y"))
                                        {
                                            // The first calculation pass also saves the over-base
                                            // amount in fgcOrigAmtOverBase; the disbursement is
                                            // the same either way.
                                            if (!fgbCalcPass1Done)
                                            {
                                                fgcOrigAmtOverBase = fcAmtOverBase;
                                                fcCurrDisbAmt = fcAmtOverBase;
                                            }
                                            else
                                            {
                                                fcCurrDisbAmt = fcAmtOverBase;
                                            }

                                            fcAmtOverBase = 0m;
                                        }
                                        else if (faClmBalance[fixw] <= fcAmtRemng && fcAmtOverBase <= 0)
                                        {
                                            fcCurrDisbAmt = faClmBalance[fixw];
                                        }
                                        else if (fcAmtOverBase > 0 && fsClmNoFee != "Y"
                                            || fcAmtOverBase > 0 && fiTrusteeFeeOnReceipts == 1)
                                        {
                                            // A claim with no balance and nothing to pay takes
                                            // over base plus the remaining funds. Otherwise over
                                            // base is capped at the balance, and any part above
                                            // the balance goes back into fcAmtRemng.
                                            if (faClmBalance[fixw] == 0.00m && faClmAmtToPay[fixw] == 0)
                                                fcCurrDisbAmt = fcAmtOverBase + fcAmtRemng;
                                            else if (fcAmtOverBase >= faClmBalance[fixw])
                                                fcCurrDisbAmt = faClmBalance[fixw];
                                            else
                                                fcCurrDisbAmt = fcAmtOverBase;

                                            lbOverBasePaid = true;

                                            if (fgSFeeonRefunds == "Y" && !fbConfirmed || fgSFeeonRefunds == "C")
                                                fcCurrTotPd += fcCurrDisbAmt;

                                            if (faClmBalance[fixw] < fcCurrDisbAmt)
                                            {
                                                fcAmtRemng = fcCurrDisbAmt - faClmBalance[fixw];
                                                fcCurrDisbAmt = faClmBalance[fixw];

                                                if (fcAmtOverBase < 0)
                                                    fcAmtOverBase = 0m;
                                            }
                                        }
                                        else if (faClmBalance[fixw] >= 9999999.99m
                                            || faClmBalance[fixw] == 0.00m
                                            || faClmBalance[fixw] > fcAmtRemng)
                                        {
                                            // All remaining funds go to the refund. When refunds
                                            // bear no fee and the claim is not no-fee, the fee on
                                            // the total paid is recomputed, and any reserve above
                                            // it is added to the refund. A reserve of 12.00
                                            // against a fee of 10.00 adds 2.00 and leaves 10.00
                                            // reserved.
                                            fcCurrDisbAmt = fcAmtRemng;
                                            fcAmtRemng = 0.0m;

                                            if (fgSFeeonRefunds != "Y" && fgSFeeonRefunds != "C" && fsClmNoFee != "Y")
                                            {
                                                fcAmtRemng = 0.0m;

                                                if (fTruFeeCalc == "3")
                                                    fcCurrentFee = Pas.ToCurrency((double)fcCurrTotPd * frTruRate);
                                                else
                                                    fcCurrentFee = Pas.ToCurrency((double)fcCurrTotPd / frTruDivRate * frTruRate);

                                                fcCurrentFee = MiscFunctions.Decimal2(fcCurrentFee);

                                                if (fcCurrentFee <= fcRsrvforFee)
                                                {
                                                    lcWork = fcRsrvforFee - fcCurrentFee;
                                                    fcRsrvforFee -= lcWork;
                                                    fcCurrDisbAmt += lcWork;
                                                }
                                            }
                                        }
                                        else if (fcCurrDisbAmt > fcAmtRemng && !lbOverBasePaid)
                                        {
                                            fcCurrDisbAmt = fcAmtRemng;
                                        }

                                        // The fee flag passed to WriteDisb: with fees on refunds
                                        // it is Y only for a positive amount; otherwise a class R
                                        // claim gets N.
                                        if (fgSFeeonRefunds == "Y" || fgSFeeonRefunds == "C")
                                        {
                                            if (fcCurrDisbAmt > 0)
                                                lsChargeFee = "Y";
                                            else
                                                lsChargeFee = "N";
                                        }
                                        else if (lsChargeFee != "J" && faClmClass[fix] == "R")
                                        {
                                            lsChargeFee = "N";
                                        }

                                        // When the trustee is paid on closed cases, a non-R claim
                                        // reached by this loop has the fee on its disbursement
                                        // moved from the reserve into the funds.
                                        if (fsPayTrsonClosed == "Y" && faClmClass[fix] != "R")
                                        {
                                            fcRvrsdFee = Pas.ToCurrency((double)fcCurrDisbAmt * frTruRate);
                                            fcRvrsdFee = MiscFunctions.Decimal2(fcRvrsdFee);
                                            fcAmtRemng += fcRvrsdFee;
                                            fcRsrvforFee -= fcRvrsdFee;
                                        }

                                        fcCurrIntAmt = 0m;
                                        fsClmOut = faClmNumber[fix];
                                        fsDisbType = faClmHoldObj[fix];

                                        // Any released amount is added to the refund and then
                                        // cleared.
                                        if (faClmRlsdAmt[fix] > 0)
                                        {
                                            fcCurrDisbAmt += faClmRlsdAmt[fix];
                                            faClmRlsdAmt[fix] = 0m;
                                        }

                                        // The debtor refund total accumulates across claims.
                                        fgcCurrDebtorRfd += fcCurrDisbAmt;

                                        // fgSRcptsAfter becomes F when receipts-after totals
                                        // apply, secured claims are paid after base, and a secured
                                        // balance remains.
                                        if (fbTotalRcptsAfter && fPaySecuredAfterBase == "Y" && fcSecBalance > 0)
                                            fgSRcptsAfter = "F";

                                        WriteDisb(faCredNum[fix],
                                                  fsCaseWork,
                                                  fsClmOut,
                                                  fcCurrDisbAmt,
                                                  fcCurrIntAmt,
                                                  fsDisbType,
                                                  0m,
                                                  0.0m,
                                                  lsChargeFee,
                                                  fgSRcptsAfter,
                                                  fgcTotalFeeAfter);

                                        // After the call, the paid total, the claim balance and
                                        // (for non-C claims) over base drop by the amount, each
                                        // floored at zero. Remaining funds go to zero when they
                                        // would not stay positive, unless over base was paid, in
                                        // which case they are reduced and floored.
                                        fcCurrTotPd += fcCurrDisbAmt;
                                        faClmBalance[fixw] = faClmBalance[fixw] - fcCurrDisbAmt;

                                        if (faClmClass[fix] != "C")
                                            fcAmtOverBase -= fcCurrDisbAmt;

                                        if (fcAmtOverBase < 0)
                                            fcAmtOverBase = 0m;

                                        if (fcAmtRemng - fcCurrDisbAmt <= 0 && !lbOverBasePaid)
                                            fcAmtRemng = 0m;
                                        else
                                            fcAmtRemng -= fcCurrDisbAmt;

                                        if (fcAmtRemng < 0)
                                            fcAmtRemng = 0m;

                                        if (fcAmtOverBase < 0)
                                            fcAmtOverBase = 0m;

                                        fix++;
                                    }
                                }
                            }
                            else if (faClmModfy[fix] == "G")                    // initial payment / percent of funds
                            {
                                // Modification G: either an initial payment limited by the funds
                                // or a share of fcAmtDisbursable, paid at once through
                                // MakePayments.
                                fiNumPass = 10;

                                // The initial payment is still owed while it exceeds principal
                                // paid. If it exceeds the funds, all funds go to it; otherwise the
                                // unpaid part does. An initial payment of 500 with 200 paid and
                                // 1000 on hand pays 300.
                                if (faClmInitPmt[fix] > 0 && faClmInitPmt[fix] > faClmPrinPaidToDate[fix])
                                {
                                    if (faClmInitPmt[fix] > fcAmtRemng)
                                        fcCurrDisbAmt = fcAmtRemng;
                                    else
                                        fcCurrDisbAmt = faClmInitPmt[fix] - faClmPrinPaidToDate[fix];

                                    faClmCurrntPmt[fix] = fcCurrDisbAmt;
                                    fcSecBalance -= faClmBalance[fix];
                                    MakePayments();
                                    fix++;
                                    continue;
                                }

                                // The percentage is applied to the funds saved in fcAmtDisbursable
                                // and capped at the balance: 2000 at 0.25 gives 500.
                                if (faClmDisbPct[fix] > 0)
                                {
                                    fcCurrDisbAmt = fcAmtDisbursable * faClmDisbPct[fix];
                                    fcCurrDisbAmt = MiscFunctions.Decimal2(fcCurrDisbAmt);

                                    if (fcCurrDisbAmt > faClmBalance[fix])
                                        fcCurrDisbAmt = faClmBalance[fix];

                                    faClmCurrntPmt[fix] = fcCurrDisbAmt;
                                    fcSecBalance -= faClmBalance[fix];
                                    MakePayments();
                                    fix++;
                                    continue;
                                }

                                // With neither an initial payment nor a percentage, the claim
                                // joins the fixed-payment pass and its balance is taken off the
                                // secured balance.
                                fcSecBalance -= faClmBalance[fix];
                                lbFixedPmtPass = true;
                            }
                            else if (faClmModfy[fix] == "I")                    // initial payment, then percent of receipts
                            {
                                // Modification I: the initial payment comes first, then a
                                // percentage of current receipts.
                                fiNumPass = 10;
                                lbPassOne = false;

                                // Released funds count toward the initial payment, and the payment
                                // is capped at both the funds and the balance.
                                if (faClmInitPmt[fix] > 0
                                    && faClmInitPmt[fix] > faClmPrinPaidToDate[fix] + faClmRlsdAmt[fix])
                                {
                                    if (faClmInitPmt[fix] > fcAmtRemng)
                                        fcCurrDisbAmt = fcAmtRemng;
                                    else
                                        fcCurrDisbAmt = faClmInitPmt[fix] - faClmPrinPaidToDate[fix];

                                    if (fcCurrDisbAmt > faClmBalance[fix])
                                        fcCurrDisbAmt = faClmBalance[fix];

                                    faClmCurrntPmt[fix] = fcCurrDisbAmt;
                                    fcSecBalance -= faClmBalance[fix];
                                    // The balance is saved. When this payment completes the
                                    // initial amount, the balance is set to the initial payment
                                    // for MakePayments, then restored as the saved balance less
                                    // the payment. A balance of 1000 with 200 paid and an initial
                                    // payment of 500 pays 300 and leaves 700.
                                    lcSvBalance = faClmBalance[fix];

                                    if (faClmPrinPaidToDate[fix] + fcCurrDisbAmt == faClmInitPmt[fix])
                                        faClmBalance[fix] = faClmInitPmt[fix];

                                    // Current receipts drop by the payment and are floored at
                                    // zero.
                                    fcCurrRcpts -= fcCurrDisbAmt;

                                    if (fcCurrRcpts < 0)
                                        fcCurrRcpts = 0m;

                                    MakePayments();
                                    faClmBalance[fix] = lcSvBalance - fcCurrDisbAmt;
                                }
                                else
                                {
                                    // Since && binds first, a claim with no initial payment enters
                                    // even without a percentage. A claim with principal paid takes
                                    // its percentage of current receipts, or of fcAmtDisbursable
                                    // if nothing is paid yet, rounded and capped at the balance.
                                    if (faClmDisbPct[fix] > 0
                                        && faClmInitPmt[fix] > 0
                                        && faClmInitPmt[fix] <= faClmPrinPaidToDate[fix]
                                        || faClmInitPmt[fix] == 0)
                                    {
                                        if (faClmPrinPaidToDate[fix] > 0)
                                        {
                                            if (fcCurrRcpts >= 0)
                                                fcCurrDisbAmt = fcCurrRcpts * faClmDisbPct[fix];
                                            else
                                                fcCurrDisbAmt = 0m;
                                        }
                                        else
                                        {
                                            fcCurrDisbAmt = fcAmtDisbursable * faClmDisbPct[fix];
                                        }

                                        fcCurrDisbAmt = MiscFunctions.Decimal2(fcCurrDisbAmt);

                                        if (fcCurrDisbAmt > faClmBalance[fix])
                                            fcCurrDisbAmt = faClmBalance[fix];

                                        faClmCurrntPmt[fix] = fcCurrDisbAmt;
                                        MakePayments();
                                        fcSecBalance -= fcCurrDisbAmt;
                                        fix++;
                                        continue;
                                    }

                                    fcSecBalance -= faClmBalance[fix];
                                    lbFixedPmtPass = true;
                                }
                            }
                            else if (fcwTotlFixdPmts != 0
                                     || fgbFixedArrearsExist
                                     || fgbGradClmPmtsExist)
                            {
                                // Any fixed payments, fixed arrears or graduated schedules send
                                // the claim through the fixed-payment pass.
                                lbReverseFee = true;
                                lbFixedPmtPass = true;
                            }
                            else
                            {
                                // Otherwise the range is paid pro rata.
                                lbProrateClaims = true;
                            }

                            if (lbFixedPmtPass)                                 // fixed payments & arrears
                            {
                                TotalPmts();

                                // On a second disbursement with fixed payments but no arrears, in
                                // the first pass, nothing is paid and the method ends.
                                if (fOptions.SecondDisb == true)
                                {
                                    if (fcwTotlArrears <= 0 && fcwTotlFixdPmts > 0 && fiNumPass == 1)
                                    {
                                        fcAmtRemng = 0m;
                                        fbDisburse = false;
                                        ClearArrays();
                                        return;
                                    }

                                    fixw = fix;
                                }

                                // fgCorXPass2 is cleared before CORXBackout runs; CORXBackout runs
                                // again before the arrears pass.
                                fgCorXPass2 = false;
                                CORXBackout();

                                fixw = fix;
                                while (fixw < fihix)
                                {
                                    // Since && binds first, fixed payments are zeroed for claims
                                    // without adequate-protection code C or P on an unconfirmed
                                    // case that is not closing. They are also zeroed for every
                                    // claim when disbursing is off and the case is not closing.
                                    if (faClmAPCode[fixw] != "C" && faClmAPCode[fixw] != "P" && !fbConfirmed && !fbClosing
                                        || !fbDisburse && !fbClosing)
                                    {
                                        faClmFixedPmt[fixw] = 0m;
                                    }

                                    // With negative arrears enabled, a claim at or below zero
                                    // arrears gets a WriteDisb call with zero amounts, its arrears
                                    // and flag N; fbArrears is raised for that call only.
                                    if (fgSUseNegativeArrears == "Y" && faClmArrears[fixw] <= 0)
                                    {
                                        fbArrears = true;
                                        WriteDisb(faCredNum[fixw],
                                                  fsCaseWork,
                                                  faClmNumber[fixw],
                                                  0.0m,
                                                  0.0m,
                                                  faClmHoldObj[fixw],
                                                  faClmArrears[fixw],
                                                  faClmAccruedIntAmt[fixw],
                                                  "N",
                                                  fgSRcptsAfter,
                                                  fgcTotalFeeAfter);
                                        fbArrears = false;
                                    }

                                    fixw++;
                                }

                                TotalPmts();

                                fixw = fix;

                                // Shortfall test. On a second disbursement, arrears exceed funds
                                // by more than 0.05 but stay below fixed payments, with no C
                                // fixed-payment claim. On a first disbursement, the smaller of the
                                // arrears and fixed-payment totals exceeds the funds. Funds and
                                // arrears must both be above zero.
                                if ((fOptions.SecondDisb == true
                                        && fcwTotlArrears > fcAmtRemng + .05m
                                        && fcwTotlArrears < fcwTotlFixdPmts
                                        && fcAmtRemng > 0
                                        && fcwTotlArrears > 0
                                        && !lbCClmPmt)
                                    || (fOptions.SecondDisb == false
                                        && fcwTotlFixdPmts > fcAmtRemng + .05m
                                        && fcwTotlArrears >= fcwTotlFixdPmts
                                        && fcAmtRemng > 0
                                        && fcwTotlArrears > 0)
                                    || (fOptions.SecondDisb == false
                                        && fcwTotlArrears > fcAmtRemng
                                        && fcwTotlArrears < fcwTotlFixdPmts
                                        && fcAmtRemng > 0
                                        && fcwTotlArrears > 0)
                                    || (fOptions.SecondDisb == false
                                        && fcwTotlFixdPmts > fcAmtRemng
                                        && fcwTotlArrears >= fcwTotlFixdPmts
                                        && fcAmtRemng > 0
                                        && fcwTotlArrears > 0))                 // not enough funds for the scheduled payments
                                {
                                    // Stop without proration when secured proration is off with
                                    // arrears not above fixed payments, or mortgage proration is
                                    // off on a C claim, outside closing. Each claim with arrears
                                    // and no release gets a zero WriteDisb carrying its arrears,
                                    // with fee flag Y only when fees are not taken on receipts.
                                    if (fOptions.SecondDisb == false && fsAllowProrateSec == "N" && !fbClosing && fcwTotlArrears <= fcwTotlFixdPmts
                                        || fOptions.SecondDisb == false && fsAllowProrateMtg == "N" && faClmClass[fix] == "C" && !fbClosing)
                                    {
                                        fixw = fix;
                                        while (fixw < fihix)
                                        {
                                            if (faClmArrears[fixw] != 0 && faClmRlsdAmt[fixw] == 0)
                                            {
                                                if (fiTrusteeFeeOnReceipts == 0)
                                                    lsFeeFlag = "Y";
                                                else
                                                    lsFeeFlag = "N";

                                                WriteDisb(faCredNum[fixw],
                                                          fsCaseWork,
                                                          faClmNumber[fixw],
                                                          0.0m,
                                                          0.0m,
                                                          faClmHoldObj[fixw],
                                                          faClmArrears[fixw],
                                                          faClmAccruedIntAmt[fixw],
                                                          lsFeeFlag,
                                                          fgSRcptsAfter,
                                                          fgcTotalFeeAfter);
                                            }

                                            fixw++;

                                            fcAmtRemng = 0m;
                                            fbDisburse = false;
                                        }

                                        fcRsrvforFee += fcRvrsdFee;
                                    }
                                    else if (fcwTotlArrears <= 0)
                                    {
                                        // With no arrears and proration forbidden, the pass stops:
                                        // the reversed fee goes back to the reserve, funds and
                                        // disbursing are cleared, and the arrays are cleared.
                                        if (fsAllowProrateSec == "N" && faClmClass[fix] != "C" && !fbClosing
                                            || (fsAllowProrateMtg == "N" && faClmClass[fix] == "C" && !fbClosing && !lbCClmPmt
                                                || fsAllowProrateSec == "N" && !fbClosing))
                                        {
                                            fcRsrvforFee += fcRvrsdFee;
                                            fcAmtRemng = 0m;
                                            fbDisburse = false;
                                            ClearArrays();
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Each fixed payment is scaled by the funds over total
                                        // fixed payments: fixed payments of 60 and 40 with 50
                                        // available become 30 and 20, rounded to cents.
                                        if (fcwTotlFixdPmts > fcAmtRemng)           // prorate the fixed payments
                                        {
                                            fixw = filix;
                                            while (fixw < fihix)
                                            {
                                                frPayPercent = (double)faClmFixedPmt[fixw] / (double)fcwTotlFixdPmts;
                                                lcWork = Pas.ToCurrency((double)fcAmtRemng * frPayPercent);
                                                faClmFixedPmt[fixw] = MiscFunctions.Decimal2(lcWork);
                                                fixw++;
                                            }

                                            MakePayments();
                                            fix = fihix;
                                            continue;
                                        }

                                        // Arrears proration, unless the proration flags forbid it
                                        // while fixed payments also exceed the funds. Claims held
                                        // with O or S use their working arrears for the share.
                                        // Arrears of 300 and 100 with 200 available give 150 and
                                        // 50.
                                        if (fcwTotlArrears >= fcAmtRemng && !lbCClmPmt)     // prorate the arrears
                                        {
                                            if (fOptions.SecondDisb == false && fsAllowProrateSec == "N" && faClmClass[fix] != "C" && fcwTotlFixdPmts > fcAmtRemng && !fbClosing
                                                || fOptions.SecondDisb == false && fsAllowProrateMtg == "N" && faClmClass[fix] == "C" && !fbClosing && fcwTotlFixdPmts > fcAmtRemng)
                                            {
                                                fcRsrvforFee += fcRvrsdFee;
                                                fcAmtRemng = 0m;
                                                fbDisburse = false;
                                                ClearArrays();
                                                return;
                                            }

                                            TotalPmts();

                                            fixw = filix;
                                            while (fixw < fihix)
                                            {
                                                if (faClmArrears[fixw] > 0)
                                                {
                                                    if (faClmHoldObj[fixw] != "O" && faClmHoldObj[fixw] != "S")
                                                        frPayPercent = (double)faClmArrears[fixw] / (double)fcwTotlArrears;
                                                    else
                                                        frPayPercent = (double)faClmWkArrears[fixw] / (double)fcwTotlArrears;

                                                    lcWork = Pas.ToCurrency((double)fcAmtRemng * frPayPercent);
                                                    faClmFixedPmt[fixw] = MiscFunctions.Decimal2(lcWork);
                                                }

                                                fixw++;
                                            }

                                            MakePayments();
                                            fix = fihix;
                                            continue;
                                        }

                                        // Claims marked as released are left out of paying arrears
                                        // in full.
                                        if (fcwTotlArrears < fcwTotlFixdPmts
                                            && fcwTotlArrears < fcAmtRemng
                                            && fOptions.SecondDisb == false)      // pay the arrears in full
                                        {
                                            fixw = filix;
                                            while (fixw < fihix)
                                            {
                                                if (faClmArrears[fixw] > 0 && faClmRlsdFlag[fixw] != "Y")
                                                    faClmCurrntPmt[fixw] = faClmArrears[fixw];

                                                fixw++;
                                            }

                                            MakePayments();
                                            fix = fihix;
                                            continue;
                                        }
                                    }
                                }

                                // Scheduled pass. It runs when the funds cover fixed payments
                                // within 0.05, or when arrears exist on a first disbursement. C
                                // claims are skipped when mortgage forward proration is off with
                                // negative arrears, or when lbSkipCArrears is set.
                                if (fcwTotlFixdPmts > 0 && fcwTotlFixdPmts <= fcAmtRemng + .05m
                                    || fcwTotlArrears > 0 && fOptions.SecondDisb == false)
                                {
                                    lbPayArrears = true;

                                    if (fsFwdProrateMtg == "N" && faClmClass[fixw] == "C" && fcwTotlArrears < 0
                                        || lbSkipCArrears && faClmClass[fixw] == "C")
                                    {
                                        lbPayArrears = false;
                                    }

                                    if (lbPayArrears)
                                    {
                                        // Fixed payments are capped at smaller positive arrears
                                        // before paying: arrears of 30 against a fixed payment of
                                        // 100 pay 30.
                                        fixw = filix;
                                        while (fixw < fihix)
                                        {
                                            if (faClmArrears[fixw] > 0 && faClmArrears[fixw] < faClmFixedPmt[fixw])
                                                faClmFixedPmt[fixw] = faClmArrears[fixw];

                                            fixw++;
                                        }

                                        fbArrearsPass = false;
                                        MakePayments();
                                    }

                                    TotalPmts();

                                    // fcwgTotlArrears is cleared once no arrears remain, and a
                                    // later repeat test reads it.
                                    if (fcwTotlArrears <= 0)
                                        fcwgTotlArrears = 0m;
                                }

                                // If any step above switched disbursing off, the method returns
                                // here.
                                if (!fbDisburse)
                                    return;

                                // Arrears pass setup. On unconfirmed cases, arrears are cleared
                                // for claims without code C or P. Working arrears are refreshed
                                // for claims that are not held or released, and fixed payments go
                                // back to their original values.
                                fbArrearsPass = true;

                                fixw = filix;
                                while (fixw < fihix)
                                {
                                    if (faClmAPCode[fixw] != "C" && faClmAPCode[fixw] != "P" && !fbConfirmed)
                                        faClmArrears[fixw] = 0m;

                                    if (faClmHoldObj[fixw] != "O"
                                        && faClmHoldObj[fixw] != "S"
                                        && faClmHoldObj[fixw] != "C"
                                        && faClmRlsdFlag[fixw] != "Y")
                                    {
                                        faClmWkArrears[fixw] = faClmArrears[fixw];
                                    }

                                    faClmFixedPmt[fixw] = faClmOrgFixedPmt[fixw];
                                    fixw++;
                                }

                                fixw = filix;
                                while (fixw < fihix)
                                {
                                    // When arrears reach the original balance and the funds cover
                                    // the balance plus current interest paid, the arrears become
                                    // the whole balance. Current interest is added to the balance
                                    // unless the claim is on the post-confirmation
                                    // adequate-protection sequence.
                                    if (faClmArrears[fixw] >= faClmOrgBalance[fixw]
                                        && fcAmtRemng >= faClmBalance[fixw] + faClmCurrIntPaid[fixw]
                                        && faClmBalance[fixw] > 0)
                                    {
                                        if (fPostConfAdeqProtSeq != faClmPmtSeq[fixw])
                                            faClmBalance[fixw] = faClmBalance[fixw] + faClmCurrIntPaid[fixw];

                                        faClmArrears[fixw] = faClmBalance[fixw];
                                    }
                                    else if (fcAmtRemng >= faClmBalance[fixw]
                                        && faClmPrinPaidToDate[fixw] < faTotalClmBalance[fixw]
                                        && fbConfirmed
                                        && faClmBalance[fixw] < fgSPayOffEarlyLimit
                                        && faClmClass[fixw] != "C"
                                        && fToday > frBarDate + 180d)              // pay off small claims early
                                    {
                                        // Early payoff needs a confirmed case and a non-C claim
                                        // below fgSPayOffEarlyLimit, with principal paid below the
                                        // total claim balance. The funds must cover the balance,
                                        // and fToday must exceed frBarDate by more than 180.
                                        faClmArrears[fixw] = faClmBalance[fixw];
                                    }

                                    // Working arrears are never left negative.
                                    if (faClmWkArrears[fixw] <= 0)
                                        faClmWkArrears[fixw] = 0m;

                                    fixw++;
                                }

                                fixw = filix;
                                while (fixw < fihix)
                                {
                                    // Since && binds first, claims on per-claim schedules that
                                    // have arrears, and any claim with a fixed payment, have the
                                    // fixed payment reset to the original.
                                    if (faClmArrears[fixw] > 0
                                        && (fPayArrearsperClaimSchedule == "Y" || faClmClass[fixw] == "C" && fPrtNumMonthsonC == "1")
                                        || faClmFixedPmt[fixw] > 0)
                                    {
                                        if (faClmFixedPmt[fixw] > 0 || fgbGradClmPmtsExist == true)
                                            fcClmFixedPmt = faClmOrgFixedPmt[fixw];

                                        faClmFixedPmt[fixw] = faClmOrgFixedPmt[fixw];
                                    }

                                    fixw++;
                                }

                                TotalPmts();

                                // One unit of the forward index is used up by the scheduled pass
                                // just made.
                                lcFwdIdx -= 1m;

                                // The arrears pass runs only while working arrears are due and
                                // more than 0.10 is available; lcSecFixedPmts keeps the
                                // fixed-payment total from before CORXBackout.
                                if (fcwkTotlArrears > 0 && fcAmtRemng > .1m)     // arrears pass
                                {
                                    lcSecFixedPmts = fcwTotlFixdPmts;
                                    CORXBackout();

                                    // When fixed payments are paid first on a first disbursement,
                                    // or not all arrears are prorated, working arrears are reset
                                    // from arrears.
                                    if (fPayFixedPmtFirst == "Y" && fOptions.SecondDisb == false
                                        || fProrateAllArrears == "N")
                                    {
                                        fixw = filix;
                                        while (fixw < fihix)
                                        {
                                            faClmWkArrears[fixw] = faClmArrears[fixw];
                                            fixw++;
                                        }
                                    }

                                    TotalPmts();

                                    if (fcAmtRemng > .1m)
                                    {
                                        if (fcwkTotlArrears >= fcAmtRemng)
                                        {
                                            // Funds plus reserve less accumulated fee at or below
                                            // the fixed-payment total means not even one round of
                                            // scheduled payments fits. If the proration flags
                                            // forbid partial payment, the pass stops and returns.
                                            if (fcAmtRemng + fcRsrvforFee - fcAccumFee <= lcSecFixedPmts && fcwkTotlArrears > 0)
                                            {
                                                if (fProrateAllArrears != "Y" && fsAllowProrateSec == "N" && !fbClosing && lbCClmPmt
                                                    || faClmClass[fix] != "C" && fsAllowProrateSec != "Y" && !fbCClaimsExist)
                                                {
                                                    fcRsrvforFee += fcRvrsdFee;
                                                    fcAmtRemng = 0m;
                                                    fbDisburse = false;
                                                    ClearArrays();
                                                    return;
                                                }
                                            }

                                            // The same test is made when arrears remain and not
                                            // all arrears are prorated. It stops for non-C claims
                                            // with secured proration off, or for a C claim with no
                                            // arrears and mortgage proration off.
                                            if (fcAmtRemng + fcRsrvforFee - fcAccumFee <= lcSecFixedPmts
                                                && fcwTotlArrears > 0
                                                && fProrateAllArrears != "Y")
                                            {
                                                if (fsAllowProrateSec == "N" && faClmClass[fix] != "C" && !fbClosing
                                                    || fsAllowProrateMtg == "N" && faClmClass[fix] == "C" && faClmArrears[fix] == 0 && !fbClosing)
                                                {
                                                    fcRsrvforFee += fcRvrsdFee;
                                                    fcAmtRemng = 0m;
                                                    fbDisburse = false;
                                                    ClearArrays();
                                                    return;
                                                }
                                            }

                                            fbArrears = true;

                                            // Whole installments only, unless all arrears are
                                            // prorated or secured proration is allowed, or when C
                                            // claims exist with mortgage proration off. lcWrkPmt
                                            // is one pool used by the claims in index order, so
                                            // earlier claims are served first.
                                            if (fProrateAllArrears != "Y" && fsAllowProrateSec != "Y" && !fbClosing
                                                || fbCClaimsExist && fsAllowProrateMtg == "N" && !fbClosing)
                                            {
                                                // pay whole scheduled payments only
                                                fbArrears = true;
                                                TotalPmts();

                                                liNumPmts = 0;
                                                fixw = filix;
                                                lcWrkPmt = fcAmtRemng;

                                                for (; fixw < fihix; fixw++)
                                                {
                                                    lcSaveArrears = faClmWkArrears[fixw];

                                                    // liNumPmts is the number of whole fixed-payment
                                                    // rounds that fit the smaller of funds and arrears:
                                                    // 250 over fixed arrears payments of 100 gives 2.
                                                    if (faClmClass[fixw] == "C" && fsAllowProrateMtg == "N"
                                                        || fcAmtRemng > fcwTotlArrFixdPmts && fsAllowProrateMtg == "N")
                                                    {
                                                        if (fcwTotlArrFixdPmts > 0)
                                                        {
                                                            if (fcwTotlArrears > fcAmtRemng)
                                                                liNumPmts = (int)decimal.Truncate(fcAmtRemng / fcwTotlArrFixdPmts);
                                                            else
                                                                liNumPmts = (int)decimal.Truncate(fcwTotlArrears / fcwTotlArrFixdPmts);
                                                        }

                                                        // fgcCurrentPayment is zeroed before the call, so
                                                        // only a positive value read afterwards replaces the
                                                        // claim's fixed payment.
                                                        fgcCurrentPayment = 0m;
                                                        fcClmFixedPmt = faClmFixedPmt[fixw];

                                                        if (HowManyClaimPayments(fCaseNo,
                                                                                 Pas.Copy(faClmNumber[fixw], 1, 3),
                                                                                 faClmSplit[fixw],
                                                                                 faClmClass[fixw],
                                                                                 faClmArrears[fixw],
                                                                                 faClmPrinPaidToDate[fixw] + faClmIntPdToDate[fixw],
                                                                                 frStartPmtDate,
                                                                                 ref faClmCurrntPmt[fixw]))
                                                        {
                                                            if (fgcCurrentPayment > 0)
                                                                fcClmFixedPmt = fgcCurrentPayment;

                                                            // A graduated schedule entry above the current fixed
                                                            // payment is lowered to it.
                                                            if (fcClmFixedPmt < faGradPmtSchedule[fiClmPmtIdx]
                                                                && faGradPmtSchedule[fiClmPmtIdx] > 0)
                                                            {
                                                                faGradPmtSchedule[fiClmPmtIdx] = fcClmFixedPmt;
                                                            }

                                                            faClmCurrntPmt[fixw] = 0m;

                                                            // Installments are counted one at a time while the
                                                            // pool and the claim's arrears each cover the next
                                                            // amount and the count stays within liNumPmts. Each
                                                            // step moves fiClmPmtIdx on and takes the next
                                                            // amount from faGradPmtSchedule. A fixed 100 with a
                                                            // pool of 250, arrears of 300 and two rounds pays
                                                            // 200 and leaves 50.
                                                            for (liPmtCnt = 1;
                                                                 lcWrkPmt >= fcClmFixedPmt && lcSaveArrears >= fcClmFixedPmt && liPmtCnt <= liNumPmts;
                                                                 liPmtCnt++)
                                                            {
                                                                lcWrkPmt -= fcClmFixedPmt;
                                                                lcSaveArrears -= fcClmFixedPmt;
                                                                faClmCurrntPmt[fixw] = faClmCurrntPmt[fixw] + fcClmFixedPmt;
                                                                fiClmPmtIdx++;
                                                                fcClmFixedPmt = faGradPmtSchedule[fiClmPmtIdx];
                                                                faClmOrgFixedPmt[fixw] = fcClmFixedPmt;
                                                            }

                                                            faClmCurrntPmt[fixw] = MiscFunctions.Decimal2(faClmCurrntPmt[fixw]);
                                                        }
                                                        else if (faClmOrgFixedPmt[fixw] > 0 && faClmOrgFixedPmt[fixw] <= faClmWkArrears[fixw])
                                                        {
                                                            // Without a schedule, liNumPmts whole original fixed
                                                            // payments are paid when one fits in the working
                                                            // arrears; otherwise the claim gets nothing.
                                                            lcWrkPmt -= faClmOrgFixedPmt[fixw] * liNumPmts;
                                                            lcSaveArrears -= faClmOrgFixedPmt[fixw] * liNumPmts;
                                                            faClmCurrntPmt[fixw] = MiscFunctions.Decimal2(faClmOrgFixedPmt[fixw] * liNumPmts);
                                                        }
                                                        else if (faClmOrgFixedPmt[fixw] > 0)
                                                        {
                                                            faClmCurrntPmt[fixw] = 0m;
                                                        }
                                                    }
                                                    else if (fcwTotlArrFixdPmts > 0 && fbCClaimsExist && fsAllowProrateMtg == "N")
                                                    {
                                                        // C claims with mortgage proration off still receive
                                                        // liNumPmts whole payments here.
                                                        faClmCurrntPmt[fixw] = MiscFunctions.Decimal2(faClmOrgFixedPmt[fixw] * liNumPmts);
                                                    }
                                                    else
                                                    {
                                                        if (fcwTotlArrFixdPmts > 0)
                                                        {
                                                            // Since && binds first, this runs with secured
                                                            // proration and no C claims, or with mortgage
                                                            // proration on. Each original fixed payment is
                                                            // scaled by (funds + reserve − accumulated fee) /
                                                            // lcSecFixedPmts, so 150 over 300 gives 0.5 and a
                                                            // payment of 100 pays 50. The continue still
                                                            // advances fixw.
                                                            if (!fbCClaimsExist && fsAllowProrateSec == "Y" || fsAllowProrateMtg == "Y")
                                                            {
                                                                lcPmtRatio = Pas.ToCurrency((double)(fcAmtRemng + fcRsrvforFee - fcAccumFee) / (double)lcSecFixedPmts);
                                                                faClmCurrntPmt[fixw] = MiscFunctions.Decimal2(faClmOrgFixedPmt[fixw] * lcPmtRatio);
                                                                continue;
                                                            }
                                                        }

                                                        // Otherwise a claim whose working arrears fit within
                                                        // both the funds and one fixed payment is paid its
                                                        // working arrears.
                                                        if (fcwTotlArrFixdPmts > 0
                                                            && faClmWkArrears[fixw] <= fcAmtRemng
                                                            && faClmWkArrears[fixw] <= faClmOrgFixedPmt[fixw])
                                                        {
                                                            faClmCurrntPmt[fixw] = faClmWkArrears[fixw];
                                                        }
                                                    }
                                                }

                                                MakePayments();
                                            }
                                            else
                                            {
                                                // prorate the funds over the arrears
                                                fbArrears = true;
                                                TotalPmts();

                                                // Proration over working arrears, with share =
                                                // working arrears / total working arrears. Arrears
                                                // of 300 and 100 with 200 on hand pay 150 and 50,
                                                // and claims without working arrears get 0.
                                                fixw = filix;
                                                while (fixw < fihix)
                                                {
                                                    faClmCurrntPmt[fixw] = 0.0m;
                                                    fcPmtPct = 0d;

                                                    if (faClmWkArrears[fixw] > 0)
                                                        fcPmtPct = (double)faClmWkArrears[fixw] / (double)fcwkTotlArrears;

                                                    lcWork = Pas.ToCurrency((double)fcAmtRemng * fcPmtPct);
                                                    faClmCurrntPmt[fixw] = MiscFunctions.Decimal2(lcWork);
                                                    fbArrearsPass = true;
                                                    fixw++;
                                                }

                                                MakePayments();
                                            }

                                            // If arrears still exceed the funds, disbursing stops
                                            // so no further pass runs.
                                            if (fcwTotlArrears > 0 && fcAmtRemng > 0 && fcwTotlArrears > fcAmtRemng)
                                                fbDisburse = false;
                                        }
                                        else
                                        {
                                            // enough funds for all arrears
                                            fixw = filix;
                                            // The funds cover all arrears, so each claim is paid
                                            // its working arrears and lcFwdIdx is floored at zero
                                            // for fixed-payment claims.
                                            while (fixw < fihix)
                                            {
                                                fbArrears = true;

                                                if (faClmFixedPmt[fixw] > 0)
                                                {
                                                    if (lcFwdIdx < 0)
                                                        lcFwdIdx = 0m;
                                                }

                                                faClmCurrntPmt[fixw] = 0.0m;

                                                if (faClmWkArrears[fixw] > 0)
                                                    faClmCurrntPmt[fixw] = MiscFunctions.Decimal2(faClmWkArrears[fixw]);

                                                fbArrearsPass = true;
                                                fixw++;
                                            }

                                            // Whole fixed-payment rounds left after arrears decide
                                            // the forward index: 80 left over fixed payments of
                                            // 100 gives 0.8, which is below 1, so pay-forward is
                                            // cancelled.
                                            lcWork = 0m;
                                            if (fcwTotlFixdPmts > 0 && faClmDispCd[fixw] != "Q")
                                                lcWork = Pas.ToCurrency((double)fcAmtRemng / (double)fcwTotlFixdPmts);

                                            if (lcWork < 1m)
                                                lcFwdIdx = 0m;

                                            MakePayments();
                                        }
                                    }
                                }

                                // Graduated payments are marked absent after the fixed-payment
                                // pass, and fix is set to fihix so the claim loop ends after the
                                // steps below.
                                fgbGradClmPmtsExist = false;
                                fix = fihix;

                                // On closing, current and fixed payments are zeroed before
                                // MakePayments runs.
                                if (fbClosing)
                                {
                                    fixw = filix;
                                    while (fixw < fihix)
                                    {
                                        faClmCurrntPmt[fixw] = 0m;
                                        faClmFixedPmt[fixw] = 0m;
                                        fixw++;
                                    }

                                    MakePayments();
                                }

                                // Pay-forward runs lcFwdIdx rounds while funds remain; with
                                // fHoldForwardPayment set, the claims are held with S first.
                                if (fcAmtRemng > 0 && (fsFwdProrateAllow == "Y" || fsFwdProrateAllow == "P"))     // pay forward
                                {
                                    if (fsFwdProrateAllow == "Y" && lcFwdIdx > 0)
                                    {
                                        fixw = filix;
                                        while (fixw < fihix)
                                        {
                                            if (fHoldForwardPayment == "Y")
                                                faClmHoldObj[fixw] = "S";

                                            fixw++;
                                        }
                                    }

                                    TotalPmts();

                                    lcWork = lcFwdIdx;
                                    if (faClmClass[liClmIdx] == "C" && fsFwdProrateMtg != "Y")
                                        lcWork = 0m;

                                    // Each round lowers lcWork by 1, so an index of 3 runs three
                                    // rounds. In each round, every eligible claim is paid its
                                    // fixed payment, or its balance if that is smaller, provided
                                    // total fixed payments fit the funds. Eligible means non-C,
                                    // not modification R and not no-fee, or C with mortgage
                                    // forward proration. fiNumPass grows with each payment.
                                    while (lcWork > 0)
                                    {
                                        for (liClmIdx = filix; liClmIdx < fihix; liClmIdx++)
                                        {
                                            if (faClmClass[liClmIdx] != "C" && faClmModfy[liClmIdx] != "R" && faClmNoFee[liClmIdx] != "Y"
                                                || faClmClass[liClmIdx] == "C" && fsFwdProrateMtg == "Y")
                                            {
                                                if (fcwTotlFixdPmts <= fcAmtRemng)
                                                {
                                                    if (faClmFixedPmt[liClmIdx] < faClmBalance[liClmIdx])
                                                    {
                                                        fcCurrDisbAmt = faClmFixedPmt[liClmIdx];
                                                        faClmCurrntPmt[liClmIdx] = faClmFixedPmt[liClmIdx];
                                                    }
                                                    else
                                                    {
                                                        fcCurrDisbAmt = faClmBalance[liClmIdx];
                                                        faClmCurrntPmt[liClmIdx] = faClmBalance[liClmIdx];
                                                    }

                                                    fiNumPass++;
                                                    MakePayments();
                                                }
                                            }
                                        }

                                        lcWork -= 1m;
                                    }
                                }
                            }
                            else if (lbProrateClaims && !lbReverseFee && fbDisburse)    // Prorata claims
                            {
                                // Pro rata route. Fixed payments are cleared and Z-held claims
                                // lose their balance, so the shares below follow balances alone.
                                fix = filix;
                                while (fix < fihix)
                                {
                                    faClmFixedPmt[fix] = 0m;

                                    if (faClmHoldObj[fix] == "Z")
                                        faClmBalance[fix] = 0m;

                                    fix++;
                                }

                                TotalPmts();

                                fix = filix;

                                // Max to unsecured: once unsecured paid plus funds reach the
                                // minimum, an unsecured claim that is not min-to-unsecured, with
                                // no secured priority balance, gets only what is still needed,
                                // capped at the total claim balance. A minimum of 1000 with 900
                                // paid and 300 on hand pays 100 and sets 200 aside in lcClmFee.
                                if (fgSMaxtoUnsecured == "Y"
                                    && fgcMintoUnsecured > 0
                                    && fgcUnSecPaid + fcAmtRemng >= fgcMintoUnsecured
                                    && (faClmClass[fix] == "U")
                                    && faClmModfy[fix] != "1"
                                    && faClmModfy[fix] != "9"
                                    && fcSecPrBalance <= 0)
                                {
                                    lfwOverRideUnsecFixedPayment = fgcMintoUnsecured - fgcUnSecPaid;

                                    if (lfwOverRideUnsecFixedPayment < 0)
                                        lfwOverRideUnsecFixedPayment = 0;

                                    if (fcwTotlClmBal < lfwOverRideUnsecFixedPayment)
                                        lfwOverRideUnsecFixedPayment = fcwTotlClmBal;

                                    lcClmFee = fcAmtRemng - lfwOverRideUnsecFixedPayment;

                                    fcAmtRemng = lfwOverRideUnsecFixedPayment;

                                    if (fTruFeeCalc == "3")
                                    {
                                        fcRvrsdFee = Pas.ToCurrency(((double)(fcAmtRemng - lfwOverRideUnsecFixedPayment) + (double)fcRsrvforFee) * frTruRate);
                                    }
                                    else
                                    {
                                        fcRvrsdFee = 0;

                                        if (fcAmtRemng - lfwOverRideUnsecFixedPayment > 0 && frTruDivRate > 0)
                                        {
                                            fcRvrsdFee = MiscFunctions.Decimal2(Pas.ToCurrency((double)(fcAmtRemng - lfwOverRideUnsecFixedPayment) * frTruRate));
                                            AddToErrorList("W Max to unsecured reached.");
                                        }
                                    }

                                    // A positive over-base amount is increased, and the reversed
                                    // fee is then taken from the reserve.
                                    if (fcAmtOverBase > 0)
                                    {
                                        fcAmtOverBase = fcAmtOverBase + (fcAmtRemng - lfwOverRideUnsecFixedPayment) + fcRvrsdFee;
                                    }

                                    fcRsrvforFee -= fcRvrsdFee;
                                }

                                // On a later pro rata pass, few funds may remain: less than one
                                // cent per claim and less than the first claim's balance. In that
                                // case the whole remainder is offered to each claim in turn
                                // through Make1Payment until none is left. With 10 claims the
                                // limit is 0.10.
                                if (lbClaimsPaidFirst == true &&
                                    (fihix - filix) / 100d > (double)fcAmtRemng &&
                                    faClmBalance[fix] > fcAmtRemng)                  // very few funds: pay them to the claims in order
                                {
                                    fix = filix;
                                    while (fix < fihix)
                                    {
                                        faClmCurrntPmt[fix] = fcAmtRemng;
                                        Make1Payment(fix);
                                        fix++;
                                        if (fcAmtRemng <= 0)
                                            fix = fihix;       // quit loop
                                    }
                                }

                                lbClaimsPaidFirst = true;

                                fix = filix;

                                // The funds cover every balance, so each claim is paid its
                                // balance, or its accrued interest when it is already paid in
                                // full. The loop then ends and the funds held in lcClmFee return
                                // to fcAmtRemng.
                                if (fcwTotlClmBal > 0 && fcAmtRemng > 0 && fcwTotlClmBal <=  fcAmtRemng)  // Distribution all funds, balances are less than funds on hand.
                                {
                                    fix = filix;
                                    while (fix < fihix)
                                    {
                                        if (faClmBalance[fix] == 0 && faClmAccruedIntAmt[fix] > 0.0m)  // Pay accrued on PIF claims
                                        {
                                            faClmCurrntPmt[fix] = faClmAccruedIntAmt[fix];
                                        }
                                        else
                                        {
                                            if (faClmBalance[fix] > fcAmtRemng)       // split up payment & accrued as individual claim
                                            {
                                                faClmCurrntPmt[fix] = fcAmtRemng;
                                                faClmAccruedIntAmt[fix] = fcAmtRemng - faClmBalance[fix];
                                            }
                                            else
                                            {
                                                faClmCurrntPmt[fix] = faClmBalance[fix];
                                            }

                                            faClmSvAccruedIntAmt[fix] = faClmAccruedIntAmt[fix];
                                        }

                                        fix++;
                                    }

                                    fix = filix;
                                    MakePayments();           // Distribution all funds, balances are less than funds on hand.
                                    fix = fihix;

                                    fcAmtRemng = lcClmFee + fcAmtRemng;
                                    lcClmFee = 0m;
                                    continue;
                                }

                                lbMaxAmtToPay = true;

                                // Even proration (Y for all claims, U for unsecured only) applies
                                // when something has been paid and more than one claim is left. A
                                // claim with disposition N, or a non-U claim in U mode, makes the
                                // range fall back to plain pro rata.
                                if (fsProrateEven == "Y" ||
                                    fsProrateEven == "U")
                                {
                                    if (fcwTotlPaid > 0 && fihix - fix > 1)
                                    {
                                        lbMaxAmtToPay = false;

                                        fix = filix;
                                        lfFwdIdx = 0;
                                        while (fix < fihix)
                                        {
                                            if (faClmDispCd[fix] == "N"
                                                || (fsProrateEven == "U" && faClmClass[fix] != "U"))
                                            {
                                                lbMaxAmtToPay = true;
                                                break;
                                            }

                                            if (faClmModfy[fix] == "L")
                                            {
                                                fix++;
                                                continue;
                                            }

                                            // Paid ratio = (principal + interest paid + released)
                                            // / (amount to pay + interest paid), and lfFwdIdx
                                            // keeps the highest. Modification L claims are
                                            // skipped.
                                            lfDist = 0;
                                            if (faClmAmtToPay[fix] > 0)
                                                lfDist = (double)(faClmPrinPaidToDate[fix] + faClmIntPdToDate[fix] + faClmRlsdAmt[fix]) / (double)(faClmAmtToPay[fix] + faClmIntPdToDate[fix]);

                                            if (lfDist > lfFwdIdx) lfFwdIdx = lfDist;

                                            fix++;
                                        }

                                        if (lbMaxAmtToPay == false)
                                        {
                                            fix = filix;
                                            lcWrkSecPmt = 0m;
                                            while (fix < fihix)
                                            {
                                                lcAmtDue = 0m;
                                                // Each claim's amount to equalize is what brings it
                                                // up to that ratio, floored at zero: ratios of 0.5
                                                // and 0.2 on 1000 each need 0 and 300.
                                                lcAmtDue = MiscFunctions.Decimal2(Pas.ToCurrency((double)(faClmAmtToPay[fix] + faClmIntPdToDate[fix]) * lfFwdIdx))
                                                                - faClmPrinPaidToDate[fix] - faClmIntPdToDate[fix] - faClmRlsdAmt[fix];

                                                if (lcAmtDue < 0)
                                                    lcAmtDue = 0m;

                                                if (faClmModfy[fix] == "L")
                                                    lcAmtDue = 0m;

                                                faClmAmttoEqualize[fix] = lcAmtDue;
                                                lcWrkSecPmt += lcAmtDue;

                                                fix++;
                                            }

                                            fix = filix;
                                            // If equalizing needs more than the funds, the funds
                                            // are shared by amount to equalize and capped at the
                                            // balance, so 150 available against 300 needed pays
                                            // that claim 150. Otherwise every claim gets its full
                                            // amount to equalize.
                                            if (lcWrkSecPmt > fcAmtRemng)
                                            {
                                                while (fix < fihix)                 // Now put the funds on hand proportionally in the new adjusted claim amts
                                                {
                                                    fcPmtPct = 0d;
                                                    if (lcWrkSecPmt > 0)
                                                        fcPmtPct = (double)faClmAmttoEqualize[fix] / (double)lcWrkSecPmt;

                                                    faClmCurrntPmt[fix] = Pas.ToCurrency((double)fcAmtRemng * fcPmtPct);
                                                    faClmCurrntPmt[fix] = MiscFunctions.Decimal2(faClmCurrntPmt[fix]);

                                                    if (faClmBalance[fix] < faClmCurrntPmt[fix])
                                                        faClmCurrntPmt[fix] = faClmBalance[fix];

                                                    fix++;
                                                }
                                            }
                                            else
                                            {
                                                while (fix < fihix)
                                                {
                                                    faClmCurrntPmt[fix] = faClmAmttoEqualize[fix];                      // Equalize all the claims to the highest percent paid
                                                    faClmCurrntPmt[fix] = MiscFunctions.Decimal2(faClmCurrntPmt[fix]);

                                                    fix++;
                                                }
                                            }

                                            fix = filix;
                                            MakePayments();                                                         // Pay all the claims
                                            fix = fihix;
                                            // When the funds run out the inner loop ends, since
                                            // fix is fihix. Otherwise the totals are refreshed and
                                            // the leftover flows into the later rounding steps.
                                            if (fcAmtRemng <= 0)
                                                continue;

                                            TotalPmts();
                                        }
                                    }
                                }

                                if (lbMaxAmtToPay == true)              // Prorata claims
                                {
                                    fix = filix;
                                    while (fix < fihix)
                                    {
                                        // Share = balance / total balance, so balances of 300 and
                                        // 100 with 200 available pay 150 and 50. On later passes,
                                        // a remainder under 0.10 that is below the balance goes
                                        // wholly to the claim. When funds exceed the total
                                        // balance, claims with a fixed payment take their share of
                                        // balance plus accrued interest.
                                        if (fcwTotlClmBal > 0)
                                            fcPmtPct = (double)faClmBalance[fix] / (double)fcwTotlClmBal;

                                        if (faClmBalance[fix] > fcAmtRemng
                                            && fiNumPass > 1
                                            && fcAmtRemng < .1m)
                                        {
                                            faClmCurrntPmt[fix] = fcAmtRemng;
                                        }
                                        else
                                        {
                                            if (fcwTotlClmBal > fcAmtRemng)
                                            {
                                                faClmCurrntPmt[fix] = Pas.ToCurrency((double)fcAmtRemng * fcPmtPct);
                                                faClmCurrntPmt[fix] = MiscFunctions.Decimal2(faClmCurrntPmt[fix]);
                                            }
                                            else if (faClmFixedPmt[fix] > 0)
                                            {
                                                faClmCurrntPmt[fix] = 
                                                    Pas.ToCurrency(
                                                        (double)(fcwTotlClmBal + 
                                                        fcwTotlAccrInt) * fcPmtPct);
                                            }
                                            faClmCurrntPmt[fix] = MiscFunctions.Decimal2(faClmCurrntPmt[fix]);
                                        }

                                        fix++;
                                    }
                                    fix = filix;
                                    MakePayments();                                                         // Pay all the claims
                                }

                                TotalPmts();

                                // The amount under 0.05 is placed on claims in index order, each
                                // taking what its balance allows, until it is used up.
                                if (fcAmtRemng != 0.0m && fcAmtRemng < .05m)      // adj remaining funds to largest claim so it is all paid
                                {
                                    lcWork = fcAmtRemng;

                                    fix = filix;
                                    while (fix < fihix)
                                    {
                                        if (fcwTotlClmBal > 0 && lcWork > 0)
                                        {
                                            if (faClmBalance[fix] >= lcWork)
                                            {
                                                faClmCurrntPmt[fix] = lcWork;
                                                lcWork = 0m;
                                            }
                                            else if (lcWork > faClmBalance[fix])
                                            {
                                                faClmCurrntPmt[fix] = faClmBalance[fix];
                                                lcWork = lcWork - faClmBalance[fix];
                                            }
                                        }

                                        fix++;
                                    }

                                    MakePayments();                                                         // Pay all the claims
                                }

                                // Another pro rata round runs when the funds exceed fcMinPmtAmt,
                                // or on closing or a tax-refund rerun. Otherwise a remainder at or
                                // below fcMinPmtAmt is dropped.
                                if (fcAmtRemng > 0
                                    && (fcAmtRemng > fcMinPmtAmt
                                        || fbClosing == true
                                        || fgbTaxRefundUnsecuredRerun == true))
                                {
                                    fix = filix;
                                    while (fix < fihix)
                                    {
                                        if (fcwTotlClmBal > 0 && fcwTotlClmBal > 0)
                                            fcPmtPct = ((double)faClmBalance[fix] / (double)fcwTotlClmBal);
                                        else
                                            fcPmtPct = 0d;

                                        faClmCurrntPmt[fix] = Pas.ToCurrency((double)fcAmtRemng * fcPmtPct);
                                        faClmCurrntPmt[fix] = MiscFunctions.Decimal2(faClmCurrntPmt[fix]);

                                        fix++;
                                    }
                                    fix = filix;

                                    MakePayments();                                                      // Pay all the claims
                                }
                                else if (fcAmtRemng <= fcMinPmtAmt)               // Clean up remaining funds if < 1
                                {
                                    fcAmtRemng = 0;
                                }

                                // Funds held aside under the unsecured cap rejoin fcAmtRemng
                                // before any later pass.
                                fix = fihix;
                                fcAmtRemng = lcClmFee + fcAmtRemng;
                                lcClmFee = 0m;
                                continue;
                            }

                            fix = fihix;
                        }
                    }
                }  // one pass

                // This restore runs after every pass and before the repeat decision, so the next
                // pass starts from the original fixed payments.
                fix = filix;
                while (fix < fihix)
                {
                    faClmFixedPmt[fix] = faClmOrgFixedPmt[fix];    // restore to max cp pmt
                    fix++;
                }

                fix = filix;
                TotalPmts();

                if (fbDisburse && frConfirmedDate > 10d)
                {
                    if ((fcSecBalance > 0 &&
                         fcAmtRemng > 0 &&
                         fiNumPass < 80 &&
                         fsClosingStatus == "Y" &&
                         fsPendingStatus == "P" &&
                         fsPayOffCloseSec == "Y" &&
                         fClmClsCd != "C" &&
                         fClmClsCd != "R" &&
                         fbConfirmed == true)
                        || (fcSecBalance > 0 &&
                            fcAmtRemng > 1.0m &&
                            fiNumPass < 80 &&
                            lcFwdIdx > fiNumPass &&
                            fsFwdProrateAllow == "Y" &&
                            fClmClsCd != "C")
                        || (fcAmtRemng > 1.00m &&
                            fiNumPass < 80 &&
                            !lbReverseFee &&
                            lbPassOne &&
                            fcwTotlClmBal > 0 &&
                            fClmClsCd != "C" &&
                            fClmClsCd != "R")
                        || (fcAmtRemng > 0.00m &&
                            fiNumPass < 80 &&
                            fcwTotlArrears > 0 &&
                            fbClosing == true &&
                            fClmClsCd != "C")
                        || (fClmClsCd == "C" &&
                            fcAmtRemng > 1.0m &&
                            fiNumPass < 80 &&
                            lcFwdIdx > fiNumPass &&
                            fsFwdProrateMtg == "Y"))
                    {
                        fbArrears = false;
                        fiNumPass += 1;

                        fix = filix;

                        // An L claim with attorney forward proration, not modification G or I,
                        // repeats at once without restoring fixed payments. The continue jumps to
                        // the do/while test, which sees lbRepeatClaim set.
                        if (faClmClass[fix] == "L" &&
                            fsAttyFwdProrate == "Y" &&
                            faClmModfy[fix] != "G" &&
                            faClmModfy[fix] != "I")        // lawpay
                        {
                            lbRepeatClaim = true;
                            lbThisPassTsr = true;
                            continue;
                        }

                        // Unless only current payments are wanted, fixed payments are restored and
                        // min-to-unsecured claims add their balances to fgcMintoUnsecured.
                        // fiNumPass rises a second time before the repeat.
                        if (faClmClass[fix] != "L" && fOptions.CurrentOnly == false)
                        {
                            fix = filix;
                            while (fix < fihix)
                            {
                                faClmFixedPmt[fix] = faClmOrgFixedPmt[fix];

                                if (faClmClass[fix] == "U")
                                {
                                    if (faClmModfy[fix] == "1" || faClmModfy[fix] == "9")
                                    {
                                        fgcMintoUnsecured += faClmBalance[fix];
                                        lcClmFee = 0m;
                                    }
                                }

                                fix++;
                            }

                            fiNumPass += 1;
                            fix = filix;

                            lbRepeatClaim = true;
                            lbThisPassTsr = true;
                            continue;
                        }
                    }
                    else
                    {
                        // Without the main repeat, a case on the fixed-payment route with secured
                        // proration, a secured balance and more than 1.00 left repeats only while
                        // lbPassOne holds, arrears remain and forward proration is allowed.
                        if (fcSecBalance > 0
                            && fcAmtRemng > 1.00m
                            && fiNumPass < 80)
                        {
                            if (lbReverseFee == true
                                && fsAllowProrateSec == "Y")
                            {
                                if (lbPassOne == true
                                    && fcwgTotlArrears > 0
                                    && fsFwdProrateAllow == "Y"
                                    && fcwTotlArrears > 0)
                                {
                                    fiNumPass += 1;
                                    fix = filix;

                                    lbRepeatClaim = true;
                                    lbThisPassTsr = true;

                                    continue;
                                }
                            }
                        }

                        // On closing, after a pro rata pass with claim balance left, another pass
                        // runs while more than 1.00 remains, or while any amount remains when the
                        // fee is taken on receipts.
                        if (lbClaimsPaidFirst
                            && fcAmtRemng > 1.00m
                            && fiNumPass < 80
                            && fbClosing == true
                            && fcwTotlClmBal > 0
                            || lbClaimsPaidFirst
                            && fcAmtRemng > 0.00m
                            && fiNumPass < 80
                            && fbClosing == true
                            && fcwTotlClmBal > 0
                            && fiTrusteeFeeOnReceipts == 1)
                        {
                            fiNumPass += 1;
                            fix = filix;

                            lbRepeatClaim = true;
                            lbThisPassTsr = true;

                            continue;
                        }
                    }

                    TotalPmts();

                    // 3rd pass
                    if (fsPaySecFirst == "Y" &&
                        fcwTotlClmBal > 0 &&
                        fcAmtRemng > fcwTotlFixdPmts &&
                        fiNumPass < 80 &&
                        fcSecBalance > 0)      // pay off secured if its funded
                    {
                        // Third pass: with secured claims paid first and funds covering the
                        // secured balance, the forward index becomes the number of whole
                        // fixed-payment rounds the funds hold. 350 over 100 gives 3, so each
                        // claim's arrears become three fixed payments and a new pass starts. With
                        // forward mortgage proration off and a C fixed-payment claim, only
                        // lbSkipCArrears is set.
                        if (fcSecBalance <= fcAmtRemng
                            || fcSecBalance == fcwTotlClmBal)
                        {
                            if (fcwTotlFixdPmts > 0)
                            {
                                if (fsFwdProrateMtg == "N" && lbCClmPmt != false)
                                {
                                    lbSkipCArrears = true;
                                }
                                else if (fgSPayOffSecEarlyAutomatic != "N")
                                {
                                    fcFwdIdx = decimal.Truncate(fcAmtRemng / fcwTotlFixdPmts);

                                    if (fcFwdIdx > 0)
                                    {
                                        while (fix < fihix)
                                        {
                                            faClmArrears[fix] = faClmFixedPmt[fix] * fcFwdIdx;
                                            fix++;
                                        }

                                        fbPaySecuredFirstArrearsClear = true;
                                        fiNumPass = fiNumPass + 1;
                                        fix = filix;

                                        lbRepeatClaim = true;
                                        lbThisPassTsr = true;
                                    }
                                }
                            }
                        }
                    }
                }
            } while (lbRepeatClaim);

            // Every path that reaches the end of the passes clears the arrays and marks fixed
            // payments as absent.
            ClearArrays();
            fgbFixedPmtsExist = false;
        }

    }
}
