using MES.Framework.API.Models.InspectionReport;

namespace MES.Framework.API.Components.InspectionReport;

/// <summary>
/// Renders a reading's value as the text the QC report prints in its body cell. It takes
/// the reading's value type into account, because that type decides how the value is
/// stored, not how it reads:
///
/// <list type="bullet">
/// <item><description>a Length is stored in total inches, so the office sees a
/// feet-and-inches reading instead of a bare number of inches</description></item>
/// <item><description>a Gauge is stored as pass or fail, so the office sees GO or NO GO</description></item>
/// <item><description>a date-time is stored as an instant and shown in Eastern Time</description></item>
/// <item><description>a Number is printed with up to four decimal places</description></item>
/// </list>
///
/// Every other value type is printed exactly as stored.
/// </summary>
public static class InspectionValueFormatter
{
    /// <summary>
    /// The zone the time on the report is shown in, whatever zone the host runs in.
    /// "Eastern Standard Time" is the Windows name of IANA "America/New_York", and it
    /// shifts to eastern daylight time in the summer.
    /// </summary>
    private static readonly TimeZoneInfo EstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

    /// <summary>
    /// A stored instant as the report's Eastern time. A zone-less value comes back
    /// Unspecified, and it is treated as UTC, whatever the host's zone is; a Local value
    /// is moved to UTC first.
    /// </summary>
    public static DateTime ToLocalTime(DateTime utcTime)
    {
        // A Local value must be shifted to UTC rather than relabelled, or its wall time would be
        // read as a UTC time. Any other kind, Unspecified included, keeps its clock reading and is
        // only marked as UTC.
        var asUtc = utcTime.Kind == DateTimeKind.Local
            ? utcTime.ToUniversalTime()
            : DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
        // The rule for this zone applies standard or daylight offset by date, so a January and a
        // July instant shift by different hours.
        return TimeZoneInfo.ConvertTimeFromUtc(asUtc, EstTimeZone);
    }

    /// <summary>
    /// A zoned time as the report's Eastern time. A time with a zone already names its
    /// instant, so the offset it carries locates that instant on the wall clock.
    /// </summary>
    public static DateTime ToLocalTime(DateTimeOffset time) =>
        TimeZoneInfo.ConvertTime(time, EstTimeZone).DateTime;

    /// <summary>
    /// A missing time prints as an empty cell. The default format carries no year and no seconds.
    /// </summary>
    public static string FormatTimestamp(DateTime? utcTime, string format = "MM/dd HH:mm")
    {
        if (utcTime == null) return "";
        return ToLocalTime(utcTime.Value).ToString(format);
    }

    /// <summary>
    /// Inches as a foot-and-inch measure: a Length of 149 is 12' 5". The value is rounded
    /// to whole inches first.
    /// </summary>
    public static string FormatLength(decimal? totalInches)
    {
        // No reading prints as an empty cell, not as 0' 0".
        if (totalInches == null) return "";

        // The magnitude, not the measure: the sign is dropped rather than split across the
        // feet and the inches ("-12' -5\"").
        var inches = Math.Abs(Math.Round(totalInches.Value, MidpointRounding.AwayFromZero));
        // Integer division of the rounded inches: 149 gives 12 feet.
        var feet = (int)(inches / 12);
        // The remainder after whole feet is always 0 to 11: 149 % 12 is 5. A value of 12.5 rounds
        // away from zero to 13, which prints as 1' 1".
        var remainingInches = (int)(inches % 12);
        return $"{feet}' {remainingInches}\"";
    }

    public static string FormatValue(InspectionTemplateColumnRow column, InspectionValueCell? value)
    {
        if (value == null) return "";

        // The value type code decides which stored field is read. A cell whose matching field is
        // null prints empty rather than falling back to another field.
        return column.ValueTypeCode switch
        {
            "L" => FormatLength(value.NumericValue),
            "N" => value.NumericValue?.ToString("0.####") ?? "",
            // A pass is GO, a fail is NO GO.
            "G" => value.PassFail == null ? "" : (value.PassFail.Value ? "GO" : "NO GO"),
            "D" => FormatTimestamp(value.DateTimeValue),
            // Every other cell is printed exactly as stored.
            _ => value.TextValue ?? "",
        };
    }

    // ---------------------------------------------------------------------------
    // Colours
    // ---------------------------------------------------------------------------

