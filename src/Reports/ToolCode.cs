namespace MiroZo.Server.TrialDisbursement.Reports;

/// <summary>
/// Progress levels beside 0, the top-level steps, and 9, the messages.
/// </summary>
public static class ToolCode
{
    /// <summary>The level a warning from a sibling step is reported at.</summary>
    public const int Error = 1;
}
