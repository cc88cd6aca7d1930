namespace MiroZo.Server.TrialDisbursement.Display;

/// <summary>
/// <see cref="TrialDisbursementDetail"/> 1:1 with the legacy <c>DetailReport</c>/<c>DetailData</c> value
/// (<c>DetailPDFWriter.bas</c>), rooted at <c>DetailHeader</c> (<c>DetailReport</c>
/// <c>M_DetailHeader</c>), a <c>DetailData</c> (<c>M_DetailData</c>), and an <c>errors</c>
/// (<c>M_Errors</c>).
/// </summary>
/// <param name="Rows">M_DetailData — the accumulated DetailData rows (FillDisbursements).</param>
/// <param name="Totals">The computed <see cref="DisplayTotals"/> for the document.</param>
/// <param name="Errors">M_Errors — the disburseErrorList errors as line text.</param>
/// <param name="Chapter">The Controlrecord chapter literal.</param>
/// <param name="ClosingStatusY">
/// M_DetailHeader.ClosingStatusY: true when any row carried a non-empty <c>pendingstatus</c>.
/// </param>
public sealed record TrialDisbursementDetail(
    IReadOnlyList<DisplayRow> Rows,
    DisplayTotals Totals,
    IReadOnlyList<string> Errors,
    string Chapter,
    bool ClosingStatusY);