    /// <summary>
    /// The colour names a defect may carry instead of a hex value, with the hex each
    /// stands for.
    /// </summary>
    private static readonly Dictionary<string, string> NamedColors =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["red"] = "#FF0000",
            ["green"] = "#008000",
            ["blue"] = "#0000FF",
            ["black"] = "#000000",
            ["white"] = "#FFFFFF",
        };

    /// <summary>
    /// The tint a defect renders in when its colour is neither a named colour nor a hex
    /// value - a blank, or a typo.
    /// </summary>
    private const string DefaultDefectTint = "#3D556F";

    /// <summary>
    /// The colour a defect renders as. A named colour gives its hex, a hex value is
    /// normalised to six upper-case digits, and anything else renders as the default tint.
    /// </summary>
    public static string DefectTint(string? color)
    {
        // A null colour is treated like a blank one, and surrounding spaces are ignored, so " Red
        // " still matches.
        var value = (color ?? "").Trim();
        // Names are looked up without regard to case, before hex parsing, so a name is never
        // mistaken for hex digits.
        if (NamedColors.TryGetValue(value, out var hex))
        {
            return hex;
        }

        // A blank, a name outside the table, or a malformed hex value all fall through to the
        // default tint.
        if (!TryParseHex(value, out var r, out var g, out var b))
        {
            return DefaultDefectTint;
        }

        // Re-emitting through Hex gives six upper-case digits: "#abc" becomes "#AABBCC".
        return Hex(r, g, b);
    }

    /// <summary>A tint blended with white: alpha of the colour, the rest white.</summary>
    public static string OnWhite(string tint, double alpha)
    {
        // Alpha 1 keeps the channel and alpha 0 gives 255. For channel 0 at alpha 0.25, 255 -
        // 63.75 rounds to 191.
        int Blend(int channel) => (int)Math.Round(255 + (channel - 255) * alpha);
        // A tint that does not parse blends to plain white.
        if (!TryParseHex(tint, out var r, out var g, out var b)) return "#FFFFFF";
        return Hex(Blend(r), Blend(g), Blend(b));
    }

    /// <summary>
    /// The fill a report section's heading is drawn in, derived from the section's id so
    /// that every section keeps the same colour from report to report.
    /// </summary>
    public static string SectionFill(int sectionId)
    {
        // The golden angle spreads consecutive sections across the whole wheel, so nothing
        // borders its neighbour, and a saturation and lightness held in a narrow pale band
        // keep black text on every hue readable.
        var hue = ((sectionId * 0.618033988749 * 360) % 360 + 360) % 360;
        // Saturation always stays within 40 to 59 percent. Abs keeps the band for negative ids.
        var saturation = 40 + Math.Abs(sectionId * 17) % 20;
        // Lightness always stays within 70 to 84 percent. This pale range keeps black heading text
        // legible.
        var lightness = 70 + Math.Abs(sectionId * 13) % 15;
        return FromHsl(hue, saturation / 100.0, lightness / 100.0);
    }

    /// <summary>An HSL colour, as its hex string.</summary>
    private static string FromHsl(double hue, double saturation, double lightness)
    {
        int Level(double channel) => (int)Math.Round(channel * 255);
        // Amplitude shrinks towards either end of lightness, so pale colours cannot overshoot 1.
        var amplitude = saturation * Math.Min(lightness, 1 - lightness);

        double Channel(double n)
        {
            // Hue is divided into twelve 30-degree steps. Each channel reads the same wave at its
            // own offset.
            var k = (n + hue / 30) % 12;
            // The clamp keeps the wave between -1 and 1. For hue 0 and n = 0, k is 0, which clamps
            // to -1 and gives lightness plus amplitude, the full red channel.
            return lightness - amplitude * Math.Max(-1, Math.Min(Math.Min(k - 3, 9 - k), 1));
        }

        // Offsets 0, 8 and 4 pick red, green and blue, in that order.
        return Hex(Level(Channel(0)), Level(Channel(8)), Level(Channel(4)));
    }

    private static string Hex(int r, int g, int b) => $"#{r:X2}{g:X2}{b:X2}";

    private static bool TryParseHex(string value, out int r, out int g, out int b)
    {
        r = g = b = 0;
        // A leading '#' is optional, so "FF0000" and "#FF0000" parse alike.
        var hex = value.TrimStart('#');

        if (hex.Length == 3)
        {
            // Shorthand doubles each digit: "abc" becomes "aabbcc".
            hex = $"{hex[0]}{hex[0]}{hex[1]}{hex[1]}{hex[2]}{hex[2]}";
        }

        // Only exactly six hex digits are accepted. Any other length, or a non-hex character,
        // fails and leaves all channels 0.
        if (hex.Length != 6 || !int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var rgb))
        {
            return false;
        }

        // The top byte is red: 0x3D556F gives 0x3D, 0x55 and 0x6F.
        r = (rgb >> 16) & 0xFF;
        g = (rgb >> 8) & 0xFF;
        b = rgb & 0xFF;
        return true;
    }
}
