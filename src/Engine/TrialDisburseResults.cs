namespace MiroZo.Server.TrialDisbursement.Engine;

/// <summary>
/// The run's results holder; the engine reports its results through its own properties.
/// </summary>
public sealed class TrialDisburseResults
{
}
