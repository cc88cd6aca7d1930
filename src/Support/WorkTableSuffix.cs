namespace MiroZo.Server.TrialDisbursement.Support;

/// <summary>
/// Makes a user or work-table token safe to put into a [bracketed] table name and a quoted SQL
/// literal.
/// </summary>
public static class WorkTableSuffix
{
    /// <summary>Keeps the ASCII letters and digits; null gives "".</summary>
    public static string Sanitize(string? token) =>
        new((token ?? string.Empty).Where(char.IsAsciiLetterOrDigit).ToArray());
}
