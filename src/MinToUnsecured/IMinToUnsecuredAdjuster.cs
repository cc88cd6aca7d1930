namespace MiroZo.Server.TrialDisbursement.MinToUnsecured;

/// <summary>
/// The minimum-to-unsecured adjustment, run when DisburseControl.AdjForMintoUnsec is Y.
/// </summary>
public interface IMinToUnsecuredAdjuster
{
    /// <summary>
    /// Runs the step with its legacy command-line argument string and returns a warning, or null.
    /// </summary>
    string? Run(string args);
}
