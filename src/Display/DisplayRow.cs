namespace MiroZo.Server.TrialDisbursement.Display;

/// <summary>
/// One formatted report line; Balance is null when no running balance is shown.
/// </summary>
public sealed record DisplayRow(
    string Claim,
    string Name,
    decimal Principal,
    decimal Interest,
    decimal Total,
    bool Held,
    string Obj,
    string Class,
    string Modify,
    string Seq,
    decimal? Balance,
    bool BalanceContinuing,
    decimal Arrears,
    decimal AccruedInt);
