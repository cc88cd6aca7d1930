namespace MiroZo.Server.TrialDisbursement.Support;

/// <summary>
/// The lines of one SQL batch, built up as a Delphi TStringList.
/// </summary>
public sealed class SqlList
{
    private readonly List<string> _lines = new();

    public void Add(string line) => _lines.Add(line);

    public void Clear() => _lines.Clear();

    /// <summary>
    /// Every line followed by a line break, so a line that ends in a name never runs into the
    /// next line's keyword.
    /// </summary>
    public string Text => string.Concat(_lines.Select(line => line + "\r\n"));
}
