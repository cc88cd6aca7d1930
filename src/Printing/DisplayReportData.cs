namespace MiroZo.Server.TrialDisbursement.Printing;

/// <summary>
/// Case header values and starting totals for the trial disbursement report.
/// </summary>
public sealed record DisplayReportData(
    string Chapter,
    string UserId,
    string ConfirmCode,
    string PendingStatus,
    string CaseNo,
    string DebtorName,
    decimal InitialOnHand,
    decimal TotObjHeldIn,
    decimal TotBaseAmt,
    decimal PreTotDisb,
    decimal AmtHoldInCase,
    double ConfirmedDate,
    decimal TrialAmount,
    string RunForDateText,
    bool ClosingStatusY,
    decimal BeginFunds,
    string VersionText);
