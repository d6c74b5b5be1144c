/*
 * Renders a fixed-height line chart of two per-bucket percentages, readings with a defect and
 * readings with a no-go over total readings, with a centered two-entry legend beneath. Compose
 * lays out the canvas and the legend. The canvas callback runs Draw, which sizes the plot area
 * from the margin constants, draws the 0–100% grid, and then draws the bucket labels and both
 * series. Every x-position comes from PointX, so a bucket's label and its points share one column.
 * The no-go series is drawn second, so it paints over the defect series where they overlap.
 */
using MES.Framework.API.Models.InspectionDashboard;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace MES.Framework.API.Components.InspectionDashboard;

/// <summary>
/// Two-series finding-rate chart (ported from FindingRateChart.vue, PDF canvas 125 pt): plots at least-one-defect (orange) and
/// at least-one-no-go (blue) percentages per bucket on a 0-100% grid.
/// </summary>
public class FindingRateChartComponent : IComponent
{
    private const float CanvasHeight = 125;
    /// <summary>
    /// Gaps in points between the canvas edge and the plot area; the left gap holds the
    /// right-aligned percent labels and the bottom gap holds the bucket labels.
    /// </summary>
    private const float PlotLeft = 30, PlotRight = 8, PlotTop = 8, PlotBottom = 20;
    private const float SymbolRadius = 3;
    private const float LabelSize = 8;

    private readonly List<InspectionDashboardBucketRow> _buckets;
    private readonly string _grain;
    private readonly bool _isEvent;

    public FindingRateChartComponent(List<InspectionDashboardBucketRow> buckets, string grain, bool isEvent)
    {
        // A null list is treated as empty, so Draw still renders the bare grid instead of failing
        // on Count.
        _buckets = buckets ?? new List<InspectionDashboardBucketRow>();
        _grain = grain;
        _isEvent = isEvent;
    }

    public void Compose(IContainer container)
    {
        container.Column(column =>
        {
            // Canvas supplies the width available at layout time, so the plot width follows the
            // page while the height stays at CanvasHeight.
            column.Item().Height(CanvasHeight).Canvas((canvas, size) => Draw(canvas, size.Width, size.Height));

            column.Item().PaddingTop(4).Row(row =>
            {
                // Flexible items on both sides split the leftover width equally, which centers the
                // legend entries.
                row.RelativeItem();
                LegendEntry(row, "#EB6834", "At least one defect");  // CHART_DEFECT
                row.ConstantItem(14);
                LegendEntry(row, "#2A78D6", "At least one no-go");   // CHART_NO_GO
                row.RelativeItem();
            });
        });
    }

    private static void LegendEntry(RowDescriptor row, string color, string label)
    {
        // A 14 by 3 point bar in the series color stands in for a line sample.
        row.AutoItem().AlignMiddle().Width(14).Height(3).Background(color);
        row.ConstantItem(4);
        row.AutoItem().AlignMiddle().Text(label).FontSize(LabelSize).FontColor("#52514E");
    }

    private void Draw(SKCanvas canvas, float width, float height)
    {
        var plotWidth = width - PlotLeft - PlotRight;
        var plotHeight = height - PlotTop - PlotBottom;
        // A canvas narrower than 38 points or shorter than 28 points leaves no plot area, so
        // nothing is drawn.
        if (plotWidth <= 0 || plotHeight <= 0)
        {
            return;
        }

        using var text = new SKPaint { Color = SKColor.Parse("#898781"), IsAntialias = true, TextSize = LabelSize, Typeface = ShiftReport.ShiftReportSkiaFonts.Regular };
        DrawGrid(canvas, text, plotWidth, plotHeight);
        // The grid is drawn even without buckets, so an empty period still shows axes. Labels and
        // series need at least one bucket, because DrawAxisLabels calls Max on the label list and
        // Max throws on an empty sequence.
        if (_buckets.Count == 0)
        {
            return;
        }

        DrawAxisLabels(canvas, text, plotWidth, plotHeight);
        // Rates are scaled as 0–100 percentages; a null rate leaves a gap in that series.
        DrawSeries(canvas, plotWidth, plotHeight, "#EB6834", _buckets.Select(bucket => DashboardFormat.Rate(bucket.ReadingsWithDefect, bucket.Readings)).ToList());
        DrawSeries(canvas, plotWidth, plotHeight, "#2A78D6", _buckets.Select(bucket => DashboardFormat.Rate(bucket.ReadingsWithNoGo, bucket.Readings)).ToList());
    }

