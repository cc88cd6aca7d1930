namespace MiroZo.Server.TrialDisbursement.Display;

/// <summary>
/// The computed totals object replacing the legacy <c>AssignDetailHeaderTotals</c> sub
/// (<c>DetailPDFWriter.bas</c>) and its six out-params. <see cref="TotalDisbursed"/> is the
/// <c>TotalPrincipal + TotalInterest + PreTotDisb + TotalDisbursedTrusteeFee</c> sum.
/// </summary>
public sealed record DisplayTotals(
    decimal TotalPrincipal,
    decimal TotalInterest,
    decimal TotalHeldPrincipal,
    decimal TotalHeldInterest,
    decimal TotalDisbursed,
    decimal Undisbursed);
