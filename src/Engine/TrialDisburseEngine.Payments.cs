/*
 * Works out what each claim receives in a trial disbursement and reworks fixed payments and
 * reserved fee when the fund cannot cover them. Make1Payment handles one claim: it picks the
 * amount, caps it to the pool, adjusts it for released amounts, pays accrued interest before
 * principal, and lowers the balance, the arrears and the running totals. It then hands the result
 * to WriteDisb and clears the claim's working values. CORXBackout prorates fixed payments across
 * the claim range and then moves fee from fcRsrvforFee back into fcAmtRemng for fee-exempt claims,
 * calling TotalPmts to refresh the totals it divides by. All three methods step through claims
 * with the shared index fixw, so a call to TotalPmts leaves fixw at fihix and callers must set it
 * again.
 */
using System;
using MiroZo.Server.TrialDisbursement.Support;
using static MiroZo.Server.TrialDisbursement.Support.Pas;

namespace MiroZo.Server.TrialDisbursement.Engine
{
    /// <summary>
    /// Runs a trial disbursement.
    /// </summary>
    public sealed partial class TrialDisburseEngine : IDisposable
    {
        /// <summary>
        /// Pays the claim at index ixp. A nonzero fcCurrDisbAmt set before the call is used as the
        /// starting amount. On return fcCurrDisbAmt, fcCurrIntAmt and the claim's current,
        /// saved-arrears and released amounts are all zero.
        /// </summary>
        private void Make1Payment(int ixp)
        {
 
            // Every array access below goes through fixw, so it must point at this claim before
            // anything is read.
            fixw = ixp;
 
            // The claim's flags are copied into scalar fields, which later tests read instead of
            // the arrays.
            fswObjFlag = faClmHoldObj[fixw];
            fsClmAdeqProtCode = faClmAPCode[fixw];
            fClmClsCd = faClmClass[fixw];
            fsClmModify = faClmModfy[fixw];
            fsClmNoFee = faClmNoFee[fixw];

            // The interest part starts at zero and is set only in the accrued-interest step, so a
            // claim with no accrued interest is paid as principal only.
            fcCurrIntAmt = 0M;

            //  This computes the amount to pay to a claim

            if (fcCurrDisbAmt == 0M)
            {
                // A value preset by the caller takes precedence. Without one, the claim's stored
                // current payment is used.
                fcCurrDisbAmt = faClmCurrntPmt[fixw];
            }

            // The fixed payment is a fallback only when there is still no amount, this is not an
            // arrears pass, and no released claim has been handled yet. This method sets
            // fgbReleased but never clears it.
            if (fcCurrDisbAmt == 0.0M && faClmFixedPmt[fixw] > 0.0M && !fbArrears && !fgbReleased)
            {
                fcCurrDisbAmt = faClmFixedPmt[fixw];
                faClmCurrntPmt[fixw] = fcCurrDisbAmt;
            }

        

            // Caps the payment at the pool plus this claim's released amount. For example, with a
            // pool of 100, released 20 and a payment of 150, the payment becomes 120. No cap
            // applies when the pool is zero or negative.
            if (fcAmtRemng > 0M)
            {
                if (fcCurrDisbAmt > (fcAmtRemng + faClmRlsdAmt[fixw]))
                {
                    fcCurrDisbAmt = fcAmtRemng + faClmRlsdAmt[fixw];
                    faClmCurrntPmt[fixw] = fcCurrDisbAmt;
                }
            }

            // amount is still zero when the pool is reduced, so the whole payment comes off the
            // pool. The same variable is reused later for other values.
            decimal amount;
            amount = 0M;
            // The pool is reduced unless fsFwdProrateAllow is "D" and fsClosingStatus is not "Y".
            // For example, a pool of 100 and a payment of 40 leave 60.
            if ((fsFwdProrateAllow != "D") || (fsClosingStatus == "Y"))
            {
                if (fcAmtRemng > 0M)
                {
                    fcAmtRemng = fcAmtRemng - (fcCurrDisbAmt - amount);
                }
            }
            // Working arrears start as a copy of the arrears and are changed alongside them in the
            // released-amount branch.
            faClmWkArrears[fixw] = faClmArrears[fixw];

            // When the claim has a released amount, this branch rebuilds arrears, current payment
            // and the disbursed amount around it and marks fgbReleased for later claims.
            if (faClmRlsdAmt[fixw] > 0.0M)
            {
                fgbReleased = true;
                // Accrued interest is added to both arrears figures only if the payment covers the
                // balance, the arrears fit within the balance and the disposition code is not "Q".
                if (faClmArrears[fixw] > 0M && fcCurrDisbAmt >= faClmBalance[fixw] && faClmArrears[fixw] <= faClmBalance[fixw] && faClmDispCd[fixw] != "Q")
                {
                    faClmArrears[fixw] = faClmArrears[fixw] + faClmAccruedIntAmt[fixw];
                    faClmWkArrears[fixw] = faClmWkArrears[fixw] + faClmAccruedIntAmt[fixw];
                }
                // For fixed-payment claims flagged S or O, the arrears before release are saved
                // for WriteDisb and the released amount is taken off both arrears figures, each
                // floored at zero. For example, arrears 300 and released 500 give 0. The fee
                // branch below skips S and O, so the saved value is not overwritten.
                if (faClmFixedPmt[fixw] > 0M)
                {
                    if (fswObjFlag == "S" || fswObjFlag == "O")
                    {
                        faClmSvArrears[fixw] = faClmArrears[fixw];
                        faClmWkArrears[fixw] = faClmWkArrears[fixw] - faClmRlsdAmt[fixw];
                        faClmArrears[fixw] = faClmArrears[fixw] - faClmRlsdAmt[fixw];
                        if (faClmWkArrears[fixw] < 0M)
                        {
                            faClmWkArrears[fixw] = 0.0M;
                        }
                        if (faClmArrears[fixw] < 0M)
                        {
                            faClmArrears[fixw] = 0.0M;
                        }
                        faClmRlsdFlag[fixw] = "Y";
                    }
                }
                // For other flags, when released exceeds arrears and accrued interest exceeds that
                // excess, arrears become the interest minus the excess. For example, arrears 100,
                // released 150 and interest 80 give an excess of 50 and arrears of 30.
                if ((faClmFixedPmt[fixw] > 0M) && (fswObjFlag != "S") && (fswObjFlag != "O"))
                {
                    if ((faClmRlsdAmt[fixw] > faClmArrears[fixw]) && (faClmAccruedIntAmt[fixw] > (faClmRlsdAmt[fixw] - faClmArrears[fixw])))
                    {
                        faClmArrears[fixw] = faClmAccruedIntAmt[fixw] - (faClmRlsdAmt[fixw] - faClmArrears[fixw]);
                        faClmWkArrears[fixw] = faClmArrears[fixw];
                    }
                    fgbReleased = true;
                }
                if (faClmArrears[fixw] < 0M)
                {
                    faClmArrears[fixw] = 0M;
                }
                if (faClmWkArrears[fixw] < 0M)
                {
                    faClmWkArrears[fixw] = 0M;
                }
                // For S and O the disbursed amount becomes exactly the released amount. The
                // current payment grows by the released amount, less the fixed payment while
                // arrears still exceed it. For example, current 50, released 200, fixed 50 and
                // arrears 100 give current 200. Both results are floored at zero.
                if ((fswObjFlag == "S") || (fswObjFlag == "O"))
                {
                    if (fcRsrvforFee < 0M)
                    {
                        fcRsrvforFee = 0M;
                    }
                    fcCurrDisbAmt = faClmRlsdAmt[fixw];
                    if (faClmArrears[fixw] > faClmFixedPmt[fixw])
                    {
                        faClmCurrntPmt[fixw] = faClmCurrntPmt[fixw] + faClmRlsdAmt[fixw] - faClmFixedPmt[fixw];
                    }
                    else
                    {
                        faClmCurrntPmt[fixw] = faClmCurrntPmt[fixw] + faClmRlsdAmt[fixw];
                    }
                    if (fcCurrDisbAmt < 0M)
                    {
                        fcCurrDisbAmt = 0M;
                    }
                    if (faClmCurrntPmt[fixw] < 0M)
                    {
                        faClmCurrntPmt[fixw] = 0M;
                    }
                }
                else
                {
                    // For other flags, a released amount above balance plus accrued interest is
                    // cut to the balance, or to zero when the balance is negative. Only the
                    // uncapped path also takes the released amount off the arrears.
                    if (faClmRlsdAmt[fixw] > (faClmBalance[fixw] + faClmAccruedIntAmt[fixw]))
                    {
                        if (faClmBalance[fixw] < 0M)
                        {
                            faClmRlsdAmt[fixw] = 0M;
                        }
                        else
                        {
                            faClmRlsdAmt[fixw] = faClmBalance[fixw];
                        }
                        fcCurrDisbAmt = faClmRlsdAmt[fixw];
                        faClmCurrntPmt[fixw] = faClmCurrntPmt[fixw] + faClmRlsdAmt[fixw];
                    }
                    else
                    {
                        fcCurrDisbAmt = faClmRlsdAmt[fixw];
                        faClmCurrntPmt[fixw] = faClmCurrntPmt[fixw] + faClmRlsdAmt[fixw];
                        faClmArrears[fixw] = faClmArrears[fixw] - faClmRlsdAmt[fixw];
                        faClmWkArrears[fixw] = faClmWkArrears[fixw] - faClmRlsdAmt[fixw];
                    }
                    if (faClmArrears[fixw] < 0M)
                    {
                        faClmArrears[fixw] = 0M;
                    }
                }
                // This test is for a single space, which is distinct from the empty string tested
                // below.
                if (faClmBalance[fixw] > 0.0M && fswObjFlag == " ")
                {
                    fcTotObjHeld = fcTotObjHeld - faOrigRlsdAmt[fixw];
                }
                decimal balance;
                balance = faClmBalance[fixw];
                // Here amount works out to zero, so the pool is unchanged. The current payment
                // becomes the balance and the fixed payment is cleared, so later calls get no
                // fixed-payment fallback for this claim.
                if (fcCurrDisbAmt == balance && fswObjFlag == "")
                {
                    amount = fcCurrDisbAmt - faClmBalance[fixw];
                    fcAmtRemng = fcAmtRemng + amount;
                    fcCurrDisbAmt = faClmBalance[fixw];
                    faClmCurrntPmt[fixw] = faClmBalance[fixw];
                    faClmFixedPmt[fixw] = 0M;
                }
            }
            // Accrued interest is paid first. With interest 30 and a payment of 100, interest is
            // 30 and principal 70. With interest 150, interest is 100 and principal 0.
            if (faClmAccruedIntAmt[fixw] > 0.0M)
            {
                if (faClmAccruedIntAmt[fixw] > fcCurrDisbAmt)
                {
                    fcCurrIntAmt = fcCurrDisbAmt;
                    fcCurrDisbAmt = 0M;
                }
                else
                {
                    fcCurrDisbAmt = fcCurrDisbAmt - faClmAccruedIntAmt[fixw];
                    fcCurrIntAmt = faClmAccruedIntAmt[fixw];
                }
            }
      
            // Whatever interest was not covered stays accrued. In the second example above, 50
            // remains.
            faClmAccruedIntAmt[fixw] = faClmAccruedIntAmt[fixw] - fcCurrIntAmt;
       
            // Whether interest also comes off the balance depends on faClmPrinIntTotaled, on
            // closing, and on whether the balance covers both parts. For example, balance 100,
            // principal 70 and interest 30, with neither flag set, leave 0.
            if (faClmBalance[fixw] >= fcCurrDisbAmt)
            {
                if (faClmPrinIntTotaled[fixw] == "Y")
                {
                    if (faOrigRlsdAmt[fixw] > 0M)
                    {
                        faClmBalance[fixw] = faClmBalance[fixw] - fcCurrDisbAmt - fcCurrIntAmt;
                    }
                    else
                    {
                        faClmBalance[fixw] = faClmBalance[fixw] - fcCurrDisbAmt;
                    }
                }
                else if (fbClosing)
                {
                    faClmBalance[fixw] = faClmBalance[fixw] - fcCurrDisbAmt - fcCurrIntAmt;
                }
                else if (faClmBalance[fixw] >= (fcCurrDisbAmt + fcCurrIntAmt))
                {
                    faClmBalance[fixw] = faClmBalance[fixw] - fcCurrDisbAmt - fcCurrIntAmt;
                }
                else
                {
                    faClmBalance[fixw] = faClmBalance[fixw] - fcCurrDisbAmt;
                }
            }
            else
            {
                // The principal exceeds the balance. For a single-space flag the excess goes back
                // to the pool and the principal is reset. For example, balance 50, principal 70
                // and interest 30 add 50 to the pool and leave principal 20. The claim counts as
                // paid off, so fiClmcnt drops by one.
                if (fswObjFlag == " ")
                {
                    fcAmtRemng = fcAmtRemng + fcCurrDisbAmt + fcCurrIntAmt - faClmBalance[fixw];
                    fcCurrDisbAmt = faClmBalance[fixw] - fcCurrIntAmt;
                }
                faClmBalance[fixw] = 0M;
                fiClmcnt--;
        
            }
            // Because of operator precedence, this holds for any class other than C, U and R, and
            // for class U when the modify code is 1 or 9. Only those claims reduce fcSecBalance
            // and fcSecHeldAmt.
            if ((fClmClsCd != "C" && fClmClsCd != "U" && fClmClsCd != "R") ||
                (fClmClsCd == "S" && fsClmModify != "R" ||
                 (fClmClsCd == "S" && faClmNoFee[fixw] != "Y") ||
                 (fClmClsCd == "U" && fsClmModify == "1" || fClmClsCd == "U" && fsClmModify == "9")))
            {
                fcSecBalance = fcSecBalance - fcCurrDisbAmt - fcCurrIntAmt;
                fcSecHeldAmt = fcSecHeldAmt - fcCurrDisbAmt;
            }
            // For claims with an original fixed payment, arrears are cut by the payment only if no
            // released claim has been handled. If that makes them negative, the cut is undone and
            // the result floored at zero. For example, arrears 50 and payment 80 give -30, then
            // 50, then 0. Arrears that were already negative keep their value.
            if (faClmOrgFixedPmt[fixw] > 0M)
            {
                if (faClmArrears[fixw] > 0M && !fgbReleased)
                {
                    faClmArrears[fixw] = faClmArrears[fixw] - fcCurrDisbAmt - fcCurrIntAmt;
                }
                if (faClmArrears[fixw] < 0M)
                {
                    faClmArrears[fixw] = faClmArrears[fixw] + fcCurrDisbAmt + fcCurrIntAmt;
                    if (faClmArrears[fixw] > 0M)
                    {
                        faClmArrears[fixw] = 0M;
                    }
                }
                fcwgTotlArrears = fcwgTotlArrears - fcCurrDisbAmt - fcCurrIntAmt;
                if (fcwgTotlArrears < 0M)
                {
                    fcwgTotlArrears = 0M;
                }
                if (fcwgTotlArrears < 0M)
                {
                    fcwgTotlArrears = 0M;
                }
            }
            string swDefFee;
            if (((fswObjFlag != "O") && (fswObjFlag != "S")) && (fswObjFlag != "P"))
            {
                if (fTruFeeCalc == "3")
                {
                    amount = ToCurrency((double)(fcCurrDisbAmt + fcCurrIntAmt) * frTruRate);
                }
                else
                {
                    amount = ToCurrency((double)(fcCurrDisbAmt + fcCurrIntAmt) * frTruRate);
                }
                amount = MiscFunctions.Decimal2(amount);
                if (amount < 0.01M)
                {
                    amount = 0M;
                }
                // For flags other than O, S and P, the arrears after payment are what WriteDisb
                // receives as saved arrears.
                faClmSvArrears[fixw] = faClmArrears[fixw];
                // Decides which running total takes the payment. fcCurrTotPd takes non-C, non-R
                // claims whose fee is not waived, and class C with modify F. fcCurrTotConPd takes
                // the other non-R claims. R claims go into fcCurrTotPd only when fgSFeeonRefunds
                // is C or Y.
                if (((faClmClass[fixw] != "C") && faClmNoFee[fixw] != "Y" && faClmClass[fixw] != "R")
                    || ((faClmClass[fixw] == "C") && (faClmModfy[fixw] == "F")))
                {

                    fcCurrTotPd = fcCurrTotPd + fcCurrDisbAmt + fcCurrIntAmt;

                }
                else if (faClmClass[fixw] != "R")
                {

                    fcCurrTotConPd = fcCurrTotConPd + fcCurrDisbAmt + fcCurrIntAmt;

                }
                else if (faClmClass[fixw] == "R")
                {
                    if (fgSFeeonRefunds == "C" || fgSFeeonRefunds == "Y")
                    {
                        fcCurrTotPd = fcCurrTotPd + fcCurrDisbAmt + fcCurrIntAmt;
                    }

                }


                // Every claim in this branch adds to fcTotalDisbursed and lowers fcTotlBalDue,
                // which is floored at zero, as is fcCurrTotPd.
                fcTotalDisbursed = fcTotalDisbursed + fcCurrDisbAmt + fcCurrIntAmt;
                fcTotlBalDue = fcTotlBalDue - fcCurrDisbAmt - fcCurrIntAmt;
                if (fcTotlBalDue < 0M)
                {
                    fcTotlBalDue = 0M;
                }
                if (fcCurrTotPd < 0M)
                {
                    fcCurrTotPd = 0M;
                }
                // swDefFee is set the same way in both branches, so WriteDisb always gets a value.
                // It is "Y" only when fiTrusteeFeeOnReceipts is zero.
                if (fiTrusteeFeeOnReceipts == 0)
                {
                    swDefFee = "Y";
                }
                else
                {
                    swDefFee = "N";
                }
            }
            else
            {
                if (fiTrusteeFeeOnReceipts == 0)
                {
                    swDefFee = "Y";
                }
                else
                {
                    swDefFee = "N";
                }
            }
            // The to-date totals must be updated before the write and before the working values
            // are cleared below.
            faClmIntPdToDate[fixw] = faClmIntPdToDate[fixw] + fcCurrIntAmt;

            faClmPrinPaidToDate[fixw] = faClmPrinPaidToDate[fixw] + fcCurrDisbAmt;
            // WriteDisb receives the final principal and interest, the saved arrears and the
            // accrued interest still owed after this payment.
            WriteDisb(faCredNum[fixw], fsCaseWork, faClmNumber[fixw],
               fcCurrDisbAmt, fcCurrIntAmt, fswObjFlag,
               faClmSvArrears[fixw], faClmAccruedIntAmt[fixw],
               swDefFee, fgSRcptsAfter, fgcTotalFeeAfter);
            // Clearing these values means the next call starts from the next claim's stored
            // current payment unless the caller presets fcCurrDisbAmt.
            faClmCurrntPmt[fixw] = 0M;
            faClmSvArrears[fixw] = 0M;
            faClmRlsdAmt[fixw] = 0M;
            fcCurrDisbAmt = 0M;
            fcCurrIntAmt = 0M;
 
        }
        //**************************************************************************
        private void CORXBackout()
        {
            // The first loop reworks each claim's fixed payment against the pool. It uses pass-one
            // rules when fgCorXPass2 is false and second-pass rules otherwise, and it notes
            // fee-exempt claims. The second loop then moves fee from fcRsrvforFee into fcAmtRemng
            // for those claims.
            decimal remngFee;
            bool prorated;
            //  This changes the fee to be disbursed and to apply
            //  when a disbursement contains a COR-X.
            //  Passes are made until the arrears are less than the payment.
            decimal exemptFixedTotal;
            bool exemptClaimsExist;
            // pmtMultiple is set only when fcwTotlFixdPmts is positive. That total does not change
            // during the loop, so otherwise it stays zero and the affected claims get zero working
            // arrears.
            int pmtMultiple = 0;
            exemptClaimsExist = false;
            prorated = false;
            // TotalPmts refreshes the totals used as divisors below and leaves fixw at fihix,
            // which is why the loop resets it.
            TotalPmts();
            exemptFixedTotal = 0M;

            TotalPmts();

            bool fbMCFexists = false;
            // fbMCFexists is decided once, from the claim at index fix, before the loop starts.
            if (faClmClass[fix] == "C" && faClmFixedPmt[fix] > 0M)
            {
                fbMCFexists = true;
        }

            //  This circued the claims per the Trustee fee on Gross/Balance paid
            fixw = filix;
            // Claims are visited from filix up to, but not including, fihix.
            while (fixw < fihix)
            {
                if (!fgCorXPass2)
                {
                    if (faClmClass[fixw] == "C" || fbClosing || fOptions.SecondDisb || fbCClaimsExist)
                    {
                        if (!(fsAllowProrateMtg == "N" && faClmClass[fixw] == "C" && !fbClosing && !fOptions.SecondDisb))
                        {
                            if (!(fsAllowProrateSec == "N" && fbClosing && !fOptions.SecondDisb))
                        {
                            // When fixed payments are paid first, the original fixed payment is
                            // prorated by its share of fcwTotlArrFixdPmts once that total exceeds
                            // the pool plus fee on it. For example, with a pool of 900, a total of
                            // 1000 and a rate of 0.05, 1000 exceeds 950, so an original fixed
                            // payment of 200 becomes 180. On a second disbursement it is capped at
                            // the original arrears.
                            if ((fPayFixedPmtFirst == "Y" && !fOptions.SecondDisb && fsAllowProrateSec == "Y" && !fbMCFexists)
                                || (fPayFixedPmtFirst == "Y" && fOptions.SecondDisb && !fbMCFexists))
                            {
                                if ((double)fcwTotlArrFixdPmts > (double)fcAmtRemng + (double)fcwTotlArrFixdPmts * frTruRate
                                    && fcwTotlFixdPmts > 0M && faClmOrgArrears[fixw] > 0M)
                                {
                                    faClmOrgFixedPmt[fixw] = ToCurrency((double)fcAmtRemng * ((double)faClmOrgFixedPmt[fixw] / (double)fcwTotlArrFixdPmts));
                                    faClmOrgFixedPmt[fixw] = MiscFunctions.Decimal2(faClmOrgFixedPmt[fixw]);
                                    faClmFixedPmt[fixw] = MiscFunctions.Decimal2(faClmOrgFixedPmt[fixw]);
                                    if (fOptions.SecondDisb && faClmFixedPmt[fixw] > faClmOrgArrears[fixw])
                                    {
                                        faClmFixedPmt[fixw] = faClmOrgArrears[fixw];
                                    }
                                    prorated = true;
                                }
                            }
                            else if (fcwTotlArrears > fcwTotlFixdPmts
                                     && fcwTotlArrears >= fcAmtRemng && fcwTotlFixdPmts > 0M
                                     && faClmArrears[fixw] > 0M && !fbCClaimsExist)
                            {
                                // The fixed payment becomes the pool times this claim's share of
                                // total arrears, using working arrears for S and O. For example, a
                                // pool of 600, total arrears of 1200 and claim arrears of 300 give
                                // 150.
                                if (faClmHoldObj[fixw] != "O" && faClmHoldObj[fixw] != "S")
                                {
                                    faClmFixedPmt[fixw] = ToCurrency((double)fcAmtRemng * ((double)faClmArrears[fixw] / (double)fcwTotlArrears));
                                }
                                else
                                {
                                    faClmFixedPmt[fixw] = ToCurrency((double)fcAmtRemng * ((double)faClmWkArrears[fixw] / (double)fcwTotlArrears));
                                }
                                faClmFixedPmt[fixw] = MiscFunctions.Decimal2(faClmFixedPmt[fixw]);
                                prorated = true;
                            }
                            else if ((double)fcwTotlFixdPmts > (double)fcAmtRemng + (double)fcwTotlFixdPmts * frTruRate
                                     && fcwTotlFixdPmts > 0M
                                     && faClmArrears[fixw] > 0M && !fbCClaimsExist)
                            {
                                // When total fixed payments exceed the pool plus fee on them, each
                                // fixed payment is scaled by the pool's share. For example, totals
                                // 500, pool 400 and rate 0.1 give 500 > 440, so a fixed payment of
                                // 100 becomes 80.
                                faClmFixedPmt[fixw] = ToCurrency((double)fcAmtRemng * ((double)faClmFixedPmt[fixw] / (double)fcwTotlFixdPmts));
                                faClmFixedPmt[fixw] = MiscFunctions.Decimal2(faClmFixedPmt[fixw]);
                                prorated = true;
                            }
                        }
                        }
                    }
                }
                else if (fProrateAllArrears == "N"
                         || (fsAllowProrateMtg == "N" && fbCClaimsExist && !fbClosing))
                {

                    // On the second pass, when the pool plus reserved fee covers the fixed
                    // payments but not the arrears, each claim gets a whole number of its fixed
                    // payments. Fee-exempt claims also count the reserved fee. For example, a pool
                    // of 1000 and fixed payments totalling 400 give 2.5 - 0.5, rounded to 2, so a
                    // fixed payment of 150 becomes working arrears of 300.
                    if ((fcAmtRemng + fcRsrvforFee) >= fcwTotlFixdPmts && fcwTotlArrears > 0M)
                    {

                        if (fcwTotlArrears > (fcAmtRemng + fcRsrvforFee))
                        {
                            if (fcwTotlFixdPmts > 0M)
                            {
                                if ((faClmClass[fixw] == "C")
                                    && faClmModfy[fixw] != "F"
                                    || faClmNoFee[fixw] == "Y")
                                {
                                    pmtMultiple = (int)(Round((double)(fcAmtRemng + fcRsrvforFee) / (double)fcwTotlFixdPmts - 0.5));
                                }
                                else
                                {
                                    pmtMultiple = (int)(Round((double)fcAmtRemng / (double)fcwTotlFixdPmts - 0.5));
                                }
                            }
                            faClmWkArrears[fixw] = faClmFixedPmt[fixw] * pmtMultiple;
                            faClmWkArrears[fixw] = MiscFunctions.Decimal2(faClmWkArrears[fixw]);
                        }
                        // This replaces the fixed payment even when arrears fit within the pool.
                        // In that case it takes the unchanged working arrears.
                        faClmFixedPmt[fixw] = MiscFunctions.Decimal2(faClmWkArrears[fixw]);

                    }
                }
                else
                {
                    // Otherwise the fixed payment is cleared and rebuilt from working arrears:
                    // prorated when arrears exceed pool plus fee, taken in full when they are
                    // below it, and left at zero when they are equal. For example, a pool of 500,
                    // arrears of 1000 and working arrears of 250 give 125.
                    faClmFixedPmt[fixw] = 0.00M;
                    if (fcwTotlArrears > (fcAmtRemng + fcRsrvforFee) && fcwTotlArrears > 0M
                        && fcAmtRemng > 0M && fgCorXPass2 && faClmWkArrears[fixw] > 0M)
                    {

                        faClmWkArrears[fixw] = ToCurrency((double)fcAmtRemng * ((double)faClmWkArrears[fixw] / (double)fcwTotlArrears));
                        faClmWkArrears[fixw] = MiscFunctions.Decimal2(faClmWkArrears[fixw]);
                        faClmFixedPmt[fixw] = MiscFunctions.Decimal2(faClmWkArrears[fixw]);

                        prorated = true;
                    }
                    else if (fcwTotlArrears < (fcAmtRemng + fcRsrvforFee) && fcwTotlArrears > 0M
                             && fcAmtRemng > 0M && fgCorXPass2 && faClmWkArrears[fixw] > 0M)
                    {

                        faClmFixedPmt[fixw] = MiscFunctions.Decimal2(faClmWkArrears[fixw]);
                        prorated = true;
                    }
                }
                // Exempt claims are class C without modify F, or no-fee claims not in class R.
                // Only these trigger the second loop.
                if (((faClmClass[fixw] == "C") && faClmModfy[fixw] != "F")
                    || (faClmNoFee[fixw] == "Y" && faClmClass[fixw] != "R"))
                {
                    exemptClaimsExist = true;
                    exemptFixedTotal = exemptFixedTotal + faClmFixedPmt[fixw];
                }

                fixw++;
            }

            // The totals are refreshed because the loop above changed fixed payments and working
            // arrears.
            TotalPmts();

            if (exemptClaimsExist)
            {
                // The second loop skips class C with modify F, skips no-fee claims when no fee is
                // reserved and fiTrusteeFeeOnReceipts is below 1, and skips claims that are
                // neither class C nor no-fee.
                fixw = filix;
                while (fixw < fihix)
                {
                    if (((faClmClass[fixw] == "C") && faClmModfy[fixw] == "F")) //   MCF modify fee claim/discouned but recd
                    {
                        fixw++;
                        continue;
                    }
                    if (faClmNoFee[fixw] == "Y" && fcRsrvforFee <= 0M && fiTrusteeFeeOnReceipts < 1)
                    {
                        fixw++;
                        continue;
                    }
                    if (faClmClass[fixw] != "C" && faClmNoFee[fixw] != "Y" )
                    {
                        fixw++;
                        continue;
                    }
                    // fcRvrsdFee is reset for each claim. It holds the fee that moves from the
                    // reserve back into the pool.
                    fcRvrsdFee = 0M;
                    // On a second disbursement, only claims that still have arrears take part.
                    if ((fOptions.SecondDisb && faClmArrears[fixw] > 0M) || !fOptions.SecondDisb)
                    {
                        if (faClmFixedPmt[fixw] > 0M)
                        {
                            // Fee on the pool, either at the rate or by grossing up. With a pool
                            // of 950 and a rate of 0.05, calc "3" gives 47.50 and the other method
                            // gives 1000.
                            if (fTruFeeCalc == "3")
                            {
                                remngFee = ToCurrency((double)fcAmtRemng * frTruRate);
                            }
                            else
                            {
                                remngFee = ToCurrency((double)fcAmtRemng / (1.00 - frTruRate));
                            }
                            remngFee = MiscFunctions.Decimal2(remngFee);

                            if (faClmFixedPmt[fixw] > 0M)
                            {
                                fcRvrsdFee = 0M;
                                if (fTruFeeCalc == "3")
                                {

                                    // With calc "3", the fee is a straight rate on the fixed
                                    // payment. For example, 200 at 0.05 gives 10.
                                    fcRvrsdFee = ToCurrency((double)faClmFixedPmt[fixw] * frTruRate);
                                }
                                else
                                {
                                    if (fbClosing
                                        && ((faClmFixedPmt[fixw] < faClmArrears[fixw] && fcAmtOverBase >= 0M
                                             && faClmArrears[fixw] > fcAmtRemng && !prorated)
                                            || (faClmFixedPmt[fixw] == faClmBalance[fixw]
                                                && (fcRsrvforFee + fcAmtRemng) <= faClmBalance[fixw])))
                                    {
                                        // Grosses the fixed payment up by frTruDivRate and keeps
                                        // the difference. For example, 190 with a rate of 0.95
                                        // gives 200 - 190 = 10.
                                        fcRvrsdFee = ToCurrency((double)faClmFixedPmt[fixw] / frTruDivRate - (double)faClmFixedPmt[fixw]);
                                    }
                                    else if (fcAmtRemng < faClmFixedPmt[fixw] && faClmArrears[fixw] > 0M && frTruDivRate != 1.00)
                                    {
                                        // When the pool is smaller than the fixed payment, the fee
                                        // comes from the smaller of pool and arrears. The
                                        // frTruDivRate != 1 check keeps 1/(1 - rate) from dividing
                                        // by zero. For example, with rate 0.95 the divisor is 19,
                                        // so a pool of 100 gives 5.26.
                                        if (faClmArrears[fixw] >= fcAmtRemng)
                                        {
                                            fcRvrsdFee = ToCurrency((double)fcAmtRemng / (1.00 / (1.00 - frTruDivRate) - 1.00));
                                        }
                                        else
                                        {
                                            fcRvrsdFee = ToCurrency((double)faClmArrears[fixw] / (1.00 / (1.00 - frTruDivRate) - 1.00));
                                        }
                                        exemptFixedTotal = exemptFixedTotal - (faClmFixedPmt[fixw] - (fcAmtRemng - MiscFunctions.Decimal2(fcRvrsdFee)));
                                    }
                                    else if (fbClosing && fcAmtRemng == faClmFixedPmt[fixw])
                                    {
                                        // At closing, when the pool exactly equals the fixed
                                        // payment, the same gross-up as the first closing case
                                        // applies.
                                        fcRvrsdFee = ToCurrency((double)faClmFixedPmt[fixw] / frTruDivRate - (double)faClmFixedPmt[fixw]);
                                    }
                                    else if (fcAmtRemng >= faClmFixedPmt[fixw])
                                    {
                                        // When the pool covers the fixed payment, the fee is the
                                        // gross-up by the rate. For example, 190 at 0.05 gives 200
                                        // - 190 = 10.
                                        fcRvrsdFee = ToCurrency((double)faClmFixedPmt[fixw] / (1.00 - frTruRate) - (double)faClmFixedPmt[fixw]);
                                    }
                                }

                            }
                            else if (faClmBalance[fixw] <= (fcRsrvforFee + fcAmtRemng))
                            {
                                if (fTruFeeCalc == "3")
                                {
                                    fcRvrsdFee = ToCurrency((double)(faClmBalance[fixw] + fcRsrvforFee) * frTruRate);
                                }
                                else
                                {
                                    fcRvrsdFee = ToCurrency((double)faClmBalance[fixw] * frTruRate);
                                }
                                fcRvrsdFee = MiscFunctions.Decimal2(fcRvrsdFee);
                            }
                            else if (faClmBalance[fixw] > (fcRsrvforFee + fcAmtRemng))
                            {
                                fcAmtRemng = fcAmtRemng + remngFee;
                                fcRsrvforFee = fcRsrvforFee - remngFee;
                            }
                            fcRvrsdFee = MiscFunctions.Decimal2(fcRvrsdFee);
                            // The moved fee can never exceed what is reserved. For example, with a
                            // reserve of 8 and a fee of 10, only 8 moves, the pool gains 8 and the
                            // reserve falls to 0.
                            if (fcRvrsdFee > fcRsrvforFee)
                            {
                                fcRvrsdFee = fcRsrvforFee;
                           }
                            fcAmtRemng = fcAmtRemng + fcRvrsdFee;
                            fcRsrvforFee = fcRsrvforFee - fcRvrsdFee;
                            // After proration the fee is added to the fixed payment, but only
                            // while the result stays within the claim's arrears.
                            if (prorated && faClmFixedPmt[fixw] + fcRvrsdFee <= faClmArrears[fixw])
                            {
                                faClmFixedPmt[fixw] = faClmFixedPmt[fixw] + fcRvrsdFee;
                            }
                        }
                        else if (fgCorXPass2 && faClmFixedPmt[fixw] == 0M)
                        {
                            // On the second pass a claim with no fixed payment gets its fee moved
                            // back to the pool, as in the first branch.
                            if (faClmFixedPmt[fixw] == 0M && faClmBalance[fixw] <= (fcRsrvforFee + fcAmtRemng))
                            {
                                // If the balance fits in pool plus reserve, the fee is on the
                                // balance, and calc "3" includes the reserve. Otherwise the fee is
                                // the rate on the pool. The same cap and transfer follow.
                                if (fTruFeeCalc == "3")
                                {
                                    fcRvrsdFee = ToCurrency((double)(faClmBalance[fixw] + fcRsrvforFee) * frTruRate);
                                }
                                else
                                {
                                    fcRvrsdFee = ToCurrency((double)faClmBalance[fixw] * frTruRate);
                                }
                                fcRvrsdFee = MiscFunctions.Decimal2(fcRvrsdFee);
                            }
                            else if (faClmFixedPmt[fixw] == 0M && faClmBalance[fixw] > (fcRsrvforFee + fcAmtRemng))
                            {
                                fcRvrsdFee = ToCurrency((double)fcAmtRemng * frTruRate);
                            }
                            fcRvrsdFee = MiscFunctions.Decimal2(fcRvrsdFee);
                            if (fcRvrsdFee > fcRsrvforFee)
                            {
                                fcRvrsdFee = fcRsrvforFee;
                            }
                            fcAmtRemng = fcAmtRemng + fcRvrsdFee;
                            fcRsrvforFee = fcRsrvforFee - fcRvrsdFee;
                            // Unlike the first branch, the fee is added here without checking it
                            // against arrears.
                            if (prorated)
                            {
                                faClmFixedPmt[fixw] = faClmFixedPmt[fixw] + fcRvrsdFee;
                            }
                        }


                    }
                    fixw++;
               }
            }
        }
        //**************************************************************************
        private void TotalPmts()
        {
            //  This circues the active claims and totals the fixed payments.
            fcwTotlFixdPmts = 0.0M;
            // Every total is zeroed first, so repeated calls give fresh totals rather than adding
            // up.
            fcwTotlArrFixdPmts = 0.0M;
            fcwTotlDebtAmt = 0M;
            fcwTotlClmBal = 0M;
            fcwTotlArrears = 0M;
            fcwkTotlArrears = 0M;
            fcwTotlAccrInt = 0M;
            fcwMinPmtTotl = 0M;
            fcwTotlPaid = 0M;
            fgcTotObjdAmt = 0M;
            fgbFixedArrearsExist = false;
            fcwTotObjHeldInput = 0M;
            fgcCArrtotalamount = 0M;
            // The loop leaves fixw at fihix, which overwrites any claim index the caller was
            // using.
            fixw = filix;
            while (fixw < fihix)
            {
                // Claims whose start date is after fToday are left out of every total, and their
                // balance is not clamped.
                if (faStartPmtDate[fixw] > fToday)
                {
                    fixw++;
                    continue;
                }
                // Negative balances are stored back as zero, which changes claim data, not just
                // the totals.
                if (faClmBalance[fixw] < 0M)
                {
                    faClmBalance[fixw] = 0M;
                }
                // Debt and balance totals include every started claim. The totals below include
                // only claims with a positive balance.
                fcwTotlDebtAmt = fcwTotlDebtAmt + faClmAmtToPay[fixw];
                fcwTotlClmBal = fcwTotlClmBal + faClmBalance[fixw];
                if (faClmBalance[fixw] > 0M)
                {
                    if (faClmArrears[fixw] > 0M)
                    {
                        // Flag "Z" with positive arrears sets fgbFixedArrearsExist.
                        // fcwkTotlArrears adds working arrears only for claims whose arrears are
                        // positive.
                        if (faClmHoldObj[fixw] == "Z")
                        {
                            fgbFixedArrearsExist = true;
                        }
                        if (faClmHoldObj[fixw] != "O" && faClmHoldObj[fixw] != "S")
                        {
                            fcwTotlArrears = fcwTotlArrears + faClmArrears[fixw];
                        }
                        else
                        {
                            fcwTotlArrears = fcwTotlArrears + faClmArrears[fixw];
                        }

                        fcwkTotlArrears = fcwkTotlArrears + faClmWkArrears[fixw];
                    }
                    // Adds the smaller of working arrears and original fixed payment. For example,
                    // working arrears 80 and an original fixed payment of 100 add 80.
                    if (faClmWkArrears[fixw] > 0M)
                    {
                        if (faClmWkArrears[fixw] >= faClmOrgFixedPmt[fixw])
                        {
                            fcwTotlArrFixdPmts = fcwTotlArrFixdPmts + faClmOrgFixedPmt[fixw];
                        }
                        else
                        {
                            fcwTotlArrFixdPmts = fcwTotlArrFixdPmts + faClmWkArrears[fixw];
                        }
                    }
                    fgcTotObjdAmt = fgcTotObjdAmt + faClmObjHeldAmt[fixw];
                    // Class C arrears go into fgcCArrtotalamount only when fmIAllowCtoPayasSecured
                    // is zero.
                    if ((faClmClass[fixw] == "C") && fmIAllowCtoPayasSecured == 0)
                    {
                        fgcCArrtotalamount = fgcCArrtotalamount + faClmArrears[fixw];
                    }
                    // Outside an arrears pass, every positive-balance claim adds its fixed
                    // payment. In an arrears pass, a claim adds it only if it has working arrears
                    // or the running arrears total so far is zero, so claim order affects the
                    // result.
                    if ((faClmBalance[fixw] > 0M) && !fbArrearsPass)
                    {
                        fcwTotlFixdPmts = fcwTotlFixdPmts + faClmFixedPmt[fixw];
                    }
                    else if ((faClmBalance[fixw] > 0M) && fbArrearsPass && faClmWkArrears[fixw] > 0M)
                    {
                        fcwTotlFixdPmts = fcwTotlFixdPmts + faClmFixedPmt[fixw];
                    }
                    else if ((faClmBalance[fixw] > 0M) && fbArrearsPass && fcwTotlArrears == 0M)
                    {
                        fcwTotlFixdPmts = fcwTotlFixdPmts + faClmFixedPmt[fixw];
                    }
                    fcwTotlAccrInt = fcwTotlAccrInt + faClmAccruedIntAmt[fixw];
                    fcwTotlPaid = fcwTotlPaid + faClmPrinPaidToDate[fixw];
                    fcwTotObjHeldInput = fcwTotObjHeldInput + faOrigRlsdAmt[fixw];
                    // The same fcMinPmtAmt is added once for each positive-balance claim. For
                    // example, three such claims at 25 give 75.
                    fcwMinPmtTotl = fcwMinPmtTotl + fcMinPmtAmt;
                }
                fixw++;
            }
   

        }
  
    }
}