    private static void DrawGrid(SKCanvas canvas, SKPaint text, float plotWidth, float plotHeight)
    {
        using var line = new SKPaint { Color = SKColor.Parse("#E1E0D9"), IsAntialias = true, StrokeWidth = 0.5f, Style = SKPaintStyle.Stroke };
        for (var percent = 0; percent <= 100; percent += 20)
        {
            // Y grows downward, so 0% sits at the plot bottom; with plotHeight 97, the 20% line
            // lands 19.4 points higher, at y = 85.6.
            var y = PlotTop + plotHeight - (plotHeight * percent / 100f);
            canvas.DrawLine(PlotLeft, y, PlotLeft + plotWidth, y, line);
            var label = percent + "%";
            // Labels end 4 points left of the plot, and a third of the font size is added to the
            // baseline so the text centers vertically on its gridline.
            canvas.DrawText(label, PlotLeft - 4 - text.MeasureText(label), y + (LabelSize / 3), text);
        }
    }

    private void DrawAxisLabels(SKCanvas canvas, SKPaint text, float plotWidth, float plotHeight)
    {
        var labels = _buckets
            .Select(bucket => DashboardFormat.BucketLabel(bucket.BucketStartUtc, bucket.ProductionDate, bucket.Shift, _grain, _isEvent))
            .ToList();
        // Each label gets a slot as wide as the widest label plus 10 points; capacity is how many
        // slots fit, and step thins the labels to that many. Example: 30 labels at most 40 points
        // wide on a 300-point plot give slotWidth 50, capacity 6 and step 5, so indexes 0, 5 and
        // so on up to 25 are labelled.
        var slotWidth = labels.Max(label => text.MeasureText(label)) + 10;
        var capacity = Math.Max(1, (int)Math.Floor(plotWidth / slotWidth));
        var step = Math.Max(1, (int)Math.Ceiling(labels.Count / (double)capacity));
        // The baseline sits 13 points below the plot bottom, inside the 20-point bottom margin.
        var baseline = PlotTop + plotHeight + 8 + 5;

        for (var index = 0; index < labels.Count; index += step)
        {
            var center = PointX(index, plotWidth);
            var label = labels[index];
            var labelWidth = text.MeasureText(label);
            // The label is centered under its point, then clamped to stay within the plot; when a
            // label is wider than the plot, the right clamp wins.
            var x = Math.Min(Math.Max(center - labelWidth / 2, PlotLeft), PlotLeft + plotWidth - labelWidth);
            canvas.DrawText(label, x, baseline, text);
        }
    }

    private void DrawSeries(SKCanvas canvas, float plotWidth, float plotHeight, string color, List<double?> rates)
    {
        var seriesColor = SKColor.Parse(color);
        var points = new List<SKPoint?>();
        for (var index = 0; index < rates.Count; index++)
        {
            var rate = rates[index];
            // One slot is kept per bucket, null where the rate is null, so indexes stay aligned
            // with PointX and with neighbours in the solid-line pass.
            points.Add(rate == null ? null : new SKPoint(PointX(index, plotWidth), PlotTop + plotHeight - (plotHeight * (float)(rate.Value / 100.0))));
        }

        var plotted = points.Where(point => point != null).Select(point => point!.Value).ToList();
        if (plotted.Count == 0)
        {
            return;
        }

        // A faint dashed path joins all non-null points in order and bridges the gaps the solid
        // line leaves; a single point needs no path.
        if (plotted.Count > 1)
        {
            using var guide = new SKPaint { Color = seriesColor.WithAlpha(115), IsAntialias = true, StrokeWidth = 1f, Style = SKPaintStyle.Stroke, PathEffect = SKPathEffect.CreateDash(new[] { 3f, 3f }, 0) };
            using var path = new SKPath();
            path.MoveTo(plotted[0]);
            for (var index = 1; index < plotted.Count; index++)
            {
                path.LineTo(plotted[index]);
            }

            canvas.DrawPath(path, guide);
        }

        using var line = new SKPaint { Color = seriesColor, IsAntialias = true, StrokeWidth = 1.6f, Style = SKPaintStyle.Stroke };
        // Solid segments join only adjacent buckets that both have a rate, so a null breaks the
        // line and the dashed guide shows through.
        for (var index = 1; index < points.Count; index++)
        {
            if (points[index - 1] is { } previous && points[index] is { } current)
            {
                canvas.DrawLine(previous, current, line);
            }
        }

        using var markerFill = new SKPaint { Color = seriesColor, IsAntialias = true, Style = SKPaintStyle.Fill };
        using var ring = new SKPaint { Color = SKColors.White, IsAntialias = true, StrokeWidth = 1.2f, Style = SKPaintStyle.Stroke };
        foreach (var point in plotted)
        {
            // A filled dot gets a white outline on the same radius, so markers stand out over the
            // lines drawn earlier.
            canvas.DrawCircle(point, SymbolRadius, markerFill);
            canvas.DrawCircle(point, SymbolRadius, ring);
        }
    }

    /// <summary>
    /// Buckets spread evenly from PlotLeft to PlotLeft + plotWidth, and a single bucket is
    /// centered; for example, 5 buckets on a 200-point plot sit 50 points apart.
    /// </summary>
    private float PointX(int index, float plotWidth) => _buckets.Count <= 1
        ? PlotLeft + (plotWidth / 2)
        : PlotLeft + (plotWidth * index / (_buckets.Count - 1));
}
