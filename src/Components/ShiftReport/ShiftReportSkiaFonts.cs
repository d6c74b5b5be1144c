/*
 * Supplies the Lato regular and bold typefaces for SkiaSharp drawing. Each one is loaded from
 * Resources/Fonts under the app directory on first use. When the file is absent, the system is
 * asked for the Lato family in the matching style instead.
 */
using SkiaSharp;

namespace MES.Framework.API.Components.ShiftReport;

internal static class ShiftReportSkiaFonts
{
    public const string Family = "Lato";

    public static SKTypeface Regular => RegularLazy.Value;

    public static SKTypeface Bold => BoldLazy.Value;

    private static SKTypeface CreateTypeface(string fileName, SKFontStyle fallbackStyle)
    {
        var fontPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Fonts", fileName);
        return File.Exists(fontPath)
            ? SKTypeface.FromFile(fontPath)
            : SKTypeface.FromFamilyName(Family, fallbackStyle);
    }

    /// <summary>
    /// Lazy defers the file load until first access and shares the one typeface after that.
    /// </summary>
    private static readonly Lazy<SKTypeface> RegularLazy = new(() => CreateTypeface("Lato-Regular.ttf", SKFontStyle.Normal));
    private static readonly Lazy<SKTypeface> BoldLazy = new(() => CreateTypeface("Lato-Bold.ttf", SKFontStyle.Bold));
}
