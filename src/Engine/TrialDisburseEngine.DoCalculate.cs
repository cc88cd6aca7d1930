/*
 * Computes a trial disbursement from the per-user TrialCase and TrialClaim tables, joined into one
 * row per claim, selected by the run options and walked in case and pay-sequence order. On the
 * first row of each case the case-wide figures are worked out into shared fields: funds on hand,
 * holds, forward-payment overage, base-amount limits and the trustee-fee reserve. Every row then
 * either loads its claim into the fa arrays at slot fix or hands a held or arrears record to
 * WriteDisb. When the pay sequence or the case changes, PayClaims runs on the gathered slots, and
 * a case change also calls EndFeeCalc. In fee-on-receipts mode the first pass is followed by a fee
 * recalculation in DisbXFeeWork that adjusts the trial tables and reruns the pass; trustee fee
 * rows are then written and FlagLessMin finishes.
 */
namespace MiroZo.Server.TrialDisbursement.Engine;

using System;
using System.Data;
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Support;

public sealed partial class TrialDisburseEngine
{
    /// <summary>
    /// The body runs inside a do-while loop. It normally makes one pass, and makes a second only
    /// when the fee-on-receipts step finds rows in DisbXFeeWork and adjusts the trial tables.
    /// Between passes fgbCalcPass1Done carries over and turns off first-pass-only work: error-list
    /// inserts, the receipts-after fee record and the fee step itself. An empty selection returns
    /// before FlagLessMin. An empty tax rerun leaves the loop by break and skips only the trustee
    /// fee rows written at the end.
    /// </summary>
    private void DoCalculate()
    {
        // Doubles each single quote so the value can sit inside a quoted SQL literal, and maps
        // null to an empty string; for example ab'c becomes ab''c. The case numbers, claim
        // numbers, dates and pay sequences built into the statements below go through it.
        static string SqlText(string value) => (value ?? "").Replace("'", "''");

        string fSpltCd = "";
        string sClosedDate = "";
        string fSclmpmtseq = "";
        string sBackOutDays;
        string sLastCaseYear = "";
        string sClosCode;
        string sRefundModify;
        string fsOkay2Pay = "";
        string fsAPCode = "";
        string sFeeWorkId = "";

        decimal fcDirectAmt = 0.00m;
        decimal fcPriorDisbPrin = 0.00m;
        // Case funds plus the objection money held on the case's claims. Forward overage is
        // subtracted from it, and a negative value at the end of the case setup sends the row to
        // NextRow unpaid.
        decimal fcWkFundsAvail = 0.00m;
        decimal fcWkObj = 0.00m;
        decimal fcTotBaseAddtl = 0.00m;
        decimal fWkComp = 0.00m;
        decimal fcBalWithFee = 0.00m;
        decimal fcFeeAmt = 0.00m;

        // Set per case only for unconfirmed runs (DisbUnconf), from any live claim with an
        // adequate-protection code. A Q-disposition claim that already has a row in this pass's
        // disbursement table also sets it.
        bool fbAdeqProtExists = false;
        // Set when a tax-refund rerun selects nothing. The loop then ends by break and the closing
        // trustee-fee step is skipped, while FlagLessMin still runs.
        bool fbTaxRerunEmpty = false;

        SqlList sql;
        AdoRecordset claimRows;
        SqlList lookupSql = new SqlList();
        AdoRecordset adoRecordset;

        bool fbCalcDone;
        do
        {
            // Cleared only by the fee-on-receipts step at the end of the body, which is what makes
            // the loop run a second time.
            fbCalcDone = true;
            // A non-blank ToCase marks the run as a single-case request.
            fbSingleCase = false;
            if (Pas.Trim(fOptions.ToCase) != "")
            {
                fbSingleCase = true;
            }

            // Run-wide flags and totals are reset at the top of every pass. The second pass
            // therefore starts from the same state, apart from fgbCalcPass1Done and the
            // trial-table changes the fee step made.
            fbUpdtClms = false;
            fbTrialRun = true;
            fbAccrueInt = true;
            fbPrtdHdr = false;
            fgbBaseRcptExceeded = false;
            fgbBaseDisbExceeded = false;
            fgbBaseDisb2Exceeded = false;
            fcAmtRemng = 0.00m;

            fcAccumFee = 0.00m;
            fcTotFeePd = 0.00m;
            fcPreTotDisb = 0.00m;
            fcTotalCurrentRefunds = 0.00m;
            ClearArrays();
            SetProgress("Select Calculation Records", 0);
            // The disbursement table is emptied when the rerun flag and the TaxRun option agree:
            // both off for a normal run, both on for a tax run. When only one of them is set, the
            // rows already there are kept. Month-end runs use the shared CurrDisburse table; other
            // runs use the per-user CurrDisburseWk copy. The delete runs again on the second pass,
            // so that pass rebuilds the output from the fee-adjusted trial tables.
            if (fgbTaxRefundUnsecuredRerun == fOptions.TaxRun)
            {
                if (fOptions.MthEnd)
                {
                    fSelectConnection.Execute("DELETE CurrDisburse");
                }
                else
                {
                    fSelectConnection.Execute("DELETE " + fTempSchema + "[CurrDisburseWk" + fUserID + "]");
                }
            }

            if (fOptions.PayUnsecBeforeBar)
            {
                fgSPayUnsecBeforeBarDate = "Y";
            }

            // The working fee rate used for the per-case fee reserve restarts from the trustee
            // rate on each pass.
            frTruWkRate = frTruRate;
            SetProgress("Selecting Data", 0);
            sql = new SqlList();
            sql.Clear();
            // One row per claim, with the case's columns repeated on each claim row. The case
            // columns are read only on the first row of a case.
            sql.Add("SELECT CaseNumber,DebtorName, ");
            sql.Add(fTempSchema + "[TrialCase" + fUserID + "].Status, ConfirmCode,Category,");
            sql.Add("PmtFreq, PmtAmtTotal,PayPct, Term, ConfirmDate,");
            sql.Add("BarDate, GovtBarDate,ClmsOrderApprvdDate,");
            sql.Add("ClosingStatus,ClosedDate, BaseAmt,");
            sql.Add("FundsAvail, PendingStatus,FundsavailUnsecured,");
            sql.Add("HoldStatus, TotalRcpts,TotalDuetoDate,BaseAmt,AddtlAmtToPay,");
            sql.Add("TotalDisbursed, TotalDebt,TotalIntPd,");
            sql.Add("TotalPdDirect,AddtlAmtToPay,TotalNoFeeAmt,TotalCurrentInt,");
            sql.Add("TotalBalDue,TotalBalDueTRS, CurrRcpts,TotalUnsecuredBal,");
            sql.Add("AddtlAmtToPay,TotalObjectn,TotalRefundAmt,RetainCaseMinAmt,");
            sql.Add("ClaimNumber,SplitCode,SplitCdSv, ClassCd,ClmType,");
            sql.Add("ClassModfy, PmtSeq," + fTempSchema + "[TrialClaim" + fUserID + "].StartPmtDate,");
            sql.Add("AmtOnSchedule,AmtToPay, Creditor,");

            // For tax runs every claim that is not class U is read back with hold code Z. The
            // WHERE clause still tests the stored HoldCode, since SQL cannot see select-list
            // aliases there. The Z then routes such claims to the arrears-record branch and keeps
            // their arrears from being zeroed where the fixed payment is zero.
            if (fgbTaxRefundUnsecuredRerun || fOptions.TaxRun)
            {
                sql.Add("holdcode = case when rtrim(classcd) != 'U' then 'Z' else holdcode end,");
            }
            else
            {
                sql.Add("HoldCode,");
            }

            sql.Add("DispCode,NoFee, FixedPmtAmt,InitialPmtAmt,");
            sql.Add("DisbPct, IntRate,DateFiled,");
            sql.Add("AccruedIntAmt, PrinPdtoDate,");
            sql.Add("ObjAmount,ArrearsAmt,DirectAmt,mintopayunsec,TotalUnsecPaid,");
            sql.Add("LimitAmt, HoldAmt,DisbPct,");
            sql.Add("AdeqProtCode, AdeqProtPmtAmt,AdeqProtPmtSeq,TotalClaimBalance,");
            sql.Add("IntPdtoDate,FiledDate, Okay2Pay, fundsheldback, TotalPriorAccruedInt");
            sql.Add("FROM " + fTempSchema + "[TrialCase" + fUserID + "] INNER JOIN " + fTempSchema + "[TrialClaim" + fUserID + "] ON CaseNumber = CaseId ");
            // fbWorkFlg records whether a status group has already been added, so the next group
            // is joined with OR. All groups are wrapped in one pair of parentheses and ANDed with
            // the common filters.
            string sql1 = "Where ";
            bool fbWorkFlg = false;

            if (fOptions.MthEnd)
            {
                sql1 += "( ";
                // Takes unconfirmed cases that have a pending status; in close-status mode they
                // must also be marked closing.
                if (fOptions.DisbClosedUnconf)
                {
                    sql1 += " (";
                    if (fUseCloseStatus == "Y")
                    {
                        sql1 += "ClosingStatus = 'Y' and ";
                    }

                    sql1 += "(confirmcode = 'U' AND rtrim(PendingStatus) <> '' AND PendingStatus is not null))";
                    fbWorkFlg = true;
                }

                // Takes closing cases that are confirmed by code C or by a set confirm date.
                // Without close-status mode, a non-blank pending status stands in for the closing
                // mark.
                if (fOptions.RunCloseConf)
                {
                    if (fbWorkFlg)
                    {
                        sql1 += " OR ";
                    }

                    sql1 += " (";
                    if (fUseCloseStatus == "Y")
                    {
                        sql1 += "ClosingStatus = 'Y'  and ";
                    }
                    else
                    {
                        sql1 += "rtrim(Pendingstatus) <> ' ' and ";
                    }

                    sql1 += "(confirmcode = 'C' or confirmdate > 0))";
                    fbWorkFlg = true;
                }

                // Takes open unconfirmed cases. The extra AND after this group binds only to it,
                // because AND binds tighter than OR: A OR B AND C OR D reads as A OR (B AND C) OR
                // D. With fsPreConfPayALT Y the claim row needs AP code P or C or class A, L or T.
                // Otherwise it needs an AP code, a fixed payment or an objection amount.
                if (fOptions.DisbUnconf)
                {
                    if (fbWorkFlg)
                    {
                        sql1 += " OR ";
                    }

                    sql1 += " ((rtrim(PendingStatus) = '' or PendingStatus is null)";
                    sql1 += " AND (ClosingStatus != 'Y' or ClosingStatus is null)";
                    sql1 += " AND (confirmcode = 'U'))";
                    if (fsPreConfPayALT == "Y")
                    {
                        sql1 += " AND (AdeqProtCode = 'P' or AdeqProtCode = 'C' ";
                        sql1 += " or ClassCd = 'A' or  ClassCd = 'L'or  ClassCd = 'T') ";
                    }
                    else
                    {
                        sql1 += " AND ((AdeqProtCode = 'P' or AdeqProtCode = 'C') ";
                        sql1 += " OR (FixedPmtamt > 0) OR ObjAmount >0)";
                    }

                    fbWorkFlg = true;
                }

                // Takes open confirmed cases; pending status R counts as open here.
                if (fOptions.DisbConf)
                {
                    if (fbWorkFlg)
                    {
                        sql1 += " OR ";
                    }

                    sql1 += " ((rtrim(PendingStatus) = '' or PendingStatus is null OR PendingStatus = 'R' )";
                    sql1 += " AND (ClosingStatus != 'Y' or ClosingStatus is null)";
                    sql1 += " AND (confirmcode = 'C' or confirmdate > 0))";
                }

                sql1 += ") AND ";
            }
            else if (fOptions.DisbUnconf)
            {
                sql1 += " ((rtrim(PendingStatus) = '' or PendingStatus is null)";
                sql1 += " AND (ClosingStatus != 'Y' or ClosingStatus is null)";
                sql1 += " AND (confirmcode = 'U'))";
                if (fsPreConfPayALT == "Y")
                {
                    sql1 += " AND (AdeqProtCode = 'P' or AdeqProtCode = 'C'  or ClassCd = 'R' ";
                    sql1 += " or ClassCd = 'A' or  ClassCd = 'L'or  ClassCd = 'T') ";
                }
                else
                {
                    sql1 += " AND ((AdeqProtCode = 'P' or AdeqProtCode = 'C') ";
                    sql1 += " OR (FixedPmtamt > 0) OR ObjAmount >0)";
                }

                sql1 += " and ";
            }

            // PmtSeq is compared as text, so two-digit sequences below 90 qualify. Hold code P
            // passes only with an objection amount. The case Status must be A, and classes N, M
            // and O are never selected.
            sql1 += " PmtSeq < '90'";
            sql1 += " AND (HoldCode in (' ', 'S', 'O', 'Z') ";
            sql1 += "  OR (HoldCode = 'P' and Objamount > 0))";
            sql1 = sql1 + " AND " + fTempSchema + "[TrialCase" + fUserID + "].Status = 'A' ";
            sql1 += " AND ClassCd not in ('N', 'M', 'O') ";
            // Tax runs need unsecured funds. They take unsecured claims, or other claims with an
            // objection amount, on cases not held H or Y. Because AND binds tighter than OR, the L
            // and P classes added by fsTaxRefundPay enter without the HoldStatus tests.
            if (fgbTaxRefundUnsecuredRerun || fOptions.TaxRun)
            {
                sql1 += "AND FundsAvailUnsecured > 0 ";
                sql1 += " AND (((ClassCd = 'U') OR ((ClassCd <> 'U') AND (ObjAmount > 0)) ) ";
                sql1 += " AND Holdstatus <> 'H' AND Holdstatus <> 'Y'";
                if (fsTaxRefundPay == "B")
                {
                    sql1 += " OR (ClassCd = 'L') OR (ClassCd = 'P') )";
                }
                else if (fsTaxRefundPay == "L")
                {
                    sql1 += " OR (ClassCd = 'L') )";
                }
                else if (fsTaxRefundPay == "P")
                {
                    sql1 += " OR (ClassCd = 'P') )";
                }
                else
                {
                    sql1 += " )";
                }
            }

            // The group breaks at NextRow depend on this order: a case's rows are consecutive and,
            // within the case, grouped by pay sequence. Inside a class, the claim with the largest
            // unpaid principal (less direct payments) comes first.
            sql1 += " ORDER BY CaseId, PmtSeq, ClassCd, ClaimNumber, (AmttoPAy - Prinpdtodate - DirectAmt) desc";
            sql.Add(sql1);

            claimRows = fSelectConnection.Execute(sql.Text);

            // An empty tax rerun ends the loop at once. The trustee fee rows are skipped, but
            // FlagLessMin still runs.
            if (fgbTaxRefundUnsecuredRerun && claimRows.Eof)
            {
                claimRows.Close();
                fbTaxRerunEmpty = true;
                break;
            }

            // Any other empty selection returns, so nothing below runs, FlagLessMin included.
            if (claimRows.Eof)
            {
                claimRows.Close();
                ShowMessage("No disburseable records found.  Check the request parameters.  ");
                return;
            }

            claimRows.MoveFirst();
            SetProgress("Calculate Disbursement", 0);
            // Clearing the flag makes the first row take the per-case setup branch.
            fbCaseFirstPassMade = false;
            fcTotalDisbursed = 0.0m;

            if (fSErrorList is not null)
            {
                fSErrorList = null;
            }

            if (!fOptions.MthEnd && claimRows.Eof)
            {
                ShowMessage("Case did not meet select criteria. It was closed, not of type selected or had no claims to pay. ");
            }

            fgbFixedPmtsExist = false;
            fgbErr1 = false;
            while (!claimRows.Eof)
            {
                // fCaseNo still holds the previous row's case here, so errors gathered while
                // handling that row are stored against it, cut to the first 240 characters.
                // Inserts happen only on the first pass, which keeps a second pass from
                // duplicating them. Clearing fgbErr1 lets the okay-to-close warning be raised
                // again. The list is emptied for every row, whether or not it was written.
                if (fSErrorList is not null)
                {
                    if (!fgbTaxRefundUnsecuredRerun && ErrorListText() != "" && !fgbCalcPass1Done)
                    {
                        sql.Clear();
                        sql.Add("INSERT into " + fTempSchema + "[disburseErrorList" + fUserID + "]");
                        sql.Add("(Casenumber,Errors) VALUES");
                        sql.Add("('" + SqlText(fCaseNo) + "','" + SqlText(Pas.Copy(ErrorListText(), 1, 240)) + "')");
                        fSelectConnection.Execute(sql.Text);
                        fgbErr1 = false;
                    }

                    fSErrorList.Clear();
                }

                // fCaseNo is read for every row, but the per-case setup below runs only on the
                // first row of a case. Everything after NextRow clears fbCaseFirstPassMade when the
                // case changes.
                fCaseNo = DbValue.GetString(claimRows, "CaseNumber", true, false);
                if (fbCaseFirstPassMade == false)
                {
                    // The refund-fee setting is restored from its saved copy, because a no-fee
                    // refund claim in the previous case may have switched it to N.
                    fgSFeeonRefunds = fgSFeeonRefundsSv;
                    // fix, fixw, filix and fihix are slot indexes into the claim arrays. fihix is
                    // set to the top index before ClearArrays, and all four are put back to 1
                    // afterwards, so every case fills the arrays from slot 1.
                    fix = 1;
                    filix = 1;
                    fihix = faClmNumber.Length - 1;
                    ClearArrays();
                    fix = 1;
                    fixw = 1;
                    filix = 1;
                    fihix = 1;
                    // Each per-case flag and total is reset here. The case-wide figures below are
                    // taken from the current case row and the lookups, not carried over from the
                    // previous case.
                    fbConfirmed = false;
                    fbDbtrRfd = false;
                    fbClosed = false;
                    fbClosing = false;
                    fbDisburse = true;
                    fbReadNext = false;
                    fbPayOutBase = false;
                    fbArrearsPass = false;
                    fbPaySecuredFirstArrearsClear = false;
                    fcCurrTotPd = 0.00m;
                    fcCurrTotConPd = 0.00m;
                    fcTotObjHeld = 0.00m;
                    fcTotObjHeldOut = 0.00m;
                    fcTotalDebt = 0.00m;
                    fcTotlBalDue = 0.00m;
                    fcTotlBalDueTRS = 0.00m;
                    fcTotRlsdAmt = 0.00m;
                    fcSecBalance = 0.00m;
                    fcSecHeldAmt = 0.00m;
                    fcSecFixedPmts = 0.00m;
                    fcSecIntPd = 0.00m;
                    fcRsrvforFee = 0.00m;
                    fcRsrvforFeeWk = 0.00m;
                    fcAmtHoldInCase = 0.00m;
                    fcwgTotlArrears = 0.00m;
                    fcOverTotal = 0.00m;
                    fcTotalArrears = 0.00m;
                    fcTotalFixedPmts = 0.00m;
                    fcTotFeePd = 0.00m;
                    fcTotObjHeldInput = 0.00m;
                    fcCaseFundAvailUnsecured = 0.00m;
                    fgcCurrDebtorRfd = 0.00m;
                    fgcUnSecPaid = 0.00m;
                    fgcTotalRcptsAfter = 0.00m;
                    fgcTotalFeeAfter = 0.00m;
                    fgbRcptsAfter = false;
                    fgbFundsAvailZero = false;
                    fgbNoFeeClaimsExist = false;
                    fcTotalCurrentRefunds = 0.00m;
                    fgbBaseRcptExceeded = false;
                    fgbBaseDisbExceeded = false;
                    fgbBaseDisb2Exceeded = false;
                    fgbFixedPmtsExist = false;
                    fgcIntialOnHand = 0.00m;
                    fcAccumFee = 0.00m;
                    fcPreTotDisb = 0.00m;
                    fcTotalDisbursed = 0.00m;
                    fcTotalCurrentRefunds = 0.00m;

                    fsAPCode = "";
                    fCaseNo = DbValue.GetString(claimRows, "CaseNumber", true, false);
                    // Today as text, used as a literal in the SQL lookups that follow.
                    fSToday = DelphiDate.DateToStr(fToday);
                    lookupSql = new SqlList();
                    lookupSql.Clear();
                    // Four one-row aggregates are cross-joined into a single row. Part a sums
                    // balance with accrued interest, held objections, fixed payments and interest
                    // paid for the secured-type claims. Part b sums arrears and fixed payments of
                    // claims whose payments have started. Part c gives the secured principal
                    // balance, and part d the fixed payments of class C claims with no amount to
                    // pay. An aggregate without GROUP BY returns one row even when no claim
                    // matches, so the join always yields exactly one row.
                    lookupSql.Add("select a.*, b.*, c.*, d.* from (");
                    lookupSql.Add("select SecBalance = sum(amttopay + AccruedIntAmt - prinpdtodate - directamt),");
                    lookupSql.Add("SecHeldAmt = sum(objamount),SecFixedPmts = sum(FixedPmtAmt),SecIntPd = sum(IntPdtoDate)");
                    lookupSql.Add("FROM " + fTempSchema + "[TrialClaim" + fUserID + "]");
                    string sql2 = "WHERE Caseid = '" + SqlText(fCaseNo) + "' AND HoldCode In (' ', 'S', 'O','Z')";
                    sql2 += " AND PmtSeq < '90'";
                    sql2 += "AND ( Classcd = 'S' ";
                    sql2 += " OR Classcd = 'A' ";
                    // Class P joins the secured total only when its flag is Y; classes L and C
                    // join unless their flag is N.
                    if (fIncludePInSecuredTotal == "Y")
                    {
                        sql2 += "OR Classcd = 'P' ";
                    }

                    if (fIncludeLInSecuredTotal != "N")
                    {
                        sql2 += " OR Classcd = 'L' ";
                    }

                    if (fIncludeCInSecuredTotal != "N")
                    {
                        sql2 += "OR Classcd = 'C' ";
                    }

                    sql2 += ") ";
                    sql2 += " AND (amttopay > 0) AND ((amttopay - prinpdtodate - directamt) > 0)";
                    // Only unsplit claims (blank or null SplitCdSv) count toward parts a and d.
                    sql2 += " AND (Splitcdsv = ''   OR Splitcdsv is null) ";
                    lookupSql.Add(sql2);
                    lookupSql.Add(") a, (");
                    lookupSql.Add("select ");
                    // Arrears count only for claims whose start date is today or earlier. Class C
                    // claims with zero amount to pay are counted too, since they have no balance
                    // to test.
                    lookupSql.Add("TotalArrears = sum(ArrearsAmt),TotalFixed = sum(FixedPmtAmt)");
                    lookupSql.Add("FROM " + fTempSchema + "[TrialClaim" + fUserID + "]");
                    // Unlike parts a and d, hold code Z is left out of parts b and c.
                    lookupSql.Add("WHERE Caseid = '" + SqlText(fCaseNo) + "' AND HoldCode In (' ', 'S', 'O')");
                    lookupSql.Add("AND (" + fTempSchema + "[TrialClaim" + fUserID + "].StartPmtDate <= '" + SqlText(fSToday) + "')");
                    lookupSql.Add("AND ArrearsAmt > 0 ");
                    lookupSql.Add("AND ((  Classcd In ('C','L','A','P','S') AND PmtSeq < '90'");
                    lookupSql.Add("AND (amttopay > 0) AND ((amttopay - prinpdtodate - directamt) > 0)");
                    lookupSql.Add("  OR ( Classcd = 'C' AND PmtSeq < '90' AND (amttopay = 0)  )))");
                    lookupSql.Add(") b, (");
                    lookupSql.Add("select SecPrBalance = sum(amttopay - prinpdtodate - directamt)");
                    lookupSql.Add("FROM " + fTempSchema + "[TrialClaim" + fUserID + "]");
                    lookupSql.Add("WHERE Caseid = '" + SqlText(fCaseNo) + "' AND HoldCode In (' ', 'S', 'O')");
                    lookupSql.Add("AND ((  Classcd In ('L','A','P','S') ");
                    if (fIncludeCInSecuredTotal != "N")
                    {
                        lookupSql.Add("OR Classcd = 'C') ");
                    }
                    else
                    {
                        lookupSql.Add(")");
                    }

                    lookupSql.Add(" AND PmtSeq < '90'");
                    lookupSql.Add("AND (amttopay > 0) AND ((amttopay - prinpdtodate - directamt) > 0))");
                    lookupSql.Add(") c, (");
                    lookupSql.Add("select ConFixedPmts = sum(FixedPmtAmt)");
                    lookupSql.Add("FROM " + fTempSchema + "[TrialClaim" + fUserID + "]");
                    lookupSql.Add("WHERE Caseid = '" + SqlText(fCaseNo) + "' AND HoldCode In (' ', 'S', 'O','Z')");
                    lookupSql.Add(" AND PmtSeq < '90'");
                    lookupSql.Add("AND Classcd = 'C' ");
                    lookupSql.Add(" AND (amttopay = 0)");
                    lookupSql.Add(" AND (Splitcdsv = ''   OR Splitcdsv is null)) d");

                    adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                    fcSecBalance = MiscFunctions.Decimal2(DbValue.GetCurrency(adoRecordset, "SecBalance", false));
                    fcSecHeldAmt = DbValue.GetCurrency(adoRecordset, "SecHeldAmt", false);
                    fcSecFixedPmts = DbValue.GetCurrency(adoRecordset, "SecFixedPmts", false);
                    fcSecIntPd = DbValue.GetCurrency(adoRecordset, "SecIntPd", false);
                    fcTotalArrears = DbValue.GetCurrency(adoRecordset, "TotalArrears", false);
                    fcTotalFixedPmts = DbValue.GetCurrency(adoRecordset, "TotalFixed", false);
                    fcSecPrBalance = DbValue.GetCurrency(adoRecordset, "SecPrBalance", false);
                    fcConFixedPmts = DbValue.GetCurrency(adoRecordset, "ConFixedPmts", false);
                    adoRecordset.Close();
                    // Interactive runs show each case as it starts. Silent month-end runs write
                    // progress only when the first two characters of the case number change;
                    // sLastCaseYear remembers the last ones seen.
                    if (!fOptions.RunSilent)
                    {
                        if (!fbCaseFirstPassMade)
                        {
                            SetProgress("Disbursing case: " + fCaseNo, 0);
                        }
                        else
                        {
                            SetProgress("Pass 2 - Disbursing case: " + fCaseNo, 0);
                        }
                    }
                    else
                    {
                        if (Pas.Copy(fCaseNo, 1, 2) != sLastCaseYear && fOptions.MthEnd)
                        {
                            WriteProgress("pTrlDisb", "Case Year - Start " + Pas.Copy(fCaseNo, 1, 2));

                            if (!fbCaseFirstPassMade)
                            {
                                SetProgress("Disbursing Year " + Pas.Copy(fCaseNo, 1, 2) + "-xxxxx", 0);
                            }
                            else
                            {
                                SetProgress("Pass 2 - Disbursing Year " + Pas.Copy(fCaseNo, 1, 2) + "-xxxxx", 0);
                            }
                        }

                        sLastCaseYear = Pas.Copy(fCaseNo, 1, 2);
                    }

                    fsDebtorName = DbValue.GetString(claimRows, "DebtorName", true, false);
                    // Worked split for a normal run with FundsAvail 500 and FundsAvailUnsecured
                    // 200: the unsecured part stays 200, and fcCaseFundAvail becomes 300, the
                    // money for everything except unsecured claims. With 200 and 200 the
                    // non-unsecured part is 0. The unsecured figure is first capped at the total
                    // and then floored at zero.
                    fcCaseFundAvail = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "FundsAvail", false));
                    fcCaseFundAvailUnsecured = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "FundsAvailUnsecured", false));
                    if (fcCaseFundAvail < fcCaseFundAvailUnsecured)
                    {
                        fcCaseFundAvailUnsecured = fcCaseFundAvail;
                    }

