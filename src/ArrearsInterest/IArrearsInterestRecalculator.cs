namespace MiroZo.Server.TrialDisbursement.ArrearsInterest;

/// <summary>
/// The arrears and interest recalculation on the live claims, run when ControlRecord.RecalcArrearsandInterest is Y.
/// </summary>
public interface IArrearsInterestRecalculator
{
    /// <summary>
    /// Runs the step with its legacy command-line argument string and returns a warning, or null.
    /// </summary>
    string? Run(string args);
}
