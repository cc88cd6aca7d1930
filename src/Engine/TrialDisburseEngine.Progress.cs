/*
 * Records warnings for the disbursement run and logs progress rows to the DisburseRunProgress
 * table, each tagged with run date, switches, user and current time, with every value embedded as
 * a quoted string literal through SqlQuote.
 */
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Reports;
using MiroZo.Server.TrialDisbursement.Support;
using System;

namespace MiroZo.Server.TrialDisbursement.Engine
{
    public sealed partial class TrialDisburseEngine : IDisposable
    {
        private void AddWarning(string warning)
        {
            // Null warnings are dropped before being stored or reported.
            if (warning == null)
            {
                return;
            }

            fWarnings.Add(warning);
            // Each stored warning is also reported as progress at error level.
            SetProgress(warning, ToolCode.Error);
        }

        private void WriteProgress(string sProgram, string sRunStatus)
        {
            string sDateTime = DelphiDate.FormatDateTime("mm/dd/yyyy hh:nn:ss", DelphiDate.Now);
            SqlList SqlText = new();
            SqlText.Add("INSERT DisburseRunProgress (");
            SqlText.Add("RunAsofDate,RunDateTime,Switches,UserId,CurrentDateTime,Program,RunStatus)");
            SqlText.Add("VALUES('" + SqlQuote(fOptions.RunForDate) + "','" + SqlQuote(fSToday) + "','" + SqlQuote(fOptions.Switches) + "',");
            SqlText.Add("'" + SqlQuote(fUserID) + "', ");
            SqlText.Add("'" + SqlQuote(sDateTime) + "', ");
            SqlText.Add("'" + SqlQuote(sProgram) + "', ");
            SqlText.Add("'" + SqlQuote(sRunStatus) + "' )");
            fExecConnection.Execute(SqlText.Text);
        }

        private static string SqlQuote(object value)
        {
            // Doubling single quotes keeps a value like it's valid inside the SQL literal as
            // 'it''s'.
            return Convert.ToString(value)?.Replace("'", "''");
        }
    }
}