                    if (fcCaseFundAvailUnsecured < 0.00m)
                    {
                        fcCaseFundAvailUnsecured = 0.00m;
                    }

                    // Marks that unsecured money is present on a case; a rerun never sets it.
                    if (fcCaseFundAvailUnsecured > 0.00m && fcCaseFundAvailUnsecured <= fcCaseFundAvail && !fgbTaxRefundUnsecuredRerun)
                    {
                        fgbFundsAvailUnsecuredPresent = true;
                    }

                    fcAmtRemng = 0.00m;
                    decimal fcTotObjectn = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalObjectn", false));
                    // Tax runs, and reruns without the TaxRun option, spend only the unsecured
                    // funds; the test reduces to TaxRun or the rerun flag.
                    if (fgbTaxRefundUnsecuredRerun && !fOptions.TaxRun || fOptions.TaxRun)
                    {
                        fcCaseFundAvail = fcCaseFundAvailUnsecured;
                        fgcIntialOnHand += fcCaseFundAvailUnsecured;
                    }
                    else
                    {
                        // fWkComp keeps the original total, so a negative result at the end of the
                        // split can fall back to it.
                        fWkComp = fcCaseFundAvail;
                        fcBeginFunds = 0.00m;
                        if (fcCaseFundAvailUnsecured == fcCaseFundAvail)
                        {
                            fcCaseFundAvail = 0.00m;
                        }

                        if (fcCaseFundAvailUnsecured > fcCaseFundAvail)
                        {
                            fcCaseFundAvailUnsecured = fcCaseFundAvail;
                        }

                        if (fcCaseFundAvail > fcCaseFundAvailUnsecured)
                        {
                            fcCaseFundAvail -= fcCaseFundAvailUnsecured;
                        }

                        if (fcCaseFundAvail < 0.00m)
                        {
                            fcCaseFundAvail = fWkComp;
                        }
                    }

                    // In fee-on-receipts mode, negative funds are floored at zero.
                    if (fiTrusteeFeeOnReceipts == 1 && fcCaseFundAvail < 0.00m)
                    {
                        fcCaseFundAvail = 0.00m;
                    }

