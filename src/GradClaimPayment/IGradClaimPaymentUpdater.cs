namespace MiroZo.Server.TrialDisbursement.GradClaimPayment;

/// <summary>
/// The graduated-claim payment update on the live claims, run before the trial tables are copied.
/// </summary>
public interface IGradClaimPaymentUpdater
{
    /// <summary>
    /// Runs the step with its legacy command-line argument string and returns a warning, or null.
    /// </summary>
    string? Run(string args);
}
