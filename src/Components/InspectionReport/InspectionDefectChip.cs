/*
 * Renders a defect label as a rounded chip in a PDF: one tint is derived from the given colour,
 * two mixes of it become the fill and border, and a canvas layer paints the shape behind the text
 * layer. The canvas gets its size from the text layer.
 */
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components.InspectionReport;

/// <summary>
/// Pill-styled defect chip: a tinted fill with a matching 40%-mix border
/// and tint-coloured label text. Colours are mixed onto white via
/// <see cref="InspectionValueFormatter.OnWhite(string, double)"/>.
/// </summary>
public static class InspectionDefectChip
{
    public static void Compose(IContainer container, string label, string color)
    {
        // The tint is reused directly as the text colour. SKColor.Parse below throws if any of
        // these strings is not a parseable colour.
        var tint = InspectionValueFormatter.DefectTint(color);
        var background = InspectionValueFormatter.OnWhite(tint, 0.16);
        var border = InspectionValueFormatter.OnWhite(tint, 0.40);

        container.Layers(layers =>
        {
            layers.Layer().Canvas((canvas, size) =>
            {
                // Insetting by 0.25 (half the 0.5 stroke width) keeps the stroke, which Skia
                // centres on the edge, inside the canvas bounds.
                var rect = new SkiaSharp.SKRect(0.25f, 0.25f, size.Width - 0.25f, size.Height - 0.25f);
                using var fill   = new SkiaSharp.SKPaint { Style = SkiaSharp.SKPaintStyle.Fill,   Color = SkiaSharp.SKColor.Parse(background), IsAntialias = true };
                using var stroke = new SkiaSharp.SKPaint { Style = SkiaSharp.SKPaintStyle.Stroke, Color = SkiaSharp.SKColor.Parse(border),     IsAntialias = true, StrokeWidth = 0.5f };
                // Fill is drawn before the stroke so the border stays on top.
                canvas.DrawRoundRect(rect, 2.5f, 2.5f, fill);
                canvas.DrawRoundRect(rect, 2.5f, 2.5f, stroke);
            });

            // The primary layer's padding and text set the chip's size.
            layers.PrimaryLayer()
                .PaddingVertical(1.5f)
                .PaddingHorizontal(3.5f)
                .Text(label)
                .FontSize(7)
                .SemiBold()
                .FontColor(tint);
        });
    }
}
