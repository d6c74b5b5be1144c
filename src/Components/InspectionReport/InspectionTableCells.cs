/*
 * Draws two small inline marks for inspection table cells: a rounded chip holding a defect label
 * and a filled circle coloured by section id. Colours come from InspectionValueFormatter as
 * strings, are parsed by SkiaSharp and painted on QuestPDF canvases.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace MES.Framework.API.Components.InspectionReport;

public static class InspectionDefectChip
{
    public static void Compose(IContainer container, string label, string color)
    {
        // Fill and outline are both derived from the same tint through OnWhite, with 0.16 for the
        // fill and 0.40 for the border, so all three colours follow the one tint passed in.
        var tint = InspectionValueFormatter.DefectTint(color);
        var background = InspectionValueFormatter.OnWhite(tint, 0.16);
        var border = InspectionValueFormatter.OnWhite(tint, 0.40);

        container.Layers(layers =>
        {
            layers.Layer().Canvas((canvas, size) =>
            {
                // The rectangle is inset by half the 0.5 stroke width so the outline is drawn
                // inside the canvas bounds rather than clipped at its edges.
                var rect = new SKRect(0.25f, 0.25f, size.Width - 0.25f, size.Height - 0.25f);
                using var fill = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColor.Parse(background), IsAntialias = true };
                using var stroke = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 0.5f, Color = SKColor.Parse(border), IsAntialias = true };
                canvas.DrawRoundRect(rect, 2.5f, 2.5f, fill);
                canvas.DrawRoundRect(rect, 2.5f, 2.5f, stroke);
            });
            // The primary layer sets the chip size, and the canvas layer fills whatever space the
            // padded label takes.
            layers.PrimaryLayer().PaddingVertical(1.5f).PaddingHorizontal(3.5f).Text(label).FontSize(7).SemiBold().FontColor(tint);
        });
    }
}

public static class InspectionDot
{
    public static void Section(IContainer container, int sectionId, float diameter)
    {
        container.Width(diameter).Height(diameter).Canvas((canvas, size) =>
        {
            using var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColor.Parse(InspectionValueFormatter.SectionFill(sectionId)), IsAntialias = true };
            // The radius is half the width, so the circle touches all four sides of the
            // diameter-sized square.
            canvas.DrawCircle(size.Width / 2, size.Height / 2, size.Width / 2, paint);
        });
    }
}
