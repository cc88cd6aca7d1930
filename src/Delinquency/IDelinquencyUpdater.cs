namespace MiroZo.Server.TrialDisbursement.Delinquency;

/// <summary>
/// The delinquency update, run when the run date is not today.
/// </summary>
public interface IDelinquencyUpdater
{
    /// <summary>
    /// Runs the step with its legacy command-line argument string and returns a warning, or null.
    /// </summary>
    string? Run(string args);
}
