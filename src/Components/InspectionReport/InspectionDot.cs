using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components.InspectionReport;

/// <summary>
/// Tiny solid circle filled with a section's colour. Painted via a
/// SkiaSharp canvas so it stays crisp at any zoom level.
/// </summary>
public static class InspectionDot
{
    public static void Section(IContainer container, int sectionId, float diameter)
    {
        container
            .Width(diameter)
            .Height(diameter)
            .Canvas((canvas, size) =>
            {
                using var paint = new SkiaSharp.SKPaint
                {
                    Style = SkiaSharp.SKPaintStyle.Fill,
                    Color = SkiaSharp.SKColor.Parse(InspectionValueFormatter.SectionFill(sectionId)),
                    IsAntialias = true,
                };
                // The radius comes from the width alone, which is safe because width and height
                // are both set to the diameter.
                canvas.DrawCircle(size.Width / 2f, size.Height / 2f, size.Width / 2f, paint);
            });
    }
}
