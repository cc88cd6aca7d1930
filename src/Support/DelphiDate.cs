using System.Globalization;

namespace MiroZo.Server.TrialDisbursement.Support;

/// <summary>
/// Delphi TDateTime routines. A date is a double counting days since 12/30/1899, the same value
/// as <see cref="DateTime.ToOADate"/>; text dates are month/day/year.
/// </summary>
public static class DelphiDate
{
    /// <summary>
    /// Dates read back through DbValue.GetString carry a time part, so it is accepted after the
    /// date.
    /// </summary>
    private static readonly string[] DateFormats = ["M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt"];

    /// <summary>Today at midnight.</summary>
    public static double Today => DateTime.Today.ToOADate();

    public static double Now => DateTime.Now.ToOADate();

    public static string DateToStr(double d) =>
        DateTime.FromOADate(d).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

    /// <summary>Throws FormatException on text that is not a month/day/year date.</summary>
    public static double StrToDate(string s) =>
        DateTime.ParseExact(Pas.Trim(s), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None).ToOADate();

    /// <summary>
    /// Delphi format codes: "mm" is the month, "nn" the minutes, "hh" the 24-hour hour.
    /// </summary>
    public static string FormatDateTime(string fmt, double d) =>
        DateTime.FromOADate(d).ToString(fmt.Replace("mm", "MM").Replace("nn", "mm").Replace("hh", "HH"),
            CultureInfo.InvariantCulture);
}
