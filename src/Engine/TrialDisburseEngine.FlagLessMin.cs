/*
 * Moves small payments in a trial disbursement run out of the payment tables, using a fixed
 * sequence of SQL statements on fSelectConnection. Month-end runs work on CurrDisburse, and
 * interim runs work on the per-user work table in fTempSchema. Payments below the minimum are held
 * as 'S' and rolled into arrears, and the fee on held rows is backed out of the case's TRS0
 * trustee row. Debtor refunds below the debtor minimum are moved into TRS0. In month-end
 * close-conf runs, creditor and debtor totals under the under-dollar threshold are reversed and
 * paid to the trustee instead. The order matters: later statements read the 'S' flags and the #
 * temp tables that earlier statements create on the same connection.
 */
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Support;

namespace MiroZo.Server.TrialDisbursement.Engine;

/// <summary>Disburses trial funds to creditors for one disbursement run.</summary>
public sealed partial class TrialDisburseEngine : IDisposable
{
	/// <summary>Doubles single quotes so a value can sit inside a SQL string literal.</summary>
	static string QuoteLiteral(string value) => value?.Replace("'", "''");

	/// <summary>Adjusts disbursements that fall below the minimum amount.</summary>
	void FlagLessMin()
	{
		// The one SqlList is cleared before each new statement, so each Execute sends only the
		// lines added since the last Clear.
		var sqlStr = new SqlList();
		AdoRecordset qrySelect;
		decimal debtorAmt;
		debtorAmt = 0m;
		SetProgress("Update Below Minimum", 0);
		// The table name is built from fTempSchema, a bracketed stem and the user id; for example,
		// a schema of "dbo." and UserID 7 give dbo.[CurrDisburseWk7].
		if (fOptions.MthEnd)
		{
			sqlStr.Add("UPDATE CurrDisburse  ");
		}
		else
		{
			sqlStr.Add("UPDATE " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "]");
		}
		// In an SQL Server UPDATE, every right-hand side reads the pre-update values. With
		// principal 3.00, interest 0.50 and fee 0.20, principal becomes 3.20, arrears grows by
		// 3.50 and accrued interest by 0.50.
		sqlStr.Add("SET DDisbPrinAmt = DDisbPrinAmt + DFeeAmount,");
		sqlStr.Add("Darrears = (Darrears + DDisbPrinAmt + DDisbIntAmt), DObjRfd = 'S',");
		sqlStr.Add("DAccruInt = (DAccruInt + DDisbIntAmt)");
		sqlStr.Add("FROM Claims");
		// Only rows below fcMinPmtAmt are held, and only if the case status is blank and the row
		// is not trustee class 'T'. A row is matched to its claim when DClmNum equals claim number
		// plus split code.
		sqlStr.Add("WHERE (ddisbprinamt + ddisbintamt) < convert(money,'" + Pas.CurrToStr(fcMinPmtAmt) + "') and dcasestatus = ' '");
		sqlStr.Add("and dclass <> 'T' AND Dcasenum=Caseid AND DClmNum = (Claimnumber + Splitcode)");
		// AND binds tighter than OR, so the row qualifies when its principal would not finish the
		// claim's remaining balance, or when it is a class 'C' claim with nothing to pay. Rows
		// already flagged 'O' or 'P' are left alone.
		sqlStr.Add("AND (Ddisbprinamt < (Amttopay - Prinpdtodate - directamt)");
		sqlStr.Add(" OR (dclass = 'C') AND (Amttopay = 0.00))");
		sqlStr.Add("AND (DObjRfd <> 'O') AND (DObjRfd <> 'P') ");
		fSelectConnection.Execute(sqlStr.Text);
		sqlStr.Clear();
		if (fOptions.MthEnd)
		{
			sqlStr.Add("UPDATE CurrDisburse  ");
		}
		else
		{
			sqlStr.Add("UPDATE " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "]");
		}
		// Clears arrears on every row whose claim has no fixed payment and no adequate-protection
		// payment, not only on held rows. The first three characters of DClmNum match the claim
		// number and the fourth matches the split code, so "012A" matches claim "012", split "A".
		sqlStr.Add("set DArrears = 0 from claims where dcasenum = caseid and");
		sqlStr.Add("claimnumber = substring(dclmnum,1,3) and splitcode = substring(dclmnum,4,1)");
		sqlStr.Add("and fixedpmtamt = 0 and AdeqProtPmtAmt = 0 and DArrears > 0");
		fSelectConnection.Execute(sqlStr.Text);
		// trustee fee updated if this is not a receipts fee disburse run
		if (fiTrusteeFeeOnReceipts == 0)
		{
			// This block runs only when fiTrusteeFeeOnReceipts is 0.
			SetProgress("Updating Trustee Fee", 0);
			sqlStr.Clear();
			if (fOptions.MthEnd)
			{
				// Sums the fee of each case's held rows. Step 29 moved that fee into the held
				// rows' principal, so the sum is taken back out of the case's TRS0 row next.
				sqlStr.Add("SELECT dcasenum,feebackout=sum(DFeeAmount) into #Currdisbfeesum from CurrDisburse ");
			}
			else
			{
				sqlStr.Add("SELECT dcasenum,feebackout=sum(DFeeAmount) into #Currdisbfeesum from " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "]");
			}
			sqlStr.Add(" WHERE  DObjRfd = 'S'");
			sqlStr.Add("group by dcasenum order by dcasenum");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			if (fOptions.MthEnd)
			{
				sqlStr.Add("UPDATE CurrDisburse  ");
			}
			else
			{
				sqlStr.Add("UPDATE " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "]");
			}
			// If a case has held fees of 0.20 and 0.30, its TRS0 principal drops by 0.50.
			sqlStr.Add("SET DDisbPrinAmt = DDisbPrinAmt - feebackout");
			sqlStr.Add("FROM #Currdisbfeesum ");
			if (fOptions.MthEnd)
			{
				sqlStr.Add("WHERE CurrDisburse.Dcasenum = #Currdisbfeesum.DCasenum");
			}
			else
			{
				sqlStr.Add("WHERE " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "].Dcasenum = #Currdisbfeesum.DCasenum");
			}
			sqlStr.Add("AND DClmNum = 'TRS0'");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// The temp table is dropped on the same connection, so a later statement can create
			// another table with the same name.
			sqlStr.Add("DROP Table #Currdisbfeesum");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// Counts the rows per case that are still paying: a blank objection flag and a class
			// other than 'T'. SQL Server ignores trailing blanks in = comparisons, so '' also
			// matches the ' ' written elsewhere.
			sqlStr.Add("select dcasenum, payingclaims = count(*) into #payclaims from");
			if (fOptions.MthEnd)
			{
				sqlStr.Add("CurrDisburse  ");
			}
			else
			{
				sqlStr.Add(fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "] ");
			}
			sqlStr.Add("WHERE dobjrfd = '' and dclass <> 'T' group by dcasenum");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			if (fOptions.MthEnd)
			{
				sqlStr.Add("UPDATE CurrDisburse  ");
			}
			else
			{
				sqlStr.Add("UPDATE " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "] ");
			}
			// Zeroes the TRS0 row of any case that has no paying claim left.
			sqlStr.Add("set ddisbprinamt = 0");
			sqlStr.Add("where dcasenum not in (select dcasenum from #payclaims) ");
			sqlStr.Add("and dclmnum = 'TRS0'");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			sqlStr.Add("DROP Table #payclaims");
			fSelectConnection.Execute(sqlStr.Text);
			// #feework0 shouldn't exist, but this query fails in minimum amount disburse processing
			try
			{
				// Any error from this drop is swallowed, so a missing table does not stop the run.
				fSelectConnection.Execute("drop table #feework0");
			}
			catch
			{
			}

			sqlStr.Clear();
			// With rowcount 1, the SELECT INTO keeps only the first row in the ORDER BY: the
			// smallest fixed payment, then the largest principal. The candidates are rows with
			// positive principal whose claim still has more than 1.00 left after this payment.
			sqlStr.Add("set rowcount 1");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			if (fOptions.MthEnd)
			{
				sqlStr.Add("SELECT DCaseNum,Dclmnum,DDisbPrinAmt into #feework0 from CurrDisburse,Claims ");
			}
			else
			{
				sqlStr.Add("SELECT DCaseNum,Dclmnum,DDisbPrinAmt into #feework0 from " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "],Claims");
			}
			sqlStr.Add("WHERE DDisbPrinAmt > 0.0");
			sqlStr.Add("and caseid = DCaseNum and claimnumber = substring(DClmNum,1,3)");
			sqlStr.Add("and splitcode = substring(DClmNum,4,1)");
			sqlStr.Add("and (amttopay - prinpdtodate - ddisbprinamt - directamt - 1.00) > 0.0");
			sqlStr.Add("and DCaseStatus <> 'P' AND DClass <> 'C'");
			sqlStr.Add("order by (fixedpmtamt)asc,(DDisbPrinAmt)desc");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// Resets the row limit; if it were left at 1, the statements that follow would touch
			// only one row.
			sqlStr.Add("set rowcount 0");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			if (fOptions.MthEnd)
			{
				sqlStr.Add("UPDATE CurrDisburse  ");
			}
			else
			{
				sqlStr.Add("UPDATE " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "]");
			}
			// Floors negative principals at zero. For example, a TRS0 row of 3.00 that had 5.00 of
			// fee backed out would otherwise sit at -2.00.
			sqlStr.Add("SET ddisbprinamt = 0 WHERE ddisbprinamt < 0.0");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
		}

		//*********************07/25/05 for mthly processing update debtor amt < min disb **************
		if (fOptions.MthEnd)
		{
			//**********************add debtor min to disbursed to trustee's amt ********************************
			sqlStr.Clear();
			// #work20 holds each debtor row whose total is above zero and below
			// fgcDebtorMintoDisburse. With a minimum of 10.00, a debtor row of 4.50 is taken with
			// amt 4.50.
			sqlStr.Add("select dcasenum,amt=(DDisbPrinAmt + DDisbIntAmt) into #work20 from currdisburse");
			sqlStr.Add("where Dcrednumb = 'DEBTOR' and (DDisbPrinAmt + DDisbIntAmt) < Convert(money,'" + Pas.CurrToStr(fgcDebtorMintoDisburse) + "')");
			sqlStr.Add(" and (DDisbPrinAmt + DDisbIntAmt) > 0.00");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// A case can have a trs0 row under each fee flag; only the one with the lowest flag
			// takes the amount, so it is added once.
			sqlStr.Add("update currdisburse set DDisbPrinAmt = DDisbPrinAmt + amt from #work20");
			sqlStr.Add("where currdisburse.dcasenum = #work20.dcasenum and dclmnum = 'TRS0'");
			sqlStr.Add("and DFee = (select min(DFee) from currdisburse t where t.dcasenum = #work20.dcasenum and t.dclmnum = 'TRS0')");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// Cases in #work20 that have no TRS0 row get a new trustee row, class 'T', with amt as
			// principal and DUnCfmd copied from the case. The join with currdisburse yields one
			// row per case row, and DISTINCT folds those repeats.
			sqlStr.Add("INSERT INTO CurrDisburse");
			sqlStr.Add("(DCredNumb, DCaseNum,");
			sqlStr.Add("DClmNum, DDisbPrinAmt, DDisbIntAmt, DObjRfd,DClass,");
			sqlStr.Add("DModify,DUnCfmd,");
			sqlStr.Add("DArrears,DAccruInt,DRlsdFunds,");
			sqlStr.Add("DFeeAmount,DcaseStatus,DPmtSeq)");
			sqlStr.Add("select distinct '" + QuoteLiteral(fsTrusteeNum) + "' ,#work20.dcasenum,'TRS0',amt,");
			sqlStr.Add("0.0,' ','T',' ',DUnCfmd,0.0,0.0,0.0,0.0,' ','00'");
			sqlStr.Add("from #work20,currdisburse");
			sqlStr.Add("Where #work20.dcasenum = currdisburse.dcasenum ");
			sqlStr.Add("AND #work20.dcasenum Not In (Select dcasenum from currdisburse ");
			sqlStr.Add("Where Dclmnum = 'TRS0')");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// The debtor rows are zeroed only after the statements that read #work20. If this ran
			// before the SELECT INTO, #work20 would be empty.
			sqlStr.Add("update currdisburse set DDisbPrinAmt = 0, DDisbIntAmt = 0 from #work20");
			sqlStr.Add("where Dcrednumb = 'DEBTOR' and (DDisbPrinAmt + DDisbIntAmt) < Convert(money,'" + Pas.CurrToStr(fgcDebtorMintoDisburse) + "')");
			sqlStr.Add(" and (DDisbPrinAmt + DDisbIntAmt) > 0.00");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			sqlStr.Add("drop table #work20");
			// As before, a failed drop is swallowed.
			try
			{
				fSelectConnection.Execute(sqlStr.Text);
			}
			catch
			{
			}
		}
		else
		{
			//*************************** for interim run *************************************************
			sqlStr.Clear();
			// As in the month-end branch, only debtor rows above zero are picked up, so the
			// first row returned is above zero whenever there is one.
			sqlStr.Add("select dcasenum,amt=(DDisbPrinAmt + DDisbIntAmt) into #work20 from " + fTempSchema + "[currdisburseWk" + fOptions.UserID + "]");
			sqlStr.Add("where Dcrednumb = 'DEBTOR' and (DDisbPrinAmt + DDisbIntAmt) < convert(money,'" + Pas.CurrToStr(fgcDebtorMintoDisburse) + "')");
			sqlStr.Add(" and (DDisbPrinAmt + DDisbIntAmt) > 0.00");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// The same filter is run again as a recordset to find out whether any debtor row
			// qualifies; only the first row's Amt is read.
			sqlStr.Add("select dcasenum,amt=(DDisbPrinAmt + DDisbIntAmt) from " + fTempSchema + "[currdisburseWk" + fOptions.UserID + "]");
			sqlStr.Add("where Dcrednumb = 'DEBTOR' and (DDisbPrinAmt + DDisbIntAmt) < convert(money,'" + Pas.CurrToStr(fgcDebtorMintoDisburse) + "')");
			sqlStr.Add(" and (DDisbPrinAmt + DDisbIntAmt) > 0.00");
			qrySelect = fSelectConnection.Execute(sqlStr.Text);
			if (!qrySelect.Eof)
			{
				debtorAmt = DbValue.GetCurrency(qrySelect, "Amt", false);
			}

			// Nothing is zeroed or moved unless a qualifying row was returned.
			if (!qrySelect.Eof && debtorAmt > 0.00m)
			{
				// The recordset is closed before the variable is reused for the TRS0 probe.
				qrySelect.Close();
				sqlStr.Clear();
				sqlStr.Add("update " + fTempSchema + "[currdisbursewk" + fOptions.UserID + "] set DDisbPrinAmt = 0, DDisbIntAmt = 0 from #work20");
				sqlStr.Add("where Dcrednumb = 'DEBTOR' and (DDisbPrinAmt + DDisbIntAmt) < convert(money,'" + Pas.CurrToStr(fgcDebtorMintoDisburse) + "')");
				sqlStr.Add(" and (DDisbPrinAmt + DDisbIntAmt) > 0.00");
				fSelectConnection.Execute(sqlStr.Text);
				// insert trs0 claim
				sqlStr.Clear();
				// Checks whether any case in #work20 already has a TRS0 row.
				sqlStr.Add("SELECT #work20.dcasenum,dclmnum FROM #work20," + fTempSchema + "[currdisbursewk" + fOptions.UserID + "] ");
				sqlStr.Add("where " + fTempSchema + "[currdisbursewk" + fOptions.UserID + "].dcasenum = #work20.dcasenum and dclmnum = 'TRS0'");
				qrySelect = fSelectConnection.Execute(sqlStr.Text);
				if (!qrySelect.Eof)
				{
					// add debtor amt to exisiting trs0 claim, once: to the row with the lowest fee flag
					qrySelect.Close();
					sqlStr.Clear();
					// When a case has TRS0 rows with DFee 'A' and 'B', only the 'A' row gets the
					// amount, so the amount is not counted twice.
					sqlStr.Add("update " + fTempSchema + "[currdisbursewk" + fOptions.UserID + "] set DDisbPrinAmt = DDisbPrinAmt + amt from #work20");
					sqlStr.Add("where " + fTempSchema + "[currdisbursewk" + fOptions.UserID + "].dcasenum = #work20.dcasenum and dclmnum = 'TRS0'");
					sqlStr.Add("and DFee = (select min(DFee) from " + fTempSchema + "[currdisbursewk" + fOptions.UserID + "] t where t.dcasenum = #work20.dcasenum and t.dclmnum = 'TRS0')");
					fSelectConnection.Execute(sqlStr.Text);
				}
				// The cases that still have no trs0 claim get a new one with the debtor amt, also when
				// other cases had one.
				{
					sqlStr.Clear();
					sqlStr.Add("INSERT INTO " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "]");
					sqlStr.Add("(DCredNumb, DCaseNum,");
					sqlStr.Add("DClmNum, DDisbPrinAmt, DDisbIntAmt, DObjRfd,DClass,");
					sqlStr.Add("DModify,DUnCfmd,");
					sqlStr.Add("DArrears,DAccruInt,DRlsdFunds,");
					sqlStr.Add("DFeeAmount,DcaseStatus,DPmtSeq)");
					sqlStr.Add("select distinct '" + QuoteLiteral(fsTrusteeNum) + "' ,#work20.dcasenum,'TRS0',amt,");
					sqlStr.Add("0.0,' ','T',' ',DUnCfmd,0.0,0.0,0.0,0.0,' ','00'");
					sqlStr.Add("from #work20," + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "]");
					sqlStr.Add("Where #work20.dcasenum = " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "].dcasenum ");
					sqlStr.Add("AND #work20.dcasenum Not In (Select dcasenum from " + fTempSchema + "[CurrDisburseWk" + fOptions.UserID + "]");
					sqlStr.Add("Where Dclmnum = 'TRS0')");
					// The probe recordset is closed before the insert runs.
					qrySelect.Close();
					fSelectConnection.Execute(sqlStr.Text);
				}
			}

			// This catches a recordset still open at this point, as when no debtor row was found
			// and the block above was skipped.
			if (qrySelect.State == (int)ObjectStateEnum.adStateOpen)
			{
				qrySelect.Close();
			}

			sqlStr.Clear();
			sqlStr.Add("drop table #work20");
			try
			{
				fSelectConnection.Execute(sqlStr.Text);
			}
			catch
			{
			}
		}

		//**************************************07/25/05 for mthly processing & zero conf *********************
		if (fsUnderDollartoTrustee != "" && fsUnderDollartoTrustee != "N" && fOptions.RunCloseConf && fOptions.MthEnd)
		{
			// The field is rewritten in place into a money literal: "Y" becomes "1.00", and "5"
			// becomes "5.00".
			if (fsUnderDollartoTrustee == "Y")
			{
				fsUnderDollartoTrustee = "1";
			}

			fsUnderDollartoTrustee = fsUnderDollartoTrustee + ".00";
			// fbCredUnder stays true during the creditor pass and is reset before the debtor pass.
			fbCredUnder = true;
			sqlStr.Clear();
			// Copies the paying creditor rows, skipping the debtor, the trustee, held 'S' rows,
			// 'O' rows and blank creditor numbers.
			sqlStr.Add("select Dcrednumb,DCaseNum,DClmNum,DDisbPrinAmt,DDisbIntAmt,dclass,");
			sqlStr.Add("DPmtSeq,DChapter,DArrears,DAccruInt,DRlsdFunds,DObjRfd,DAdjustCode,Dmodify,Duncfmd,DFeeAmount,DFee");
			sqlStr.Add("into #currdisbsumtest from currdisburse ");
			sqlStr.Add("WHERE Dcrednumb <> 'DEBTOR' AND Dcrednumb <> '" + QuoteLiteral(fsTrusteeNum) + "' AND dobjrfd <> 'S' and dobjrfd <> 'O' and dcrednumb <> '' ");
			sqlStr.Add(" order by dcrednumb,Dcasenum,Dclmnum");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// The column is widened so the '#' keys built below fit: '#' plus 2, 5 and 3
			// characters comes to 11.
			sqlStr.Add("alter table #currdisbsumtest alter column Dcrednumb varchar(12)");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// Rows with a blank creditor number on active cases get a '#' key made from the case
			// digits and the claim number. With no dashes, case "2412345" and claim "001A" give
			// "#2412345001".
			if (fCaseDashPos == "")
			{
				//no dashes in case number
				sqlStr.Add("insert into #currdisbsumtest (Dcrednumb,DCaseNum,DClmNum,DDisbPrinAmt,DDisbIntAmt,dclass,");
				sqlStr.Add("DPmtSeq,DChapter,DArrears,DAccruInt,DRlsdFunds,DObjRfd,DAdjustCode,Dmodify,Duncfmd,DFeeAmount,DFee)");
				sqlStr.Add("select '#' + substring(dcasenum,1,2)+ substring(dcasenum,3,5)+substring(dclmnum,1,3), ");
				sqlStr.Add("DCaseNum,DClmNum,DDisbPrinAmt,DDisbIntAmt,dclass,DPmtSeq,DChapter,DArrears,");
				sqlStr.Add("DAccruInt,DRlsdFunds,DObjRfd,DAdjustCode,Dmodify,Duncfmd,DFeeAmount,DFee");
				sqlStr.Add("from currdisburse ,casemaster");
				sqlStr.Add("WHERE dobjrfd <> 'S' and dobjrfd <> 'O' ");
				sqlStr.Add("and dcasenum = casenumber and status = 'A' ");
				sqlStr.Add("and Dcrednumb = ''");
				sqlStr.Add("order by dcasenum,dclmnum,Duncfmd");
				fSelectConnection.Execute(sqlStr.Text);
				sqlStr.Clear();
			}
			else
			{
				// With a dash at position 3, case "24-12345" skips the dash and also gives
				// "#2412345…". A value other than "", "3" or "4" adds no '#' rows.
				if (fCaseDashPos == "3")
				{
					//only 1 dash
					sqlStr.Clear();
					sqlStr.Add("insert into #currdisbsumtest (Dcrednumb,DCaseNum,DClmNum,DDisbPrinAmt,DDisbIntAmt,dclass,");
					sqlStr.Add("DPmtSeq,DChapter,DArrears,DAccruInt,DRlsdFunds,DObjRfd,DAdjustCode,Dmodify,Duncfmd,DFeeAmount,DFee)");
					sqlStr.Add("select '#' + substring(dcasenum,1,2)+ substring(dcasenum,4,5)+substring(dclmnum,1,3), ");
					sqlStr.Add("DCaseNum,DClmNum,DDisbPrinAmt,DDisbIntAmt,dclass,DPmtSeq,DChapter,DArrears,");
					sqlStr.Add("DAccruInt,DRlsdFunds,DObjRfd,DAdjustCode,Dmodify,Duncfmd,DFeeAmount,DFee");
					sqlStr.Add("from currdisburse ,casemaster");
					sqlStr.Add("WHERE dobjrfd <> 'S' and dobjrfd <> 'O' ");
					sqlStr.Add("and dcasenum = casenumber and status = 'A' ");
					sqlStr.Add("and Dcrednumb = ''");
					sqlStr.Add("order by dcasenum,dclmnum,Duncfmd");
					fSelectConnection.Execute(sqlStr.Text);
					sqlStr.Clear();
				}
				else
				{
					if (fCaseDashPos == "4")
					{
						//two dashes
						sqlStr.Add("insert into #currdisbsumtest (Dcrednumb,DCaseNum,DClmNum,DDisbPrinAmt,DDisbIntAmt,dclass,");
						sqlStr.Add("DPmtSeq,DChapter,DArrears,DAccruInt,DRlsdFunds,DObjRfd,DAdjustCode,Dmodify,Duncfmd,DFeeAmount,DFee)");
						sqlStr.Add("select '#' + substring(dcasenum,2,2)+substring(dcasenum,5,5)+substring(dclmnum,1,3), ");
						sqlStr.Add("DCaseNum,DClmNum,DDisbPrinAmt,DDisbIntAmt,dclass,DPmtSeq,DChapter,DArrears,");
						sqlStr.Add("DAccruInt,DRlsdFunds,DObjRfd,DAdjustCode,Dmodify,Duncfmd,DFeeAmount,DFee");
						sqlStr.Add("from currdisburse ,casemaster");
						sqlStr.Add("WHERE dobjrfd <> 'S' and dobjrfd <> 'O' ");
						sqlStr.Add("and dcasenum = casenumber and status = 'A' ");
						sqlStr.Add("and Dcrednumb = ''");
						sqlStr.Add("order by dcasenum,dclmnum,Duncfmd");
						fSelectConnection.Execute(sqlStr.Text);
						sqlStr.Clear();
					}
				}
			}

			// There is no Clear before the INSERT, so the per-creditor totals and the insert go to
			// the server as one batch.
			sqlStr.Add("select Dcrednumb,Amt = SUM(ddisbprinamt + ddisbintamt) ");
			sqlStr.Add("into #currdisburseCred  from #currdisbsumtest ");
			sqlStr.Add("WHERE Dcrednumb <> 'DEBTOR' AND dobjrfd <> 'S' and dobjrfd <> 'O' and dcrednumb <> '' ");
			sqlStr.Add("group by Dcrednumb");
			sqlStr.Add("order by Dcrednumb");
			// code added 7/25/05 to see what amts are under next higher level than the trustee one
			sqlStr.Add("INSERT into Currdisburse (Dcrednumb,DCaseNum,DClmNum,DDisbPrinAmt,DDisbIntAmt,dclass,");
			sqlStr.Add("DPmtSeq,DChapter,DArrears,DAccruInt,DRlsdFunds,DObjRfd,DAdjustCode,Dmodify,Duncfmd,DFeeAmount,DFee)");
			// Reverses each positive row of a creditor whose total is above zero and below the
			// threshold, cutting the number back to 10 characters. For example, with a threshold
			// of 1.00, rows of 0.50 and 0.25 get -0.50 and -0.25 copies. '#' rows are not reversed
			// here.
			sqlStr.Add("SELECT substring(#currdisburseCred.Dcrednumb,1,10),DCaseNum,DClmNum,Prinsum= -1 * DDisbPrinAmt,");
			sqlStr.Add("IntSum= -1 * DDisbIntAmt,dclass,DPmtSeq,DChapter,0.00,0.00,0.00,' ',' ',Dmodify,Duncfmd,DFeeAmount,DFee");
			sqlStr.Add("FROM #currdisburseCred,#currdisbsumtest");
			sqlStr.Add("where Amt < '" + QuoteLiteral(fsUnderDollartoTrustee) + "' and Amt > 0.00 AND (DDisbPrinAmt > 0 OR DDisbIntAmt > 0)");
			sqlStr.Add("and #currdisburseCred.dcrednumb = #currdisbsumtest.dcrednumb");
			sqlStr.Add("and substring(#currdisbsumtest.dcrednumb,1,1) != '#'");
			sqlStr.Add("AND dobjrfd <> 'S' and dobjrfd <> 'O'  and #currdisbsumtest.dcrednumb <> ''");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// The matching TRS0 rows carry only each row's principal, and this insert does not
			// exclude '#' rows.
			sqlStr.Add("INSERT into Currdisburse (Dcrednumb,DCaseNum,DClmNum,DDisbPrinAmt,DDisbintamt,dclass,");
			sqlStr.Add("DPmtSeq,DChapter,DArrears,DAccruInt,DRlsdFunds,DObjRfd,DAdjustCode,Dmodify,Duncfmd,DFeeAmount,DFee)");
			sqlStr.Add("SELECT '" + QuoteLiteral(fsTrusteeNum) + "',#currdisbsumtest.DCaseNum,'TRS0', Prinsum= DDisbPrinAmt,");
			sqlStr.Add("0.00,'T','00',' ',0.00,0.00,0.00,'','A','',#currdisbsumtest.Duncfmd,0.0,'N'");
			sqlStr.Add("FROM #currdisbsumtest,#currdisburseCred where Amt < '" + QuoteLiteral(fsUnderDollartoTrustee) + "' and Amt > 0.00");
			sqlStr.Add("and (DDisbPrinAmt >0 OR DDisbIntAmt > 0)");
			sqlStr.Add("and #currdisbsumtest.dcrednumb = #currdisburseCred.dcrednumb");
			sqlStr.Add("AND dobjrfd <> 'S' and dobjrfd <> 'O'");
			sqlStr.Add("and #currdisbsumtest.Dcrednumb <> 'DEBTOR'");
			sqlStr.Add("order by #currdisbsumtest.DCaseNum");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			// The table is dropped so the debtor pass can create it again under the same name.
			sqlStr.Add("drop table #currdisbsumtest");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			//***********************7/25/05 code to update debtor to trustee if less than zero conf ******************
			fbCredUnder = false;
			// Again sent as one batch with the insert below. Any nonzero debtor total below the
			// threshold is picked, negative totals included.
			sqlStr.Add("select Dcrednumb,dcasenum,totchk=(DDisbPrinAmt + DDisbIntAmt) INTO #currdisbsumtest");
			sqlStr.Add("from currdisburse WHERE (DDisbPrinAmt + DDisbIntAmt) < '" + QuoteLiteral(fsUnderDollartoTrustee) + "' and (DDisbPrinAmt + DDisbIntAmt) <> 0.00");
			sqlStr.Add("AND Dcrednumb = 'DEBTOR'");
			// code added 7/25/05 to see what amts are under next higher level than the trustee one
			sqlStr.Add("INSERT into Currdisburse (Dcrednumb,DCaseNum,DClmNum,DDisbPrinAmt,DDisbIntAmt,dclass,");
			sqlStr.Add("DPmtSeq,DChapter,DArrears,DAccruInt,DRlsdFunds,DObjRfd,Dmodify,Dfeeamount,DcaseStatus,DAdjustCode)");
			// The reversal copies take fsPendingStatus as their case status.
			sqlStr.Add("SELECT currdisburse.Dcrednumb,currdisburse.DCaseNum,DClmNum,Prinsum= -1 * (DDisbPrinAmt),");
			sqlStr.Add("IntSum= -1 * (DDisbIntAmt),dclass,DPmtSeq,DChapter,0.00,0.00,0.00,' ',' ',0.00,'" + QuoteLiteral(fsPendingStatus) + "',' '");
			sqlStr.Add("FROM #currdisbsumtest,currdisburse where totchk < '" + QuoteLiteral(fsUnderDollartoTrustee) + "' and totchk <> 0.00");
			sqlStr.Add("and #currdisbsumtest.dcasenum = currdisburse.dcasenum ");
			sqlStr.Add("AND Currdisburse.Dcrednumb = 'DEBTOR'");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			sqlStr.Add("INSERT into Currdisburse (Dcrednumb,DCaseNum,DClmNum,DDisbPrinAmt,DDisbIntAmt,dclass,");
			sqlStr.Add("DPmtSeq,DChapter,DArrears,DAccruInt,DRlsdFunds,DObjRfd,DAdjustCode)");
			// The trustee gets the debtor's principal and interest only when the principal is
			// positive. A debtor row of -0.40 gets a +0.40 reversal but no TRS0 row.
			sqlStr.Add("SELECT '" + QuoteLiteral(fsTrusteeNum) + "',currdisburse.DCaseNum,'TRS0',Prinsum= (DDisbPrinAmt),");
			sqlStr.Add("IntSum= (DDisbIntAmt),'T','00',DChapter,0.00,0.00,0.00,'','A'");
			sqlStr.Add("FROM #currdisbsumtest,currdisburse where totchk < '" + QuoteLiteral(fsUnderDollartoTrustee) + "' and totchk <> 0.00");
			sqlStr.Add("and #currdisbsumtest.dcasenum = currdisburse.dcasenum ");
			sqlStr.Add("AND Currdisburse.Dcrednumb = 'DEBTOR'");
			sqlStr.Add("AND DDisbPrinAmt > 0.0");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			sqlStr.Add("drop table #currdisbsumtest");
			fSelectConnection.Execute(sqlStr.Text);
			sqlStr.Clear();
			//************************************07/25/05 print out the under dollar amt report here *******************
			PrintHeaderUnderDollar();
			PrintDetailUnderDollar();
		}

		// delete entries for manual apply
		sqlStr.Clear();
		// This runs in month-end and interim runs alike. The per-user TrialClaim table is named
		// from fUserID, and rows with split code '9' are removed.
		sqlStr.Add("DELETE " + fTempSchema + "[TrialClaim" + fUserID + "] where SplitCode = '9'");
		fSelectConnection.Execute(sqlStr.Text);
		sqlStr.Clear();
	}
}
