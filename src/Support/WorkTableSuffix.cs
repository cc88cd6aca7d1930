using System.Runtime.CompilerServices;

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

    /// <summary>
    /// Passes a schema prefix that may be spliced before a [bracketed] table name: blank, or a plain
    /// identifier and its dot, such as "TWTemp."; anything else throws.
    /// </summary>
    public static string SchemaPrefix(string? schema, [CallerArgumentExpression(nameof(schema))] string? paramName = null) =>
        string.IsNullOrEmpty(schema) || (schema.Length > 1 && schema[^1] == '.' && IsPlainName(schema[..^1]))
            ? schema ?? string.Empty
            : throw new ArgumentException("The work-table schema must be a plain identifier.", paramName);

    /// <summary>ASCII letters, digits and underscores only.</summary>
    internal static bool IsPlainName(string name) => name.All(c => char.IsAsciiLetterOrDigit(c) || c == '_');
}
