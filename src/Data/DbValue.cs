/*
 * Extension readers that turn a recordset field into a typed value. A null value, a missing field
 * (when the check is asked for) or an empty string maps to an empty or zero result, and any other
 * value is converted with invariant culture. Dates come back as OLE-automation doubles.
 */
using System;
using System.Globalization;
using MiroZo.Server.TrialDisbursement.Support;

namespace MiroZo.Server.TrialDisbursement.Data;

public static class DbValue
{
    public static string GetString(this AdoRecordset rs, string fieldName, bool useTrim = true, bool checkFieldExists = false)
    {
        // The existence check runs only when requested, so without it an unknown name goes
        // straight to Value.
        if (checkFieldExists && !rs.FieldExists(fieldName)) return string.Empty;
        object? value = rs.Value(fieldName);
        if (value is null) return string.Empty;
        // Invariant culture keeps a value such as 1.5 formatted with a dot whatever the server
        // locale is.
        string s = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        return useTrim ? Pas.Trim(s) : s;
    }

    public static int GetInteger(this AdoRecordset rs, string fieldName, bool checkFieldExists = false)
    {
        if (checkFieldExists && !rs.FieldExists(fieldName)) return 0;
        object? value = rs.Value(fieldName);
        // Only a zero-length string counts as empty here, so a string of spaces reaches
        // Convert.ToInt32 and throws.
        if (value is null || IsEmptyString(value)) return 0;
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    public static decimal GetCurrency(this AdoRecordset rs, string fieldName, bool checkFieldExists = false)
    {
        if (checkFieldExists && !rs.FieldExists(fieldName)) return decimal.Zero;
        object? value = rs.Value(fieldName);
        if (value is null || IsEmptyString(value)) return decimal.Zero;
        return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
    }

    public static double GetReal(this AdoRecordset rs, string fieldName, bool checkFieldExists = false)
    {
        if (checkFieldExists && !rs.FieldExists(fieldName)) return 0.0;
        object? value = rs.Value(fieldName);
        if (value is null || IsEmptyString(value)) return 0.0;
        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Date value stored in a double, in OLE-automation date form.
    /// </summary>
    public static double GetDateTime(this AdoRecordset rs, string fieldName, bool checkFieldExists = false)
    {
        if (checkFieldExists && !rs.FieldExists(fieldName)) return 0.0;
        object? value = rs.Value(fieldName);
        // Text dates are parsed with US month-day order, whitespace-only text gives 0.0, and any
        // other non-date value is converted as a number.
        return value switch
        {
            null => 0.0,
            DateTime dt => dt.ToOADate(),
            string s when Pas.Trim(s).Length == 0 => 0.0,
            string s => DateTime.Parse(s, CultureInfo.GetCultureInfo("en-US")).ToOADate(),
            _ => Convert.ToDouble(value, CultureInfo.InvariantCulture),
        };
    }

    private static bool IsEmptyString(object value) => value is string s && s.Length == 0;
}
