using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Engine;

namespace MiroZo.Server.TrialDisbursement.Printing;

/// <summary>
/// Produces the trial-disbursement report PDFs: attaches a
/// <see cref="PdfSAPrintReport"/> to the engine and renders display
/// reports through <see cref="DisplayReportPrinter"/>.
/// </summary>
public sealed class TrialDisburseReportGenerator
{
    /// <summary>
    /// Document title of the checks-to-trustee report.
    /// </summary>
    public const string ChecksToTrusteeTitle = "CheckstoTrustee";

    /// <summary>
    /// Document title of the fee-adjustment report when no adjustments exist.
    /// </summary>
    public const string NoFeeAdjustmentsTitle = "No Fee Adjustments Report";

    /// <summary>
    /// Document title of the trial-disbursement report.
    /// </summary>
    public const string TrialDisbursementTitle = "TrialDisburse";

    /// <summary>
    /// Renders one display-report session through <see cref="DisplayReportPrinter"/>.
    /// </summary>
    public byte[] GenerateDisplayReport(
        TrusteeConnection connection,
        string tempSchema,
        bool mthEnd,
        DisplayReportData data,
        IReadOnlyList<string>? errorList = null) =>
        new DisplayReportPrinter().Print(connection, tempSchema, mthEnd, data, errorList);

    /// <summary>
    /// Assigns a fresh PDF print object as the engine's SAPrint channel and
    /// returns it; the generated PDFs are collected from its Documents.
    /// </summary>
    public PdfSAPrintReport AttachTo(TrialDisburseEngine engine)
    {
        ArgumentNullException.ThrowIfNull(engine);
        var report = new PdfSAPrintReport();
        // Replaces any SAPrint channel already set on the engine. The caller reads the PDFs from
        // the returned object.
        engine.SAPrint = report;
        return report;
    }
}
