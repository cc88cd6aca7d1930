using System.Globalization;

namespace MiroZo.Server.TrialDisbursement.Support;

/// <summary>
/// The trustee system's shared helper functions.
/// </summary>
public static class MiscFunctions
{
    /// <summary>
    /// Cuts an amount to whole cents. The cut truncates, which is why callers add half a cent
    /// first where they want it rounded.
    /// </summary>
    public static decimal Decimal2(decimal v) => decimal.Truncate(v * 100m) / 100m;

    /// <summary>
    /// Whole months from one month/day/year date to another, negative when the second is earlier.
    /// With useStartDay "Y" the last month counts only once its day of the month is reached, so
    /// 01/15 to 03/20 gives 2 and 01/15 to 03/10 gives 1.
    /// </summary>
    public static int MthDiff(string fromDate, string toDate, string useStartDay)
    {
        DateTime from = DateTime.FromOADate(DelphiDate.StrToDate(fromDate));
        DateTime to = DateTime.FromOADate(DelphiDate.StrToDate(toDate));
        int months = (to.Year - from.Year) * 12 + to.Month - from.Month;
        if (useStartDay == "Y" && to.Day < from.Day) months--;
        return months;
    }

    /// <summary>Keeps the digits only.</summary>
    public static string NumOnly(string s) => new((s ?? string.Empty).Where(char.IsAsciiDigit).ToArray());

    /// <summary>
    /// A nine-character label, then the library version; callers store characters 10 to 34.
    /// </summary>
    public static string GetBuildInfoString() =>
        "Version: " + typeof(MiscFunctions).Assembly.GetName().Version?.ToString();

    /// <summary>The date as month/day/year text; throws on text that is not a date.</summary>
    public static string DatecvtMDY(string date) => DelphiDate.DateToStr(DelphiDate.StrToDate(date));
}
