namespace MiroZo.Server.TrialDisbursement.Printing;

/// <summary>
/// One finished report PDF with its title and requested output path.
/// </summary>
public sealed record TrialDisburseReportDocument(
    string Title,
    string RequestedPath,
    byte[] Content);