                    fsPmtFreq = DbValue.GetString(claimRows, "PmtFreq", true, false);
                    fcPayPct = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "PayPct", false));
                    fcPmtAmtTotal = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "PmtAmtTotal", false));
                    fcBaseAmount = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "BaseAmt", false));
                    fiTerm = DbValue.GetInteger(claimRows, "Term", false);
                    fcTotlBalDue = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalBalDue", false));
                    fcTotlBalDueTRS = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalBalDueTRS", false));
                    fcTotalDebt = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalDebt", false));
                    decimal fcTotalIntPd1 = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalIntPd", false));
                    fcTotalDisbursed = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalDisbursed", false));
                    fcTotalPdDirect = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalPdDirect", false));
                    fcTotalRcpts = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalRcpts", false));
                    // fcTotBaseAddtl (base plus additional amount) is kept even for category P
                    // cases, whose base figures are zeroed below.
                    fcTotBaseAddtl = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "BaseAmt", false)) + MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "AddtlAmtToPay", false));
                    fcTotalDuetoDate = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalDuetoDate", false));
                    // A rerun without the TaxRun option ignores held objection money, as it
                    // ignores each claim's accrued interest further down.
                    if (fgbTaxRefundUnsecuredRerun && !fOptions.TaxRun)
                    {
                        fcTotObjectn = 0.00m;
                    }

                    if (fcTotObjectn < 0.00m)
                    {
                        fcTotObjectn = 0.00m;
                    }

                    fcTotalRefundAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalRefundAmt", false));
                    decimal fcTotalNoFeeAmt1 = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalNoFeeAmt", false));
                    decimal fcTotalCurrentInt1 = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalCurrentInt", false));
                    fcTotalUnsecuredBal = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalUnsecuredBal", false));
                    MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalUnsecPaid", false));
                    fgcMintoUnsecured = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "mintopayunsec", false));
                    fcFundsHeldBack = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "fundsheldback", false));
                    decimal fcTotPriorAccrInt = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalPriorAccruedInt", false));
                    fsOkay2Pay = DbValue.GetString(claimRows, "Okay2Pay", true, false);
                    fcCurrRcpts = DbValue.GetCurrency(claimRows, "CurrRcpts", false);
                    fcRtnCaseMinAmt = DbValue.GetCurrency(claimRows, "RetainCaseMinAmt", false);
                    frFiledDate = DbValue.GetDateTime(claimRows, "FiledDate", false);
                    frConfirmedDate = DbValue.GetDateTime(claimRows, "ConfirmDate", false);
                    fConfirmCode = DbValue.GetString(claimRows, "ConfirmCode", true, false);
                    // With nothing on hand and nothing held, the case is not disbursed; a trial
                    // amount added below turns disbursing back on.
                    if (fcCaseFundAvail <= 0.00m && fcTotObjectn <= 0.00m)
                    {
                        fgbFundsAvailZero = true;
                        fbDisburse = false;
                    }

                    if (frConfirmedDate > fToday)
                    {
                        AddToErrorList("W Confirmed date " + DelphiDate.FormatDateTime("mm/dd/yyyy", frConfirmedDate) + " Greater than today.  May not disburse ");
                    }

                    if (fConfirmCode == "C")
                    {
                        fbConfirmed = true;
                    }

                    // A confirm date that is set and not in the future counts as confirmation even
                    // without code C, and the code is rewritten to C.
                    if (frConfirmedDate > 0.0d && fConfirmCode != "C" && frConfirmedDate <= fToday)
                    {
                        fbConfirmed = true;
                        fConfirmCode = "C";
                    }

                    frBarDate = DbValue.GetDateTime(claimRows, "BarDate", false);
                    frGovtBarDate = DbValue.GetDateTime(claimRows, "GovtBarDate", false);
                    // A zero date formats as 12-30-1899 under Delphi-style day numbering. It is
                    // replaced with 01-01-1900 before the string serves as the receipts-after
                    // cutoff and in the 1985 test.
                    sClosedDate = DelphiDate.DateToStr(DbValue.GetDateTime(claimRows, "ClosedDate", false));
                    if (sClosedDate == "12-30-1899")
                        sClosedDate = "01-01-1900";

                    double fClmsOrderApprvdDate = DbValue.GetDateTime(claimRows, "ClmsOrderApprvdDate", false);
                    fsPendingStatus = DbValue.GetString(claimRows, "PendingStatus", true, false);
                    fsClosingStatus = DbValue.GetString(claimRows, "ClosingStatus", true, false);
                    fsCaseHoldStatus = DbValue.GetString(claimRows, "HoldStatus", true, false);
                    // The case hold is normalised: N becomes blank and Y becomes H. A
                    // retain-minimum of 9999999.00 or more also holds the case with H.
                    if (fsCaseHoldStatus == "N")
                    {
                        fsCaseHoldStatus = " ";
                    }

                    if (fcRtnCaseMinAmt >= 9999999.00m)
                    {
                        fsCaseHoldStatus = "H";
                    }

                    if (fsCaseHoldStatus == "Y")
                    {
                        fsCaseHoldStatus = "H";
                    }

                    fsCategory = DbValue.GetString(claimRows, "Category", true, false);
                    fsStatus = DbValue.GetString(claimRows, "Status", true, false);
                    fcAddtlAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "AddtlAmtToPay", false));
                    // A case without a category is treated as C when it has a base amount and as P
                    // otherwise.
                    if (fsCategory == "")
                    {
                        fsCategory = fcBaseAmount > 0 ? fsCategory = "C" : fsCategory = "P";
                    }

                    fsCaseWork = fCaseNo;
                    if (frBarDate > fToday)
                    {
                        AddToErrorList("W Bar date " + DelphiDate.FormatDateTime("mm/dd/yyyy", frBarDate) + " Greater than today.  Will not disburse Unsecured");
                    }

                    // Trial (non-month-end) runs add the entered trial amount to current receipts
                    // and funds and always allow disbursing. Every run adds it to total receipts.
                    if (!fOptions.MthEnd)
                    {
                        fcCurrRcpts += fOptions.TrialAmount;
                        fcCaseFundAvail += fOptions.TrialAmount;
                        fbDisburse = true;
                    }

                    fcTotalRcpts += fOptions.TrialAmount;
                    if (fcCaseFundAvail >= 0.00m)
                    {
                        fcWkFundsAvail = fcCaseFundAvail + fcTotObjectn;
                    }

                    // The opening amounts on hand and held are captured on the first pass only, so
                    // the second pass does not overwrite them with the fee-adjusted funds.
                    if (!fgbCalcPass1Done)
                    {
                        fgcIntialOnHand = fcCaseFundAvail;
                        fgcIntialHeld = fcTotObjectn;
                    }

                    fcOrigCaseFundAvail = fcCaseFundAvail;

                    fcAmtRemng = fcCaseFundAvail;
                    // fcBeginFunds includes held objections. For a rerun it is set only when
                    // TaxRun is on, from the unsecured funds, and fcAmtRemng switches to those
                    // funds too.
                    if (!fgbTaxRefundUnsecuredRerun)
                    {
                        fcBeginFunds = fcCaseFundAvail + fcTotObjectn;
                    }
                    else if (fOptions.TaxRun)
                    {
                        fcBeginFunds = fcCaseFundAvailUnsecured + fcTotObjectn;
                        fcAmtRemng = fcCaseFundAvailUnsecured;
                    }

                    // In close-status mode, a case not marked closing that has disbursed more than
                    // its receipts is soft-held with S.
                    if (fcTotalDisbursed > 0.0m && fcTotalDisbursed > fcTotalRcpts && fsClosingStatus != "Y" && fUseCloseStatus == "Y")
                    {
                        fsCaseHoldStatus = "S";
                    }

                    // The trustee fee on the TRS balance is added to the balance due. With fee
                    // method 3 it is the grossed-up amount less the balance, e.g. 900 / 0.9 - 900
                    // = 100. Otherwise it is the balance times the rate, e.g. 900 * 0.1 = 90.
                    if (fTruFeeCalc == "3")
                    {
                        fWkComp = MiscFunctions.Decimal2(Pas.ToCurrency((double)fcTotlBalDueTRS / frTruDivRate)) - fcTotlBalDueTRS;
                    }
                    else
                    {
                        fWkComp = MiscFunctions.Decimal2(Pas.ToCurrency((double)fcTotlBalDueTRS * frTruRate));
                    }

                    fcTotlBalDue += fWkComp;
                    // Category P cases have no base: base, additional amount and their total are
                    // zero for the rest of the case.
                    if (fsCategory != "P")
                    {
                        fcTotBaseAmt = fcBaseAmount + fcAddtlAmt;
                    }

                    if (fsCategory == "P")
                    {
                        fcBaseAmount = 0.00m;
                        fcTotBaseAmt = 0.00m;
                        fcAddtlAmt = 0.00m;
                    }

                    fcTotObjHeldIn = fcTotObjectn;
                    // A pending status is translated through the closed-code list: the key CLOS
                    // plus the status maps to its action code, e.g. pending D looks up CLOSD. A
                    // status with no matching entry stays as read.
                    if (fsPendingStatus != "")
                    {
                        sClosCode = "CLOS" + Pas.TrimRight(fsPendingStatus);
                        for (int iCode = 0; iCode <= fClosedCodeList.ItemCount - 1; iCode++)
                        {
                            if (Pas.TrimRight(fClosedCodeList[iCode].CodesKey) == sClosCode)
                            {
                                fsPendingStatus = Pas.Trim(fClosedCodeList[iCode].CodesAction);
                                break;
                            }
                        }
                    }

                    // Totals for unheld class C claims of type blank, M or R that are still owed
                    // or have no amount to pay. GROUP BY makes the query return no row when there
                    // are none, and fbCClaimsExist is set from that.
                    fgcCtotalamount = 0.00m;

                    fbCClaimsExist = false;
                    lookupSql.Clear();
                    lookupSql.Add("select CArrAmount = sum( ArrearsAmt),CAmount = sum( FixedPmtAmt) ");
                    lookupSql.Add("FROM " + fTempSchema + "[TrialClaim" + fUserID + "]");
                    sql2 = "WHERE Caseid = '" + SqlText(fCaseNo) + "' AND HoldCode In (' ', 'S', 'O')";
                    sql2 += "AND Classcd = 'C' AND ClmType In ('','M','R')";
                    sql2 += " AND ((amttopay = 0) OR ((amttopay - prinpdtodate - directamt) > 0))";
                    sql2 += "Group by Caseid";
                    lookupSql.Add(sql2);

                    adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                    if (!adoRecordset.Eof)
                    {
                        fgcCtotalamount = MiscFunctions.Decimal2(DbValue.GetCurrency(adoRecordset, "CAmount", false));
                        fgcCArrtotalamount = MiscFunctions.Decimal2(DbValue.GetCurrency(adoRecordset, "CArrAmount", false));
                        fbCClaimsExist = true;
                        if (fgcCArrtotalamount < 0.00m)
                        {
                            fgcCArrtotalamount = 0.00m;
                        }
                    }

                    adoRecordset.Close();
                    // The same pattern for class R claims: fRClaimsExist is true only when a
                    // matching refund claim exists, and fRefundBalance is their remaining balance.
                    fRClaimsExist = false;
                    fRefundBalance = 0.00m;
                    lookupSql.Clear();
                    lookupSql.Add("select rbal = sum(amttopay - prinpdtodate - directamt) ");
                    lookupSql.Add("FROM " + fTempSchema + "[TrialClaim" + fUserID + "]");
                    sql2 = "WHERE Caseid = '" + SqlText(fCaseNo) + "' AND HoldCode In (' ', 'S', 'O')";
                    sql2 += "AND Classcd = 'R'";
                    sql2 += " AND (amttopay = 0 OR (amttopay - prinpdtodate - directamt) > 0)";
                    sql2 += "Group by Caseid";
                    lookupSql.Add(sql2);

                    adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                    if (!adoRecordset.Eof)
                    {
                        fRefundBalance = MiscFunctions.Decimal2(DbValue.GetCurrency(adoRecordset, "rbal", false));
                        fRClaimsExist = true;
                    }

                    adoRecordset.Close();
                    if (fcTotlBalDueTRS < 0.00m)
                    {
                        fcTotlBalDueTRS = 0.00m;
                    }

                    // Without close-status mode, any pending status means the case is closing.
                    if (fUseCloseStatus != "Y" && fsPendingStatus != "")
                    {
                        fsClosingStatus = "Y";
                    }

                    // In close-status mode this check covers an open, not-pending case confirmed
                    // more than 90 days ago. It also covers one with no real confirm date,
                    // Okay2Pay Y and no refund claims. If funds cover the balance due plus accrued
                    // interest, or receipts reached a positive base, and there are no C claims,
                    // the warning is added once, guarded by fgbErr1. Unless secured claims are
                    // paid after base, the case is also soft-held and not disbursed.
                    if (fUseCloseStatus == "Y" && fsPendingStatus == "" && fsClosingStatus != "Y" && frConfirmedDate > 10.0 && frConfirmedDate < fToday - 90.0 || fUseCloseStatus == "Y" && fsPendingStatus == "" && fsClosingStatus == "" && frConfirmedDate <= 10.0 && fsOkay2Pay == "Y" && !fRClaimsExist)
                    {
                        if (fcAmtRemng >= fcTotlBalDue + fcwTotlAccrInt || (fcTotalRcpts >= fcTotBaseAmt && fcTotBaseAmt > 0))
                        {
                            if (!fbCClaimsExist && !fgbErr1)
                            {
                                fgbErr1 = true;
                                if (fPaySecuredAfterBase != "Y")
                                {
                                    fbDisburse = false;
                                    fsCaseHoldStatus = "S";
                                }

                                AddToErrorList("T Money to pay out, Okay To Close not set");
                            }
                        }
                    }

                    // Pending statuses P, D, C, Z and N soft-hold a case that is not marked
                    // closing.
                    if (fsPendingStatus == "P" && fsClosingStatus != "Y")
                    {
                        fsCaseHoldStatus = "S";
                    }

                    if (fsPendingStatus == "D" && fsClosingStatus != "Y")
                    {
                        fsCaseHoldStatus = "S";
                    }

                    if (fsPendingStatus == "C" && fsClosingStatus != "Y")
                    {
                        fsCaseHoldStatus = "S";
                    }

                    if (fsPendingStatus == "Z" && fsClosingStatus != "Y")
                    {
                        fsCaseHoldStatus = "S";
                    }

                    if (fsPendingStatus == "N" && fsClosingStatus != "Y")
                    {
                        fsCaseHoldStatus = "S";
                    }

                    // A closing case with no pending status gets pending Y, which the over-base
                    // step below accepts like P or blank.
                    if (fsPendingStatus == "" && fsClosingStatus == "Y")
                    {
                        fsPendingStatus = "Y";
                    }

                    // Sums objection amounts on claims with a blank hold code, read from the live
                    // Claims table rather than the trial copy. The base-to-disburse figures below
                    // subtract it.
                    fcTotalHeldRlsd = 0.00m;
                    lookupSql.Clear();
                    lookupSql.Add("select ");
                    lookupSql.Add("TotalHeldRlsd = sum(ObjAmount)");
                    lookupSql.Add("FROM Claims");
                    lookupSql.Add("WHERE Caseid = '" + SqlText(fCaseNo) + "'  ");
                    lookupSql.Add(" AND HoldCode = ' ' ");
                    adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                    fcTotalHeldRlsd = DbValue.GetCurrency(adoRecordset, "TotalHeldRlsd", false);
                    adoRecordset.Close();
                    lookupSql.Clear();
                    fgcTotalRcptsAfter = 0.00m;
                    fbTotalRcptsAfter = false;
                    fgSRcptsAfter = "";
                    // Closing work runs only for cases not held H or Y.
                    if (fsClosingStatus == "Y" && fsCaseHoldStatus != "H" && fsCaseHoldStatus != "Y")
                    {
                        if (fsRetainMinatClose == "Y")
                        {
                            fcAmtRemng -= fcRtnCaseMinAmt;
                        }

                        fbClosing = true;
                        lookupSql.Clear();
                        // The first refund claim by pay sequence receives any receipts after
                        // closing. With none, the money is passed for a DEBTOR entry with claim
                        // 999, split 0 and sequence 89.
                        lookupSql.Add("select Claimnumber,Splitcode,pmtseq,Creditor from Claims where Caseid = '" + SqlText(fCaseNo) + "' AND ClassCd = 'R'");
                        lookupSql.Add(" ORder by Pmtseq,claimnumber");
                        adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                        if (adoRecordset.Eof)
                        {
                            fsClmNum = "999";
                            fsClmSplit = "0";
                            fSclmpmtseq = "89";
                            fsCredNum = "DEBTOR";
                        }
                        else
                        {
                            fsClmNum = DbValue.GetString(adoRecordset, "Claimnumber", true, false);
                            fsClmSplit = DbValue.GetString(adoRecordset, "Splitcode", true, false);
                            fSclmpmtseq = DbValue.GetString(adoRecordset, "Pmtseq", true, false);
                            fsCredNum = DbValue.GetString(adoRecordset, "Creditor", true, false);
                        }

                        lookupSql.Clear();
                        adoRecordset.Close();
                        fgcTotalRcptsAfter = 0.00m;
                        fbTotalRcptsAfter = false;
                        // Receipts after close are looked for only when money remains and the
                        // closed date is after 1985; the replacement zero date never passes this
                        // test.
                        if (fcAmtRemng > 0.00m && DelphiDate.StrToDate(sClosedDate) > DelphiDate.StrToDate("01/01/1985"))
                        {
                            // fBackOutNumDays moves the upper receipt cutoff back from today, e.g.
                            // 10 gives DATEADD(day, -10, today); 0 leaves the cutoff at today.
                            if (fBackOutNumDays == 0)
                            {
                                sBackOutDays = "0";
                            }
                            else
                            {
                                sBackOutDays = "-" + Pas.Trim(Pas.IntToStr(fBackOutNumDays));
                            }

                            lookupSql.Add("select ");
                            lookupSql.Add("TotalRcptsAfter = sum(a.rcpthistamt)  ,TotalFeeAfter = sum(RcptHistFeeTakenAmt)");
                            lookupSql.Add("FROM (SELECT * FROM RcptsHist");
                            lookupSql.Add("WHERE RcpthistCasekey = '" + SqlText(fCaseNo) + "' AND RcpthistTranDate > '" + SqlText(sClosedDate) + "' ");
                            lookupSql.Add(" AND RcptHistTranDate < (DATEADD(day, " + sBackOutDays + ", '" + SqlText(fSToday) + "'))");
                            // The sums are read only when fBackOutNumDays is positive; otherwise
                            // fgcTotalRcptsAfter stays zero.
                            if (fBackOutNumDays > 0)
                            {
                                lookupSql.Add("UNION SELECT * FROM Rcptshist");
                                lookupSql.Add("WHERE RcpthistCasekey = '" + SqlText(fCaseNo) + "'  AND RcpthistTranDate > '" + SqlText(sClosedDate) + "' ");

                                lookupSql.Add(") a");
                                adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                                fgcTotalRcptsAfter = DbValue.GetCurrency(adoRecordset, "TotalRcptsAfter", false);
                                fgcTotalFeeAfter = DbValue.GetCurrency(adoRecordset, "TotalFeeAfter", false);
                                fbTotalRcptsAfter = true;
                                fgSRcptsAfter = "R";
                                adoRecordset.Close();
                                lookupSql.Clear();
                            }

                            // For unconfirmed cases, the TRS balance is recomputed from the live
                            // claims up to the refund claim's sequence. Sequence 00 and claims
                            // with no amount to pay are left out, and sequences compare as text.
                            if (fConfirmCode == "U")
                            {
                                lookupSql.Clear();
                                lookupSql.Add("select ");
                                lookupSql.Add("TotalDueTRS = sum(AmttoPay - Prinpdtodate - Directamt)");
                                lookupSql.Add("FROM Claims");
                                lookupSql.Add("WHERE Caseid = '" + SqlText(fCaseNo) + "' AND Pmtseq <= '" + SqlText(fSclmpmtseq) + "' AND Pmtseq <> '00'  and amttopay > 0 ");
                                adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                                fcTotlBalDueTRS = DbValue.GetCurrency(adoRecordset, "TotalDueTRS", false);
                                adoRecordset.Close();
                            }

                            // Funds held back are not refunded, and the remainder is floored at
                            // zero.
                            fgcTotalRcptsAfter -= fcFundsHeldBack;
                            if (fgcTotalRcptsAfter < 0.00m)
                            {
                                fgcTotalRcptsAfter = 0.00m;
                            }

                            // Auto-refund caps the refund by what remains, grossed up for the fee.
                            // Take 90 remaining, a rate of 0.1 and 150 received after close: 150 >
                            // 90 / 0.9 = 100, so the refund becomes 90. It becomes 100 with a fee
                            // of 10 when the fee taken after close exceeds 100 - 90, and nothing
                            // then remains. A smaller refund is simply subtracted from what
                            // remains.
                            if (fgSAutoRefundClosed == "Y" && fgcTotalRcptsAfter > 0.00m)
                            {
                                if (fgcTotalRcptsAfter < 0.00m)
                                {
                                    fgcTotalRcptsAfter = 0.00m;
                                }

                                if (fgcTotalRcptsAfter > MiscFunctions.Decimal2(Pas.ToCurrency((double)fcAmtRemng / (1.0 - fgRFeeRate))))
                                {
                                    fgcTotalRcptsAfter = fcAmtRemng;
                                    fbTotalRcptsAfter = true;
                                    fgSRcptsAfter = "R";
                                    if (fgcTotalFeeAfter > 0.00m && fgcTotalFeeAfter > MiscFunctions.Decimal2(Pas.ToCurrency((double)fcAmtRemng / (1.0 - fgRFeeRate))) - fcAmtRemng)
                                    {
                                        fgcTotalRcptsAfter = MiscFunctions.Decimal2(Pas.ToCurrency((double)fcAmtRemng / (1.0 - fgRFeeRate)));
                                        fgcTotalFeeAfter = MiscFunctions.Decimal2(Pas.ToCurrency((double)fgcTotalRcptsAfter * fgRFeeRate));
                                    }

                                    fcAmtRemng = 0.00m;
                                }
                                else
                                {
                                    fcAmtRemng -= fgcTotalRcptsAfter;
                                }

                                if (fcAmtRemng < 0.00m)
                                {
                                    fcAmtRemng = 0.00m;
                                }

                                // The refund's class, no-fee flag and sequence are put in slot 1
                                // of the arrays before the WriteDisb calls.
                                fcCaseFundAvail = fcAmtRemng;
                                fixw = 1;
                                faClmClass[fixw] = "R";
                                faClmNoFee[fixw] = "";
                                faClmPmtSeq[fixw] = fSclmpmtseq;

                                // On the first pass only, the fee taken after close is passed to
                                // WriteDisb as a negative TRS0 amount with type A.
                                if (fgbCalcPass1Done == false)
                                {
                                    WriteDisb(fsTrusteeNum, fCaseNo, "TRS0", -1 * fgcTotalFeeAfter, 0.0m, "", 0.0m, 0.0m, "X", "A", fgcTotalFeeAfter);
                                }

                                // In fee-on-receipts mode the refund slot is marked modify X.
                                if (fiTrusteeFeeOnReceipts == 1)
                                {
                                    faClmModfy[fixw] = "X";
                                }

                                WriteDisb(fsCredNum, fCaseNo, (fsClmNum + fsClmSplit), fgcTotalRcptsAfter, 0.0m, "", 0.0m, 0.0m, "N", "A", fgcTotalFeeAfter);
                                fgbRcptsAfter = true;
                            }

                            // When C claims may be paid as secured, a closing case zeroes its
                            // C-claim totals, so the later steps that set aside the C total see
                            // nothing.
                            if (fmIAllowCtoPayasSecured == 1)
                            {
                                fbCClaimsExist = false;
                                fgcCtotalamount = 0.00m;
                                fgcCArrtotalamount = 0.00m;
                            }
                        }
                    }

                    fcCurrDisbAmt = 0.00m;
                    // A hold of H or Y, a retain-minimum of 9999999.00 or more, or a negative
                    // remainder zeroes every working amount and holds the case with H.
                    if (fcRtnCaseMinAmt >= 9999999.00m || fsCaseHoldStatus == "H" || fsCaseHoldStatus == "Y" || fcAmtRemng < 0.00m)
                    {
                        fcWkFundsAvail = 0.00m;
                        fcCaseFundAvail = 0.00m;
                        fcAmtRemng = 0.00m;
                        fbDisburse = false;
                        fsCaseHoldStatus = "H";
                    }

                    // Open cases keep the retain-minimum amounts in the case. Closing cases with
                    // retain-at-close already had fcRtnCaseMinAmt taken above, and their
                    // fcAmtHoldInCase is still the zero set at the case reset.
                    if (fbClosing == false || (fbClosing && fsRetainMinatClose == "Y"))
                    {
                        if (fbClosing == false)
                        {
                            fcAmtHoldInCase = (fcRtnCaseMinAmt + fcRtnMinAmtinCase);
                        }

                        fcAmtRemng -= fcAmtHoldInCase;

                        if (fcAmtRemng <= 0.00m)
                        {
                            fcAmtRemng = 0.00m;
                            fcOverTotal = 0.0m;
                        }

                        // If what is left, plus unreleased objections less funds held back, does
                        // not exceed the minimum disbursement, nothing is paid, except on a rerun.
                        // E.g. remaining 8, objections 0 and a minimum of 10: not disbursed.
                        if ((fcAmtRemng + (fcTotObjectn - fcFundsHeldBack)) <= fcCnstMinDisbAmt && !fgbTaxRefundUnsecuredRerun)
                        {
                            fbDisburse = false;
                        }
                    }

                    fcFwdIdx = 0.0m;
                    // Forward proration (modes Y and P) backs out money paid ahead of schedule. It
                    // applies to an open case with a plan payment and a confirm date, outside
                    // reruns.
                    if (fsFwdProrateAllow == "Y" || fsFwdProrateAllow == "P")
                    {
                        if (fcPmtAmtTotal > 0.00m && !fbClosing && fsClosingStatus != "Y" && frConfirmedDate > 0.0 && !fgbTaxRefundUnsecuredRerun)
                        {
                            if (fsIgnorePaidAhead != "Y" || fsPaySecFirst == "Y")
                            {
                                // This runs when receipts cover what is due (receipts less refunds
                                // less due-to-date not negative), or when total arrears equal
                                // total fixed payments.
                                if (fcTotalRcpts - fcTotalRefundAmt - fcTotalDuetoDate >= 0.00m || fcTotalArrears - fcTotalFixedPmts == 0.00m)
                                {
                                    // Mode P counts payments through HowmanyPayments when funds
                                    // exceed one plan payment. In fee-on-receipts mode the funds
                                    // are grossed up by the fee rate first, e.g. 460 at rate 0.1
                                    // counts as 506, above a 500 payment.
                                    if ((fiTrusteeFeeOnReceipts == 1 && ((double)fcCaseFundAvail + (double)fcCaseFundAvail * fgRFeeRate) > (double)fcPmtAmtTotal)
                                        || (fiTrusteeFeeOnReceipts == 0 && fcCaseFundAvail > fcPmtAmtTotal))
                                    {
                                        if (fsFwdProrateAllow == "P" && fsModUseDates != "Y")
                                        {
                                            HowmanyPayments(fCaseNo);
                                        }
                                    }

                                    // Receipts whose source type has a CASH code with action 5 are
                                    // left out of the paid-ahead figure below. When
                                    // fsDelqUseAllRcpts is set, none are left out.
                                    decimal fcNonDelqRcpts = 0.00m;
                                    if (fsDelqUseAllRcpts == "")
                                    {
                                        lookupSql.Add("select TotalNonDelqRcpts = sum(rcpthistamt) ");
                                        lookupSql.Add("from rcptshist");
                                        lookupSql.Add("join codeslist on rcpthistsrctype = rtrim(substring(codeskey, 5, 2))");
                                        lookupSql.Add("WHERE RcpthistCasekey = '" + SqlText(fCaseNo) + "' and codeskey like 'CASH%' and codesaction in ('5') ");
                                        adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                                        fcNonDelqRcpts = DbValue.GetCurrency(adoRecordset, "TotalNonDelqRcpts", false);
                                        adoRecordset.Close();
                                    }

                                    if (fsFwdProrateAllow == "Y" && fcPmtAmtTotal > 0.00m && fbClosing == false && fsClosingStatus != "Y" && frConfirmedDate > 0.0)
                                    {
                                        if (fcTotalRcpts - fcNonDelqRcpts - fcTotalRefundAmt - fcTotalDuetoDate >= 0.00m || fsPaySecFirst == "Y")
                                        {
                                            if (fcCaseFundAvail >= fcPmtAmtTotal && fsFwdProrateAllow == "Y")
                                            {
                                                // Counts the paid-ahead payments plus the current
                                                // one. Example: payment 500, receipts 6000, due
                                                // 5000, and no refunds, retain or non-delinquent
                                                // receipts. Then truncate(1000 / 500) = 2, so
                                                // fcFwdIdx = 3.
                                                fcFwdIdx = decimal.Truncate((fcTotalRcpts - fcNonDelqRcpts - fcTotalRefundAmt - fcTotalDuetoDate - fcRtnCaseMinAmt) / fcPmtAmtTotal);
                                                if (fcFwdIdx >= 0.00m)
                                                {
                                                    fcFwdIdx += 1.00m;
                                                }

                                                fcOverTotal = 0.0m;
                                                // When paying secured first with no payment ahead,
                                                // the index is instead the number of whole payments
                                                // the funds cover.
                                                if (fsPaySecFirst == "Y" && fcFwdIdx == 1.00m)
                                                {
                                                    fcFwdIdx = decimal.Truncate(fcCaseFundAvail / fcPmtAmtTotal);
                                                }

                                                // In fee-on-receipts mode, the overage starts as the
                                                // whole paid-ahead amount.
                                                if (fiTrusteeFeeOnReceipts == 1)
                                                {
                                                    fcOverTotal = fcTotalRcpts - fcNonDelqRcpts - fcTotalRefundAmt - fcTotalDuetoDate - fcRtnCaseMinAmt;
                                                }

                                                // Continuing the example with 2200 remaining: 2200
                                                // >= 3 * 500, so the overage is 2200 - 1500 = 700.
                                                // That exceeds a payment, so fcFwdIdx becomes 4 and
                                                // the overage becomes 2200 - 500 * truncate(2200 /
                                                // 500) = 200.
                                                if (fcAmtRemng >= fcPmtAmtTotal * fcFwdIdx && fcTotalRcpts - fcNonDelqRcpts - fcTotalRefundAmt - fcTotalDuetoDate >= fcPmtAmtTotal)
                                                {
                                                    fcOverTotal = fcAmtRemng - fcFwdIdx * fcPmtAmtTotal - fcFundsHeldBack;
                                                    if (fcOverTotal > fcPmtAmtTotal)
                                                    {
                                                        fcFwdIdx += 1.0m;
                                                        fcOverTotal = fcAmtRemng - fcFundsHeldBack - fcPmtAmtTotal * decimal.Truncate(fcAmtRemng / fcPmtAmtTotal);
                                                    }
                                                }

                                                // The overage is floored at zero, and it is dropped
                                                // when total arrears exceed what remains.
                                                if (fcOverTotal < 0.00m)
                                                {
                                                    fcOverTotal = 0.0m;
                                                }

                                                if (fcTotalArrears > fcAmtRemng)
                                                {
                                                    fcOverTotal = 0.0m;
                                                }

                                                // If the remainder does not reach the indexed
                                                // payments, the index is cut to the whole payments
                                                // it covers, at least 1. Any excess beyond those
                                                // payments plus the arrears above fixed payments
                                                // becomes the overage.
                                                if (fcAmtRemng < fcPmtAmtTotal * fcFwdIdx)
                                                {
                                                    fcFwdIdx = decimal.Truncate(fcAmtRemng / fcPmtAmtTotal);
                                                    if (fcFwdIdx <= 0.00m)
                                                    {
                                                        fcFwdIdx += 1.0m;
                                                    }

                                                    if (fcTotalArrears >= 0.00m)
                                                    {
                                                        fcWkObj = fcAmtRemng - (fcFwdIdx * fcPmtAmtTotal + (fcTotalArrears - fcTotalFixedPmts));
                                                    }

                                                    if (fcWkObj > 0.00m)
                                                    {
                                                        fcOverTotal = fcWkObj;
                                                    }
                                                }

                                                if (fcFwdIdx < 0)
                                                {
                                                    fcFwdIdx = 1.0m;
                                                }

                                                // When paid-ahead receipts are below what remains,
                                                // the overage is recomputed from the receipts
                                                // themselves. It is what they leave after the
                                                // earlier payments, or after a further whole-payment
                                                // count when that residue exceeds a payment, less
                                                // the retain minimum. In the 2200 example the
                                                // residue is 1000 - 3 * 500 = -500, so nothing
                                                // changes.
                                                if (fcTotalRcpts - fcNonDelqRcpts - fcTotalRefundAmt - fcTotalDuetoDate < fcAmtRemng)
                                                {
                                                    fcWkObj = fcTotalRcpts - fcNonDelqRcpts - fcTotalRefundAmt - fcTotalDuetoDate - ((fcFwdIdx - 1.00m) * fcPmtAmtTotal);
                                                    if (fcWkObj > fcPmtAmtTotal && (fcWkObj >= fcAmtRemng - ((fcFwdIdx - 1.00m) * fcPmtAmtTotal) || fcTotalRcpts - fcNonDelqRcpts - fcTotalRefundAmt - fcTotalDuetoDate >= fcAmtRemng - (fcFwdIdx * fcPmtAmtTotal)))
                                                    {
                                                        fiFwdIdxWk = (int)decimal.Truncate(fcWkObj / fcPmtAmtTotal);
                                                        fcWkObj = fcTotalRcpts - fcNonDelqRcpts - fcTotalRefundAmt - fcTotalDuetoDate - ((fiFwdIdxWk + 1) * fcPmtAmtTotal);
                                                        if (fcWkObj > 0.00m && fcWkObj < fcPmtAmtTotal)
                                                        {
                                                            fcOverTotal = fcWkObj;
                                                        }
                                                    }
                                                    else if (fcWkObj - fcRtnCaseMinAmt > 0.00m)
                                                    {
                                                        fcOverTotal = fcWkObj - fcRtnCaseMinAmt;
                                                    }
                                                }

                                                // When arrears are below twice the fixed payments,
                                                // the arrears above fixed payments are taken from
                                                // the overage first; a non-positive result leaves
                                                // the overage as it was. In the example arrears and
                                                // fixed payments are 0, so 0 < 0 fails and the
                                                // overage stays 200.
                                                fcWkObj = fcOverTotal;
                                                if (fcTotalArrears < 2.00m * fcTotalFixedPmts)
                                                {
                                                    fcWkObj -= fcTotalArrears - fcTotalFixedPmts;
                                                }

                                                if (fcWkObj > 0.00m)
                                                {
                                                    fcOverTotal = fcWkObj;
                                                }
                                            }
                                        }
                                    }

                                    if (fcOverTotal < 0.00m)
                                    {
                                        fcOverTotal = 0.00m;
                                    }

                                    // An overage of exactly one payment, with room for one more
                                    // payment, becomes an extra payment instead.
                                    if (fcOverTotal == fcPmtAmtTotal && fcAmtRemng >= fcPmtAmtTotal * (fcFwdIdx + 1.00m))
                                    {
                                        fcFwdIdx += 1.00m;
                                        fcOverTotal = 0.0m;
                                    }

                                    // The overage leaves the remainder. If less than a payment is
                                    // then left and the overage can fill the gap, the gap moves
                                    // back: payment 500, remaining 300, overage 400 gives overage
                                    // 200 and remaining 500. In the main example the remainder
                                    // becomes 2000.
                                    fcAmtRemng -= fcOverTotal;
                                    if (fcAmtRemng < fcPmtAmtTotal && (fcOverTotal >= fcPmtAmtTotal - fcAmtRemng))
                                    {
                                        fcOverTotal -= fcPmtAmtTotal - fcAmtRemng;
                                        fcAmtRemng = fcPmtAmtTotal;
                                    }

                                    // With no secured balance and no fcConFixedPmts, the overage
                                    // goes back into the remainder and nothing is backed out.
                                    if (fcOverTotal > 0.00m && fcSecBalance == 0.00m && fcConFixedPmts == 0.00m)
                                    {
                                        fcAmtRemng += fcOverTotal;
                                        fcOverTotal = 0.0m;
                                        fcWkObj = 0.0m;
                                    }

                                    if (fcOverTotal > 0.00m)
                                    {
                                        AddToErrorList("W $" + Pas.CurrToStr(fcOverTotal) + " Forward overage backed out");
                                    }

                                    // A backed-out overage also lowers the working funds, which
                                    // can turn them negative and end the case setup just below.
                                    fcWkFundsAvail -= fcOverTotal;
                                }
                            }
                        }
                    }

                    if (fcRtnCaseMinAmt > 0.00m)
                    {
                        AddToErrorList("W Retain Min in Case amount = $" + Pas.CurrToStr(fcRtnCaseMinAmt));
                    }

                    // With negative working funds, the row goes to NextRow unpaid.
                    if (fcWkFundsAvail < 0.00m)
                    {
                        fcCaseFundAvail = 0.00m;
                        fbReadNext = true;
                        fbDisburse = false;
                        goto NextRow;
                    }

                    // Adequate protection is looked up on the live Claims table, and only for
                    // unconfirmed runs; otherwise the flag stays false for the case.
                    fbAdeqProtExists = false;
                    if (fOptions.DisbUnconf)
                    {
                        lookupSql.Clear();
                        lookupSql.Add("select caseid");
                        lookupSql.Add("FROM Claims");
                        lookupSql.Add("WHERE Caseid = '" + SqlText(fCaseNo) + "' AND AdeqprotCode != ''");
                        adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                        if (!adoRecordset.Eof)
                        {
                            fbAdeqProtExists = true;
                        }

                        lookupSql.Clear();
                        adoRecordset.Close();
                    }

                    // When secured claims are paid after base and receipts reach the base, the
                    // base grows by the secured balance plus twice the secured interest paid. The
                    // TRS balance becomes the secured balance, and the case is handled as category
                    // P, which skips the base block below.
                    if (fPaySecuredAfterBase == "Y" && fcSecBalance > 0.00m && fcTotalRcpts >= fcTotBaseAmt)
                    {
                        fcBaseAmount = fcBaseAmount + fcSecBalance + (fcSecIntPd * 2);
                        fcTotBaseAmt = fcTotBaseAmt + fcSecBalance + (fcSecIntPd * 2);
                        fcTotlBalDueTRS = fcSecBalance;
                        fsCategory = "P";
                    }

                    // The same switch to category P happens when the remainder covers the TRS
                    // balance, this time without raising the base.
                    if (fPaySecuredAfterBase == "Y" && fcSecBalance > 0.00m && fcAmtRemng >= fcTotlBalDueTRS)
                    {
                        fcTotlBalDueTRS = fcSecBalance;
                        fsCategory = "P";
                    }

                    // Base receipts count as exceeded in two cases. The first is a B or C case
                    // past the government bar date, not closing, with Okay2Pay not C and no hold.
                    // Its receipts plus held-back funds must reach the total base; with
                    // fsNoAddDbtrRfds Y, refunds are subtracted first and no secured principal may
                    // remain. The second is a category P case with nothing due, no arrears, a
                    // confirm date and no hold.
                    if ((fcBaseAmount > 0.00m && fsCategory != "P" && fsNoAddDbtrRfds != "Y" &&
                            fcTotalRcpts + fcFundsHeldBack >= fcTotBaseAmt && fsNoAddDbtrRfds != "Y" &&
                            !fbClosing && fToday > frGovtBarDate && (fsCategory == "B" || fsCategory == "C") &&
                            (fsOkay2Pay != "C" && fsCaseHoldStatus == "")) ||
                        (fcBaseAmount > 0.00m && fsCategory != "P" && fsNoAddDbtrRfds == "Y" &&
                            fcTotalRcpts - fcTotalRefundAmt + fcFundsHeldBack >= fcTotBaseAmt &&
                            !fbClosing && fToday > frGovtBarDate && (fsCategory == "B" || fsCategory == "C") &&
                            (fsOkay2Pay != "C" && fsCaseHoldStatus == "" && fcSecPrBalance <= 0.00m)) ||
                        (fcBaseAmount > 0.00m && fsCategory != "P" && fsNoAddDbtrRfds != "Y" &&
                            fcTotalRcpts + fcFundsHeldBack >= fcTotBaseAmt && !fbClosing && fToday > frGovtBarDate &&
                            (fsCategory == "B" || fsCategory == "C") && (fsOkay2Pay != "C" && fsCaseHoldStatus == "")) ||
                        (fcTotlBalDue <= 0.00m && fsCategory == "P" && fcTotalArrears == 0.00m &&
                            frConfirmedDate > 0.00d && fsCaseHoldStatus == ""))
                    {
                        // In close-status mode, a case not marked closing is soft-held with the
                        // error. It escapes only when secured claims are paid after base and 0.10
                        // or more of secured balance remains, or when it has C claims that are
                        // paid after base.
                        if ((fsClosingStatus != "Y" && fUseCloseStatus == "Y" && !fbCClaimsExist &&
                                (fcSecBalance < 0.10m || fPaySecuredAfterBase != "Y")) ||
                            (fsClosingStatus != "Y" && fUseCloseStatus == "Y" && fbCClaimsExist &&
                                fgSPayCafterBase != "Y" && (fcSecBalance < 0.10m || fPaySecuredAfterBase != "Y")))
                        {
                            fsCaseHoldStatus = "S";
                            fgbBaseRcptExceeded = true;
                            AddToErrorList("T Base Receipts Exceeded");
                        }
                    }

                    // A C case paying 100% is forced to category P when fgSForcePforC100 is Y.
                    if (fcBaseAmount > 0.00m && fsCategory == "C" && fcPayPct == 100.0m && fgSForcePforC100 == "Y")
                    {
                        fsCategory = "P";
                    }

                    // A soft-held case with secured balance less objections under 0.10 stops here
                    // with the okay-to-close error, raised once per fgbErr1.
                    if (fsCaseHoldStatus == "S" && fsClosingStatus != "Y" && fUseCloseStatus == "Y" && fcSecBalance - fcTotObjectn < 0.10m && !fgbErr1)
                    {
                        AddToErrorList("T Money to pay out, Okay To Close not set");
                        fbReadNext = true;
                        fbDisburse = false;
                        fgbErr1 = true;
                        goto NextRow;
                    }

                    fcAmtOverBase = 0.00m;
                    fcAmtOverBaseOriginal = 0.00m;
                    fgbHoldUnsecured = false;
                    // Mode D limits the remainder to whole payments covering what is paid ahead
                    // plus what is due but not disbursed. Example: payment 400, receipts 3000, due
                    // 2000, disbursed 1800, remaining 1500. That gives 1000 ahead, 200 unpaid due,
                    // an index of truncate(1200 / 400) = 3, and a remainder of 1200.
                    if (fsFwdProrateAllow == "D" && fsClosingStatus != "Y" && fcTotalRcpts - fcTotalRefundAmt > fcTotalDuetoDate)
                    {
                        decimal fcDueNotPaid = 0.00m;
                        fWkComp = fcTotalRcpts - fcTotalRefundAmt - fcTotalDuetoDate;

                        if (fWkComp < 0.00m)
                        {
                            fWkComp = 0.00m;
                        }

                        if (fcTotalDisbursed < fcTotalDuetoDate)
                        {
                            fcDueNotPaid = fcTotalDuetoDate - fcTotalDisbursed;
                        }

                        if (fWkComp >= fcPmtAmtTotal && fcAmtRemng >= fcPmtAmtTotal && fcDueNotPaid < fWkComp)
                        {
                            fcFwdIdx = (fWkComp + fcDueNotPaid) / fcPmtAmtTotal;
                            fcFwdIdx = decimal.Truncate(fcFwdIdx);
                            if (fcFwdIdx * fcPmtAmtTotal <= fcAmtRemng)
                            {
                                fcAmtRemng = fcFwdIdx * fcPmtAmtTotal;
                            }

                            // When unpaid due exceeds a payment, it is paid in full plus one
                            // payment fewer than the index.
                            if (fcDueNotPaid > fcPmtAmtTotal)
                            {
                                fcAmtRemng = (fcFwdIdx - 1.00m) * fcPmtAmtTotal;
                                fcAmtRemng += fcDueNotPaid;
                            }
                        }

                        // The index never exceeds the whole payments the remainder covers.
                        if (fcFwdIdx * fcPmtAmtTotal > fcAmtRemng)
                        {
                            fcFwdIdx = fcAmtRemng / fcPmtAmtTotal;
                            fcFwdIdx = decimal.Truncate(fcFwdIdx);
                        }

                        // If unpaid due is at least the paid-ahead amount and over one payment,
                        // only a single payment is released.
                        if (fcDueNotPaid >= fWkComp && fcDueNotPaid > fcPmtAmtTotal)
                        {
                            fcAmtRemng = fcPmtAmtTotal;
                        }
                    }

                    // D becomes Y in the field itself, so from here on this case and later cases
                    // in the run read mode Y.
                    if (fsFwdProrateAllow == "D")
                    {
                        fsFwdProrateAllow = "Y";
                    }

                    // Mode H nets the plan payment of the fee, e.g. 500 at rate 0.1 gives 450. For
                    // a current case with fixed-payment secured claims or C claims, it then holds
                    // paid-ahead money above the C arrears, or above the C fixed total when
                    // nothing exceeds the arrears.
                    if (fsFwdProrateAllow == "H" && fsClosingStatus != "Y")
                    {
                        fcPmtAmtTotal = MiscFunctions.Decimal2(Pas.ToCurrency((double)fcPmtAmtTotal * (1.0 - fgRFeeRate)));
                        if (fcTotalRcpts - fcTotalRefundAmt >= fcTotalDuetoDate)
                        {
                            if ((fcSecBalance > 0.00m && fcSecFixedPmts > 0.00m) || fbCClaimsExist)
                            {
                                if (fcTotalRcpts - fcTotalRefundAmt - fcTotalDuetoDate > 0.00m)
                                {
                                    fcOverTotal = fcTotalRcpts - fcTotalRefundAmt - fcTotalDuetoDate - fgcCArrtotalamount;
                                }

                                if (fcOverTotal > 0.00m)
                                {
                                    fgcCtotalamount = fgcCArrtotalamount;
                                }
                                else
                                {
                                    fcOverTotal = fcTotalRcpts - fcTotalRefundAmt - fcTotalDuetoDate - fgcCtotalamount;
                                }

                                if (fcOverTotal < 0.00m)
                                {
                                    fcOverTotal = 0.00m;
                                }

                                // If removing the overage would leave less than the C total but
                                // the remainder covers it, the remainder becomes the C total. An
                                // overage larger than the remainder is dropped.
                                if ((fcAmtRemng - fcOverTotal) < fgcCtotalamount && fcAmtRemng >= fgcCtotalamount)
                                {
                                    fcAmtRemng = fgcCtotalamount;
                                }
                                else
                                {
                                    if (fcOverTotal > fcAmtRemng)
                                    {
                                        fcOverTotal = 0.00m;
                                    }
                                    else
                                    {
                                        if (fcOverTotal < fcAmtRemng)
                                        {
                                            fcAmtRemng -= fcOverTotal;
                                        }
                                    }
                                }

                                if (fcAmtRemng < 0.00m)
                                {
                                    fcAmtRemng = 0.00m;
                                }

                                if (fcOverTotal > 0.00m)
                                {
                                    AddToErrorList("W Fwd Overage held $" + Pas.CurrToStr(fcOverTotal));
                                }
                            }
                        }
                    }

                    // Unsecured claims are held before the government bar date (G), before the
                    // claims-order approval date (I), or until 30 days after that date (J).
                    if (fgSPayUnsecBeforeBarDate == "G" && frGovtBarDate > DelphiDate.Today)
                    {
                        fgbHoldUnsecured = true;
                    }

                    if (fgSPayUnsecBeforeBarDate == "I" && fClmsOrderApprvdDate > DelphiDate.Today)
                    {
                        fgbHoldUnsecured = true;
                    }

                    if (fgSPayUnsecBeforeBarDate == "J" && fClmsOrderApprvdDate + 30.0d > DelphiDate.Today)
                    {
                        fgbHoldUnsecured = true;
                    }

                    fcBaseToDisburse = 0.00m;
                    // fcPreTotDisb keeps the total disbursed as read, before any of this case's
                    // payments.
                    fcPreTotDisb = fcTotalDisbursed;
                    fgbBaseDisb2Exceeded = false;
                    // Base limits apply only to base cases not treated as P.
                    if (fcBaseAmount > 0.00m && fsCategory != "P")
                    {
                        // Base already disbursed stops an open case. With fsNoAddDbtrRfds Y that
                        // means disbursed less refunds is at least the base and no secured balance
                        // remains; with N it means disbursed is over the base. The case is
                        // soft-held, the base-exceeded flag is set, and the row is skipped.
                        if ((fsNoAddDbtrRfds == "Y" && (fcTotalDisbursed - fcTotalRefundAmt) >= fcTotBaseAmt &&
                                fsClosingStatus != "Y" && fcTotBaseAmt > 0.00m && fcSecBalance < 0.10m) ||
                            (fsNoAddDbtrRfds == "N" && fcTotalDisbursed > fcTotBaseAmt &&
                                fcTotBaseAmt > 0.00m && fsClosingStatus != "Y"))
                        {
                            fbReadNext = true;
                            if (!fOptions.MthEnd)
                            {
                                AddToErrorList("T ** Base Amount has been disbursed.  No more disbursement allowed.");
                            }

                            fsCaseHoldStatus = "S";
                            fbDisburse = false;
                            fgbBaseDisbExceeded = true;
                            goto NextRow;
                        }

                        // In close-status mode, receipts less refunds above the base also stop an
                        // open case.
                        if (fcTotBaseAmt > 0.00m && (fcTotalRcpts - fcTotalRefundAmt) > fcTotBaseAmt && fUseCloseStatus == "Y" && fsClosingStatus != "Y")
                        {
                            fbReadNext = true;
                            AddToErrorList("T ** Base Amount has been Exceeded.  No disbursement allowed.");
                            fsCaseHoldStatus = "S";
                            fbDisburse = false;
                            fgbBaseDisbExceeded = true;
                            goto NextRow;
                        }

                        if (fcTotlBalDueTRS < 0.00m)
                        {
                            fcTotlBalDueTRS = 0.00m;
                        }

                        if (fcTotlBalDue < 0.00m)
                        {
                            fcTotlBalDue = 0.00m;
                        }

                        // When the fee is not taken on receipts, this builds the balance with fee.
                        // Method 3 adds the rate times the balance (TRS balance plus current
                        // interest plus no-fee amount), e.g. 1000 + 100 at 0.1. Other methods
                        // divide that balance, plus prior accrued interest, by the divide rate,
                        // e.g. 900 / 0.9 = 1000. In fee-on-receipts mode it is the TRS balance
                        // alone.
                        if (fiTrusteeFeeOnReceipts != 1)
                        {
                            if (fTruFeeCalc == "3")
                            {
                                fcBalWithFee = Pas.ToCurrency((double)MiscFunctions.Decimal2(fcTotlBalDueTRS + fcTotalCurrentInt1 + fcTotalNoFeeAmt1) + (double)MiscFunctions.Decimal2(fcTotlBalDueTRS + fcTotalCurrentInt1 + fcTotalNoFeeAmt1) * frTruRate);
                            }
                            else
                            {
                                fcBalWithFee = MiscFunctions.Decimal2(Pas.ToCurrency((double)(fcTotlBalDueTRS + fcTotalCurrentInt1 + fcTotPriorAccrInt + fcTotalNoFeeAmt1) / frTruDivRate));
                            }

                            fcBalWithFee = MiscFunctions.Decimal2(fcBalWithFee);
                        }
                        else
                        {
                            fcBalWithFee = fcTotlBalDueTRS;
                        }

                        // Closing cases add current and prior accrued interest on top.
                        if (fsClosingStatus == "Y")
                        {
                            fcBalWithFee = fcBalWithFee + fcTotalCurrentInt1 + fcTotPriorAccrInt;
                        }

                        // Base still to disburse depends on fsNoAddDbtrRfds. With Y and debt plus
                        // interest paid under the base, it is base minus disbursed. Without Y, it
                        // is base minus disbursed net of refunds and objections plus held-back
                        // funds, or a variant when the excess over base is within refunds. With Y
                        // and debt at or above the base, it is base minus disbursed and released
                        // held amounts when a balance with fee remains, else zero.
                        if (fcTotalDebt + fcTotalIntPd1 < fcTotBaseAmt && fsNoAddDbtrRfds == "Y")
                        {
                            fcBaseToDisburse = fcTotBaseAmt - fcTotalDisbursed;
                        }
                        else if (fsNoAddDbtrRfds != "Y" && (fcTotalDisbursed - fcTotBaseAmt) < fcTotalRefundAmt && (fcTotalDisbursed - fcTotBaseAmt) > 0.00m)
                        {
                            fcBaseToDisburse = fcTotBaseAmt - (fcTotalDisbursed + fcTotObjectn - fcTotalRefundAmt);
                        }
                        else if (fsNoAddDbtrRfds != "Y")
                        {
                            fcBaseToDisburse = fcTotBaseAmt - (fcTotalDisbursed - fcTotalRefundAmt) - fcTotObjectn + fcFundsHeldBack;
                        }
                        else if (fcBalWithFee > 0.00m)
                        {
                            if (fsNoAddDbtrRfds != "Y")
                            {
                                fcBaseToDisburse = fcTotBaseAmt - (fcTotalDisbursed + fcTotalHeldRlsd - fcTotalRefundAmt);
                            }
                            else
                            {
                                fcBaseToDisburse = fcTotBaseAmt - (fcTotalDisbursed + fcTotalHeldRlsd);
                            }
                        }
                        else
                        {
                            fcBaseToDisburse = 0.00m;
                        }

                        // Capped at the working funds. A negative result becomes zero, with an
                        // error for an open case.
                        if (fcBaseToDisburse > fcWkFundsAvail)
                        {
                            fcBaseToDisburse = fcWkFundsAvail;
                        }

                        if (fcBaseToDisburse < 0.00m && fsClosingStatus != "Y")
                        {
                            fcBaseToDisburse = 0.00m;
                            AddToErrorList("T ** Base Amount has been disbursed.  No more disbursement allowed.");
                        }
                        else if (fcBaseToDisburse < 0.00m)
                        {
                            fcBaseToDisburse = 0.00m;
                        }

                        // fgbBaseDisb2Exceeded marks that more is on hand than the base needs,
                        // past the government bar date. It is not set while secured balance
                        // remains to be paid after base.
                        if (fcBaseToDisburse >= 0.00m && fcAmtRemng + fcTotObjectn - fcFundsHeldBack > fcBaseToDisburse && fToday > frGovtBarDate)
                        {
                            if (fPaySecuredAfterBase != "Y" || fcSecBalance <= 0.00m)
                            {
                                fgbBaseDisb2Exceeded = true;
                            }
                        }

                        // The base to pay never exceeds a positive balance with fee.
                        if (fcBalWithFee < fcBaseToDisburse && fcBalWithFee > 0.00m)
                        {
                            fcBaseToDisburse = fcBalWithFee;
                        }

                        // In close-status mode, this applies when the remainder covers the base
                        // past the government bar date and secured claims are not paid after base.
                        // An open case without negative-balance payment then stops if it is
                        // unconfirmed, or over base with no secured principal. Otherwise it pays
                        // out the base, and B or C cases with pending P, Y or blank set everything
                        // above the base aside as fcAmtOverBase.
                        if (fUseCloseStatus == "Y")
                        {
                            if (fcAmtRemng >= fcBaseToDisburse && fToday > frGovtBarDate && !fOptions.DisbUnconf && !fbConfirmed &&
                                    fPaySecuredAfterBase != "Y" || (fcAmtRemng >= fcBaseToDisburse && fToday > frGovtBarDate &&
                                    fbConfirmed && fPaySecuredAfterBase != "Y" || (fcAmtRemng >= fcBaseToDisburse &&
                                    fToday > frGovtBarDate && fOptions.DisbUnconf && !fbConfirmed && fbClosing && fPaySecuredAfterBase != "Y")))
                            {
                                if (fsClosingStatus != "Y" && fPayNegativeBal != "Y")
                                {
                                    if (!fbConfirmed || fgbBaseDisb2Exceeded && fcSecPrBalance <= 0.00m)
                                    {
                                        fbReadNext = true;
                                        fbDisburse = false;
                                        goto NextRow;
                                    }
                                }

                                fbPayOutBase = true;
                                if (fcBalWithFee < fcBaseToDisburse)
                                {
                                    fcBaseToDisburse = fcBalWithFee;
                                }
                                else if (fsCategory == "B" || fsCategory == "C")
                                {
                                    if (fcAmtRemng >= fcBaseToDisburse && fcBalWithFee > 0.00m)
                                    {
                                        if (fsPendingStatus == "P" || fsPendingStatus == "Y" || Pas.Trim(fsPendingStatus) == "")
                                        {
                                            fcAmtOverBase = fcAmtRemng - fcBaseToDisburse;
                                        }
                                    }
                                }

                                // E.g. a remainder of 1200 with 1000 of base to pay gives 200 over
                                // base and leaves 1000.
                                fcAmtRemng -= fcAmtOverBase;
                            }
                        }

                        // The first unheld refund claim's modify code decides whether the fee on
                        // the over-base money is returned to the remainder.
                        sRefundModify = "";
                        fWkComp = 0.00m;
                        lookupSql.Clear();
                        lookupSql.Add("select claimnumber, splitcode, classcd, classmodfy, balance = amttopay - prinpdtodate from claims  ");
                        lookupSql.Add("WHERE Caseid = '" + SqlText(fCaseNo) + "'  ");
                        lookupSql.Add("and classcd = 'R' AND HoldCode = ' '");
                        lookupSql.Add("and (amttopay = 0 or amttopay - prinpdtodate > 0)");

                        adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                        if (!adoRecordset.Eof)
                        {
                            sRefundModify = DbValue.GetString(adoRecordset, "classmodfy", true, false);
                            fWkComp = DbValue.GetCurrency(adoRecordset, "balance", false);
                        }

                        adoRecordset.Close();
                        lookupSql.Clear();
                        if (fWkComp == 0.0m)
                        {
                            fWkComp = 9999999.99m;
                        }

                        // With modify X, and fees not paid on closed cases, the fee on the
                        // over-base amount is added back to the remainder. At multiply rate 0.1,
                        // 200 gives 20; method 3 uses the trustee rate, and the divide method
                        // gives 200 / 0.9 - 200.
                        if (sRefundModify == "X" && fsPayTrsonClosed != "Y")
                        {
                            if (fTruFeeCalc == "3")
                            {
                                fcRvrsdFee = Pas.ToCurrency((double)fcAmtOverBase * frTruRate);
                            }
                            else if (fgSFeeMultnotDiv == "Y")
                            {
                                fcRvrsdFee = Pas.ToCurrency((double)fcAmtOverBase * fgRFeeRate);
                            }
                            else
                            {
                                fcRvrsdFee = Pas.ToCurrency((double)fcAmtOverBase / frTruDivRate - (double)fcAmtOverBase);
                            }

                            fcRvrsdFee = MiscFunctions.Decimal2(fcRvrsdFee);
                            fcAmtRemng += fcRvrsdFee;
                        }
                    }

                    // Sets the over-base amount when the base to pay reaches the balance with fee
                    // less released held amounts. A pending case adds the remainder beyond that
                    // balance, less prior accrued interest. A B or C case with no balance takes
                    // the whole remainder; one with a balance takes the excess only if nothing was
                    // set aside yet.
                    if (fcBaseToDisburse >= fcBalWithFee - fcTotalHeldRlsd && fcBalWithFee - fcTotalHeldRlsd > 0.00m &&
                            fcBalWithFee - fcTotalHeldRlsd <= fcCaseFundAvail && fsPendingStatus != "")
                    {
                        fcAmtOverBase = fcAmtOverBase + fcAmtRemng - (fcBalWithFee - fcTotalHeldRlsd - fcTotPriorAccrInt);
                    }
                    else if (fcBaseToDisburse > fcBalWithFee - fcTotalHeldRlsd && fcBalWithFee == 0.00m && fsPendingStatus != "D" &&
                            fsPendingStatus != "C" && (fsCategory == "B" || fsCategory == "C"))
                    {
                        fcAmtOverBase = fcAmtRemng;
                    }
                    else if (fcBaseToDisburse >= fcBalWithFee - fcTotalHeldRlsd && fcBalWithFee > 0.00m && fsPendingStatus != "D" &&
                            fsPendingStatus != "C" && (fsCategory == "B" || fsCategory == "C"))
                    {
                        if (fcAmtOverBase <= 0.00m)
                        {
                            fcAmtOverBase = fcAmtRemng - (fcBalWithFee - fcTotalHeldRlsd);
                        }
                    }

                    // When the over-base amount exceeds the funds, it is reset to funds minus the
                    // balance with fee.
                    if (fcAmtOverBase > fcCaseFundAvail)
                    {
                        fcAmtOverBase = fcCaseFundAvail - fcBalWithFee;
                    }

                    // fcTotObjHeldInput starts as the held objections, and the fee rate is applied
                    // to it below.
                    fcTotObjHeldInput = fcTotObjectn;
                    // The fee reserve comes out of the remainder for open cases, and for closing
                    // cases when fees are paid on closed cases (Y) or on confirmed closed cases
                    // (C). Method 3 keeps remainder / (1 + rate), adding 0.005 before Decimal2:
                    // 110 at 0.1 keeps 100, a reserve of 10. Other methods reserve the remainder
                    // times the rate, so 1000 reserves 100. fcAmtDisbursable is what is left.
                    if (fbClosing == false || (fbClosing && fsPayTrsonClosed == "Y") ||
                            (fbClosing && fsPayTrsonClosed == "C" && fbConfirmed))
                    {
                        if (fTruFeeCalc == "3")
                        {
                            fWkComp = Pas.ToCurrency((double)fcAmtRemng / (1.0 + frTruWkRate));
                            fWkComp += 0.005m;
                            fWkComp = MiscFunctions.Decimal2(fWkComp);
                            fcRsrvforFee = fcAmtRemng - fWkComp;
                            fcTotObjHeldInput -= MiscFunctions.Decimal2(Pas.ToCurrency((double)fcTotObjHeldInput / (1.0 + frTruWkRate)));
                        }
                        else
                        {
                            fcRsrvforFee = Pas.ToCurrency((double)fcAmtRemng * frTruWkRate);
                            fcRsrvforFee = MiscFunctions.Decimal2(fcRsrvforFee);
                            fcTotObjHeldInput -= MiscFunctions.Decimal2(Pas.ToCurrency((double)fcTotObjHeldInput * frTruWkRate));
                        }

                        fcAmtRemng -= fcRsrvforFee;
                        fcAmtDisbursable = fcAmtRemng;
                    }

                    // No working funds, or at most 1.00 on an open case with no objections outside
                    // a rerun, means nothing is disbursed.
                    if (fcWkFundsAvail <= 0.00m ||
                            (fcWkFundsAvail <= 1.0m && fbClosing == false &&
                                fcTotObjectn == 0.00m && fgbTaxRefundUnsecuredRerun == false))
                    {
                        fbDisburse = false;
                    }

                    // fcRsrvforFeeWk follows fcRsrvforFee as released objections add to the
                    // reserve.
                    fcRsrvforFeeWk = fcRsrvforFee;
                    // When C claims are paid after base and the base is fully paid, the C total is
                    // set aside from both the remainder and the disbursable amount.
                    if (fgbBaseDisb2Exceeded && fgSPayCafterBase == "Y" && fcBaseToDisburse == 0.00m &&
                            fcAmtRemng > fgcCtotalamount && fgcCtotalamount > 0.00m)
                    {
                        fcAmtDisbursable -= fgcCtotalamount;
                        fcAmtRemng -= fgcCtotalamount;
                    }
                }

                // Per-row work starts here: every row reads its own claim, while the case setup
                // above ran only for the case's first row.
                fsClmPmtSeq = DbValue.GetString(claimRows, "PmtSeq", true, false);
                fClmClsCd = DbValue.GetString(claimRows, "ClassCd", true, false);
                fsClmDispCd = DbValue.GetString(claimRows, "DispCode", true, false);
                fcCurrIntAmt = 0.00m;
                fcClmObjAmount = 0.0m;
                fcCurrClmdisbmt = 0.00m;
                fcClmAmtDue = 0.00m;
                fcClmBalance = 0.00m;
                fiClmPmtIdx = 0;
                fsClmStatus = DbValue.GetString(claimRows, "Status", true, false);
                fsClmModify = DbValue.GetString(claimRows, "ClassModfy", true, false);
                fcClmAmtSched = DbValue.GetCurrency(claimRows, "AmtOnSchedule", false);
                fcClmAmtToPay = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "AmtToPay", false));
                fcClmIntPdToDate = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "IntPdToDate", false));
                fsClmNum = DbValue.GetString(claimRows, "ClaimNumber", true, false);
                fsCredNum = DbValue.GetString(claimRows, "Creditor", true, false);
                fsClmSplit = DbValue.GetString(claimRows, "SplitCode", true, false);
                fSpltCd = DbValue.GetString(claimRows, "SplitCdSv", true, false);
                fsClmPmtSeq = DbValue.GetString(claimRows, "PmtSeq", true, false);
                // A claim without a pay sequence gets 99, which is at or above 90 and so is read
                // past later.
                if (fsClmPmtSeq == "")
                {
                    fsClmPmtSeq = "99";
                    AddToErrorList("W " + fsClmNum + "-" + fsClmSplit + " Claim Pay Seq not given");
                }

                fsClmHoldObj = DbValue.GetString(claimRows, "HoldCode", true, false);
                sClmTypeCode = DbValue.GetString(claimRows, "ClmType", true, false);
                fcClmObjAmount = 0.00m;
                fcClmObjAmount = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "ObjAmount", false));
                // Negative objections count as none. fcClmOrigObjAmount keeps the value before any
                // release or fee change.
                if (fcClmObjAmount < 0.00m)
                {
                    fcClmObjAmount = 0.00m;
                }

                fcClmOrigObjAmount = fcClmObjAmount;
                fcClmPrinPdToDate = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "PrinPdToDate", false));
                fcClmArrearsAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "ArrearsAmt", false));
                fcClmIntRate = DbValue.GetCurrency(claimRows, "IntRate", false);
                fcClmFixedPmt = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "FixedPmtAmt", false));
                fcClmInitPmt = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "InitialPmtAmt", false));
                fcClmAccruedIntAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "AccruedIntAmt", false));
                // Negative accrued interest is dropped when no interest has been paid. Reruns
                // without TaxRun, and claims whose total balance is not positive, get no accrued
                // interest either.
                if (fcClmAccruedIntAmt < 0.00m && fcClmIntPdToDate <= 0.00m)
                {
                    fcClmAccruedIntAmt = 0.00m;
                }

                if (fgbTaxRefundUnsecuredRerun && !fOptions.TaxRun)
                {
                    fcClmAccruedIntAmt = 0.00m;
                }

                frClmDateFiled = DbValue.GetDateTime(claimRows, "DateFiled", false);
                frStartPmtDate = DbValue.GetDateTime(claimRows, "StartPmtDate", false);
                frDisbPct = DbValue.GetReal(claimRows, "DisbPct", false);
                fcDirectAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "DirectAmt", false));
                fsClmNoFee = DbValue.GetString(claimRows, "NoFee", true, false);
                fsAPCode = DbValue.GetString(claimRows, "AdeqProtCode", true, false);
                decimal fTotalClmBalance = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalClaimBalance", false));
                if (fTotalClmBalance <= 0.00m)
                {
                    fcClmAccruedIntAmt = 0.00m;
                }

                // Closing adds accrued interest to the claim's total balance stored in the arrays.
                if (fbClosing)
                {
                    fTotalClmBalance += fcClmAccruedIntAmt;
                }

                // Modify X or T makes the claim no-fee. A no-fee refund claim turns the fee on
                // refunds off for the rest of the case.
                if (fsClmModify == "X")
                {
                    fsClmNoFee = "Y";
                }

                if (fsClmModify == "T")
                {
                    fsClmNoFee = "Y";
                }

                if (fsClmNoFee == "Y")
                {
                    fgbNoFeeClaimsExist = true;
                }

                if (fsClmNoFee == "Y" && fClmClsCd == "R")
                {
                    fgSFeeonRefunds = "N";
                }

                // When Okay2Pay is required and is not Y or C, the row stops with an error in
                // three cases. These are a confirmed case with no adequate protection, a confirmed
                // case where this claim has no AP code, or an unconfirmed open case with none.
                if (fUseOkay2Pay == "Y" && fsOkay2Pay != "Y" && fsOkay2Pay != "C")
                {
                    if ((fbConfirmed && fbAdeqProtExists != false && fsAPCode == "") ||
                        (fbConfirmed && !fbAdeqProtExists) || (!fbConfirmed && !fbClosing && !fbAdeqProtExists))
                    {
                        AddToErrorList("T Okay To Pay not set");
                        fbReadNext = true;
                        fbDisburse = false;
                        goto NextRow;
                    }
                }

                // The original fixed payment is kept per slot before any change; the C-claim
                // schedule below may replace it.
                faClmOrgFixedPmt[fix] = fcClmFixedPmt;
                // An unconfirmed, non-closing row with no adequate protection and no objection has
                // nothing to pay.
                if (!fbConfirmed && !fbClosing && !fbAdeqProtExists && fcClmObjAmount == 0.00m)
                {
                    fbReadNext = true;
                    fbDisburse = false;
                    goto NextRow;
                }

                // Adequate protection lets an unconfirmed case disburse even if the case setup
                // turned disbursing off.
                if (!fbConfirmed && !fbClosing)
                {
                    if (fbAdeqProtExists)
                    {
                        fbDisburse = true;
                    }
                }

                // An objection on an unconfirmed claim without an AP code is soft-held with S,
                // unless it is already held O, and disbursing is turned on.
                if (!fbConfirmed && !fbClosing && fsAPCode == "" && fcClmObjAmount > 0.00m && fsClmHoldObj != "O")
                {
                    fsClmHoldObj = "S";
                    fbDisburse = true;
                }

                // No-fee claims without a fixed payment pay their whole remaining balance as both
                // fixed payment and arrears. E.g. amount 1000, paid 600, objection 100, direct 0,
                // interest 20 gives 320.
                if (fsClmNoFee == "Y" && fcClmFixedPmt == 0.00m && fcClmAmtToPay > 0.00m)
                {
                    fcClmFixedPmt = fcClmAmtToPay - fcClmPrinPdToDate - fcClmObjAmount - fcDirectAmt + fcClmAccruedIntAmt;
                    fcClmArrearsAmt = fcClmFixedPmt;
                }

                if (fcClmFixedPmt < 0.00m)
                {
                    fcClmFixedPmt = 0.00m;
                }

                // Refund claims disburse on a closing case with no hold and never on an open case
                // with a pending status.
                if (fClmClsCd == "R" && fbClosing && (fsCaseHoldStatus == " " || fsCaseHoldStatus == "N"))
                {
                    fbDisburse = true;
                }

                if (fClmClsCd == "R" && !fbClosing && fsPendingStatus != "")
                {
                    fbDisburse = false;
                }

                fsClmNumId = fsClmNum + fsClmSplit;
                fgbGradClmPmtsExist = false;
                // Class C claims with a fixed payment and not paid as secured take the current
                // graduated payment. They get it when HowManyClaimPayments returns true and
                // fgcCurrentPayment is positive. The slot keeps the schedule entry at fiClmPmtIdx
                // and that index as its payment number.
                if (fPayArrearsperClaimSchedule == "Y" || (fClmClsCd == "C" && fmIAllowCtoPayasSecured == 0))
                {

                    if (fcClmFixedPmt > 0.00m && fClmClsCd == "C" && fmIAllowCtoPayasSecured == 0)
                    {
                        if (HowManyClaimPayments(fCaseNo, fsClmNum, fsClmSplit, fClmClsCd, fcClmArrearsAmt, fcClmPrinPdToDate + fcClmIntPdToDate + fcDirectAmt, frStartPmtDate, ref fcClmFixedPmt) && fgcCurrentPayment > 0.00m)
                        {
                            fcClmFixedPmt = fgcCurrentPayment;
                        }

                        faClmOrgFixedPmt[fix] = faGradPmtSchedule[fiClmPmtIdx];
                        faClmCurrPmtNum[fix] = Pas.IntToStr(fiClmPmtIdx);
                    }
                }

                // The row is not paid when disbursing is off and there is no objection, or nothing
                // is owed on a non-refund claim other than a C not paid as secured. It is also not
                // paid when the claim holds a code other than S or O with no arrears, or starts in
                // the future with an objection. Such rows may still leave a record for arrears,
                // interest or objections.
                if (!fbDisburse && fcClmObjAmount <= 0.00m ||
                    (fcClmAmtToPay + fcClmAccruedIntAmt - (fcClmPrinPdToDate + fcDirectAmt) <= 0.00m &&
                        ((fClmClsCd != "C" || (fClmClsCd == "C" && fmIAllowCtoPayasSecured == 1)) &&
                        fClmClsCd != "R") || ((fsClmHoldObj != "" && fsClmHoldObj != "S" && fsClmHoldObj != "O" &&
                        fcClmArrearsAmt == 0.00m) || frStartPmtDate > fToday && fcClmObjAmount > 0.00m)))
                {
                    if (fcClmArrearsAmt > 0.00m || fcClmAccruedIntAmt > 0.00m || fcClmObjAmount > 0.00m)
                    {
                        // Reruns pass the original objection with hold S, plus arrears and
                        // interest, through slot fixw, with fbArrears set around the call.
                        if (fgbTaxRefundUnsecuredRerun)
                        {
                            faOrigRlsdAmt[fixw] = fcClmObjAmount;
                            faClmClass[fixw] = fClmClsCd;
                            faClmModfy[fixw] = fsClmModify;
                            faClmNoFee[fixw] = fsClmNoFee;
                            faClmPmtSeq[fixw] = fsClmPmtSeq;
                            fbArrears = true;
                            WriteDisb(fsCredNum, fsCaseWork, (fsClmNum + fsClmSplit), fcClmOrigObjAmount, 0.0m,
                                "S", fcClmArrearsAmt, fcClmAccruedIntAmt, "Y", " ", 0.0m);
                            fbArrears = false;
                        }
                        else
                        {
                            // Otherwise an objection with no hold, a paid-off claim other than a C
                            // not paid as secured, or any hold code besides S and O becomes soft
                            // hold S.
                            if ((fsClmHoldObj == "" && fcClmObjAmount > 0.00m) || ((fcClmAmtToPay + fcClmAccruedIntAmt -
                                (fcClmPrinPdToDate + fcDirectAmt) <= 0.00m && (fClmClsCd != "C" || (fClmClsCd == "C" &&
                                fmIAllowCtoPayasSecured == 1))) || fsClmHoldObj != "" && fsClmHoldObj != "S" &&
                                fsClmHoldObj != "O"))
                            {
                                fsClmHoldObj = "S";
                            }

                            faOrigRlsdAmt[fixw] = fcClmObjAmount;
                            faClmClass[fixw] = fClmClsCd;
                            faClmModfy[fixw] = fsClmModify;
                            faClmNoFee[fixw] = fsClmNoFee;
                            faClmPmtSeq[fixw] = fsClmPmtSeq;
                            // fWkComp is the accrued interest carved out of the objection. When
                            // the objection covers it, the rest counts as released, e.g. a 150
                            // objection with 20 interest releases 130. Otherwise, or when held S
                            // or O, no interest is passed.
                            fWkComp = fcClmAccruedIntAmt;

                            if (fcClmObjAmount > 0.00m && fcClmObjAmount >= fcClmAccruedIntAmt)
                            {
                                fcClmObjAmount -= fcClmAccruedIntAmt;
                                fcTotRlsdAmt += fcClmObjAmount;
                            }
                            else
                            {
                                fWkComp = 0.00m;
                            }

                            if (fsClmHoldObj == "S" || fsClmHoldObj == "O")
                            {
                                fWkComp = 0.00m;
                            }

                            if (!fgbTaxRefundUnsecuredRerun)
                            {
                                WriteDisb(fsCredNum, fsCaseWork, (fsClmNum + fsClmSplit), fcClmOrigObjAmount,
                                    fWkComp, fsClmHoldObj, fcClmArrearsAmt, fcClmAccruedIntAmt, "Y",
                                    fgSRcptsAfter, fgcTotalFeeAfter);
                            }
                        }
                    }
                    else if (fcClmArrearsAmt <= 0.00m && fcClmOrigObjAmount > 0.00m &&
                        fcClmAmtToPay + fcClmAccruedIntAmt - (fcClmPrinPdToDate + fcDirectAmt) <= 0.00m &&
                        ((fClmClsCd != "C" || (fClmClsCd == "C" && fmIAllowCtoPayasSecured == 1)) &&
                        fClmClsCd != "R") ||
                        (fcClmArrearsAmt < 0.00m && fcClmAmtToPay + fcClmAccruedIntAmt -
                        (fcClmPrinPdToDate + fcDirectAmt) > 0.00m && fClmClsCd != "R" || fsClmHoldObj == "Z"))
                    {
                        // Writes an arrears-only record for a paid-off claim with an objection and
                        // no arrears, a still-owed claim with negative arrears, or a tax-run Z
                        // claim.
                        faOrigRlsdAmt[fixw] = fcClmObjAmount;
                        faClmClass[fixw] = fClmClsCd;
                        faClmModfy[fixw] = fsClmModify;
                        faClmNoFee[fixw] = fsClmNoFee;
                        faClmPmtSeq[fixw] = fsClmPmtSeq;
                        fbArrears = true;
                        WriteDisb(fsCredNum, fsCaseWork, (fsClmNum + fsClmSplit), fcClmOrigObjAmount, 0.0m,
                            fsClmHoldObj, fcClmArrearsAmt, 0.0m, "Y", " ", 0.0m);
                        fbArrears = false;
                    }

                    // None of these rows takes a slot in the arrays, because fbReadNext keeps fix
                    // from advancing.
                    fbReadNext = true;
                }
                else
                {
                    // A claim with no filed date is soft-held when fsHoldOnNoClmFiledDate is Y;
                    // the warning is added only once the bar date has passed.
                    if (frClmDateFiled == 0.0 && fsHoldOnNoClmFiledDate == "Y" && fsClmNum != "TRS" && fClmClsCd != "R" && fsClmHoldObj == "")
                    {
                        if (frBarDate <= fToday)
                        {
                            fsClmHoldObj = "S";
                            AddToErrorList("W Clm# " + fsClmNum + " No date filed.   ");
                        }
                        else
                        {
                            fsClmHoldObj = "S";
                        }
                    }

                    // Any case hold soft-holds every claim.
                    if (Pas.Trim(fsCaseHoldStatus) != "")
                    {
                        fsClmHoldObj = "S";
                    }

                    fcClmBalance = 0.00m;
                    // Closing releases objection holds O when fsRlsObjatClose is Y.
                    if (fbClosing && fsClmHoldObj == "O" && fsRlsObjatClose == "Y")
                    {
                        fsClmHoldObj = " ";
                    }

                    // The TRS claim is not paid as a claim. Its principal paid adds to the trustee
                    // fee paid, and the case debt is recomputed from the balance due plus that
                    // amount. The balance due is multiplied by the rate with method 3 and divided
                    // by the divide rate otherwise.
                    if (fsClmNum == "TRS")
                    {
                        fcwTotlTTEPaid += fcClmPrinPdToDate;
                        fcFeePdToDate = fcClmPrinPdToDate;
                        fcTotalDebt = fTruFeeCalc == "3"
                            ? Pas.ToCurrency((double)fcTotlBalDue * frTruRate) + fcClmPrinPdToDate
                            : Pas.ToCurrency((double)fcTotlBalDue / frTruDivRate) + fcClmPrinPdToDate;

                        fbReadNext = true;
                    }
                    else
                    {
                        // Balance is amount to pay minus principal paid minus direct plus accrued
                        // interest. It is zero if negative or if payments start in the future.
                        fcClmBalance = fcClmAmtToPay - fcClmPrinPdToDate - fcDirectAmt
                                       + fcClmAccruedIntAmt;
                        if (frStartPmtDate > fToday)
                        {
                            fcClmBalance = 0.00m;
                        }
                        if (fcClmBalance < 0.00m)
                        {
                            fcClmBalance = 0.00m;
                        }
                        // fgbFixedPmtsExist forces a PayClaims call at the next group break.
                        if (fcClmBalance > 0.00m
                            || (fClmClsCd == "C" && fcClmBalance == 0.00m && fcClmFixedPmt > 0.00m)
                            || fgbGradClmPmtsExist)
                        {
                            fgbFixedPmtsExist = true;
                        }
                        // A C claim with no amount to pay but a fixed payment gets a balance of
                        // 9999999.99, which keeps it past the zero-balance tests.
                        if (fcClmAmtToPay <= 0.00m && fClmClsCd == "C" && fcClmFixedPmt > 0.00m)
                        {
                            fcClmBalance = 9999999.99m;
                        }
                        // An objection on a claim with nothing owed is released here. fWkComp is
                        // the objection times the rate, or objection / (1 + rate) plus 0.005 with
                        // method 3. After WriteDisb it joins the fee reserve and the rest comes
                        // off the held totals. E.g. 100 at 0.1 outside method 3: 10 to the reserve
                        // and 90 off fcTotObjHeldInput and fcTotObjHeld.
                        if (fcClmBalance == 0.00m && fcClmObjAmount > 0.00m && fClmClsCd != "R")
                        {
                            if (fTruFeeCalc == "3")
                            {
                                fWkComp = Pas.ToCurrency((double)fcClmObjAmount / (1.0 + frTruWkRate));
                                fWkComp += 0.005m;
                            }
                            else
                            {
                                fWkComp = Pas.ToCurrency((double)fcClmObjAmount * frTruWkRate);
                            }

                            faOrigRlsdAmt[fixw] = fcClmObjAmount;
                            faClmClass[fixw] = fClmClsCd;
                            faClmModfy[fixw] = fsClmModify;
                            faClmNoFee[fixw] = fsClmNoFee;
                            faClmPmtSeq[fixw] = fsClmPmtSeq;
                            faClmFixedPmt[fixw] = fcClmFixedPmt;

                            WriteDisb(fsCredNum, fCaseNo, (fsClmNum + fsClmSplit), fcClmObjAmount, fWkComp, fsClmHoldObj, fcClmArrearsAmt, fcClmAccruedIntAmt, "N", fgSRcptsAfter, fgcTotalFeeAfter);

                            fWkComp = MiscFunctions.Decimal2(fWkComp);
                            fcClmObjAmount -= fWkComp;
                            fcRsrvforFee += fWkComp;
                            fcTotObjHeldInput -= fcClmObjAmount;
                            fcTotObjHeld -= fcClmObjAmount;
                            fcClmObjAmount = 0.0m;
                        }
                        else
                        {
                            fcTotObjHeld += fcClmObjAmount;
                        }

                        // A Q disposition at the post-confirmation AP sequence pays against the
                        // full amount to pay.
                        if (fsClmDispCd == "Q" && fsClmPmtSeq == fPostConfAdeqProtSeq && fcClmBalance > 0.00m)
                        {
                            fcClmBalance = fcClmAmtToPay;
                        }
                        else
                        {
                            fcPriorDisbPrin = 0.00m;
                            fcCurrIntAmt = 0.00m;
                            // For a Q claim at a later sequence, principal and interest already
                            // written for it in this pass's disbursement table are read, so its
                            // balance excludes them. Finding such a row also marks adequate
                            // protection. Sequences compare ordinally as text.
                            if (fsClmDispCd == "Q" && string.CompareOrdinal(fsClmPmtSeq, fPostConfAdeqProtSeq) > 0 && fcClmBalance > 0.00m)
                            {
                                lookupSql.Clear();
                                lookupSql.Add("select DDisbPrinamt,DDisbintamt");
                                if (fOptions.MthEnd)
                                {
                                    lookupSql.Add(" From CurrDisburse  ");
                                }
                                else
                                {
                                    lookupSql.Add(" From " + fTempSchema + "[CurrDisburseWk" + fUserID + "]");
                                }

                                lookupSql.Add("WHERE DCaseNum = '" + SqlText(fCaseNo) + "' AND DClmnum = '" + SqlText(fsClmNum + fsClmSplit) + "'");
                                adoRecordset = fSelectConnection.Execute(lookupSql.Text);
                                if (!adoRecordset.Eof)
                                {
                                    fbAdeqProtExists = true;
                                    fcPriorDisbPrin = MiscFunctions.Decimal2(DbValue.GetCurrency(adoRecordset, "DDisbPrinamt", false));
                                    fcCurrIntAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(adoRecordset, "DDisbIntamt", false));
                                }

                                lookupSql.Clear();
                                adoRecordset.Close();
                            }

                            fcClmBalance = fcClmAmtToPay - fcClmPrinPdToDate - fcDirectAmt - fcPriorDisbPrin + fcClmAccruedIntAmt;
                        }

                        if (fcClmBalance < 0.00m)
                        {
                            fcClmBalance = 0.00m;
                        }

                        if (fcClmAmtToPay <= 0.00m && fClmClsCd == "C" && fcClmFixedPmt > 0.00m)
                        {
                            fcClmBalance = 9999999.99m;
                        }

                        // With fsCHoldAfterAmttoPay Y, a paid-off C claim with a fixed payment and
                        // a disposition other than F is held O and kept alive by the large
                        // balance.
                        if (fcClmAmtToPay > 0.00m && fClmClsCd == "C" && fcClmFixedPmt > 0.00m &&
                            fsCHoldAfterAmttoPay == "Y" && fcClmBalance <= 0.00m && fsClmDispCd != "F")
                        {
                            fsClmHoldObj = "O";
                            fcClmBalance = 9999999.99m;
                        }

                        // C claims in cases filed after the mortgage fee date, without fee on
                        // receipts, are marked modify F, which makes the released-objection fee
                        // below apply to them.
                        if (frMortgageFeeDate > 10.0 && fClmClsCd == "C" && fiTrusteeFeeOnReceipts == 0 &&
                            frFiledDate > frMortgageFeeDate && fsClmNoFee != "Y")
                        {
                            fsClmModify = "F";
                        }

                        // Missing dates fall back: the filed date to the confirm date, and the
                        // start date to the filed date.
                        if (frClmDateFiled == 0.0)
                        {
                            frClmDateFiled = frConfirmedDate;
                        }

                        if (frStartPmtDate == 0.0)
                        {
                            frStartPmtDate = frClmDateFiled;
                        }

                        // Nothing owed and no objection (for claims other than a C not paid as
                        // secured), or a future start with an objection, clears arrears and
                        // interest, and the row takes no slot.
                        if (fcClmBalance <= 0.00m && fClmClsCd != "R" && ((fClmClsCd != "C" || (fClmClsCd == "C" &&
                            fmIAllowCtoPayasSecured == 1)) && fcClmObjAmount <= 0.00m) || frStartPmtDate > fToday &&
                            fcClmObjAmount > 0.00m)
                        {
                            if (fWkComp != 0.00m)
                            {
                                fWkComp = 0.00m;
                            }

                            fcClmArrearsAmt = 0.00m;
                            fcClmAccruedIntAmt = 0.00m;
                            fbReadNext = true;
                        }
                        else
                        {
                            fcCurrDisbAmt = 0.0m;
                            faClmRlsdAmt[fix] = 0.00m;

                            // Any positive objection is released into the slot; the branch is also
                            // entered with a zero amount when the case is marked closing. The
                            // released total grows and the held total shrinks by the same amount.
                            if (fcClmObjAmount > 0.0m || ((double)fcClmObjAmount > (double)fcMinPmtAmt * (1.0 + frTruRate) &&
                                (fsClmHoldObj == "" || fsClmHoldObj == "Z")) || fsClosingStatus == "Y")
                            {
                                faOrigRlsdAmt[fix] = fcClmObjAmount;
                                faClmRlsdAmt[fix] = fcClmObjAmount;
                                fcTotRlsdAmt += fcClmObjAmount;
                                fcTotObjHeld -= fcClmObjAmount;
                                fWkComp = 0.00m;

                                // Fee is taken from released objections for fee-bearing claims
                                // other than class C, with refunds included only when fee on
                                // refunds is C. It also applies to C claims marked F, and to
                                // fee-bearing refunds when fee on refunds is Y.
                                if (fClmClsCd != "C" && fsClmNoFee != "Y" &&
                                    ((fClmClsCd == "R" && fgSFeeonRefunds == "C") ||
                                     (fClmClsCd != "R")) || ((fClmClsCd == "C" && fsClmModify == "F") ||
                                    fClmClsCd == "R" && fgSFeeonRefunds == "Y" && fsClmNoFee != "Y"))
                                {
                                    // The fee is the rate times the released amount, truncated to
                                    // whole cents. Without a fixed payment 0.0049 is added first,
                                    // which lifts a figure whose fraction of a cent is 0.0051 or
                                    // more to the next cent. The non-method-3 branch adds nothing
                                    // when the rate is not positive.
                                    if (fTruFeeCalc == "3")
                                    {
                                        if (fcClmFixedPmt > 0.00m)
                                        {
                                            fWkComp =
                                                Pas.ToCurrency((double)faClmRlsdAmt[fix] * frTruRate);
                                        }
                                        else
                                        {
                                            fWkComp =
                                                Pas.ToCurrency((double)faClmRlsdAmt[fix] * frTruRate + 0.0049);
                                        }

                                        fWkComp =
                                            fWkComp >= 0.00m
                                                ? decimal.Truncate(fWkComp * 100.00m)
                                                : decimal.Truncate(fWkComp * 100.00m);
                                        fWkComp /= 100.00m;
                                    }
                                    else
                                    {
                                        if (fcClmFixedPmt > 0.00m)
                                        {
                                            fWkComp =
                                                Pas.ToCurrency((double)faClmRlsdAmt[fix] * frTruRate);
                                        }
                                        else if (frTruRate > 0.0)
                                        {
                                            fWkComp =
                                                Pas.ToCurrency((double)faClmRlsdAmt[fix] * frTruRate + 0.0049);
                                        }

                                        fWkComp =
                                            fWkComp >= 0.00m
                                                ? decimal.Truncate(fWkComp * 100.00m)
                                                : decimal.Truncate(fWkComp * 100.00m);
                                        fWkComp /= 100.00m;
                                    }
                                }

                                // The fee leaves the released amount and joins the reserve.
                                faClmRlsdAmt[fix] = faClmRlsdAmt[fix] - fWkComp;
                                fcRsrvforFee += fWkComp;
                                fcRsrvforFeeWk = fcRsrvforFee;
                            }

                            faClmClass[fix] = fClmClsCd;
                            faClmDispCd[fix] = fsClmDispCd;
                            faClmModfy[fix] = fsClmModify;
                            faClmNoFee[fix] = fsClmNoFee;
                            faClmPmtSeq[fix] = fsClmPmtSeq;
                            // Without a fixed payment a claim carries no arrears, except a tax-run
                            // Z claim.
                            if (fcClmFixedPmt == 0.00m && fsClmHoldObj != "Z")
                            {
                                fcClmArrearsAmt = 0.00m;
                            }

                            // This covers disbursing off; no funds with a plan payment over 5.00
                            // and no objection; or nothing remaining with a released amount below
                            // the minimum on an open case. A claim with arrears or interest and
                            // nothing released then gets only a record and goes to NextRow. The
                            // record carries the objection amount when the case, or the claim (S
                            // or O, not closing), is held, and zero otherwise.
                            if (!fbDisburse || (fcCaseFundAvail <= 0.00m && fcPmtAmtTotal > 5.00m &&
                                fcClmObjAmount == 0.00m) || (fcAmtRemng == 0.00m && faClmRlsdAmt[fix] <
                                fcMinPmtAmt && fsClosingStatus != "Y"))
                            {
                                if (fcClmArrearsAmt != 0.00m || fcClmAccruedIntAmt != 0.00m)
                                {
                                    if (faClmRlsdAmt[fix] == 0.00m)
                                    {
                                        fixw = fix;
                                        if (fsCaseHoldStatus != "" || ((fsClmHoldObj == "O" || fsClmHoldObj == "S") && fsClosingStatus == ""))
                                        {
                                            WriteDisb(fsCredNum, fsCaseWork, fsClmNum + fsClmSplit, (fcClmObjAmount), 0.0m, fsClmHoldObj, fcClmArrearsAmt, fcClmAccruedIntAmt, "N", fgSRcptsAfter, fgcTotalFeeAfter);
                                            goto NextRow;
                                        }

                                        WriteDisb(fsCredNum, fsCaseWork, fsClmNum + fsClmSplit, (0.0m), 0.0m, fsClmHoldObj, fcClmArrearsAmt, fcClmAccruedIntAmt, "N", fgSRcptsAfter, fgcTotalFeeAfter);
                                        goto NextRow;
                                    }
                                }
                            }

                            // A month-end run that covers neither unconfirmed option reads past
                            // unconfirmed cases.
                            if (!fbConfirmed && !fOptions.DisbUnconf && !fOptions.DisbClosedUnconf && fOptions.MthEnd)
                            {
                                fbReadNext = true;
                            }
                            else
                            {
                                // On a paid-out closing case (pending P) without monthly payments
                                // on closed cases, a claim's fixed payment becomes its whole
                                // remaining balance. C claims qualify only with a real balance and
                                // fmIPayCBalanceOnPaidOut set to 1.
                                if (fPerMoPMtonClosed != "Y" && fbClosing && fsPendingStatus == "P" &&
                                    fcClmAmtToPay > 0.00m && fcClmFixedPmt > 0.00m && (fClmClsCd != "C" ||
                                    (fClmClsCd == "C" && fcClmBalance > 0.00m && fcClmBalance < 9999999.99m &&
                                    fmIPayCBalanceOnPaidOut == 1)))
                                {
                                    fcClmFixedPmt = fcClmAmtToPay - fcClmPrinPdToDate - fcClmObjAmount - fcDirectAmt + fcClmAccruedIntAmt;
                                    if (fcClmFixedPmt < 0.00m)
                                    {
                                        fcClmFixedPmt = 0.00m;
                                    }
                                }

                                // The pay sequence is reduced to its digits, and the case's first
                                // row saves it as the group's sequence for the break test.
                                fsClmPmtSeq = MiscFunctions.NumOnly(fsClmPmtSeq);
                                if (!fbCaseFirstPassMade)
                                {
                                    fsvClmPmtSeq = fsClmPmtSeq;
                                }

                                // Sequence 90 or above, or hold H or T, reads past, as does an
                                // unconfirmed unsecured claim without modify 1 or 9 and with no
                                // objection.
                                if (Pas.StrToInt(fsClmPmtSeq) >= 90 || fsClmHoldObj == "H" || fsClmHoldObj == "T")
                                {
                                    fbReadNext = true;
                                }
                                else if (!fbConfirmed && fClmClsCd == "U" && fsClmModify != "1" && fsClmModify != "9" && fcClmObjAmount == 0.00m)
                                {
                                    fbReadNext = true;
                                }
                                else
                                {
                                    fcCurrDisbAmt = 0.0m;
                                    // Before the bar date, an open case's unsecured claims have no
                                    // amount to pay unless fgSPayUnsecBeforeBarDate is Y.
                                    if (fClmClsCd == "U" && frBarDate > fToday && !fbClosing && fgSPayUnsecBeforeBarDate != "Y")
                                    {
                                        fcClmAmtToPay = 0.00m;
                                    }

                                    // Refunds, and fixed-payment C claims without an amount to
                                    // pay, get 9999999.99 as their amount.
                                    if (fClmClsCd == "R" && fcClmAmtToPay == 0.00m)
                                    {
                                        fcClmAmtToPay = 9999999.99m;
                                    }

                                    if (fClmClsCd == "C" && fcClmFixedPmt > 0.00m && fcClmAmtToPay == 0.00m)
                                    {
                                        fcClmAmtToPay = 9999999.99m;
                                    }

                                    // Chooses the balance. An unconfirmed L claim with an initial
                                    // payment pays that payment less paid. A Q claim at the
                                    // post-confirmation AP sequence uses amount less paid less
                                    // direct. All others also subtract prior disbursements and add
                                    // accrued interest.
                                    if (fcClmInitPmt > 0.00m && fClmClsCd == "L" && !fbConfirmed)
                                    {
                                        fcClmBalance = fcClmInitPmt - fcClmPrinPdToDate;
                                    }
                                    else if (fsClmDispCd == "Q" && (fsClmPmtSeq == fPostConfAdeqProtSeq && faClmRlsdAmt[fix] > fcClmFixedPmt))
                                    {
                                        fcClmBalance = fcClmAmtToPay - fcClmPrinPdToDate - fcDirectAmt;
                                    }
                                    else if (fsClmDispCd == "Q" && fsClmPmtSeq == fPostConfAdeqProtSeq)
                                    {
                                        fcClmBalance = fcClmAmtToPay - fcClmPrinPdToDate - fcDirectAmt;
                                    }
                                    else
                                    {
                                        fcClmBalance = fcClmAmtToPay - fcClmPrinPdToDate - fcPriorDisbPrin - fcDirectAmt + fcClmAccruedIntAmt;
                                        // When the fixed payment covers the balance, outside a
                                        // second disbursement, arrears become the balance plus
                                        // accrued interest, or the balance reduced by negative
                                        // arrears. E.g. balance 100 with arrears -30 gives 70, and
                                        // with -150 gives 0.
                                        if (fcClmFixedPmt >= fcClmBalance && !fOptions.SecondDisb)
                                        {
                                            if (fcClmArrearsAmt < 0.00m)
                                            {
                                                if (fcClmBalance + fcClmArrearsAmt < 0.00m && fcClmBalance > 0.00m)
                                                {
                                                    fcClmArrearsAmt = 0.00m;
                                                }
                                                else if (fcClmBalance > 0.00m)
                                                {
                                                    fcClmArrearsAmt = fcClmBalance + fcClmArrearsAmt;
                                                }
                                            }
                                            else
                                            {
                                                fcClmArrearsAmt = fcClmBalance + fcClmAccruedIntAmt;
                                            }

                                            faClmPrinIntTotaled[fix] = "Y";
                                        }
                                    }

                                    // Principal paid on unsecured claims, other than modify 1 or
                                    // 9, accumulates for the case.
                                    if (fClmClsCd == "U" && fsClmModify != "1" && fsClmModify != "9")
                                    {
                                        fgcUnSecPaid += fcClmPrinPdToDate;
                                    }

                                    if (fClmClsCd != "C" || (fClmClsCd == "C" && fmIAllowCtoPayasSecured == 1))
                                    {
                                        // With fsPayOffCloseSec Y, a paid-out closing case pays
                                        // fixed-payment claims outside classes U and R (and not
                                        // modify R) their balance plus interest as arrears.
                                        if (fClmClsCd != "U" && fClmClsCd != "R" && fsClmModify != "R" && fbClosing && fcClmFixedPmt > 0.00m)
                                        {
                                            if (fClmClsCd != "C" || (fClmClsCd == "C" && fmIAllowCtoPayasSecured == 1))
                                            {
                                                if (fcClmBalance > 0.00m && fsPayOffCloseSec == "Y" && fsPendingStatus == "P")
                                                {
                                                    fcClmArrearsAmt = fcClmBalance + fcClmAccruedIntAmt;
                                                }
                                            }
                                        }
                                    }

                                    // A non-refund claim with nothing owed and nothing released
                                    // takes no slot.
                                    if (fcClmBalance <= 0.0m && fClmClsCd != "R" && faOrigRlsdAmt[fix] <= 0.00m)
                                    {
                                        fbReadNext = true;
                                    }
                                    else
                                    {
                                        // A paid-off claim whose released objection is held S or O
                                        // has its fee reversed and a record written for the full
                                        // objection, and every release figure is undone.
                                        if (fcClmBalance == 0.00m && faOrigRlsdAmt[fix] > 0.00m && (fsClmHoldObj == "O" || fsClmHoldObj == "S"))
                                        {
                                            if (fTruFeeCalc == "3")
                                            {
                                                fcRvrsdFee = Pas.ToCurrency((double)faOrigRlsdAmt[fix] * frTruRate);
                                            }
                                            else
                                            {
                                                fcRvrsdFee = Pas.ToCurrency((double)faOrigRlsdAmt[fix] * frTruRate);
                                            }

                                            fcRvrsdFee = MiscFunctions.Decimal2(fcRvrsdFee);
                                            fcRsrvforFee -= fcRvrsdFee;
                                            if (fcRsrvforFee < 0.00m)
                                            {
                                                fcRsrvforFee = 0.00m;
                                            }

                                            fcRsrvforFeeWk = fcRsrvforFee;
                                            fixw = fix;
                                            if (fsClmHoldObj == "")
                                            {
                                                fsClmHoldObj = "S";
                                            }

                                            WriteDisb(fsCredNum, fsCaseWork, (fsClmNum + fsClmSplit), faOrigRlsdAmt[fix], 0.0m, fsClmHoldObj, fcClmArrearsAmt, fcClmAccruedIntAmt, "N", fgSRcptsAfter, fgcTotalFeeAfter);

                                            fcClmObjAmount = 0.00m;
                                            fcTotObjHeldIn -= faOrigRlsdAmt[fix];
                                            fcTotRlsdAmt -= faOrigRlsdAmt[fix];
                                            faOrigRlsdAmt[fix] = 0.00m;
                                            faClmRlsdAmt[fix] = 0.00m;
                                            fcClmBalance = 0.00m;
                                        }

                                        // From here the claim occupies slot fix, and the group's
                                        // PayClaims call works from these arrays.
                                        fbPayClm = true;
                                        fcClmTotlDebt = fcClmAmtToPay;
                                        faClmPmtSeq[fix] = fsClmPmtSeq;
                                        // A split claim is numbered with its saved split code and
                                        // marked Q in fSzCharArray, which is zero-based: slot fix
                                        // uses index fix - 1.
                                        if (fSpltCd != "")
                                        {
                                            faClmSplitSvQ[fix] = fsClmSplit;
                                            faClmNumber[fix] = fsClmNum + fSpltCd;
                                            fSzCharArray[fix - 1] = 'Q';
                                        }
                                        else
                                        {
                                            faClmNumber[fix] = fsClmNum + fsClmSplit;
                                        }

                                        faClmSplitSv[fix] = fSpltCd;
                                        faClmClass[fix] = fClmClsCd;
                                        faClmDispCd[fix] = fsClmDispCd;
                                        faClmModfy[fix] = fsClmModify;
                                        faClmNoFee[fix] = fsClmNoFee;
                                        faClmHoldObj[fix] = fsClmHoldObj;
                                        faClmAPCode[fix] = fsAPCode;
                                        faCredNum[fix] = fsCredNum;
                                        faClmStatus[fix] = fsClmStatus;
                                        faClmTypeCode[fix] = sClmTypeCode;
                                        faClmSplit[fix] = fsClmSplit;
                                        faClmAmtToPay[fix] = fcClmAmtToPay;
                                        faClmBalance[fix] = fcClmBalance;
                                        faTotalClmBalance[fix] = fTotalClmBalance;
                                        faClmOrgBalance[fix] = fcClmBalance;

                                        if (fClmClsCd == "C" && fcClmFixedPmt > 0.00m && fcClmAmtToPay == 0.00m)
                                        {
                                            fcClmBalance = 9999999.99m;
                                        }

                                        faClmTotlDebt[fix] = fcClmTotlDebt;
                                        // Arrears never exceed the balance. The stored arrears
                                        // keep that cap, except for Q claims, and fcwgTotlArrears
                                        // sums them for the case.
                                        if (fcClmArrearsAmt > fcClmBalance)
                                        {
                                            fcClmArrearsAmt = fcClmBalance;
                                        }

                                        if (fcClmFixedPmt == 0.00m && fsClmHoldObj != "Z")
                                        {
                                            fcClmArrearsAmt = 0.00m;
                                        }

                                        faClmArrears[fix] = fcClmArrearsAmt;
                                        if (fcClmArrearsAmt > fcClmBalance && fsClmDispCd != "Q")
                                        {
                                            faClmArrears[fix] = fcClmBalance;
                                        }

                                        fcwgTotlArrears += faClmArrears[fix];

                                        // A fixed payment above balance plus interest is cut to
                                        // the balance, except for C claims not paid as secured.
                                        if (fcClmFixedPmt > fcClmBalance + fcClmAccruedIntAmt)
                                        {
                                            if (fClmClsCd != "C" || (fClmClsCd == "C" && fmIAllowCtoPayasSecured == 1))
                                            {
                                                fcClmFixedPmt = fcClmBalance;
                                            }
                                        }

                                        if (fsPayOffCloseSec == "Y" && fbClosing && fClmClsCd == "S" && fcClmFixedPmt > 0.00m && fsPendingStatus == "P")
                                        {
                                            fcClmArrearsAmt = fcClmBalance;
                                        }

                                        faClmIntRate[fix] = fcClmIntRate;
                                        faClmWkArrears[fix] = faClmArrears[fix];
                                        faClmFixedPmt[fix] = fcClmFixedPmt;
                                        faClmOrgArrears[fix] = fcClmArrearsAmt;
                                        faClmInitPmt[fix] = fcClmInitPmt;

                                        // Disbursement percentages above 1 are read as percents,
                                        // e.g. 25 becomes 0.25.
                                        if (frDisbPct > 1.00)
                                        {
                                            frDisbPct /= 100.00;
                                        }

                                        faClmDisbPct[fix] = Pas.ToCurrency(frDisbPct);
                                        faClmObjAmt[fix] = fcClmObjAmount;
                                        faClmAccruedIntAmt[fix] = fcClmAccruedIntAmt;
                                        faClmPrinPaidToDate[fix] = fcClmPrinPdToDate;
                                        faClmDirectAmt[fix] = fcDirectAmt;
                                        faClmIntPdToDate[fix] = fcClmIntPdToDate;
                                        faStartPmtDate[fix] = frStartPmtDate;
                                    }
                                }
                            }
                        }
                    }
                }

                // Every row reaches NextRow, including those that jump here early; it advances the
                // recordset and runs the group and case breaks.
                NextRow:
                fbCaseFirstPassMade = true;
                // At end of data, the last group is paid here if fbPayClm is set.
                claimRows.MoveNext();
                if (claimRows.Eof)
                {
                    if (!fbReadNext)
                    {
                        fix++;
                    }

                    if (fbPayClm)
                    {
                        PayClaims();
                        fgbFixedPmtsExist = false;
                    }
                }

                // The next row's sequence and case feed the break test. At end of data the case
                // key becomes 9999999, so the last case always breaks.
                if (!claimRows.Eof)
                {
                    fsClmPmtSeq = DbValue.GetString(claimRows, "PmtSeq", true, false);
                    fsCasekey = DbValue.GetString(claimRows, "CaseNumber", true, false);
                }

                // A row that took a slot advances fix.
                if (!fbReadNext)
                {
                    fix++;
                }

                fbReadNext = false;
                if (claimRows.Eof)
                {
                    fsCasekey = "9999999";
                    fbPayClm = true;
                }

                // A group breaks on a change of pay sequence or case. PayClaims runs when the
                // group has arrears to pay with money left, released objections, money over base
                // or fixed payments, or when the last class read is R. Disbursing off cancels only
                // the arrears trigger.
                if (!(fsClmPmtSeq == fsvClmPmtSeq) || !(fsCasekey == fsCaseWork))
                {
                    fsvClmPmtSeq = fsClmPmtSeq;
                    if (!fbDisburse)
                    {
                        fbPayClm = false;
                    }

                    if ((fbPayClm && fcAmtRemng > 0.00m && fcwTotlArrears != 0.00m) || fcTotRlsdAmt > 0.00m || fcAmtOverBase > 0.00m || fgbFixedPmtsExist || fClmClsCd == "R")
                    {
                        PayClaims();
                        fgbFixedPmtsExist = false;
                        fixw = 0;
                        // The first 120 original fixed payments are cleared after paying, then
                        // fixw returns to the group's first slot.
                        while (fixw < 120 && fixw < faClmOrgFixedPmt.Length)
                        {
                            faClmOrgFixedPmt[fixw] = 0.00m;
                            ++fixw;
                        }

                        fixw = filix;
                    }

                    fbPayClm = false;
                    // A case change also closes the case's fee work through EndFeeCalc.
                    if (fsCasekey != fsCaseWork)
                    {
                        EndFeeCalc();
                    }

                    // The next group starts one slot after fihix.
                    filix = fihix + 1;
                    fix = filix;
                }
            }

            claimRows.Close();
            // Fee-on-receipts step, run on the first pass only and not on recalculation or tax
            // runs. It builds DisbXFeeWork from this pass's modify-X disbursements and recomputes
            // each case's fee. When rows exist, it puts the fee back into the trial tables and
            // makes the loop run again.
            if (!fgbCalcPass1Done && fiTrusteeFeeOnReceipts == 1 && !fRecalculate && !fOptions.TaxRun)
            {
                // The work tables carry the user id, except for a single-case request, which uses
                // the unsuffixed tables.
                sFeeWorkId = fUserID;
                if (Pas.Trim(fOptions.ToCase) != "" && Pas.Trim(fOptions.ToCase) != "-")
                {
                    sFeeWorkId = "";
                }

                sql.Clear();
                // Sums principal plus interest per case, fee code, category and transaction type.
                // Only modify-X rows count, and only those that are not objection refunds, not
                // class T, not type A and below sequence 90. Multiply mode gives a fee of sum
                // times rate (900 at 0.1 gives 90); otherwise the gross-up sum / (1 - rate) - sum
                // gives 100, rounded to cents in SQL.
                sql.Add("Insert into " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "] (Casenumber,Amt,FeeAmt,FeeCode,Category,TranType,BaseExceeded,BasetoDisburseZero, FeeAfterClose) ");
                sql.Add("select dcasenum,Amt = sum(ddisbprinamt + DDisbIntAmt),");
                if (fgSFeeMultnotDiv == "Y")
                {
                    sql.Add("FeeAmt =round(convert(float, sum((ddisbprinamt + DDisbIntAmt)) * " + Pas.FloatToStr(fgRFeeRate) + "), 2), ");
                }
                else
                {
                    sql.Add("FeeAmt =round(convert(float, (sum((ddisbprinamt + DDisbIntAmt))/(1.0 - " + Pas.FloatToStr(fgRFeeRate) + ")) - sum((ddisbprinamt + DDisbIntAmt))),2), ");
                }

                sql.Add("DFee,Category,DTranType,BaseExceeded,BasetoDisburseZero, FeeAfterClose");

                if (fOptions.MthEnd)
                {
                    sql.Add(" From CurrDisburse  ");
                }
                else
                {
                    sql.Add(" From " + fTempSchema + "[CurrDisburseWk" + fUserID + "]");
                }

                sql.Add(" JOIN " + fTempSchema + "Trialcase" + sFeeWorkId + " on dcasenum = Casenumber");
                sql.Add("  where dClass <> 'T' and dmodify = 'X' and dobjrfd = ''");
                sql.Add(" AND dPmtseq < '90' AND DTranType <> 'A'");
                sql.Add(" group by dcasenum,dfee, Category,DTranType,BaseExceeded,BasetoDisburseZero, FeeAfterClose order by dcasenum, dfee, Category,DTranType,BaseExceeded,BasetoDisburseZero, FeeAfterClose;");
                // The ALTER that adds TotalBalance goes in the same batch as the insert, and any
                // error from the batch is swallowed.
                try
                {
                    sql.Add("Alter Table " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "] add TotalBalance money");
                    fSelectConnection.Execute(sql.Text);
                }
                catch
                {
                }

                // TotalBalance is the unheld balance of claims outside classes C, R and T, minus
                // principal paid to them in this pass. It is built through #work1 and #work2,
                // which are dropped in the same batch.
                sql.Clear();
                sql.Add("select  caseid,totalbalance= sum(amttopay - prinpdtodate - directamt) into #work1 from claims");
                sql.Add(" JOIN " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "] on CaseId = CaseNumber ");
                sql.Add(" Where Classcd Not In ('C','R','T')  and holdcode = ''");
                sql.Add(" Group by Caseid;");
                sql.Add("update " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "] set " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "].totalBalance = #work1.totalBalance from #work1");
                sql.Add(" Where Caseid = Casenumber;");
                sql.Add("select dcasenum,totalpaid = SUM(ddisbprinamt) into #work2 ");
                if (fOptions.MthEnd)
                {
                    sql.Add(" From CurrDisburse  ");
                }
                else
                {
                    sql.Add(" From " + fTempSchema + "[CurrDisburseWk" + fUserID + "]");
                }

                sql.Add("  JOIN " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "] on dcasenum = CaseNumber");
                sql.Add(" Where dClass Not In ('C','R','T')");
                sql.Add(" Group by dcasenum;");
                sql.Add("update " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "] set " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "].TotalBalance = " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "].totalBalance - #work2.totalPaid from #work2");
                sql.Add(" Where dcasenum = Casenumber;");

                try
                {
                    sql.Add("Drop Table #work1; ");
                    sql.Add("Drop Table #work2;");
                    fSelectConnection.Execute(sql.Text);
                }
                catch
                {
                }
                finally
                {
                    sql.Clear();
                }

                // Each work row is read with its case figures to recompute the fee.
                sql.Add("SELECT A.*, Fundsavail,TotalRcpts,BaseAmt,AddtlAmtToPay,TotalDisbursed,TotalDebt  ");
                sql.Add("From " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "] AS A  ");
                sql.Add("JOIN " + fTempSchema + "[TrialCase" + sFeeWorkId + "] AS B On A.Casenumber = B.Casenumber ");

                claimRows = fSelectConnection.Execute(sql.Text);
                while (!claimRows.Eof)
                {
                    fCaseNo = DbValue.GetString(claimRows, "Casenumber", true, false);
                    decimal fcAmt = DbValue.GetCurrency(claimRows, "Amt", false);
                    fcFeeAmt = DbValue.GetCurrency(claimRows, "FeeAmt", false);
                    DbValue.GetCurrency(claimRows, "Fundsavail", false);
                    string sFeeCode = DbValue.GetString(claimRows, "FeeCode", true, false);
                    DbValue.GetCurrency(claimRows, "FeeAfterClose", false);
                    fsCategory = DbValue.GetString(claimRows, "Category", true, false);
                    fcTotlBalDue = DbValue.GetCurrency(claimRows, "totalBalance", false);
                    fcTotalRcpts = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalRcpts", false));
                    fcTotBaseAddtl = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "BaseAmt", false)) + MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "AddtlAmtToPay", false));
                    fcTotalDisbursed = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalDisbursed", false));
                    fcTotalDebt = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "TotalDebt", false));
                    string sBaseToDisburseZero = DbValue.GetString(claimRows, "BasetoDisburseZero", true, false);
                    string sBaseExceeded = DbValue.GetString(claimRows, "BaseExceeded", true, false);
                    // The row's own case had receipts after close when its rows carry "R", the
                    // transaction type the run gives them then.
                    string sTranType = DbValue.GetString(claimRows, "TranType", true, false);
                    fbTotalRcptsAfter = sTranType == "F" || sTranType == "R";

                    // The base figures are the row's own case's, taken afresh for each row, not
                    // those the last case of the run left behind.
                    fcBaseAmount = MiscFunctions.Decimal2(DbValue.GetCurrency(claimRows, "BaseAmt", false));
                    // Base to disburse is zero when flagged, else base plus additional minus
                    // disbursed. For base cases not in category P, both it and the disbursed total
                    // lose the fee.
                    fcBaseToDisburse = sBaseToDisburseZero == "1" ? 0.00m : fcTotBaseAddtl - fcTotalDisbursed;
                    if (fcBaseAmount > 0.00m && fsCategory != "P")
                    {
                        fcBaseToDisburse -= fcFeeAmt;
                        fcTotalDisbursed -= fcFeeAmt;
                    }

                    lookupSql.Clear();
                    // When the base is fully paid, the case is not P, the base was not exceeded
                    // and no receipts came after close, the fee is the gross-up (or multiply)
                    // amount rounded to cents. It is written to every work row of the case.
                    if (fsCategory != "P" && !fbTotalRcptsAfter && fcBaseToDisburse == 0.00m && sBaseExceeded == "0")
                    {
                        decimal fcFeeCalc = 0.00m;
                        if (fgSFeeMultnotDiv != "Y")
                        {
                            fcFeeCalc = Pas.ToCurrency(Pas.RoundTo((double)fcAmt * (1.0 / (1.0 - fgRFeeRate) - 1.0), -2));
                        }
                        else
                        {
                            fcFeeCalc = Pas.ToCurrency(Pas.RoundTo((double)fcAmt * fgRFeeRate, -2));
                        }

                        fcFeeAmt = fcFeeCalc;
                        fcFeeAmt = MiscFunctions.Decimal2(fcFeeAmt);
                        lookupSql.Add("Update  " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "]");
                        lookupSql.Add("SET FeeAmt = '" + Pas.CurrToStr(fcFeeAmt) + "' ");
                        lookupSql.Add("WHERE Casenumber = '" + SqlText(fCaseNo) + "' ");
                        fSelectConnection.Execute(lookupSql.Text);
                    }
                    else
                    {
                        decimal fcFeeWk = 0.00m;
                        // Otherwise multiply applies when the base was exceeded with base left, or
                        // in multiply mode. Gross-up applies when nothing is owed or receipts came
                        // after close (fee code not A), or when more than the base was disbursed.
                        // B or C cases with receipts at base, disbursed below both base and debt,
                        // also gross up. Any other row keeps the fee it was read with.
                        if (sBaseExceeded == "1" && sBaseToDisburseZero == "0" || fgSFeeMultnotDiv == "Y")
                        {
                            fcFeeAmt = Pas.ToCurrency((double)fcAmt * fgRFeeRate);
                        }
                        else if ((fcTotlBalDue == 0.00m || fbTotalRcptsAfter) && sFeeCode != "A" || fcTotalDisbursed > fcTotBaseAddtl)
                        {
                            fcFeeWk = Pas.ToCurrency(Pas.RoundTo((double)fcAmt / (1.0 - fgRFeeRate) - (double)fcAmt, -2));
                            fcFeeAmt = fcFeeWk;
                        }
                        else if (fsCategory == "B" || fsCategory == "C")
                        {
                            if (fcTotalRcpts >= fcTotBaseAddtl && fcTotalDisbursed < fcTotBaseAddtl && fcTotalDisbursed < fcTotalDebt)
                            {
                                if (fgSFeeMultnotDiv != "Y")
                                {
                                    fcFeeWk = Pas.ToCurrency(Pas.RoundTo((double)fcAmt * (1.0 / (1.0 - fgRFeeRate) - 1.0), -2));
                                    fcFeeAmt = fcFeeWk;
                                }
                                else
                                {
                                    fcFeeAmt = Pas.ToCurrency((double)fcAmt * fgRFeeRate);
                                }
                            }
                        }

                        fcFeeAmt = MiscFunctions.Decimal2(fcFeeAmt);
                        // A positive gross-up figure smaller than the final fee replaces it.
                        if (fcFeeWk > 0.00m && fcFeeWk < fcFeeAmt)
                        {
                            fcFeeAmt = fcFeeWk;
                        }

                        lookupSql.Add("Update  " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "]");
                        lookupSql.Add("SET Amt = '" + Pas.CurrToStr(fcAmt) + "',FeeAmt = '" + Pas.CurrToStr(fcFeeAmt) + "' ");
                        lookupSql.Add("WHERE Casenumber = '" + SqlText(fCaseNo) + "' ");
                        fSelectConnection.Execute(lookupSql.Text);
                    }

                    claimRows.MoveNext();
                }

                claimRows.Close();
                sql.Clear();
                sql.Add("Select * from " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "]");
                claimRows = fSelectConnection.Execute(sql.Text);
                // Both outcomes mark the first pass as done.
                if (!claimRows.Eof)
                {
                    fgbCalcPass1Done = true;
                    claimRows.Close();
                    sql.Clear();
                }
                else
                {
                    claimRows.Close();
                    sql.Clear();
                    fgbCalcPass1Done = true;
                }

                sql.Clear();
                sql.Add("Select * from " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "]");
                claimRows = fSelectConnection.Execute(sql.Text);
                // When fee rows exist and there is no user id, the stored procedure
                // FeeOnReceiptUpdateReverse runs. Otherwise fees summed per case and code are
                // added back to case funds and removed from TotalDisbursed. The TRS claim with
                // split 0 then has its principal paid reduced by the same amount, and the loop
                // runs again.
                if (!claimRows.Eof)
                {
                    sql.Clear();
                    if (Pas.Trim(fUserID) == "")
                    {
                        fSelectConnection.Execute("FeeOnReceiptUpdateReverse ");
                    }
                    else
                    {
                        sql.Clear();
                        sql.Add("SELECT Casenumber,FeeAmt= SUM(FeeAmt),FeeCode INTO #DisbXFeeSum from " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "]");
                        sql.Add(" group by Casenumber,FeeCode order by Casenumber,FeeCode;");
                        sql.Add("update " + fTempSchema + "[TrialCase" + sFeeWorkId + "] ");
                        sql.Add("set fundsavail = fundsavail + feeamt,TotalDisbursed = TotalDisbursed - feeamt from #DisbXFeeSum where");
                        sql.Add("#DisbXFeeSum.Casenumber  = " + fTempSchema + "[TrialCase" + sFeeWorkId + "].casenumber; ");
                        sql.Add("update  " + fTempSchema + "[TrialClaim" + fUserID + "] set prinpdtodate = prinpdtodate - feeamt ");
                        sql.Add("from  #DisbXFeeSum where #DisbXFeeSum.Casenumber = " + fTempSchema + "[TrialClaim" + sFeeWorkId + "].caseid and ");
                        sql.Add("'TRS' = " + fTempSchema + "[TrialClaim" + fUserID + "].claimnumber and '0' = " + fTempSchema + "[TrialClaim" + fUserID + "].splitcode; ");
                        sql.Add("Drop table #DisbXFeeSum");
                        fSelectConnection.Execute(sql.Text);
                        sql.Clear();
                    }

                    claimRows.Close();
                    fgbCalcPass1Done = true;
                    fbCalcDone = false;
                }
            }

        } while (!fbCalcDone);

        // Skipped after an empty tax rerun.
        if (!fbTaxRerunEmpty)
        {
            sql.Clear();
            // Writes a final year-complete progress line when the last case's year differs from
            // sLastCaseYear.
            if (Pas.Copy(fCaseNo, 1, 2) != sLastCaseYear && fOptions.MthEnd)
            {
                WriteProgress("pTrlDisb", "Case Year - Complete " + Pas.Copy(fCaseNo, 1, 2));
            }

            sql.Add("Select * from " + fTempSchema + "[DisbXFeeWork" + sFeeWorkId + "] Order by Casenumber");
            claimRows = fSelectConnection.Execute(sql.Text);
            sql.Clear();
            // Single-case requests print no-fee adjustments when fee rows exist.
            if (!claimRows.Eof && Pas.Trim(fOptions.ToCase) != "")
            {
                PrintNoFeeAdjustments();
            }

            // Each fee row becomes a negative TRS0 amount with modify X and type F; reruns write
            // none.
            while (!claimRows.Eof && !fgbTaxRefundUnsecuredRerun)
            {
                fCaseNo = DbValue.GetString(claimRows, "Casenumber", true, false);
                fcFeeAmt = DbValue.GetCurrency(claimRows, "FeeAmt", false);
                WriteDisb(fsTrusteeNum, fCaseNo, "TRS0", fcFeeAmt * -1, 0.0m, "", 0.0m, 0.0m, "X", "F", fgcTotalFeeAfter);
                claimRows.MoveNext();
            }

            claimRows.Close();
        }

        // Runs after every calculation that did not return early, including an empty tax rerun.
        FlagLessMin();
    }
}
