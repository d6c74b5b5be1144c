/*
 * Draws the defect breakdown as a fixed-width ring beside a legend. Compose turns each defect row
 * into a slice holding its name, count and a checked colour, then sums the counts once. The ring
 * and the legend both read that one slice list and total, so each arc and its legend percentage
 * come from the same count. Slice order sets both the clockwise order of the arcs from twelve
 * o'clock and the top-to-bottom order of the legend.
 */
using MES.Framework.API.Models.InspectionDashboard;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace MES.Framework.API.Components.InspectionDashboard;

/// <summary>
/// What the surface defects found, by name and share: a ring of slices beside a
/// two-column legend.
/// </summary>
public class DefectMixComponent(List<InspectionDashboardDefectRow> defects) : IComponent
{
    private readonly List<InspectionDashboardDefectRow> _defects = defects ?? new List<InspectionDashboardDefectRow>();

    /// <summary>The ring's box and the width of its stroke, in points.</summary>
    private const float RingHeight = 121.5f;
    private const float RingWidth = 121.5f;
    private const float RingThickness = 13.8f;

    /// <summary>The gap between ring and legend, and between the legend's columns.</summary>
    private const float ColumnGap = 12;
    private const float LegendColumnGap = 16;
    private const int LegendColumns = 2;

    // A defect's slice paints the colour its own row carries, as the defect table does. The
    // grey is only a fallback for a row with no usable colour.
    private static string DefectColor(InspectionDashboardDefectRow defect)
    {
        // The colour must start with '#' and pass SKColor.TryParse, so the SKColor.Parse in
        // DrawRing and the legend's Background only ever receive a string the parser accepts;
        // anything else falls back to InkAxis.
        var color = defect.Color?.Trim();
        return string.IsNullOrEmpty(color) || !color.StartsWith("#") || !SKColor.TryParse(color, out _)
            ? DashboardFormat.InkAxis
            : color;
    }

    public void Compose(IContainer container)
    {
        var slices = _defects
            .Select(defect => new Slice
            {
                Name = defect.SurfaceDefectName,
                Value = defect.DefectCount,
                Color = DefectColor(defect),
            })
            .ToList();
        // With no rows, or only zero counts, the total is 0: the ring draws no arcs, the centre
        // reads "0", and Rate returns null, so every legend percentage prints as "-".
        var total = slices.Sum(slice => slice.Value);

        container.Row(row =>
        {
            row.ConstantItem(RingWidth).Element(element => ComposeRing(element, slices, total));
            row.ConstantItem(ColumnGap);
            row.RelativeItem().Element(element => ComposeLegend(element, slices, total));
        });
    }

    private static void ComposeRing(IContainer container, List<Slice> slices, int total)
    {
        container
            .AlignMiddle()
            .Height(RingHeight)
            .Layers(layers =>
            {
                // The canvas layer sits beneath the primary layer, so the total and the "defects"
                // caption print on top of the ring.
                layers.Layer().Canvas((canvas, size) =>
                    DrawRing(canvas, size.Width, size.Height, slices, total));

                layers.PrimaryLayer()
                    .AlignCenter()
                    .AlignMiddle()
                    .Column(column =>
                    {
                        column.Item().AlignCenter().Text(DashboardFormat.FormatCount(total))
                            .FontSize(18).Bold().FontColor(DashboardFormat.InkPrimary);
                        column.Item().AlignCenter().Text("defects").FontSize(8)
                            .FontColor(DashboardFormat.InkMuted);
                    });
            });
    }

    private static void ComposeLegend(IContainer container, List<Slice> slices, int total)
    {
        // Each column holds the ceiling of half the slices, and never fewer than one. With 5
        // slices that is 3, so the left column gets three and the right gets two.
        var perColumn = Math.Max(1, (int)Math.Ceiling(slices.Count / (double)LegendColumns));

        container.AlignMiddle().Row(row =>
        {
            for (var column = 0; column < LegendColumns; column++)
            {
                if (column > 0)
                {
                    row.ConstantItem(LegendColumnGap);
                }

                // Columns fill in list order: the first column takes the first perColumn slices,
                // and the second takes the rest.
                var columnSlices = slices.Skip(column * perColumn).Take(perColumn).ToList();
                row.RelativeItem().AlignTop().Column(columnItem =>
                {
                    foreach (var slice in columnSlices)
                    {
                        columnItem.Item().PaddingVertical(1.5f).Row(line =>
                        {
                            line.ConstantItem(9).AlignMiddle().Height(9)
                                .Background(slice.Color);
                            line.ConstantItem(6);
                            line.RelativeItem().AlignMiddle()
                                .Text(slice.Name).FontSize(9).FontColor(DashboardFormat.InkPrimary);
                            // Each percentage is rounded to whole numbers on its own, so the
                            // shares shown can add up to slightly more or less than 100%. For
                            // example, 1 of 4 reads "25% · 1".
                            line.AutoItem().AlignMiddle().PaddingLeft(4)
                                .Text($"{DashboardFormat.FormatPercent(DashboardFormat.Rate(slice.Value, total), 0)} · {DashboardFormat.FormatCount(slice.Value)}")
                                .FontSize(9).FontColor(DashboardFormat.InkSecondary);
                        });
                    }
                });
            }
        });
    }

    /// <summary>
    /// The donut, drawn as butt-capped arcs along the centre line of the ring's stroke,
    /// clockwise from twelve o'clock, each slice's sweep its share of the total.
    /// </summary>
    private static void DrawRing(SKCanvas canvas, float width, float height, List<Slice> slices, int total)
    {
        // A zero total would make every sweep a division by zero, so the ring is left empty.
        if (total <= 0)
        {
            return;
        }

        // Skia strokes along the path's centre line, so the arc sits half a stroke inside the
        // radius, and 2 points are held back as margin. In a 121.5-point box the radius is 58.75
        // and the arc 51.85, so the stroke spans 44.95 to 58.75 from the centre.
        var radius = Math.Min(width, height) / 2 - 2;
        var stroke = RingThickness;
        var arcHalf = radius - stroke / 2;
        var arcBox = new SKRect(
            width / 2 - arcHalf,
            height / 2 - arcHalf,
            width / 2 + arcHalf,
            height / 2 + arcHalf);

        // In Skia, -90 degrees points to twelve o'clock, and a positive sweep runs clockwise.
        var startAngle = -90f;
        foreach (var slice in slices)
        {
            // A slice's sweep is its share of 360 degrees; 3 of 12 gives 90. Because the start
            // angle accumulates, the slices abut and together close the circle.
            var sweep = 360f * slice.Value / total;
            using var paint = new SKPaint
            {
                Color = SKColor.Parse(slice.Color),
                IsAntialias = true,
                StrokeWidth = stroke,
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Butt,
            };
            using var path = new SKPath();
            path.AddArc(arcBox, startAngle, sweep);
            canvas.DrawPath(path, paint);
            startAngle += sweep;
        }
    }

    /// <summary>
    /// A Slice starts with an empty name and the fallback grey.
    /// </summary>
    private class Slice
    {
        public string Name { get; set; } = "";
        public int Value { get; set; }
        public string Color { get; set; } = DashboardFormat.InkAxis;
    }
}
