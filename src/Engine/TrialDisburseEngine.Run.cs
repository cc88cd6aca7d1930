/*
 * Runs a trial disbursement for one case or a range of cases. It copies the cases and claims in
 * scope into work tables named with a user suffix, then runs the graduate-claim,
 * minimum-to-unsecured, arrears/interest recalculation and delinquency runners with option strings
 * built here. Next it rebuilds each work case's totals with set-based T-SQL. It then walks every
 * payable claim row in case order to set arrears, accrued interest, fixed payment and hold code,
 * splitting some post-confirmation claims into a second row. Finally it calls DoCalculate, and at
 * month end it copies the results to test tables. Scope comes from FromCase and ToCase: a blank or
 * "-" ToCase means the single case FromCase, and any other value means a range whose work tables
 * carry no suffix.
 */
#nullable enable
using System;
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.GradClaimPayment;
using MiroZo.Server.TrialDisbursement.MinToUnsecured;
using MiroZo.Server.TrialDisbursement.ArrearsInterest;
using MiroZo.Server.TrialDisbursement.Delinquency;
using MiroZo.Server.TrialDisbursement.Support;

namespace MiroZo.Server.TrialDisbursement.Engine;

public sealed partial class TrialDisburseEngine : IDisposable
{
    /// <summary>
    /// Entry point for the whole run. It stores AOptions in fOptions and returns early, with no
    /// work tables built, when the single-case lookup or ValidateCase fails, when month-end
    /// validation fails, or when FromCase is empty. Results stay in the Trialcase/Trialclaim work
    /// tables and in whatever DoCalculate writes; the only place Run itself clears fDisburseOk is
    /// the failed case lookup.
    /// </summary>
    public void Run(TrialDisburseOptions AOptions)
    {
        string sqlString = "";
        string sqlText;
        string asql;
        string closeSql;
        string sHoldStatus = "", closeStatus = "", pendingStatus = "", caseKey;
        string currCase = "";
        string sTerm = "0";
        string claimNumber, splitCode, payOrderNo, clmHoldCode, sClmClassModfy, sLastPayDate;
        string dispCode = "", adeqProtCode, confirmCode = "", recalFlag, category = "";
        string sstartpmtdate = "", sTemp1, sBackOutDays, sArrears, sAccruedInt;
        decimal baseamt, fundsAvail, totalDisb, totalRefund, calcAmtToPay, totalSecuredBalance = decimal.Zero;
        decimal addtlAmtToPay, clmAmtToPay, intRate, clmFixedPmtAmt, directAmt, clmIntAmt, tmpObjAmt, arrMoPmtAmt;
        decimal totalToDisburse, tempvalue, adeqProtAmt, clmGradPmtAmt;
        int pmtsDue;
        // Dates are Delphi-style day numbers held as doubles, so adding 30.0 moves a date by 30
        // days, comparisons order dates in time, and 0.0 means no date.
        double lstpaydate, firstmtgdate, dxfirstmtgdate, confirmDate, arrearsStartDate, rundate;
        double startIntDate, lastPdDate, dayCount;
        double closedDate = 0.0;
        bool catchUpOnly;
        bool addIntforNoMtg = false;
        bool newStartIntDate;

        fOptions = AOptions;
        // The user id is cleaned at entry. Once the work-table suffix is settled further down, it
        // is overwritten with fUserID.
        fOptions.UserID = WorkTableSuffix.Sanitize(fOptions.UserID);
        // The timer is created only when none exists, so a timer set up before Run is kept and is
        // completed near the end of the run.
        fTiming ??= new RunTimer("Trial Disburse Run");
        if (!fOptions.RunSilent)
            SetProgress("Starting Disbursement Calculations", 0);

        bool found;
        var sql = new SqlList();
        var builder = new SqlList();

        // Pas.Copy takes a start position and a length, so the month is characters 1–2 of
        // RunForDate and the year digits are characters 9–10. A month of "07" and year digits "31"
        // later produce the TOPDF tag "YYYYMM203107".
        fJrnlMo = Pas.Copy(fOptions.RunForDate, 1, 2);
        fJrnlYM = Pas.Copy(fOptions.RunForDate, 9, 2);

        // Switches must be built before anything reads fOptions.Switches; the DisburseRun stamp
        // and every TOPDF argument string below append them.
        fOptions.BuildSwitches();

        AdoRecordset rs;
        // Interactive single-case check. It runs when this is not month end and the program was
        // not started with a first argument of DISB. The case must exist and have at least one
        // claim before anything else is done.
        if (!fOptions.MthEnd && Pas.ParamStr(1) != "DISB")
        {
            asql = "select cl.* from {0} cl join {1} ca on ca.casenumber = cl.caseid where ca.casenumber = '{2}'";
            if (fOptions.UseAltFile)
                asql = string.Format(asql, fOptions.ClaimsFile, fOptions.CaseFile, EscapeSqlLiteral(fOptions.FromCase));
            else
                asql = string.Format(asql, "claims", "casemaster", EscapeSqlLiteral(fOptions.FromCase));

            // The query joins claims to the case, so a case with no claims fails exactly like a
            // missing case: the message is shown and fDisburseOk is set false.
            rs = fSelectConnection.Execute(asql);
            if (rs.Eof)
            {
                rs.Close();
                ShowMessage("The selected case does not exist or has no claims entered to it.");
                fDisburseOk = false;
                return;
            }
            rs.Close();
            if (!fOptions.RunSilent)
                SetProgress("Updating Totals", 0);

            // The objupdatecase procedure runs on the live case before ValidateCase. ValidateCase
            // reports its verdict through fDisburseOk, and Run stops at once when that is false.
            fExecConnection.Execute(string.Format("exec objupdatecase '{0}'", EscapeSqlLiteral(fOptions.FromCase)));

            ValidateCase();
            if (!fDisburseOk)
                return;
        }

        // A month-end run must pass ValidateForMonthEnd; when it fails, its out text is shown and
        // the run stops before any table is touched.
        if (fOptions.MthEnd && !fOptions.ValidateForMonthEnd(out string validateValue))
        {
            ShowMessage(validateValue);
            return;
        }

        // Range runs only. The build string is stamped into the DisburseRun row whose date and
        // switches match this run. Characters 10 to 34 of the build info are stored.
        if (Pas.Trim(fOptions.ToCase) != "" && Pas.Trim(fOptions.ToCase) != "-")
        {
            // record build stamp
            string buildInfo = MiscFunctions.GetBuildInfoString();
            // When RunParm is blank it falls back to Switches, so the DisburseRun row is found by
            // the same switch text that the run passes on.
            if (Pas.Trim(fOptions.RunParm) == "")
                fOptions.RunParm = fOptions.Switches;
            asql = "update DisburseRun set DisbRunProgramVersion = '{0}' where DisbRunDate = '{1}' and DisbRunSwitches = '{2}';";
            fSelectConnection.Execute(string.Format(asql, EscapeSqlLiteral(Pas.Copy(buildInfo, 10, 25)), EscapeSqlLiteral(fOptions.RunForDate), EscapeSqlLiteral(fOptions.RunParm)));
        }

        // fToday and fSToday hold the run date as a number and as text. fSToday later bounds the
        // creditor-refund backout window.
        rundate = DelphiDate.StrToDate(fOptions.RunForDate);
        fToday = rundate;
        fSToday = DelphiDate.DateToStr(rundate);
        MiscFunctions.DatecvtMDY(fOptions.RunForDate);

        // ControlData runs between the two reads of the run date, and rundate is parsed again from
        // RunForDate afterwards.
        ControlData();

        // reset run date to what user entered
        if (fOptions.RunForDate != "")
            rundate = DelphiDate.StrToDate(fOptions.RunForDate);

        if (!fOptions.RunSilent)
            SetProgress("", 0);

        // With no FromCase there is nothing in scope, so the run ends here after ControlData has
        // run and before any work table is built.
        if (fOptions.FromCase == "")
            return;

        if (!fOptions.RunSilent)
            SetProgress("Running Graduate Claims payment update", 0);

        // closeSql is the option string for the graduate-claims updater. A single case gives
        // "SILENT CASE=<case> DATE= <date>" when output goes to PDF and "DISB CASE=…" otherwise. A
        // range gives "SILENT DATE= <date> TOPDF YYYYMM20<yy><mm> <switches>", optionally followed
        // by the index and "2ndRun". Without PDF, a range gives " SILENT DATE= <date>", plus TOPDF
        // and the quoted path when PdfPathName is set.
        closeSql = "";
        if ((Pas.Trim(fOptions.ToCase) == "" || Pas.Trim(fOptions.ToCase) == "-") && fOptions.FromCase != "")
        {
            if (fOptions.ToPdf)
                closeSql = "SILENT CASE=" + Pas.Trim(fOptions.FromCase) + " DATE= " + fOptions.RunForDate;
            else
                closeSql = "DISB CASE=" + Pas.Trim(fOptions.FromCase) + " DATE= " + fOptions.RunForDate;
        }
        else
        {
            if (fOptions.ToPdf)
            {
                closeSql = closeSql + "SILENT DATE= " + fOptions.RunForDate + " TOPDF YYYYMM20" + fJrnlYM + fJrnlMo + " " + fOptions.Switches;
                if (Pas.Trim(fOptions.Idx) != "")
                    closeSql = closeSql + " " + fOptions.Idx;
                if (Pas.Trim(fOptions.SecondRun) != "")
                    closeSql = closeSql + " " + "2ndRun";
            }
            else
            {
                closeSql = closeSql + " SILENT DATE= " + fOptions.RunForDate;
                if (fOptions.PdfPathName != "")
                    closeSql = closeSql + " " + "TOPDF " + "\"" + fOptions.PdfPathName + "\"";
            }
        }

        // Each runner returns a result that AddWarning collects. The run goes on whatever the
        // runner reports.
        AddWarning(fGradClaimPaymentUpdater.Run(closeSql));

        // Objection release on surrendered claims runs only for a range run and only when the
        // setting is "Y".
        if (fClrObjAmtonNoPay == "Y" && Pas.Trim(fOptions.ToCase) != "" && Pas.Trim(fOptions.ToCase) != "-")
            fExecConnection.Execute("Execute RlsCloseObjAmtSurr");

        // This test checks only that ToCase is non-blank, so unlike the range tests around it a
        // ToCase of "-" also triggers RlsCloseObjAmtCase.
        if (fRlsObjatClose == "Y" && Pas.Trim(fOptions.ToCase) != "")
            fExecConnection.Execute("Execute RlsCloseObjAmtCase");

        // Minimum-to-unsecured runner options. Outside month end the string is just the case
        // number. A month-end PDF run gets TOPDF, the journal tag, the switches, the index and
        // 2ndRun. A month-end run without PDF passes "SILENTP".
        if (fAdjForMintoUnsec == "Y")
        {
            closeSql = "SILENTP";
            if (!fOptions.MthEnd)
                closeSql = fOptions.FromCase;
            else if (fOptions.ToPdf)
            {
                closeSql = closeSql + "SILENTP TOPDF YYYYMM20" + fJrnlYM + fJrnlMo + " " + fOptions.Switches;
                if (Pas.Trim(fOptions.Idx) != "")
                    closeSql = closeSql + " " + fOptions.Idx;
                if (Pas.Trim(fOptions.SecondRun) != "")
                    closeSql = closeSql + " " + "2ndRun";
            }
            AddWarning(fMinToUnsecuredAdjuster.Run(closeSql));
        }

        if (!fOptions.RunSilent)
            SetProgress("Updating funds avaialble for unsecured", 0);

        // Range runs clamp the live casemaster: funds available for unsecured may not exceed
        // FundsAvail and may not be negative. A case with FundsAvail 500 and unsecured 700 ends at
        // 500; one at -20 ends at 0.
        if (Pas.Trim(fOptions.ToCase) != "" && Pas.Trim(fOptions.ToCase) != "-")
            fExecConnection.Execute("update casemaster set fundsavailunsecured = fundsavail where fundsavailunsecured > fundsavail;update casemaster set fundsavailunsecured = 0 where fundsavailunsecured < 0");

        // ObjUpdate runs for every run, single-case or range, before the work tables are copied.
        fExecConnection.Execute("Execute ObjUpdate");

        if (!fOptions.RunSilent)
            SetProgress("Building work tables", 0);

        // A range run uses unsuffixed work-table names; a single-case run keeps fUserID as the
        // suffix, so two single-case runs by different users get separate tables.
        if (Pas.Trim(fOptions.ToCase) != "" && Pas.Trim(fOptions.ToCase) != "-")
            fUserID = "";

        // SELECT … INTO with WHERE 1 <> 1 copies only the CurrDisburse columns and no rows.
        // fTempSchema[..^1] passes the schema prefix without its last character; on an empty
        // prefix the slice throws and the empty catch absorbs it along with a missing table.
        try { fExecConnection.Execute("execute dropTableIfExists 'CurrDisbursewk" + fUserID + "', '" + fTempSchema[..^1] + "'"); } catch { }
        sqlText = "Select * into " + fTempSchema + "[CurrDisbursewk" + fUserID + "] FROM CurrDisburse WHERE 1 <> 1 ";
        fExecConnection.Execute(sqlText);

        if (Pas.Trim(fOptions.ToCase) != "" && Pas.Trim(fOptions.ToCase) != "-")
            fUserID = "";
        // WriteDisb, EndFeeCalc and FlagLessMin name the work table from fOptions.UserID, so it
        // takes the suffix the work tables are made with.
        fOptions.UserID = fUserID;

        // ERROR FILE *****************************************************************
        if (fTempSchema != "")
        {
            // The per-user error list is recreated only when a temp schema is in use. The delete
            // that follows is attempted in either case, so the list starts empty.
            try { fExecConnection.Execute("execute dropTableIfExists 'disburseErrorList" + fUserID + "', '" + fTempSchema[..^1] + "'"); } catch { }
            sqlText = "Select * into " + fTempSchema + "[disburseErrorList" + fUserID + "] FROM disburseErrorList WHERE 1 <> 1 ";
            fExecConnection.Execute(sqlText);
        }
        try { fExecConnection.Execute(" Delete " + fTempSchema + "[disburseErrorList" + fUserID + "] "); } catch { }

        // *****************************************************************************
        // Trial Case: create empty matching casemaster schema
        try { fExecConnection.Execute("execute dropTableIfExists 'Trialcase" + fUserID + "', '" + fTempSchema[..^1] + "'"); } catch { }
        // Trialcase gets a unique clustered index on casenumber, so the case insert below fails on
        // a duplicate case number rather than carrying two rows.
        sqlText = "Select * into " + fTempSchema + "[Trialcase" + fUserID + "] FROM Casemaster where 1 <> 1;" +
              "create unique clustered index trcasemastidx on " + fTempSchema + "[trialcase" + fUserID + "] (casenumber)";
        fExecConnection.Execute(sqlText);

        // *****************************************************************************
        // Trial Claim: create empty matching claims schema
        try { fExecConnection.Execute("execute dropTableIfExists 'Trialclaim" + fUserID + "', '" + fTempSchema[..^1] + "'"); } catch { }
        SetProgress("Build Trialclaim", 0);
        sqlText = "Select * into " + fTempSchema + "[Trialclaim" + fUserID + "] FROM Claims where 1 <> 1";
        fExecConnection.Execute(sqlText);
        // The unique index on (caseid, claimnumber, splitcode) also governs the claim split
        // further down: a new row's split code must not already exist for that claim.
        sqlText = "create unique clustered index trcaseclmspltidx on " + fTempSchema + "[trialclaim" + fUserID + "] (caseid,claimnumber,splitcode)";
        fExecConnection.Execute(sqlText);

        // *****************************************************************************
        // Trial claim: insert claim rows for cases in run scope
        if (!fOptions.RunSilent)
            SetProgress("Insert Trialclaim", 0);

        // Claim rows in scope are copied into Trialclaim. The month-end case filters are not
        // applied to claims, so claims of cases left out of Trialcase stay here, and later joins
        // on CaseNumber skip them.
        builder.Clear();
        builder.Add("INSERT " + fTempSchema + "[TrialClaim" + fUserID + "]");
        builder.Add("SELECT Claims.*");

        if (fOptions.UseAltFile)
            builder.Add("FROM " + fOptions.ClaimsFile + ", " + fOptions.CaseFile);
        else
            builder.Add("FROM Claims,Casemaster");

        if (Pas.Trim(fOptions.ToCase) != "" && Pas.Trim(fOptions.ToCase) != "-")
        {
            // A range run takes case ids between FromCase and ToCase inclusive, drops any id
            // ending in "-12", and keeps only claims of cases whose status is 'A'.
            builder.Add("WHERE Caseid >= '" + EscapeSqlLiteral(fOptions.FromCase) + "' AND Caseid <= '" + EscapeSqlLiteral(fOptions.ToCase) + "'");
            builder.Add("AND Caseid Not LIKE '%-12'");
            builder.Add("and caseid = casenumber and casemaster.status = 'A'");
        }
        else
        {
            // A single-case run copies that case's claims whatever the case status.
            builder.Add("WHERE Caseid = '" + EscapeSqlLiteral(fOptions.FromCase) + "'");
        }
        builder.Add("and caseid = casenumber ");

        fExecConnection.Execute(builder.Text);

        builder.Clear();
        // TotalClaimBalance is added after the copy because Claims has no such column. For
        // AmtToPay 5000, PrinPdToDate 1200 and DirectAmt 300, it becomes 3500.
        builder.Add("Alter table " + fTempSchema + "[TrialClaim" + fUserID + "]");
        builder.Add("Add TotalClaimBalance money");
        fExecConnection.Execute(builder.Text);

        builder.Clear();
        builder.Add("UPDATE " + fTempSchema + "[TrialClaim" + fUserID + "]");
        builder.Add("SET TotalClaimBalance = Amttopay - prinpdtodate - directamt");
        fExecConnection.Execute(builder.Text);

        builder.Clear();

        // *****************************************************************************
        // Populate Trialcase from casemaster
        SetProgress("Insert Trialcase", 0);
        // Cases are copied into Trialcase under a WHERE built in sqlString: month-end status
        // filters first, then the case-number scope.
        builder.Add("INSERT " + fTempSchema + "[TrialCase" + fUserID + "]");
        builder.Add("SELECT *");

        if (fOptions.UseAltFile)
            builder.Add("FROM " + fOptions.CaseFile);
        else
            builder.Add("FROM CaseMaster ");

        // Each enabled month-end flag adds one parenthesised group and later groups are joined
        // with OR. With only DisbConf set, the clause reads "Where (  ((PendingStatus = '' or …)
        // AND (ClosingStatus …) AND (confirmcode = 'C' or confirmdate > 0))) AND CaseNumber >= …".
        sqlString = "Where ";
        if (fOptions.MthEnd)
        {
            sqlString += "( ";
            found = false;

            // Closed unconfirmed cases are unconfirmed by code 'U' or a zero confirm date. The
            // ClosingStatus test is added only when fUseCloseStatus is "Y".
            if (fOptions.DisbClosedUnconf)
            {
                sqlString += "(";
                if (fUseCloseStatus == "Y")
                    sqlString += "ClosingStatus = 'Y' AND ";
                sqlString += "(confirmcode = 'U' or confirmdate = 0))";
                found = true;
            }

            if (fOptions.RunCloseConf)
            {
                if (found)
                    sqlString += " OR ";
                sqlString += "((confirmcode = 'C' or confirmdate > 0)";
                if (fUseCloseStatus == "Y")
                    sqlString += " AND ClosingStatus = 'Y'";
                sqlString += ")";
                found = true;
            }

            // The open-case groups require no pending status and a closing status other than 'Y';
            // they differ only in the confirmed and unconfirmed tests.
            if (fOptions.DisbUnconf)
            {
                if (found)
                    sqlString += " OR ";
                sqlString += " ((PendingStatus = '' or PendingStatus is null)";
                sqlString += " AND (ClosingStatus != 'Y' or ClosingStatus is null)";
                sqlString += " AND (confirmcode = 'U' or confirmdate = 0))";
                found = true;
            }

            if (fOptions.DisbConf)
            {
                if (found)
                    sqlString += " OR ";
                sqlString += " ((PendingStatus = '' or PendingStatus is null)";
                sqlString += " AND (ClosingStatus != 'Y' or ClosingStatus is null)";
                sqlString += " AND (confirmcode = 'C' or confirmdate > 0))";
            }
            sqlString += ") AND ";
        }

        if (Pas.Trim(fOptions.ToCase) != "" && Pas.Trim(fOptions.ToCase) != "-")
            sqlString = sqlString + "CaseNumber >= '" + EscapeSqlLiteral(fOptions.FromCase) + "' AND CaseNumber <= '" + EscapeSqlLiteral(fOptions.ToCase) + "' ";
        else
            sqlString = sqlString + "CaseNumber = '" + EscapeSqlLiteral(fOptions.FromCase) + "'";

        builder.Add(sqlString);

        fExecConnection.Execute(builder.Text);
        builder.Clear();

        // *****************************************************************************
        // Update Trial Tables before calculations
        sqlText = "alter table " + fTempSchema + "[Trialcase" + fUserID + "] add fundsheldback money";
        // fundsheldback exists only in the work table. It is zeroed during the objection totals
        // below and then filled by the creditor-refund backout.
        fExecConnection.Execute(sqlText);

        // Claims held with 'H' that carry a positive objection are moved to 'S' before any totals
        // are computed, so the debt and secured sums that accept 'S' include them. The month-end
        // form of the statement names its table differently from the single-case form.
        if (fOptions.MthEnd)
            sqlText = "Update " + fTempSchema + " Trialclaim set Holdcode = 'S' WHERE holdcode = 'H' and objamount > 0";
        else
            sqlText = "Update " + fTempSchema + "[Trialclaim" + fUserID + "] set Holdcode = 'S' WHERE holdcode = 'H' and objamount > 0";
        fExecConnection.Execute(sqlText);

        // *****************************************************************************
        // Arrears & Interest recalc
        if (fRecalcArrearsandInterest == "Y")
        {
            // The recalc option string starts with "RECALC CASE= <case> <date>" for a single case
            // or "RECALC " for a range. SILENTR, TOPDF with the journal tag and switches, the
            // index and 2ndRun are appended according to the options.
            if (!fOptions.RunSilent)
                SetProgress("Recalculating arrears and interest", 0);

            if ((Pas.Trim(fOptions.ToCase) == "" || Pas.Trim(fOptions.ToCase) == "-") && fOptions.FromCase != "")
                sqlString = "RECALC CASE= " + fOptions.FromCase + " " + fOptions.RunForDate;
            else
                sqlString = "RECALC ";

            if (fOptions.RunSilent)
                sqlString += " SILENTR ";
            if (fOptions.ToPdf)
            {
                sqlString = sqlString + " TOPDF YYYYMM20" + fJrnlYM + fJrnlMo + " " + fOptions.Switches;
                if (Pas.Trim(fOptions.Idx) != "")
                    sqlString = sqlString + " " + fOptions.Idx;
                if (fOptions.SecondDisb)
                    sqlString += " 2ndRun";
            }

            if (fOptions.MthEnd)
                WriteProgress("RecalcArrearsAndInterest", "Recalc Arrears - Start ");

            AddWarning(fArrearsInterestRecalculator.Run(sqlString));
        }

        // *****************************************************************************
        // Delinquency update
        if (DelphiDate.StrToDate(fOptions.RunForDate) != DelphiDate.Today)
        {
            // The delinquency runner runs only when the run date is not today's date. A single
            // case passes its case number after TRLDISB, and a range passes "-".
            if (!fOptions.RunSilent)
                SetProgress("Updating delinquency", 0);

            if (Pas.Trim(fOptions.ToCase) == "" || Pas.Trim(fOptions.ToCase) == "-")
                sqlString = " SILENT TRLDISB " + fOptions.FromCase + " " + fOptions.RunForDate;
            else
                sqlString = " SILENT TRLDISB - " + fOptions.RunForDate;

            if (fOptions.ToPdf)
            {
                sqlString = sqlString + " TOPDF YYYYMM20" + fJrnlYM + fJrnlMo + " " + fOptions.Switches;
                if (Pas.Trim(fOptions.Idx) != "")
                    sqlString = sqlString + " " + fOptions.Idx;
                if (fOptions.SecondDisb)
                    sqlString += " 2ndRun";
            }

            if (fOptions.MthEnd)
                WriteProgress("pDelq", "Delinquency - Start ");

            AddWarning(fDelinquencyUpdater.Run(sqlString));
        }

        // Negative unsecured funds in the work cases are floored at zero after the runners have
        // finished.
        fExecConnection.Execute("update " + fTempSchema + "[TrialCase" + fUserID + "]  set fundsavailunsecured = 0  where fundsavailunsecured < 0");

        sql.Clear();
        builder.Clear();

        // *****************************************************************************
        // Objection update
        if (!fOptions.RunSilent)
            SetProgress("Objection update - Start", 0);

        if (fOptions.MthEnd)
            WriteProgress("SQL", "Objection Update - Start ");

        // Negative objection amounts are folded into case funds. For a case whose claims have -50
        // and -30, objsum is -80, so FundsAvail 1000 becomes 920 and TotalObjectn rises by 80,
        // while the claim objections are set to 0.
        builder.Add("SELECT caseid,objsum=sum(objamount) into #clmsumwk  from ");
        builder.Add(fTempSchema + "[TrialCase" + fUserID + "]," + fTempSchema + "[TrialClaim" + fUserID + "]");
        builder.Add("WHERE caseid = casenumber and ObjAmount < 0");
        builder.Add("GROUP by caseid order by caseid");
        fExecConnection.Execute(builder.Text);

        builder.Clear();

        builder.Add("UPDATE " + fTempSchema + "[TrialClaim" + fUserID + "] set objamount = 0 ");
        builder.Add("from " + fTempSchema + "[TrialClaim" + fUserID + "]," + fTempSchema + "[TrialCase" + fUserID + "],#clmsumwk");
        builder.Add("WHERE " + fTempSchema + "[TrialClaim" + fUserID + "].caseid = casenumber ");
        builder.Add("and #clmsumwk.caseid = " + fTempSchema + "[TrialClaim" + fUserID + "].caseid");
        builder.Add(" and ObjAmount < 0");
        fExecConnection.Execute(builder.Text);
        builder.Clear();

        // SQL Server evaluates every right-hand side in one UPDATE against the row's old values,
        // so FundsAvail and TotalObjectn both use the same pre-update objsum.
        builder.Add("UPDATE " + fTempSchema + "[TrialCase" + fUserID + "] set fundsavail=(fundsavail + objsum),");
        builder.Add("totalobjectn=(totalobjectn - objsum)");
        builder.Add("from " + fTempSchema + "[TrialCase" + fUserID + "],#clmsumwk WHERE casenumber = caseid");
        fExecConnection.Execute(builder.Text);

        builder.Clear();
        fExecConnection.Execute("execute dropTableIfExists '#clmsumwk'");

        builder.Clear();
        sql.Clear();
        // TotalObjectn is then overwritten with the plain sum of the remaining claim objections
        // for every case that has claims, which replaces the adjustment made just above for those
        // cases.
        builder.Add("Select caseid,objamt=sum(objamount) into #objwork from " + fTempSchema + "[Trialclaim" + fUserID + "] group by caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("update " + fTempSchema + "[Trialcase" + fUserID + "] set TotalObjectn= objamt from #objwork where caseid = casenumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        fExecConnection.Execute("execute dropTableIfExists '#objwork'");

        // *****************************************************************************
        // Update Total Debt - objection amount is not subtracted
        if (fOptions.MthEnd)
            WriteProgress("SQL", "Update Total Debt - Start ");

        if (!fOptions.RunSilent)
            SetProgress("Update Total Debt - Start", 0);

        // Base debt per case is the unpaid principal of payable claims with sequence below '90'.
        // Classes R and T are excluded, and class C counts only when AmtToPay is positive. Cases
        // with no such claims keep the balances copied from casemaster; every case that has
        // qualifying claims gets TotalRefundAmt reset to 0.
        builder.Clear();
        builder.Add("select caseid,Debt=sum(amttopay - prinpdtodate - directamt)  into #debtwork from " + fTempSchema + "[Trialclaim" + fUserID + "] ");
        builder.Add("Where (HoldCode = ' ' OR HoldCode = 'O' OR  HoldCode = 'S' OR  HoldCode = 'H'");
        builder.Add("OR HoldCode = 'C' OR HoldCode = 'T'OR HoldCode = 'Z') and pmtseq < '90' ");
        builder.Add("and classcd <> 'R' and classcd <> 'T' and (classcd <> 'C' or (classcd = 'C' and amttopay > 0))");
        builder.Add("group by caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();

        builder.Add("update " + fTempSchema + "[Trialcase" + fUserID + "] set TotalBalDueTRS =Debt, TotalBalDue= Debt,TotalRefundAmt=0.0 from #debtwork where caseid = casenumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        fExecConnection.Execute("execute dropTableIfExists '#debtwork'");

        builder.Clear();
        // A continuing class C claim with no AmtToPay but a fixed payment makes the case's balance
        // and debt the fixed 9999999 figure. The later additions are added on top of that figure.
        builder.Add("Select distinct(Caseid) Into #ClmDebtWorkCM From " + fTempSchema + "[Trialclaim" + fUserID + "] ");
        builder.Add(" Where Classcd = 'C' AND (Holdcode = ' ' OR Holdcode = 'O' OR Holdcode = 'S')");
        builder.Add(" AND AmttoPay = 0 AND FixedPmtAmt > 0 Order by Caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();

        builder.Add("update " + fTempSchema + "[Trialcase" + fUserID + "]  set TotalBalDue = 9999999,TotalBalDueTRS = 9999999,TotalDebt = 9999999 ");
        builder.Add(" from #ClmDebtWorkCM where CaseNumber = caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        fExecConnection.Execute("execute dropTableIfExists '#ClmDebtWorkCM'");

        // Accrued interest is added only for claims that still have a positive principal balance.
        // Unlike the base debt, hold codes 'H' and 'Z' are not included here.
        builder.Add("select caseid,Debt=sum(accruedintamt) into #debtwork from " + fTempSchema + "[Trialclaim" + fUserID + "] ");
        builder.Add("Where (HoldCode = ' ' OR HoldCode = 'O' OR  HoldCode = 'S' ");
        builder.Add("OR HoldCode = 'C' OR HoldCode = 'T') and pmtseq < '90' ");
        builder.Add("and classcd <> 'R' and classcd <> 'T' and (classcd <> 'C' or (classcd = 'C' and amttopay > 0))");
        builder.Add("and (amttopay - prinpdtodate - directamt) > 0 group by caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("update " + fTempSchema + "[Trialcase" + fUserID + "] set TotalBalDueTRS = TotalBalDueTRS + Debt, TotalBalDue = TotalBalDue + Debt from #debtwork where caseid = casenumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        fExecConnection.Execute("execute dropTableIfExists '#debtwork'");

        builder.Clear();
        // Arrears count toward the balance only for class C claims whose AmtToPay is 0, since
        // those claims have no principal balance to carry them.
        builder.Add("select caseid,Debt=sum(arrearsamt) into #debtwork from " + fTempSchema + "[Trialclaim" + fUserID + "] ");
        builder.Add("Where (HoldCode = ' ' OR HoldCode = 'O' OR  HoldCode = 'S' ");
        builder.Add("OR HoldCode = 'C' OR HoldCode = 'T') and pmtseq < '90' ");
        builder.Add("and classcd = 'C' and amttopay = 0 group by caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("update " + fTempSchema + "[Trialcase" + fUserID + "] set TotalBalDueTRS = TotalBalDueTRS + Debt, TotalBalDue = TotalBalDue + Debt from #debtwork where caseid = casenumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        fExecConnection.Execute("execute dropTableIfExists '#debtwork'");

        if (fAddCurrentInttoBal == "Y")
        {
            // The next month's interest is estimated per claim and rounded to cents. A balance of
            // 1000 at an IntRate of 0.09 adds round(1000 × 0.0075, 2) = 7.50.
            builder.Add("select caseid,nextint = sum(round(((amttopay - prinpdtodate) * (intrate/12)),2)) into #debtwork from " + fTempSchema + "[Trialclaim" + fUserID + "] ");
            builder.Add("Where intrate != 0 and (HoldCode = ' ' OR HoldCode = 'O' OR  HoldCode = 'S' ");
            builder.Add("OR HoldCode = 'C' OR HoldCode = 'T') and pmtseq < '90' ");
            builder.Add("and classcd <> 'R' and classcd <> 'T' and (classcd <> 'C' or (classcd = 'C' and amttopay > 0))");
            builder.Add("and (amttopay - prinpdtodate - directamt) > 0 group by caseid");
            fExecConnection.Execute(builder.Text);
            builder.Clear();
            builder.Add("update " + fTempSchema + "[Trialcase" + fUserID + "] set TotalBalDueTRS = TotalBalDueTRS + nextint, TotalBalDue = TotalBalDue + nextint from #debtwork where caseid = casenumber");
            fExecConnection.Execute(builder.Text);
            builder.Clear();
            fExecConnection.Execute("execute dropTableIfExists '#debtwork'");
        }

        if (fAddCurrentConttoBal == "Y")
        {
            // When the setting is on, the balance also gets one fixed payment for each continuing
            // class C claim with AmtToPay 0.
            builder.Add("select caseid,Debt=sum(fixedpmtamt) into #debtwork from " + fTempSchema + "[Trialclaim" + fUserID + "] ");
            builder.Add("Where (HoldCode = ' ' OR HoldCode = 'O' OR  HoldCode = 'S' ");
            builder.Add("OR HoldCode = 'C' OR HoldCode = 'T') and pmtseq < '90' ");
            builder.Add("and classcd = 'C' and amttopay = 0 group by caseid");
            fExecConnection.Execute(builder.Text);
            builder.Clear();
            builder.Add("update " + fTempSchema + "[Trialcase" + fUserID + "] set TotalBalDueTRS = TotalBalDueTRS + Debt, TotalBalDue = TotalBalDue + Debt from #debtwork where caseid = casenumber");
            fExecConnection.Execute(builder.Text);
            builder.Clear();
            fExecConnection.Execute("execute dropTableIfExists '#debtwork'");
        }

        if (fsRlsObjatClose == "Y")
        {
            // Single-case runs only. Positive objections on a case whose pending status is P, C or
            // D are released: the claim objections are cleared and their sum is added back to
            // FundsAvail and taken off TotalObjectn.
            if (Pas.Trim(fOptions.ToCase) == "" || Pas.Trim(fOptions.ToCase) == "-")
            {
                builder.Add("select caseid,objsum=sum(objamount) into #clmsumwk  from " + fTempSchema + "[Trialclaim" + fUserID + "]," + fTempSchema + "[Trialcase" + fUserID + "]");
                builder.Add("where caseid = casenumber  and objamount > 0");
                builder.Add("and (pendingstatus = 'P' or pendingstatus = 'C' or pendingstatus = 'D')");
                builder.Add("group by caseid order by caseid");
                fExecConnection.Execute(builder.Text);
                builder.Clear();

                builder.Add("UPDATE " + fTempSchema + "[Trialclaim" + fUserID + "] set objamount = 0 from claims,casemaster,#clmsumwk");
                builder.Add("where " + fTempSchema + "[Trialclaim" + fUserID + "].caseid = casenumber and #clmsumwk.caseid = " + fTempSchema + "[Trialclaim" + fUserID + "].caseid");
                fExecConnection.Execute(builder.Text);
                builder.Clear();

                builder.Add("Update " + fTempSchema + "[Trialcase" + fUserID + "] set fundsavail=(fundsavail + objsum),totalobjectn=(totalobjectn - objsum)");
                builder.Add("from " + fTempSchema + "[Trialcase" + fUserID + "],#clmsumwk where casenumber = caseid");
                fExecConnection.Execute(builder.Text);
                builder.Clear();
                fExecConnection.Execute("execute dropTableIfExists '#clmsumwk'");
            }
        }

        // TotalUnsecPaid is principal plus interest already paid on class U claims. Cases without
        // such claims keep the value copied from casemaster.
        builder.Clear();
        builder.Add("select caseid,pdtodate=sum(prinpdtodate + intpdtodate) into #debtwork from " + fTempSchema + "[Trialclaim" + fUserID + "] ");
        builder.Add("Where classcd = 'U' group by caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("update " + fTempSchema + "[Trialcase" + fUserID + "] set TotalUnsecPaid = pdtodate from #debtwork where caseid = casenumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        fExecConnection.Execute("execute dropTableIfExists '#debtwork'");

        if (fsRlsObjatClose == "Y")
        {
            // Second release pass with the same scope and pending statuses. Here the claim update
            // is limited to the work tables and TotalObjectn is set to 0 rather than reduced.
            if (Pas.Trim(fOptions.ToCase) == "" || Pas.Trim(fOptions.ToCase) == "-")
            {
                builder.Add("select caseid,objsum=sum(objamount) into #clmsumwk  from " + fTempSchema + "[Trialcase" + fUserID + "], " + fTempSchema + "[Trialclaim" + fUserID + "]");
                builder.Add("where caseid = casenumber and (pendingstatus = 'P' or pendingstatus = 'C' or pendingstatus = 'D') and objamount > 0");
                builder.Add("group by caseid order by caseid");
                fExecConnection.Execute(builder.Text);
                builder.Clear();

                builder.Add("UPDATE " + fTempSchema + "[Trialclaim" + fUserID + "] set objamount = 0 from " + fTempSchema + "[Trialclaim" + fUserID + "]," + fTempSchema + "[Trialcase" + fUserID + "],#clmsumwk");
                builder.Add("where " + fTempSchema + "[Trialclaim" + fUserID + "].caseid = casenumber and #clmsumwk.caseid = " + fTempSchema + "[Trialclaim" + fUserID + "].caseid");
                fExecConnection.Execute(builder.Text);
                builder.Clear();

                builder.Add(" Update " + fTempSchema + "[Trialcase" + fUserID + "] set fundsavail=(fundsavail + objsum),totalobjectn=0");
                builder.Add("from " + fTempSchema + "[Trialcase" + fUserID + "],#clmsumwk where casenumber = caseid");
                fExecConnection.Execute(builder.Text);
                builder.Clear();
                fExecConnection.Execute("execute dropTableIfExists '#clmsumwk'");
            }
        }

        // TotalDebt starts as AmtToPay less DirectAmt over active claims. Claims with excluded
        // hold codes, a sequence of '90' or above, or class R, M or A are left out.
        builder.Clear();
        builder.Add("Select Caseid,TotalDebtSum = sum(AmtToPay - DirectAmt) Into #ClmDebtWork From " + fTempSchema + "[Trialclaim" + fUserID + "]");
        builder.Add("Where HoldCode != 'W' AND HoldCode != 'L' AND HoldCode != 'G' AND HoldCode != 'X'");
        builder.Add("AND HoldCode != 'D' AND HoldCode != 'N' AND HoldCode != 'P' AND PmtSeq < '90'");
        builder.Add("AND Classcd != 'R' AND Classcd != 'M' AND Classcd != 'A' Group by CaseId Order by Caseid ");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("Update " + fTempSchema + "[TrialCase" + fUserID + "] Set TotalDebt = TotalDebtSum From #clmdebtwork Where Caseid = CaseNumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        try { fExecConnection.Execute("execute dropTableIfExists '#clmdebtwork'"); } catch { }
        try { fExecConnection.Execute("execute dropTableIfExists '#ClmDebtWork1'"); } catch { }

        builder.Clear();
        // The claims left out above still add what has already been paid on them, when that amount
        // is non-zero. A case with none of them keeps the TotalDebt just set.
        builder.Add("Select Caseid,TotalDebtSum = sum(PrinPdtoDate + IntPdtoDate) Into #ClmDebtWork1");
        builder.Add(" from " + fTempSchema + "[trialclaim" + fUserID + "] where  (HoldCode = 'W' OR HoldCode = 'L' OR HoldCode = 'G' OR HoldCode = 'X'");
        builder.Add(" OR HoldCode = 'D' OR HoldCode = 'N' OR HoldCode = 'P' OR HoldCode = 'A' OR PmtSeq >= '90'");
        builder.Add(" OR Classcd = 'R' OR Classcd = 'T')AND (PrinPdtoDate + IntPdtoDate) <> 0 Group by CaseId Order by Caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("Update " + fTempSchema + "[TrialCase" + fUserID + "] Set TotalDebt = TotalDebt + TotalDebtSum From #clmdebtwork1 Where Caseid = CaseNumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        try { fExecConnection.Execute("execute dropTableIfExists '#ClmDebtWork1'"); } catch { }

        builder.Clear();
        // Paid-to-date totals skip class M claims; TotalDisbursed is principal plus interest paid.
        // For 4000 principal and 250 interest paid, it is 4250.
        builder.Add("Select Caseid,TotPrinSum=sum(PrinPdToDate),TotIntSum=sum(IntPdToDate) Into #ClmDebtWork2 From " + fTempSchema + "[TrialClaim" + fUserID + "]");
        builder.Add("WHERE Classcd <> 'M' Group by CaseId Order by Caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("Update " + fTempSchema + "[TrialCase" + fUserID + "] Set TotalIntPd=TotIntSum,TotalPrinPd=TotPrinSum,TotalDisbursed= TotIntSum + TotPrinSum From #clmdebtwork2 Where Caseid = CaseNumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        try { fExecConnection.Execute("execute dropTableIfExists '#clmdebtwork2'"); } catch { }

        builder.Clear();
        // Refund totals come from class R claims and replace the TotalRefundAmt zeroed earlier.
        // The claim loop subtracts that figure from TotalDisbursed.
        builder.Add("Select Caseid,TotPrinSum=sum(PrinPdToDate + IntPdToDate)");
        builder.Add("   Into #ClmDebtWork4 From " + fTempSchema + "[TrialClaim" + fUserID + "]");
        builder.Add(" WHERE Classcd = 'R'");
        builder.Add("   Group by CaseId");
        builder.Add("   Order by Caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("Update " + fTempSchema + "[TrialCase" + fUserID + "] Set TotalRefundAmt=TotPrinSum");
        builder.Add(" From #clmdebtwork4");
        builder.Add(" Where Caseid = CaseNumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        try { fExecConnection.Execute("execute dropTableIfExists '#clmdebtwork4'"); } catch { }

        builder.Clear();
        // No-fee claims are totalled as XBal. TotalBalDueTRS is first reset to TotalBalDue for
        // every case, then reduced by XBal where the case has any. With a balance of 8000 and XBal
        // 1200, TotalBalDueTRS becomes 6800 and TotalNoFeeAmt 1200.
        builder.Add("select Caseid,XBal = sum(AmttoPay - PrinPdtoDate - DirectAmt) into #ClmDebtWork3");
        // No-fee claims (modifier 'X' or NoFee 'Y') count when unheld or held as 'O' or 'S'.
        builder.Add("From " + fTempSchema + "[TrialClaim" + fUserID + "] where (ClassModfy = 'X' OR NoFee = 'Y')");
        builder.Add("AND (HoldCode = 'O' OR HoldCode = 'S' OR HoldCode = ' ')");
        builder.Add("   Group by CaseId");
        builder.Add("   Order by Caseid");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("Update " + fTempSchema + "[TrialCase" + fUserID + "] Set TotalBalDueTRS = TotalBalDue");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("Update " + fTempSchema + "[TrialCase" + fUserID + "] Set ");
        builder.Add(" TotalBalDueTRS = TotalBalDueTRS - XBal,TotalNoFeeAmt = XBal");
        builder.Add(" From #clmdebtwork3");
        builder.Add(" Where Caseid = CaseNumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        try { fExecConnection.Execute("execute dropTableIfExists '#clmdebtwork3'"); } catch { }

        // TotalObjectn is rebuilt from every non-zero claim objection after the releases above,
        // and fundsheldback is cleared before the backout fills it. The eight format arguments
        // alternate schema and suffix for the four table names.
        sqlString = "UPDATE {0}[Trialcase{1}] SET TotalObjectn =  0.0, fundsheldback = 0.0;";
        sqlString += "SELECT Caseid,SumHeld=sum(ObjAmount) INTO #ClaimsHeld ";
        sqlString += "FROM {2}[Trialclaim{3}], {4}[Trialcase{5}] WHERE CaseId = Casenumber ";
        sqlString += " AND ObjAmount <> 0.0 GROUP BY Caseid ORDER BY Caseid;";
        sqlString += "UPDATE {6}[Trialcase{7}] ";
        sqlString += " SET TotalObjectn = SumHeld FROM #ClaimsHeld";
        sqlString += " WHERE CaseId = Casenumber;";
        sqlString += "execute dropTableIfExists '#ClaimsHeld'";
        fExecConnection.Execute(string.Format(sqlString, fTempSchema, fUserID, fTempSchema, fUserID, fTempSchema, fUserID, fTempSchema, fUserID));

        // Current receipts are receipts after each live case's last disbursement date up to the
        // run date. A negative case total is floored at 0, and cases without receipts keep the
        // CurrRcpts copied from casemaster.
        builder.Clear();
        builder.Add("SELECT RcptHistCaseKey,RcptHistTot=sum(RcptHistAmt)");
        builder.Add("INTO #RcptHistSumCurr FROM RcptsHist,Casemaster");
        builder.Add("WHERE RcptHistTranDate > lastdisbdate");
        builder.Add("AND RcptHistCaseKey = CaseNumber");
        builder.Add("AND RcptHistTranDate <= '" + EscapeSqlLiteral(fOptions.RunForDate) + "'");
        builder.Add("GROUP BY RcptHistCaseKey");
        builder.Add("ORDER BY RcptHistCaseKey");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("update #rcpthistsumcurr set rcpthisttot = 0 where rcpthisttot < 0");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("update " + fTempSchema + "[Trialcase" + fUserID + "] ");
        builder.Add("set CurrRcpts = rcpthisttot from #rcpthistsumcurr ");
        builder.Add("where rcpthistcasekey = CaseNumber");
        fExecConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("DROP TABLE #RcptHistSumCurr");
        fExecConnection.Execute(builder.Text);

        if (fOptions.MthEnd)
            WriteProgress("SQL", "Receipts & Cr refunds backout - Start ");
        if (!fOptions.RunSilent)
            SetProgress("Receipts & Creditor refunds backout - Start", 0);

        builder.Clear();
        // The backout procedure gets the qualified work-case table name, the run date and two 0/1
        // flags, in that order: exclude receipts, then use backout.
        builder.Add("exec trialdisb_receipts_backout_FOR '" + fTempSchema + "[Trialcase" + fUserID + "]', '" + EscapeSqlLiteral(fOptions.RunForDate) + "', ");
        if (fOptions.ExcludeRcpts)
            builder.Add("1, ");
        else
            builder.Add("0, ");
        if (fOptions.UseBackout)
            builder.Add("1");
        else
            builder.Add("0");
        fExecConnection.Execute(builder.Text);
        builder.Clear();

        // The unsecured backout procedure runs only when at least one receipt backout code has the
        // additional code 'U'.
        builder.Add("select cashcode, numdays from receiptbackoutcodes ");
        builder.Add(" join codeslist on ('CASH' + cashcode) = codeskey ");
        builder.Add(" where additionalcodes = 'U'");
        rs = fSelectConnection.Execute(builder.Text);
        if (!rs.Eof)
        {
            builder.Clear();
            builder.Add("exec trialdisb_receipts_backout_FOR_Unsecured '" + fTempSchema + "[Trialcase" + fUserID + "]', '" + EscapeSqlLiteral(fOptions.RunForDate) + "' ");
            if (fOptions.ExcludeRcpts)
                builder.Add(",1 ");
            else
                builder.Add(",0 ");
            if (fOptions.UseBackout)
                builder.Add(",1");
            else
                builder.Add(",0");
            fExecConnection.Execute(builder.Text);
        }
        rs.Close();
        builder.Clear();

        // if backout is being used and we are backing out creditor refunds...
        if (fOptions.UseBackout && fBackOutNumDays > 0)
        {
            // Creditor refunds (type 50) dated within the backout window are held back from funds.
            // With fBackOutNumDays 10, the window is DATEADD(day, -10, today) through today
            // inclusive, since BETWEEN includes both ends.
            if (fBackoutCrRefunds == "Y")
            {
                sBackOutDays = "-" + Pas.Trim(Pas.IntToStr(fBackOutNumDays));

                builder.Clear();
                builder.Add("SELECT TWCaseNum,TWHistTot=sum(TWPrincipalAmt + TwInterestAmt - TWTruFee)");
                builder.Add("INTO #TWHistSumRmv FROM TranInput,Casemaster");
                builder.Add("WHERE TWDate between ");
                builder.Add("(DATEADD(day, " + sBackOutDays + ", '" + fSToday + "'))");
                builder.Add("AND '" + fSToday + "'");
                builder.Add("AND TWCaseNum = CaseNumber");
                builder.Add("AND TWTypeFunds = '50'");
                builder.Add("AND TWHoldFunds != 'Y'");
                builder.Add("GROUP BY TWCaseNum");
                builder.Add("ORDER BY TWCaseNum  ");
                fExecConnection.Execute(builder.Text);

                // When the refunds are at least the funds, FundsAvail goes to 0; the next update
                // subtracts them when funds are larger. Both raise TotalObjectn, and fundsheldback
                // gets the same new figure because the right side reads the old TotalObjectn. For
                // funds 300, refunds 500 and objection 20, the results are 0, 520 and 520.
                builder.Clear();
                builder.Add("UPDATE " + fTempSchema + "[Trialcase" + fUserID + "] ");
                builder.Add("SET FundsAvail = 0,TotalObjectn = (TotalObjectn + TWHistTot),");
                builder.Add("fundsheldback = (TotalObjectn + TWHistTot)");
                builder.Add("FROM #TWHistSumRmv");
                builder.Add("WHERE TWCaseNum = CaseNumber");
                builder.Add("AND TWHistTot > 0");
                builder.Add("AND FundsAvail <= TWHistTot");
                fExecConnection.Execute(builder.Text);

                // This runs after the zeroing update, and its FundsAvail > TWHistTot test then
                // fails for rows already set to 0 (TWHistTot > 0), so no case is reduced twice.
                // Funds of 800 with refunds of 500 leave 300.
                builder.Clear();
                builder.Add("UPDATE " + fTempSchema + "[Trialcase" + fUserID + "] ");
                builder.Add("SET FundsAvail = FundsAvail - TWHistTot,TotalObjectn = (TotalObjectn + TWHistTot),");
                builder.Add("fundsheldback = (TotalObjectn + TWHistTot)");
                builder.Add("FROM #TWHistSumRmv");
                builder.Add("WHERE TWCaseNum = CaseNumber");
                builder.Add("AND TWHistTot > 0");
                builder.Add("AND FundsAvail > TWHistTot");
                fExecConnection.Execute(builder.Text);
                builder.Clear();

                builder.Add("DROP TABLE #TWHistSumRmv");
                fExecConnection.Execute(builder.Text);
                builder.Clear();

                // setup claim holdfundsflag if its is a creditor refund waiting on cr answer
                // if it is a creditor refund waiting on a cr answer we dont care about timeframe
                sqlText = "alter table " + fTempSchema + "[Trialclaim" + fUserID + "] add Clmfundsheldback money";
                fExecConnection.Execute(sqlText);

                sBackOutDays = "-" + Pas.Trim(Pas.IntToStr(fBackOutNumDays));
                builder.Clear();
                // Refunds flagged to hold funds are matched to single claims without regard to the
                // case total. Characters 1–3 of TWClaimNum are the claim number and character 5 is
                // the split code; each matching claim with a positive objection gets hold code
                // 'S'.
                builder.Add("SELECT TWCaseNum,TWClaimnum,TWHistTot = (TWPrincipalAmt + TwInterestAmt - TWTruFee)");
                builder.Add("INTO #TWHistSumRmvH FROM TranInput,Casemaster");
                builder.Add("WHERE TWDate between ");
                builder.Add("(DATEADD(day, " + sBackOutDays + ", '" + fSToday + "'))");
                builder.Add("AND '" + fSToday + "'");
                builder.Add("AND TWCaseNum = CaseNumber");
                builder.Add("AND TWTypeFunds = '50'");
                builder.Add("AND TWHoldFunds = 'Y'");
                builder.Add("ORDER BY TWCaseNum  ");
                fExecConnection.Execute(builder.Text);
                builder.Clear();

                builder.Add("UPDATE " + fTempSchema + "[Trialclaim" + fUserID + "] ");
                builder.Add("SET ");
                builder.Add("Holdcode ='S'");
                builder.Add("FROM #TWHistSumRmvH");
                builder.Add("WHERE TWCaseNum = Caseid AND substring(TWClaimNum,1,3) = Claimnumber AND substring(TwClaimnum,5,1) = Splitcode");
                builder.Add("AND TWHistTot > 0 and objamount > 0");
                fExecConnection.Execute(builder.Text);
                builder.Clear();

                builder.Add("DROP TABLE #TWHistSumRmvH");
                fExecConnection.Execute(builder.Text);
                builder.Clear();
            }
        }


        // *****************************************************************************
        if (!fOptions.RunSilent)
            SetProgress("Updating secured balance", 0);
        builder.Clear();
        // A local # temp table, so two runs at once each have their own #SecBalWork.
        builder.Add("select Caseid,SecBalance = sum(amttopay - prinpdtodate - directamt),SecHeldAmt = sum(objamount),SecFixedPmts = sum(FixedPmtAmt)");
        builder.Add(" INTO #SecBalWork ");
        builder.Add("FROM " + fTempSchema + "[TrialClaim" + fUserID + "]");
        // The secured classes are always S and A. P is added only when its setting is "Y", while L
        // and C are added unless their setting is "N". Only claims with positive AmtToPay and a
        // positive unpaid balance count.
        sqlString = "WHERE HoldCode In (' ', 'S', 'O')";
        sqlString += " AND PmtSeq < '90'";
        sqlString += "AND ( Classcd = 'S' ";
        sqlString += " OR Classcd = 'A' ";
        if (fIncludePInSecuredTotal == "Y")
            sqlString += "OR Classcd = 'P' ";
        if (fIncludeLInSecuredTotal != "N")
            sqlString += " OR Classcd = 'L' ";
        if (fIncludeCInSecuredTotal != "N")
            sqlString += "OR Classcd = 'C' ";
        sqlString += ") ";
        sqlString += " AND (amttopay > 0) AND ((amttopay - prinpdtodate - directamt) > 0)";
        sqlString += " GROUP BY Caseid  ORDER BY Caseid";
        builder.Add(sqlString);
        // The SELECT INTO, the UPDATE and the DROP all go through fSubSelectConnection, because a
        // local # table is visible only on the connection that made it. Cases with no secured
        // claims keep their copied TotalSecuredBalance.
        rs = fSubSelectConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("UPDATE " + fTempSchema + "[TrialCase" + fUserID + "] ");
        builder.Add("Set TotalSecuredBalance = SecBalance");
        builder.Add("FROM #SecBalWork WHERE Caseid = Casenumber ");
        fSubSelectConnection.Execute(builder.Text);
        builder.Clear();
        builder.Add("Drop table #SecBalWork");
        fSubSelectConnection.Execute(builder.Text);

        if (!fOptions.RunSilent)
            SetProgress("File Copy Complete", 0);

        // *****************************************************************************
        // Interest / arrears calculation loop
        if (fOptions.MthEnd)
            WriteProgress("SQL", "Calculate current Arrears & Interest - Start ");
        if (!fOptions.RunSilent)
            SetProgress("Calculate current Arrears & Interest - Start", 0);

        // The driving query gives one row per payable claim, carrying its case's totals. Rows are
        // ordered by case, so each case's claims arrive together, which the case-change logic
        // below depends on.
        builder.Clear();
        builder.Add("SELECT CaseNumber, ");
        builder.Add(fTempSchema + "[TrialCase" + fUserID + "].Status,Term,ClosingStatus,FundsAvail,");
        builder.Add("PendingStatus, BaseAmt,FirstMtgDate,Term,");
        builder.Add("HoldStatus,BarDate,ConfirmDate,FiledDate,PlanFiledDate,ClosedDate, ");
        builder.Add("TotalDisbursed,TotalDebt,TotalObjectn,TotalRefundAmt,TotalSecuredBalance,");
        builder.Add("DStartPmtDAte=" + fTempSchema + "[TrialCase" + fUserID + "].StartPmtDate,");
        builder.Add("TotalPdDirect,AddtlAmtToPay,RetainCaseMinAmt,TotalIntPd,");
        builder.Add("ClaimNumber,SplitCode, ClassCd,ClmType,");
        builder.Add("ClassModfy, PmtSeq," + fTempSchema + "[TrialClaim" + fUserID + "].StartPmtDate,");
        builder.Add("StartIntDate,AmtToPay, Creditor,");
        builder.Add("HoldCode,DispCode, FixedPmtAmt,");
        builder.Add("IntRate,DateFiled,");
        builder.Add("AccruedIntAmt, PrinPdtoDate,");
        builder.Add("ObjAmount, ArrearsAmt,DirectAmt,");
        builder.Add("LimitAmt,LastPdDate,ConfirmCode,");
        builder.Add("AdeqProtCode,AdeqProtPmtAmt,AdeqProtPmtSeq,ArrearsIntRecalcFlag,");
        builder.Add("IntPdtoDate, category");
        builder.Add("FROM " + fTempSchema + "[TrialCase" + fUserID + "] INNER JOIN " + fTempSchema + "[TrialClaim" + fUserID + "] ON CaseNumber = CaseId ");
        // A claim qualifies while principal is still owed or when it is a class C claim with
        // AmtToPay 0. The case must be active, the hold code must not be on the excluded list, and
        // the claim must have a payment, rate, arrears, disposition or adequate-protection reason.
        builder.Add("WHERE ((AmtToPay > PrinPdtoDate) OR ((AmtToPay = 0) AND (Classcd = 'C'))) ");
        builder.Add("AND HoldCode not in ('W', 'N', 'X', 'L', 'G', 'P', 'D', 'M', 'A')");
        builder.Add("AND " + fTempSchema + "[TrialCase" + fUserID + "].Status = 'A'");
        builder.Add("and (");
        builder.Add("\t    ((FixedPmtAmt > 0.0 OR Intrate > 0 or ArrearsAmt > 0.0)  AND ClassCd <> 'C' )");
        builder.Add("\t    OR (ClassCd = 'C')");
        builder.Add("\t    OR (holdcode = 'Z' and arrearsamt = 0)");
        builder.Add("\t    OR (IntRate > 0.0)");
        builder.Add("\t    OR (FixedPmtAmt > 0.0 AND (DispCode = 'Q' OR AdeqProtCode <> ' ') AND ClassCd <> 'C')");
        builder.Add("\t    OR (AdeqProtCode <> ' ')");
        builder.Add("\t)");
        builder.Add("ORDER BY Caseid,Claimnumber ");
        rs = fSelectConnection.Execute(builder.Text);
        if (!rs.Eof)
            rs.MoveFirst();

        // *** loop through selected claims for all cases
        SetProgress("Arrears Calc", 0);
        // Per-case values are reset before the loop. Every variable set only at a case change must
        // start empty so the first row is seen as a new case.
        currCase = "";
        baseamt = decimal.Zero;
        closeStatus = "";
        sTerm = "0";
        fundsAvail = decimal.Zero;
        totalDisb = decimal.Zero;
        totalRefund = decimal.Zero;
        arrearsStartDate = 0.0;
        firstmtgdate = 0.0;
        confirmDate = 0.0;
        dxfirstmtgdate = 0.0;
        sstartpmtdate = "";
        addtlAmtToPay = decimal.Zero;
        confirmCode = "";
        fCurrInterest = decimal.Zero;
        lstpaydate = 0.0;
        rundate = DelphiDate.StrToDate(fOptions.RunForDate);
        fCaseRecalc = false;

        // Each row ends either with an UPDATE of its Trialclaim row or with a skip. Every path
        // calls MoveNext before continuing.
        while (!rs.Eof)
        {
            newStartIntDate = false;
            caseKey = DbValue.GetString(rs, "CaseNumber");

            // *** start each new case change ***
            if (currCase != caseKey)
            {
                // When the case number changes, the interest summed for the previous case is
                // written to TotalCurrentInt; the last case is written after the loop.
                if (currCase != "")
                {
                    sql.Clear();
                    sql.Add("Update " + fTempSchema + "[TrialCase" + fUserID + "] Set ");
                    sql.Add(" TotalCurrentInt = convert(money,'" + Pas.CurrToStr(fCurrInterest) + "')");
                    sql.Add(" Where CaseNumber = '" + currCase + "'");
                    fExecConnection.Execute(sql.Text);
                    sql.Clear();
                    fCaseRecalc = false;
                }

                currCase = caseKey;

                if (!fOptions.RunSilent)
                    SetProgress("Arrears && Interest Processing case: " + caseKey, 0);

                // Case-level values are read only on the first row of each case. Changes made to
                // closeStatus, pendingStatus and sHoldStatus inside the loop therefore carry over
                // to that case's later claims.
                closeStatus = DbValue.GetString(rs, "ClosingStatus");
                pendingStatus = DbValue.GetString(rs, "PendingStatus");
                sHoldStatus = DbValue.GetString(rs, "HoldStatus");
                sTerm = DbValue.GetString(rs, "Term");
                if (sTerm == "")
                    sTerm = "0";
                Pas.StrToCurr(sTerm);
                fundsAvail = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "FundsAvail"));
                MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "TotalDebt"));
                totalDisb = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "TotalDisbursed"));
                MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "TotalPdDirect"));
                totalRefund = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "TotalRefundAmt"));
                totalSecuredBalance = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "TotalSecuredBalance"));
                fTotalIntPd = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "TotalIntPd"));
                firstmtgdate = DbValue.GetDateTime(rs, "FiledDate");
                lstpaydate = DbValue.GetDateTime(rs, "PlanFiledDate");
                DbValue.GetDateTime(rs, "BarDate");
                dxfirstmtgdate = DbValue.GetDateTime(rs, "FirstMtgDate");
                confirmDate = DbValue.GetDateTime(rs, "ConfirmDate");
                sstartpmtdate = DbValue.GetString(rs, "DStartPmtDate");
                closedDate = DbValue.GetDateTime(rs, "ClosedDate");
                addtlAmtToPay = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "AddtlAmtToPay"));
                confirmCode = DbValue.GetString(rs, "ConfirmCode");
                category = DbValue.GetString(rs, "Category");
                MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "RetainCaseMinAmt"));
                fiTerm = DbValue.GetInteger(rs, "Term");
                // A confirm date above 10 counts as confirmed, whatever ConfirmCode was stored.
                if (confirmDate > 10.0)
                    confirmCode = "C";
                fCurrInterest = decimal.Zero;
            }

            DbValue.GetString(rs, "Status");
            fClmClsCd = DbValue.GetString(rs, "ClassCd");
            sClmClassModfy = DbValue.GetString(rs, "ClassModfy");
            clmAmtToPay = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "AmtToPay"));
            fcClmIntPdToDate = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "IntPdToDate"));
            claimNumber = DbValue.GetString(rs, "ClaimNumber");
            DbValue.GetString(rs, "Creditor");
            splitCode = DbValue.GetString(rs, "SplitCode");
            payOrderNo = DbValue.GetString(rs, "PmtSeq");
            clmHoldCode = DbValue.GetString(rs, "HoldCode");
            dispCode = DbValue.GetString(rs, "DispCode");
            fcClmObjAmount = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "ObjAmount"));
            fcClmPrinPdToDate = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "PrinPdToDate"));
            fcClmArrearsAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "ArrearsAmt"));
            intRate = DbValue.GetCurrency(rs, "IntRate");
            clmFixedPmtAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "FixedPmtAmt"));
            fcClmAccruedIntAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "AccruedIntAmt"));
            DbValue.GetDateTime(rs, "DateFiled");
            frStartPmtDate = DbValue.GetDateTime(rs, "StartPmtDate");
            startIntDate = DbValue.GetDateTime(rs, "StartIntDate");
            directAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "DirectAmt"));
            sLastPayDate = DbValue.GetString(rs, "LastPdDate");
            lastPdDate = DbValue.GetDateTime(rs, "LastPdDate");
            adeqProtCode = DbValue.GetString(rs, "AdeqProtCode");
            sClmTypeCode = DbValue.GetString(rs, "ClmType");
            recalFlag = DbValue.GetString(rs, "ArrearsIntRecalcFlag");

            // calcAmtToPay is the amount the case must pay in total, with the additional amount
            // included.
            baseamt = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "BaseAmt"));
            calcAmtToPay = baseamt + addtlAmtToPay;
            if ((fPaySecuredAfterBase == "Y") && (totalSecuredBalance > decimal.Zero))
            {
                // baseamt is read again for every claim row, so the secured balance and interest
                // are added once.
                baseamt = baseamt + totalSecuredBalance + fTotalIntPd;
                calcAmtToPay = calcAmtToPay + totalSecuredBalance + fTotalIntPd;
            }

            // A case whose net disbursed total already covers that amount skips the claim
            // unchanged; category P cases and zero-base cases never skip. Base 10000, additional
            // 500, disbursed 10800 and refunds 200 give 10600 ≥ 10500, so the claim is skipped.
            if ((baseamt > decimal.Zero) && (category != "P") && ((totalDisb - totalRefund) >= calcAmtToPay))
            {
                rs.MoveNext();
                continue;
            }

            // Without the closing-status setting, any closed date marks the case as closing.
            if ((fUseCloseStatus != "Y") && (closedDate > 0.0))
                closeStatus = "Y";

            // A pending status of P, D, C or Z on a case that is not closing puts the case on hold
            // status 'S', which the claim-split step checks further down.
            if ((pendingStatus == "P") && (closeStatus != "Y"))
                sHoldStatus = "S";
            if ((pendingStatus == "D") && (closeStatus != "Y"))
                sHoldStatus = "S";
            if ((pendingStatus == "C") && (closeStatus != "Y"))
                sHoldStatus = "S";
            if ((pendingStatus == "Z") && (closeStatus != "Y"))
                sHoldStatus = "S";
            if ((pendingStatus == "") && (closeStatus == "Y"))
                pendingStatus = "Y";

            // Closing cases are catch-up only. This widens the arrears rules below and, with
            // pending P, turns the fixed payment into a payoff.
            catchUpOnly = false;
            if (closeStatus == "Y")
                catchUpOnly = true;

            pmtsDue = 0;
            sTemp1 = "";
            totalToDisburse = fcClmPrinPdToDate + fcClmIntPdToDate;

            // A continuing class C claim with no AmtToPay is given 9999999 so that its balance
            // stays positive in the arrears and interest steps. For direct 0 and principal paid
            // 2000, fcClmBalance is 9997999.
            if ((fClmClsCd == "C") && (clmAmtToPay == decimal.Zero) && (clmFixedPmtAmt > decimal.Zero))
                clmAmtToPay = 9999999m;
            fcClmBalance = clmAmtToPay - directAmt - fcClmPrinPdToDate;

            // Before confirmation, an adequate-protection amount replaces the fixed payment. Code
            // P always takes it when positive, and code C takes it only when the regular-payment
            // setting is not "Y". A non-empty AP sequence replaces the payment order.
            if ((fOptions.DisbUnconf || fOptions.DisbClosedUnconf) && (confirmDate == 0.0) &&
                 ((adeqProtCode == "P") || (adeqProtCode == "C")))
            {
                adeqProtAmt = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "AdeqProtPmtAmt"));
                if ((adeqProtAmt > decimal.Zero) && (adeqProtCode == "C") && (fAdeqProtCUseRegFixedPmt != "Y")
                    || (adeqProtAmt > decimal.Zero) && (adeqProtCode == "P"))
                    clmFixedPmtAmt = adeqProtAmt;
                sTemp1 = DbValue.GetString(rs, "AdeqProtPmtSeq");
                if (sTemp1 != "")
                    payOrderNo = sTemp1;
                sTemp1 = "";
            }

            // *** Reset holdcode to print for unconf ***
            if (fOptions.DisbUnconf || fOptions.DisbClosedUnconf)
            {
                // The balance was already computed from the original AmtToPay above, so the
                // arrears steps still see it; only the row written for this unconfirmed unsecured
                // claim carries AmtToPay 0 and hold 'H'.
                if ((confirmDate == 0.0) && (fClmClsCd == "U") && (sClmClassModfy != "1") && (sClmClassModfy != "9"))
                {
                    if (fcClmObjAmount == decimal.Zero)
                    {
                        clmHoldCode = "H";
                        clmAmtToPay = 0.0m;
                    }
                }
            }

            // On a first disbursement, arrears are rebuilt from the payment count. A second
            // disbursement keeps the stored arrears and skips this whole block.
            if (!fOptions.SecondDisb)
            {
                fNegArrears = false;
                fClmOrigArrears = decimal.Zero;

                // Unconfirmed adequate-protection claims date arrears from the filed date.
                // Otherwise fArrearsDefault picks the filed date, filed plus 30, plan-filed date,
                // plan-filed plus 30, case start date, or confirm date; any other value leaves the
                // previous claim's date in place.
                if ((adeqProtCode == "P") && (confirmDate == 0.0))
                    arrearsStartDate = firstmtgdate;
                else if ((adeqProtCode == "C") && (confirmDate == 0.0))
                    arrearsStartDate = firstmtgdate;
                else if (fArrearsDefault == "F")
                    arrearsStartDate = firstmtgdate;
                else if (fArrearsDefault == "G")
                    arrearsStartDate = firstmtgdate + 30.0;
                else if (fArrearsDefault == "P")
                    arrearsStartDate = lstpaydate;
                else if (fArrearsDefault == "Q")
                    arrearsStartDate = lstpaydate + 30.0;
                else if (fArrearsDefault == "S")
                    arrearsStartDate = Pas.Trim(sstartpmtdate) == "" ? 0.0 : DelphiDate.StrToDate(sstartpmtdate);
                else if (fArrearsDefault == "C")
                    arrearsStartDate = confirmDate;

                // A claim start date below 10 is treated as unset and takes the arrears start
                // date.
                if (frStartPmtDate < 10)
                    frStartPmtDate = arrearsStartDate;

                // The date counted from is the claim start date if set; otherwise the case start
                // date when that setting is on and the default is F; otherwise the arrears start;
                // otherwise the run date itself.
                if (frStartPmtDate > 0.0)
                    sTemp1 = DelphiDate.DateToStr(frStartPmtDate);
                else if ((Pas.Trim(sstartpmtdate) != "") && (fsUseDStartPmtDate == "Y") && (fArrearsDefault == "F"))
                    sTemp1 = sstartpmtdate;
                else if (arrearsStartDate > 0.0)
                    sTemp1 = DelphiDate.DateToStr(arrearsStartDate);
                else
                    sTemp1 = DelphiDate.DateToStr(rundate);

                // MthDiff's result is floored at 0 and one is added, so 2 gives 3 payments due and
                // -1 gives 1. When the start date is after the run date, the count is forced to 0.
                pmtsDue = MiscFunctions.MthDiff(sTemp1, DelphiDate.DateToStr(rundate), "Y");
                if (pmtsDue < 0)
                    pmtsDue = 0;
                pmtsDue++;

                // *** if date due is after rundate amt is zero ***
                if (DelphiDate.StrToDate(sTemp1) > rundate)
                    pmtsDue = 0;

                // The graduated schedule and its flag are cleared per claim, so values left by the
                // previous claim cannot leak in.
                for (var idx = 0; idx < 120; idx++)
                    faGradPmtSchedule[idx] = 0.0m;

                clmGradPmtAmt = decimal.Zero;
                fClmsPmtSchedule = false;

                // Negative arrears of at least one fixed payment mark the claim 'Z'. Arrears of
                // -150 with a fixed payment of 100 qualify.
                if ((fcClmArrearsAmt < decimal.Zero) && (fcClmArrearsAmt * decimal.MinusOne >= clmFixedPmtAmt))
                    clmHoldCode = "Z";

                // Arrears are counted from the payment count when scheduling is on for all claims;
                // when graduated recalc is on and the claim allows it; for class C of blank, M, R
                // or E type with the months setting "1"; for an untouched 'Z' claim; for a
                // fixed-payment claim with nothing paid; or for a confirmed objected Q claim.
                if ((fPayArrearsperClaimSchedule == "Y")
                    || ((fArrearsRecalconGradClms == "Y") && (recalFlag != "N"))
                    || ((fClmClsCd == "C") && ((Pas.Trim(sClmTypeCode) == "") || (sClmTypeCode == "M") || (sClmTypeCode == "R") ||
                        (sClmTypeCode == "E")) && (fPrtNumMonthsonC == "1"))
                    || ((clmHoldCode == "Z") && (clmFixedPmtAmt == decimal.Zero) && (fcClmArrearsAmt == decimal.Zero) && (fcClmPrinPdToDate == decimal.Zero) &&
                        (fcClmIntPdToDate == decimal.Zero))
                    || ((clmFixedPmtAmt > decimal.Zero) && (fcClmArrearsAmt == decimal.Zero) && (fcClmPrinPdToDate == decimal.Zero) &&
                        (fcClmIntPdToDate == decimal.Zero))
                    || ((clmFixedPmtAmt > decimal.Zero) && (Pas.Trim(dispCode) == "Q") && (confirmDate > 10.0) && (fcClmObjAmount > decimal.Zero)))
                {
                    // fClmsPmtSchedule was cleared above, so it can be true below only when
                    // GradClmsArrears has set it.
                    if ((clmFixedPmtAmt > decimal.Zero) || ((clmHoldCode == "Z") && (clmFixedPmtAmt == decimal.Zero)))
                        GradClmsArrears(caseKey, claimNumber, splitCode, pmtsDue);

                    if (fClmsPmtSchedule)
                    {
                        totalToDisburse = fClmGradPmtAmt;
                        clmGradPmtAmt = fClmGradPmtAmt;
                    }
                    else
                    {
                        if (clmFixedPmtAmt > decimal.Zero)
                        {
                            clmGradPmtAmt = clmFixedPmtAmt;
                            if ((fClmClsCd != "C") || ((fClmClsCd == "C") && (Pas.Trim(sClmTypeCode) != "") &&
                                (sClmTypeCode != "M") && (sClmTypeCode != "R") || ((clmFixedPmtAmt > decimal.Zero) && (fPayArrearsperClaimSchedule == "Y"))))
                            {
                                // Arrears are the payments due less what has been paid. A fixed
                                // payment of 100 with 5 due and 320 paid gives 180.
                                fcClmArrearsAmt = (clmFixedPmtAmt * pmtsDue) - (fcClmPrinPdToDate + fcClmIntPdToDate);
                            }
                            else if ((fClmClsCd == "C") && ((Pas.Trim(sClmTypeCode) == "") || (sClmTypeCode == "M") || (sClmTypeCode == "R")))
                                fcClmArrearsAmt = (clmFixedPmtAmt * pmtsDue) - (fcClmPrinPdToDate + fcClmIntPdToDate);
                            else
                                fcClmArrearsAmt = fcClmArrearsAmt + clmFixedPmtAmt;
                        }

                        // A Q claim whose arrears came out negative is owed one fixed payment.
                        if ((dispCode == "Q") && (fcClmArrearsAmt < decimal.Zero))
                            fcClmArrearsAmt = clmFixedPmtAmt;
                        clmGradPmtAmt = clmFixedPmtAmt;
                    }

                    // For class C claims of blank, M or R type, HowManyClaimPayments may change
                    // clmGradPmtAmt through ref. A positive result below the fixed payment steps
                    // fiClmPmtIdx back by one, and a non-positive result is set to 0.
                    if ((fClmsPmtSchedule || clmFixedPmtAmt > decimal.Zero) && (fClmClsCd == "C") && ((Pas.Trim(sClmTypeCode) == "") || (sClmTypeCode == "M") || (sClmTypeCode == "R"))
                        && HowManyClaimPayments(caseKey, claimNumber, splitCode, fClmClsCd, fcClmArrearsAmt, fcClmPrinPdToDate + fcClmIntPdToDate, frStartPmtDate, ref clmGradPmtAmt))
                    {
                        if (clmGradPmtAmt > decimal.Zero)
                        {
                            if (clmFixedPmtAmt > clmGradPmtAmt)
                                fiClmPmtIdx--;
                        }
                        else
                            clmGradPmtAmt = decimal.Zero;
                    }
                }
                else
                {
                    // Claims outside the scheduled rules add one fixed payment to their stored
                    // arrears.
                    fcClmArrearsAmt = fcClmArrearsAmt + clmFixedPmtAmt;
                }

                if ((fClmClsCd != "C") && (fClmClsCd != "U") && (fPerMoPMtonClosed == "N"))
                {
                    // A closing case with pending P turns the fixed payment of a non-C, non-U
                    // claim into the whole remaining amount. For 5000 owed, 3000 paid, 200
                    // objected and 100 direct, it is 1700.
                    if (catchUpOnly && (pendingStatus == "P"))
                        clmFixedPmtAmt = clmAmtToPay - fcClmPrinPdToDate - fcClmObjAmount - directAmt;
                }

                // With no fixed payment and an objection larger than the balance, the claim pays
                // its full AmtToPay and the objection becomes its arrears.
                if ((clmFixedPmtAmt == decimal.Zero) && (fcClmObjAmount > fcClmBalance))
                {
                    clmFixedPmtAmt = clmAmtToPay;
                    fcClmArrearsAmt = fcClmObjAmount;
                }

                totalToDisburse = 0.0m;
                // totalToDisburse is used here only as scratch space for the AP amount; it stays 0
                // when the regular-payment setting is "Y", which leaves the fixed payment
                // unchanged.
                if ((adeqProtCode == "C") && (confirmDate == 0.0))
                {
                    if (fAdeqProtCUseRegFixedPmt != "Y")
                        totalToDisburse = MiscFunctions.Decimal2(DbValue.GetCurrency(rs, "AdeqProtPmtAmt"));
                    if (totalToDisburse > decimal.Zero)
                        clmFixedPmtAmt = totalToDisburse;
                    sTemp1 = DbValue.GetString(rs, "AdeqProtPmtSeq");
                    if (Pas.Trim(sTemp1) != "")
                        payOrderNo = sTemp1;
                    sTemp1 = "";
                }

                // With nothing paid and no arrears, arrears become one payment more than the count
                // due, unless the claim is on a schedule (then 0). A fixed payment of 100 with 3
                // due gives 400.
                totalToDisburse = fcClmPrinPdToDate + fcClmIntPdToDate;
                if ((totalToDisburse == decimal.Zero) && (fcClmArrearsAmt == decimal.Zero))
                {
                    if (!fClmsPmtSchedule)
                        totalToDisburse = MiscFunctions.Decimal2(clmFixedPmtAmt * (pmtsDue + 1));
                    fcClmArrearsAmt = totalToDisburse;
                    // An unconfirmed claim with no start date, no adequate-protection code, no
                    // catch-up and a class other than A owes nothing yet; so does any claim whose
                    // start is after the run date.
                    if (((frStartPmtDate == 0.0) && (confirmDate == 0.0) && (adeqProtCode != "P") && (adeqProtCode != "C")
                        && !catchUpOnly && (fClmClsCd != "A")) || (frStartPmtDate > rundate))
                        fcClmArrearsAmt = decimal.Zero;
                }
                else
                {
                    // For a claim that has started, negative arrears are kept and flagged when
                    // negative arrears are allowed; otherwise they are reset to one fixed payment.
                    if (frStartPmtDate <= rundate)
                    {
                        if (fcClmArrearsAmt < decimal.Zero)
                        {
                            if (fUseNegativeArrears == "Y")
                                fNegArrears = true;
                            else
                                fcClmArrearsAmt = clmFixedPmtAmt;
                        }
                    }

                    // Arrears above a positive balance are cut to the balance, and the uncut
                    // figure is kept in fClmOrigArrears. The interest step compares against it to
                    // decide whether to add accrued interest.
                    if ((fcClmBalance < fcClmArrearsAmt) && (fcClmBalance > decimal.Zero))
                    {
                        fClmOrigArrears = fcClmArrearsAmt;
                        fcClmArrearsAmt = fcClmBalance;
                    }
                }

                // The same no-start test is repeated so that it also covers the branch with
                // payments already made.
                if (((frStartPmtDate == 0.0) && (confirmDate == 0.0) && (adeqProtCode != "P") && (adeqProtCode != "C") && !catchUpOnly && (fClmClsCd != "A")) || (frStartPmtDate > rundate))
                    fcClmArrearsAmt = decimal.Zero;

                // Arrears are zeroed for a paid-off claim unless it is class C with AmtToPay 0; a
                // class C claim with a positive AmtToPay and no balance is zeroed too.
                if ((fcClmBalance == decimal.Zero) && (fClmClsCd != "C") || ((clmAmtToPay > decimal.Zero) && (fcClmBalance == decimal.Zero)))
                    fcClmArrearsAmt = decimal.Zero;
            }

            // *** override arrears if only currents are wanted ***
            if (fOptions.CurrentOnly)
                fcClmArrearsAmt = clmFixedPmtAmt;

            // *** start date not due arrears are 0.0 ***
            if (frStartPmtDate > rundate)
                fcClmArrearsAmt = decimal.Zero;

            // *** accrued interest ***
            clmIntAmt = decimal.Zero;
            // A negative accrued amount on a claim with no interest paid is cleared before
            // interest is added.
            if ((fcClmAccruedIntAmt < decimal.Zero) && (fcClmIntPdToDate <= decimal.Zero))
                fcClmAccruedIntAmt = decimal.Zero;
            // Interest accrues on a first run. On a second run it accrues only when nothing is
            // accrued and the last payment is more than 21 days before the run date.
            if (!fOptions.SecondDisb || ((fcClmAccruedIntAmt == decimal.Zero) && (lastPdDate + 21.0 < rundate)))
            {
                clmIntAmt = decimal.Zero;
                // Interest applies to confirmed claims with a rate, and to unconfirmed claims with
                // a rate when pre-confirmation interest is enabled.
                if ((intRate > decimal.Zero) && (confirmCode == "C") ||
                    (fPayInterestonPreconf == "Y") && (confirmCode == "U") && (intRate > decimal.Zero))
                {
                    // One month's interest is balance × rate / 12, taken through double and passed
                    // to Decimal2. A balance of 1200 at 0.06 gives 6.00.
                    clmIntAmt = Pas.ToCurrency((double)fcClmBalance * ((double)intRate / 12.0));
                    clmIntAmt = MiscFunctions.Decimal2(clmIntAmt);

                    if ((frStartPmtDate > 0.0) && (startIntDate == 0.0) && (fInterestDefault != "P") && (fInterestDefault != "Q"))
                        sTemp1 = DelphiDate.DateToStr(frStartPmtDate);

                    // fInterestDefault is a field and is rewritten here: G becomes F, Q becomes P.
                    // That change applies to every later claim and case in the run.
                    if (fInterestDefault == "G")
                    {
                        fInterestDefault = "F";
                        addIntforNoMtg = false;
                        sTemp1 = DelphiDate.DateToStr(firstmtgdate);
                    }
                    else if (fInterestDefault == "Q")
                    {
                        fInterestDefault = "P";
                        addIntforNoMtg = true;
                        sTemp1 = DelphiDate.DateToStr(firstmtgdate);
                    }

                    // Interest dates from the filed date for defaults F and P. Default P then
                    // moves that date to the first of its month.
                    if ((fInterestDefault == "F") || (fInterestDefault == "P"))
                    {
                        sTemp1 = DelphiDate.DateToStr(firstmtgdate);
                        if (fInterestDefault == "P")
                        {
                            // The slash positions give the layout. 7/9/yyyy becomes 7/01/yyyy,
                            // 7/19/yyyy becomes 7/01/yyyy, 12/5/yyyy becomes 12/01/yyyy, and
                            // 12/25/yyyy becomes 12/01/yyyy.
                            if ((Pas.Copy(sTemp1, 2, 1) == "/") && (Pas.Copy(sTemp1, 4, 1) == "/"))
                                sTemp1 = Pas.Copy(sTemp1, 1, 1) + "/01/" + Pas.Copy(sTemp1, 5, 4);
                            else if ((Pas.Copy(sTemp1, 2, 1) == "/") && (Pas.Copy(sTemp1, 5, 1) == "/"))
                                sTemp1 = Pas.Copy(sTemp1, 1, 1) + "/01/" + Pas.Copy(sTemp1, 6, 4);
                            else if ((Pas.Copy(sTemp1, 3, 1) == "/") && (Pas.Copy(sTemp1, 5, 1) == "/"))
                                sTemp1 = Pas.Copy(sTemp1, 1, 2) + "/01/" + Pas.Copy(sTemp1, 6, 4);
                            else if ((Pas.Copy(sTemp1, 3, 1) == "/") && (Pas.Copy(sTemp1, 6, 1) == "/"))
                                sTemp1 = Pas.Copy(sTemp1, 1, 2) + "/01/" + Pas.Copy(sTemp1, 7, 4);
                        }
                    }
                    else if ((fInterestDefault == "A") || (fInterestDefault == "D"))
                    {
                        // Defaults A and D date interest from confirmation and turn on
                        // partial-month proration. addIntforNoMtg is declared outside the loop, so
                        // it keeps its value for later claims.
                        addIntforNoMtg = true;
                        sTemp1 = DelphiDate.DateToStr(confirmDate);
                    }
                    else if (fInterestDefault == "3")
                    {
                        fInterestDefault = "3";
                        sTemp1 = DelphiDate.DateToStr(dxfirstmtgdate);
                    }
                    else if ((fInterestDefault == "C") && (confirmCode == "C"))
                    {
                        fInterestDefault = "C";
                        addIntforNoMtg = false;
                        sTemp1 = DelphiDate.DateToStr(confirmDate);
                    }
                    else
                        sTemp1 = DelphiDate.DateToStr(firstmtgdate);

                    // A stored StartIntDate on the claim overrides every default.
                    if (startIntDate > 0.0)
                        sTemp1 = DelphiDate.DateToStr(startIntDate);
                    startIntDate = DelphiDate.StrToDate(sTemp1);

                    // With nothing paid or accrued, interest covers the months from the start
                    // through the run month plus fInterestStartAdjustment. A negative month count
                    // flags a future start, and no interest is taken.
                    if ((fcClmIntPdToDate == decimal.Zero) && (fcClmAccruedIntAmt == decimal.Zero))
                    {
                        tempvalue = MiscFunctions.MthDiff(sTemp1, DelphiDate.DateToStr(rundate), fInterestUseStartDay);
                        if (tempvalue < decimal.Zero)
                        {
                            newStartIntDate = true;
                        }
                        else
                        {
                            if (tempvalue == decimal.Zero)
                            {
                                if (addIntforNoMtg)
                                {
                                    // For a start in the run month with proration on, interest is
                                    // scaled by day count over 30. 6.00 for 15 days gives 3.00,
                                    // then × (0 + 1 + adjustment).
                                    dayCount = rundate - DelphiDate.StrToDate(sTemp1);
                                    clmIntAmt = Pas.ToCurrency((double)clmIntAmt / 30.0 * dayCount);
                                }
                            }

                            // A monthly 6.00 with a month difference of 3 and an adjustment of 0
                            // gives 6.00 × 4 = 24.00.
                            tempvalue = tempvalue + decimal.One + fInterestStartAdjustment;
                            clmIntAmt = tempvalue * clmIntAmt;
                        }
                    }
                    else if ((fcClmAccruedIntAmt == decimal.Zero) && (Pas.Copy(sLastPayDate, 1, 2) != "") && (DelphiDate.StrToDate(sLastPayDate) > startIntDate))
                    {
                        // This branch is reached when interest has been paid before and nothing is
                        // accrued. It counts months from the last payment; under 45 days the count
                        // is capped at 1, and a count of 0 becomes 1.
                        tempvalue = MiscFunctions.MthDiff(sLastPayDate, DelphiDate.DateToStr(rundate), "N");
                        if ((rundate - DelphiDate.StrToDate(sLastPayDate) < 45.0) && (tempvalue > decimal.One))
                            tempvalue = decimal.One;
                        if (tempvalue == decimal.Zero)
                            tempvalue = decimal.One;

                        clmIntAmt = tempvalue * clmIntAmt;
                    }
                    else if ((fcClmIntPdToDate == decimal.Zero) && (Pas.Copy(sLastPayDate, 1, 2) == "") && (sTemp1 != "") && (fcClmAccruedIntAmt == decimal.Zero))
                    {
                        tempvalue = MiscFunctions.MthDiff(sTemp1, DelphiDate.DateToStr(rundate), fInterestUseStartDay);
                        if (tempvalue == decimal.Zero)
                            tempvalue = decimal.One;

                        clmIntAmt = tempvalue * clmIntAmt;
                    }

                    // A future interest start skips the accrual, the case interest total and the
                    // balance adjustments below.
                    if (!newStartIntDate)
                    {
                        if (startIntDate > rundate)
                            clmIntAmt = decimal.Zero;

                        // New interest is added to the accrued amount and to the case's running
                        // current-interest total, which is written at the next case change.
                        fcClmAccruedIntAmt = fcClmAccruedIntAmt + clmIntAmt;

                        if (clmFixedPmtAmt > decimal.Zero)
                        {
                            // Accrued interest joins the arrears when they were cut to the balance
                            // or the case is closing.
                            if ((fcClmArrearsAmt < fClmOrigArrears) && (fcClmArrearsAmt > decimal.Zero) || (closeStatus == "Y"))
                                fcClmArrearsAmt = fcClmArrearsAmt + fcClmAccruedIntAmt;
                        }

                        fCurrInterest = fCurrInterest + clmIntAmt;
                    }
                }
            }

            if (!newStartIntDate)
            {
                // Arrears above a positive balance plus accrued interest are cut to the balance.
                if ((fcClmBalance + fcClmAccruedIntAmt < fcClmArrearsAmt) && (fcClmBalance > decimal.Zero))
                {
                    fClmOrigArrears = fcClmArrearsAmt;
                    fcClmArrearsAmt = fcClmBalance;
                }

                // Accrued interest is added to the balance when the two together fall below the
                // fixed payment, or when the claim has no fixed payment.
                if (fcClmBalance + fcClmAccruedIntAmt < clmFixedPmtAmt || (clmFixedPmtAmt == decimal.Zero))
                    fcClmBalance = fcClmBalance + fcClmAccruedIntAmt;

                // A claim without a rate but with accrued interest has small positive arrears
                // lowered to the smaller of accrued interest and the fixed payment, unless
                // negative arrears are flagged.
                if ((intRate == decimal.Zero) && (fcClmAccruedIntAmt > decimal.Zero))
                {
                    if (fcClmAccruedIntAmt > clmFixedPmtAmt)
                        tempvalue = clmFixedPmtAmt;
                    else
                        tempvalue = fcClmAccruedIntAmt;

                    if (tempvalue < fcClmArrearsAmt && fcClmArrearsAmt > decimal.Zero && fcClmArrearsAmt < clmFixedPmtAmt && !fNegArrears)
                        fcClmArrearsAmt = tempvalue;

                    fcClmBalance = fcClmBalance + fcClmAccruedIntAmt;
                }
            }

            // *** ARREARS > FIXED PMT ***
            arrMoPmtAmt = clmFixedPmtAmt;
            // The monthly amount is the larger of the fixed payment and the arrears, capped at a
            // positive balance except for class C. A fixed payment of 100, arrears of 250 and a
            // balance of 180 give 180.
            if (fcClmArrearsAmt > arrMoPmtAmt)
                arrMoPmtAmt = fcClmArrearsAmt;
            if ((fClmClsCd != "C") && (fcClmBalance > decimal.Zero) && (arrMoPmtAmt > fcClmBalance))
                arrMoPmtAmt = fcClmBalance;
            // tmpObjAmt is the objection to write back for the original row; the split step below
            // may reduce it.
            tmpObjAmt = fcClmObjAmount;

            if (confirmDate < 0.0)
                dispCode = "";

            // A post-confirmation 'Q' claim with a digit split code and a sequence after the
            // adequate-protection sequence is split into a new row. Inside this block dispCode is
            // always "Q", so the branches that test for a value other than "Q" cannot match.
            if ((Pas.Trim(dispCode) == "Q") && (confirmDate > 10.0) && (splitCode.Length == 1) && char.IsAsciiDigit(splitCode[0]))
            {
                // A split needs something to pay or negative arrears, a positive balance, and a
                // payment order that sorts ordinally after the post-confirmation AP sequence.
                if ((arrMoPmtAmt > decimal.Zero) || (fcClmArrearsAmt < decimal.Zero))
                {
                    if ((fcClmBalance > decimal.Zero) && (string.CompareOrdinal(fPostConfAdeqProtSeq, payOrderNo) < 0))
                    {
                        if ((fcClmObjAmount >= fcClmArrearsAmt) && (dispCode != "Q"))
                        {
                            fcClmObjAmount = fcClmArrearsAmt;
                            tmpObjAmt = tmpObjAmt - fcClmArrearsAmt;
                            fcClmPrinPdToDate = (fcClmPrinPdToDate + fcClmArrearsAmt) - fcClmAccruedIntAmt;
                            fcClmAccruedIntAmt = decimal.Zero;
                        }
                        else if ((fcClmObjAmount > decimal.Zero) && (fcClmObjAmount <= fcClmArrearsAmt))
                        {
                            // An objection no larger than the arrears is moved into principal
                            // paid, less accrued interest. Objection 100, principal 1000 and
                            // accrued 20 give 1080, and nothing is left to write back.
                            tmpObjAmt = decimal.Zero;
                            fcClmPrinPdToDate = (fcClmPrinPdToDate + fcClmObjAmount) - fcClmAccruedIntAmt;
                        }
                        else if ((fcClmObjAmount > fcClmArrearsAmt) && (dispCode == "Q"))
                        {
                            // Here the objection exceeds the arrears. The arrears are capped at
                            // the balance and the original row keeps no objection.
                            if (fcClmArrearsAmt > fcClmBalance)
                                fcClmArrearsAmt = fcClmBalance;
                            if ((fcClmObjAmount <= fcClmBalance) && (dispCode != "Q"))
                                arrMoPmtAmt = fcClmObjAmount;
                            tmpObjAmt = decimal.Zero;
                        }

                        // The new row is a copy of the original claim with split values. Columns
                        // are matched by position, so any change to the column list must be made
                        // to the SELECT list too.
                        builder.Clear();
                        builder.Add("INSERT INTO " + fTempSchema + "[TrialClaim" + fUserID + "]");
                        builder.Add("(CaseId,ClaimNumber,SplitCode,CourtClmNum,ClassCd, ");
                        builder.Add("ClassModfy, PmtSeq,AmtOnSchedule,AmtProofofClm, ");
                        builder.Add("AmtToPay ,DateFiled, Creditor, ");
                        builder.Add("HoldCode,Descrp1,AccountNo,CollatrlVal, ");
                        builder.Add("FixedPmtAmt,DisbPct,IntRate, ");
                        builder.Add("AccruedIntAmt , PrinPdtoDate,IntPdToDate,");
                        builder.Add("ObjAmount, DirectAmt,ArrearsAmt, ");
                        builder.Add("LimitAmt,HoldAmt,SurrenderDate, MonthstoCvt, Intrvnr, ");
                        builder.Add("Status,LastPdDate,StartPmtDate,ChgPmtDate,");
                        builder.Add("ChgPmtCode, casestatus, DispCode, DebtAmt,SplitCdSv, ");
                        builder.Add("ClPhysUpdtDate, ClLastUpdateBy, ClLastUpdate,TotalClaimBalance) ");
                        builder.Add("SELECT ");
                        builder.Add("CaseId,ClaimNumber,");
                        // The new row's split code is the original split code moved into a second
                        // range: 0 becomes 9, and 1–9 become A–I. A claim with any other split
                        // code is not split.
                        if (splitCode == "0")
                            builder.Add("'9',");
                        else if (splitCode == "1")
                            builder.Add("'A',");
                        else if (splitCode == "2")
                            builder.Add("'B',");
                        else if (splitCode == "3")
                            builder.Add("'C',");
                        else if (splitCode == "4")
                            builder.Add("'D',");
                        else if (splitCode == "5")
                            builder.Add("'E',");
                        else if (splitCode == "6")
                            builder.Add("'F',");
                        else if (splitCode == "7")
                            builder.Add("'G',");
                        else if (splitCode == "8")
                            builder.Add("'H',");
                        else if (splitCode == "9")
                            builder.Add("'I',");
                        builder.Add("CourtClmNum,ClassCd,");
                        // By position, the new row's PmtSeq is the post-confirmation AP sequence
                        // and its AmtOnSchedule takes the original AmtToPay.
                        builder.Add("ClassModfy, '" + fPostConfAdeqProtSeq + "',AmtToPay,AmtProofofClm,");
                        // The new row's AmtToPay is the monthly amount computed above, not the
                        // claim total.
                        builder.Add("convert(money,'" + Pas.CurrToStr(arrMoPmtAmt) + "') ,DateFiled, Creditor,");
                        builder.Add("'" + clmHoldCode + "',");
                        builder.Add("Descrp1,AccountNo,CollatrlVal,");
                        builder.Add("convert(money,'" + Pas.CurrToStr(clmFixedPmtAmt) + "'),");
                        builder.Add("DisbPct,IntRate,");
                        // The new row carries the accrued interest with zero principal paid, while
                        // interest paid is copied from the original.
                        builder.Add("convert(money,'" + Pas.CurrToStr(fcClmAccruedIntAmt) + "') , convert(money,'0.0'),IntPdToDate,");
                        builder.Add("convert(money,'" + Pas.CurrToStr(fcClmObjAmount) + "'),");
                        // DirectAmt is 0 and ArrearsAmt is the split arrears. SplitCdSv keeps the
                        // original split code so the pair can be linked.
                        builder.Add("0.00, convert(money,'" + Pas.CurrToStr(fcClmArrearsAmt) + "'),");
                        builder.Add("LimitAmt,HoldAmt,SurrenderDate, MonthstoCvt, Intrvnr,");
                        builder.Add("Status,LastPdDate,");
                        builder.Add("'" + DelphiDate.DateToStr(frStartPmtDate) + "',");
                        builder.Add("ChgPmtDate, ");
                        builder.Add("ChgPmtCode, casestatus, DispCode, DebtAmt,'" + splitCode + "',");
                        builder.Add("ClPhysUpdtDate, ClLastUpdateBy, ClLastUpdate,TotalClaimBalance");
                        builder.Add("FROM " + fTempSchema + "[TrialClaim" + fUserID + "] WHERE CaseID = '" + caseKey + "'");
                        builder.Add("AND ClaimNumber = '" + claimNumber + "'");
                        builder.Add("AND SplitCode = '" + splitCode + "'");
                        fExecConnection.Execute(builder.Text);
                        // These are cleared so that the original row's closing UPDATE writes zero
                        // arrears and accrued interest; its objection was already settled through
                        // tmpObjAmt.
                        fcClmArrearsAmt = decimal.Zero;
                        fcClmObjAmount = decimal.Zero;
                        fcClmAccruedIntAmt = decimal.Zero;
                        builder.Clear();

                        // Principal paid can go negative when accrued interest exceeds the amount
                        // moved in, so it is floored at 0.
                        if (fcClmPrinPdToDate < decimal.Zero)
                            fcClmPrinPdToDate = decimal.Zero;

                        if ((sHoldStatus != "H") && (sHoldStatus != "Y"))
                        {
                            if (clmHoldCode == "")
                                fcClmObjAmount = decimal.Zero;

                            if (dispCode != "Q")
                                fcClmAccruedIntAmt = 0.0m;
                        }

                        // The original row's objection is written right away. The Q branch of the
                        // closing UPDATE writes the same tmpObjAmt again.
                        builder.Clear();
                        builder.Add("Update " + fTempSchema + "[TrialClaim" + fUserID + "] Set ");
                        builder.Add(" ObjAmount = convert(money,'" + Pas.CurrToStr(tmpObjAmt) + "')");
                        builder.Add(" Where CaseId = '" + caseKey + "'");
                        builder.Add("AND ClaimNumber = '" + claimNumber + "'");
                        builder.Add("AND SplitCode = '" + splitCode + "'");
                        fExecConnection.Execute(builder.Text);
                        builder.Clear();
                        // The original row keeps no fixed payment after the split; payments now
                        // run through the new row.
                        clmFixedPmtAmt = decimal.Zero;
                        if ((sHoldStatus != "H") && (sHoldStatus != "Y") && (clmHoldCode == "") && (dispCode == "Q"))
                            fcClmAccruedIntAmt = 0.0m;
                    }
                }
            }

            // Amounts are turned into text with CurrToStr and read back through convert(money, …),
            // so CurrToStr's output must be a format SQL Server can parse as money.
            sArrears = Pas.CurrToStr(fcClmArrearsAmt);
            sAccruedInt = Pas.CurrToStr(fcClmAccruedIntAmt);
            // Unconfirmed claims in an unconfirmed run also write objection, principal paid,
            // AmtToPay and payment order. They then skip the general update.
            if ((fOptions.DisbUnconf) || (fOptions.DisbClosedUnconf))
            {
                if (confirmDate == 0.0)
                {
                    builder.Clear();
                    builder.Add("UPDATE " + fTempSchema + "[TrialClaim" + fUserID + "] SET");
                    builder.Add("ArrearsAmt = convert(money,'" + sArrears + "'),");
                    builder.Add("AccruedIntAmt = convert(money,'" + sAccruedInt + "'),");
                    builder.Add("FixedPmtAmt = convert(money,'" + Pas.CurrToStr(clmFixedPmtAmt) + "'),");
                    builder.Add("ObjAmount = convert(money,'" + Pas.CurrToStr(tmpObjAmt) + "'),");
                    builder.Add("PrinPdToDate = convert(money,'" + Pas.CurrToStr(fcClmPrinPdToDate) + "'),");
                    builder.Add("AmtToPay = convert(money,'" + Pas.CurrToStr(clmAmtToPay) + "'),");
                    // A start date below 10 is written as NULL rather than as a date string.
                    if (frStartPmtDate < 10)
                        builder.Add("StartPmtDate = NULL,");
                    else
                        builder.Add("StartPmtDate = '" + DelphiDate.DateToStr(frStartPmtDate) + "',");
                    builder.Add("HoldCode = '" + clmHoldCode + "',");
                    builder.Add("PmtSeq = '" + payOrderNo + "'");
                    builder.Add("WHERE Caseid = '" + caseKey + "'");
                    builder.Add("AND ClaimNumber = '" + claimNumber + "'");
                    builder.Add("AND SplitCode = '" + splitCode + "'");
                    fExecConnection.Execute(builder.Text);
                    builder.Clear();
                    rs.MoveNext();
                    continue; // while
                }
            }

            builder.Clear();
            builder.Add("UPDATE " + fTempSchema + "[TrialClaim" + fUserID + "] SET");
            builder.Add("ArrearsAmt = convert(money,'" + sArrears + "'),");
            builder.Add("AccruedIntAmt = convert(money,'" + sAccruedInt + "'),");
            builder.Add("FixedPmtAmt = convert(money,'" + Pas.CurrToStr(clmFixedPmtAmt) + "'),");
            // The general update writes ObjAmount only for Q claims, and PmtSeq only for
            // unconfirmed adequate-protection code C claims.
            if (Pas.Trim(dispCode) == "Q")
                builder.Add("ObjAmount = convert(money,'" + Pas.CurrToStr(tmpObjAmt) + "'),");
            if ((Pas.Trim(adeqProtCode) == "C") && (confirmDate == 0.0))
                builder.Add("PmtSeq = '" + payOrderNo + "',");
            builder.Add("HoldCode = '" + clmHoldCode + "',");
            if (frStartPmtDate < 10)
                builder.Add("StartPmtDate = NULL");
            else
                builder.Add("StartPmtDate = '" + DelphiDate.DateToStr(frStartPmtDate) + "'");
            builder.Add("WHERE Caseid = '" + caseKey + "'");
            builder.Add("AND ClaimNumber = '" + claimNumber + "'");
            builder.Add("AND SplitCode = '" + splitCode + "'");
            fExecConnection.Execute(builder.Text);
            builder.Clear();

            rs.MoveNext();
        } // while not eof

        rs.Close();

        // last case is updated here
        sql.Clear();
        // The case-change step writes interest only for the previous case, so the last case is
        // written here. When no row was read, currCase is empty.
        sql.Add("Update " + fTempSchema + "[TrialCase" + fUserID + "] Set ");
        sql.Add(" TotalCurrentInt = convert(money,'" + Pas.CurrToStr(fCurrInterest) + "')");
        sql.Add(" Where CaseNumber = '" + currCase + "'");
        fExecConnection.Execute(sql.Text);
        sql.Clear();

        // *****************************************************************************
        // Check for darrears and fixedpmtamt both zero and set darrears to 0.0
        if (fOptions.MthEnd)
            sql.Add("Update currdisburse set darrears = 0");
        else
            sql.Add("Update " + fTempSchema + "[currdisbursewk" + fUserID + "] set darrears = 0");
        if (fOptions.MthEnd)
            sql.Add("from currdisburse");
        else
            sql.Add("from " + fTempSchema + "[currdisbursewk" + fUserID + "]");

        // Arrears are cleared wherever the live claim has no fixed payment. Characters 1–3 of
        // dclmnum are the claim number and character 4 is the split code.
        sql.Add(" join claims on dcasenum = caseid and substring(dclmnum,1,3) = claimnumber and substring(dclmnum,4,1) = splitcode");
        sql.Add(" Where darrears <> 0 and fixedpmtamt = 0");
        fExecConnection.Execute(sql.Text);
        sql.Clear();


        if (!fOptions.RunSilent)
            SetProgress("Arrears Complete", 0);
        if (fOptions.MthEnd)
            WriteProgress("INFO", "Calculation Phase - Start ");


        // *****************************************************************************
        // Main disburse calculation
        builder = new SqlList();
        SetProgress("Select Calculation Records", 0);

        // fToday is reset to the run date for DoCalculate.
        fToday = DelphiDate.StrToDate(fOptions.RunForDate);

        // DisbXFeeWork follows the same rule as the other work tables: suffixed for a single case,
        // unsuffixed for a range.
        sqlString = fUserID;
        if (Pas.Trim(fOptions.ToCase) != "" && Pas.Trim(fOptions.ToCase) != "-")
            sqlString = "";

        // The fee work table is rebuilt empty from DisbXFeeWork on fSelectConnection; the drop and
        // the delete are both allowed to fail.
        try { fSelectConnection.Execute("execute dropTableIfExists 'disbxfeework" + sqlString + "', '" + fTempSchema[..^1] + "'"); } catch { }
        sqlText = "Select * into " + fTempSchema + "[DisbXFeeWork" + sqlString + "] FROM DisbXFeeWork WHERE 1 <> 1 ";
        fSelectConnection.Execute(sqlText);
        try
        {
            fSelectConnection.Execute("delete " + fTempSchema + "[DisbXFeeWork" + sqlString + "]");
        }
        catch
        {
        }

        // These flags are set before DoCalculate. A tax run starts with both unsecured flags true.
        fgbCalcPass1Done = false;

        fgbTaxRefundUnsecuredRerun = false;
        fgbFundsAvailUnsecuredPresent = false;
        if (fOptions.TaxRun)
        {
            fgbTaxRefundUnsecuredRerun = true;
            fgbFundsAvailUnsecuredPresent = true;
        }

        // DoCalculate runs only after every work-table total and claim update above is in place.
        DoCalculate();

        if (!fOptions.MthEnd)
        {
            fTiming?.Complete();
        }
        else
        {
            // At month end the work tables are copied to casetest and claimstest, after any old
            // copies are dropped.
            if (Pas.Trim(fOptions.ToCase) != "" && Pas.Trim(fOptions.ToCase) != "-")
                fUserID = "";

            // *****************************************************************************
            if (!fOptions.RunSilent)
                SetProgress("Copy to Casetest", 0);

            sql.Clear();
            // A missing claimstest or casetest makes the drop throw, and the empty catch lets the
            // copy go ahead.
            try
            {
                sql.Add("drop table " + fTempSchema + "claimstest");
                fExecConnection.Execute(sql.Text);
            }
            catch { }

            sql.Clear();
            try
            {
                sql.Add("drop table " + fTempSchema + "casetest");
                fExecConnection.Execute(sql.Text);
            }
            catch { }

            sql.Clear();
            // These copies read the unsuffixed trialcase and trialclaim, which match the tables a
            // range run builds once the suffix is cleared.
            sql.Add("select * into " + fTempSchema + "casetest from " + fTempSchema + "trialcase");
            fExecConnection.Execute(sql.Text);

            if (!fOptions.RunSilent)
                SetProgress("Copy to Claimstest", 0);
            sql.Clear();
            sql.Add("select * into " + fTempSchema + "claimstest from " + fTempSchema + "trialclaim");
            fExecConnection.Execute(sql.Text);

            sql.Clear();
            // casetest is clustered on casenumber; claimstest gets a non-unique index on case,
            // claim and split.
            sql.Add("create clustered index cststidx on " + fTempSchema + "casetest(casenumber)");
            fExecConnection.Execute(sql.Text);

            sql.Clear();
            sql.Add("create index csclmtstidx on " + fTempSchema + "claimstest(caseid,claimnumber,splitcode)");
            fExecConnection.Execute(sql.Text);
        }

        SetProgress("Trial Disburse Complete", 0);

        fTiming?.Complete();

        // A run started with DISB as its first argument sets TerminateRequested once the run has
        // finished.
        if (Pas.ParamStr(1) == "DISB")
            TerminateRequested = true;
    }

    /// <summary>
    /// Returns the value with each single quote doubled so it can sit inside a quoted SQL literal;
    /// null becomes empty. AB'C becomes AB''C.
    /// </summary>
    private static string EscapeSqlLiteral(string? value)
    {
        return (value ?? string.Empty).Replace("'", "''");
    }
}
