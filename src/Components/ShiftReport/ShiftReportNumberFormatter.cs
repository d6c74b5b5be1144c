/*
 * Turns numbers into report text using the current culture's number formats. Fixed and Trimmed do
 * the formatting. The When, Positive, Percent, Unit and nullable overloads wrap them and return a
 * dash for values that are missing, zero when asked, or not calculable. The Percent and Unit
 * wrappers add their suffix only when the inner call did not already return that dash, so a dash
 * never gains a % sign.
 */
namespace MES.Framework.API.Components.ShiftReport;

/// <summary>
/// Fixed-decimal / trimmed / percent helpers used across shift PDF components.
/// </summary>
internal static class ShiftReportNumberFormatter
{
    public static string Fixed(decimal value, int decimals, bool dashIfZero = false)
    {
        if (dashIfZero && value == 0) return "-";
        // Zero or negative decimals both mean whole numbers. For example, 12.3 with two decimals
        // gives 12.30.
        return decimals <= 0 ? value.ToString("F0") : value.ToString($"F{decimals}");
    }

    public static string Fixed(double value, int decimals)
    {
        return decimals <= 0 ? value.ToString("F0") : value.ToString($"F{decimals}");
    }

    /// <summary>
    /// This nullable form falls back to an empty string by default, while the nullable percent and
    /// locale forms fall back to a dash.
    /// </summary>
    public static string Fixed(decimal? value, int decimals, string fallback = "")
    {
        return value.HasValue ? Fixed(value.Value, decimals) : fallback;
    }

    public static string FixedWhen(bool canCalculate, decimal value, int decimals)
    {
        return canCalculate ? Fixed(value, decimals) : "-";
    }

    public static string FixedWhen(bool canCalculate, decimal? value, int decimals)
    {
        return canCalculate && value.HasValue ? Fixed(value.Value, decimals) : "-";
    }

    /// <summary>Fixed decimals, trailing zeros omitted (e.g. 10.50 → "10.5", 12.00 → "12").
    /// forceThreeDigits false keeps this plain trimmed form.</summary>
    public static string Trimmed(decimal value, int maxDecimals = 2, bool dashIfZero = false, bool forceThreeDigits = false)
    {
        if (dashIfZero && value == 0) return "-";
        // Each # is an optional digit, so 2 allows up to two decimals, and 12.00 loses its decimal
        // point entirely.
        return maxDecimals <= 0 ? value.ToString("0") : value.ToString("0." + new string('#', maxDecimals));
    }

    public static string PositiveTrimmed(decimal value, int decimals = 2)
    {
        // Zero and negative values both print as a dash.
        return value > 0 ? Trimmed(value, decimals) : "-";
    }

    public static string PercentFixed(decimal value, int decimals, bool dashIfZero = false)
    {
        var s = Fixed(value, decimals, dashIfZero);
        return s == "-" ? s : s + "%";
    }

    public static string PercentFixed(decimal? value, int decimals, string fallback = "-")
    {
        return value.HasValue ? PercentFixed(value.Value, decimals) : fallback;
    }

    public static string PercentFixedWhen(bool canCalculate, decimal value, int decimals)
    {
        return canCalculate ? PercentFixed(value, decimals) : "-";
    }

    public static string PercentFixedWhen(bool canCalculate, decimal? value, int decimals)
    {
        return canCalculate && value.HasValue ? PercentFixed(value.Value, decimals) : "-";
    }

    public static string PercentTrimmed(decimal value, int decimals = 2, bool dashIfZero = false, bool forceThreeDigits = false)
    {
        var s = Trimmed(value, decimals, dashIfZero);
        return s == "-" ? s : s + "%";
    }

    public static string UnitTrimmed(decimal value, int decimals, string unit, bool dashIfZero = false)
    {
        var s = Trimmed(value, decimals, dashIfZero);
        return s == "-" ? s : s + unit;
    }

    public static string LocaleFixed(decimal? value, int decimals, string fallback = "-")
    {
        // Adds group separators and always shows the given number of decimals. For example, 1234.5
        // with two decimals gives 1,234.50 under a culture that uses commas for grouping.
        return value.HasValue ? value.Value.ToString("#,##0." + new string('0', decimals)) : fallback;
    }
}
