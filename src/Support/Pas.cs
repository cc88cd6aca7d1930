using System.Globalization;

namespace MiroZo.Server.TrialDisbursement.Support;

/// <summary>
/// The Delphi RTL string and number routines the engine was written against, under their Delphi
/// names and meanings. Text conversions use the invariant culture, because their results are put
/// into SQL.
/// </summary>
public static class Pas
{
    /// <summary>
    /// Delphi Trim treats every character up to and including the space as blank.
    /// </summary>
    private static readonly char[] Blanks = Enumerable.Range(0, 33).Select(i => (char)i).ToArray();

    /// <summary>
    /// 1-based substring. An index past the end gives "", and a count past the end stops at the end,
    /// so Copy never throws.
    /// </summary>
    public static string Copy(string s, int index, int count)
    {
        s ??= string.Empty;
        if (index < 1) index = 1;
        if (index > s.Length || count <= 0) return string.Empty;
        return s.Substring(index - 1, Math.Min(count, s.Length - index + 1));
    }

    /// <summary>Null is treated as "".</summary>
    public static string Trim(string? s) => (s ?? string.Empty).Trim(Blanks);

    public static string TrimRight(string? s) => (s ?? string.Empty).TrimEnd(Blanks);

    /// <summary>
    /// A Double assigned to Currency: fixed point with four decimals, rounded half to even. NaN and
    /// infinity throw, as the Delphi assignment raises.
    /// </summary>
    public static decimal ToCurrency(double v) => Math.Round((decimal)v, 4, MidpointRounding.ToEven);

    /// <summary>General format: no grouping and at most four decimals, e.g. "1234.5" or "0".</summary>
    public static string CurrToStr(decimal v) => Math.Round(v, 4).ToString("0.####", CultureInfo.InvariantCulture);

    /// <summary>General format with 15 significant digits.</summary>
    public static string FloatToStr(double v) => v.ToString("G15", CultureInfo.InvariantCulture);

    public static string IntToStr(int v) => v.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Math.RoundTo: digit is a power of ten, so RoundTo(x, -2) rounds to cents and RoundTo(x, 2)
    /// to hundreds; halves go to the even neighbour.
    /// </summary>
    public static double RoundTo(double v, int digit)
    {
        if (digit <= 0) return Math.Round(v, -digit, MidpointRounding.ToEven);
        double factor = Math.Pow(10, digit);
        return Math.Round(v / factor, MidpointRounding.ToEven) * factor;
    }

    /// <summary>System.Round: to the nearest whole number, halves to the even neighbour.</summary>
    public static long Round(double v) => (long)Math.Round(v, MidpointRounding.ToEven);

    /// <summary>Throws FormatException on text that is not a whole number.</summary>
    public static int StrToInt(string s) => int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);

    /// <summary>Throws FormatException on text that is not a number.</summary>
    public static decimal StrToCurr(string s) =>
        Math.Round(decimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture), 4);

    /// <summary>The i-th command-line argument, 0 being the program, or "" when there is none.</summary>
    public static string ParamStr(int i)
    {
        string[] args = Environment.GetCommandLineArgs();
        return i >= 0 && i < args.Length ? args[i] : string.Empty;
    }

    /// <summary>Format('%width.decimalsn'): thousands separators, left-padded to width.</summary>
    public static string FormatN(double v, int width, int decimals) =>
        v.ToString("N" + IntToStr(decimals), CultureInfo.InvariantCulture).PadLeft(width);
}
