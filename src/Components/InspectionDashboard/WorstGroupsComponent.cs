/*
 * Draws a horizontal bar chart of the first five groups in the order given. Each bar's length is
 * failed checks over checks recorded, with the group name on the left and the percent and failed
 * count on the right. Compose takes the top rows and shows either a placeholder text or a canvas
 * sized to one row per group plus an axis strip. Draw measures the two text columns, picks a round
 * axis step through AxisStep, and then draws the gridlines, bars and texts.
 */
using MES.Framework.API.Models.InspectionDashboard;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace MES.Framework.API.Components.InspectionDashboard;

/// <summary>
/// Worst go/no-go product groups by failed-check rate (ported from WorstGroups.vue): horizontal blue bars (#2A78D6,
/// CHART_BAR) with a square left edge over percentage gridlines. The first TopGroups of the pre-ranked groups are shown.
/// </summary>
public class WorstGroupsComponent : IComponent
{
    /// <summary>
    /// Only this many groups are drawn, taken in list order; nothing here sorts them.
    /// </summary>
    public const int TopGroups = 5;

    private const string BarColor = "#2A78D6";
    private const float RowHeight = 22;
    private const float BarHeight = 11;
    private const float AxisHeight = 18;
    private const float LabelGap = 6;
    private const float NameSize = 8.5f;
    private const float ValueSize = 8.5f;
    private const float AxisSize = 7.5f;
    /// <summary>
    /// Caps the name column so long names cannot squeeze the bars; a longer name starts at the
    /// canvas left edge and runs into the bar area.
    /// </summary>
    private const float MaxGutter = 90;

    private readonly List<InspectionDashboardGroupRow> _groups;

    public WorstGroupsComponent(List<InspectionDashboardGroupRow> groups)
    {
        // Null becomes an empty list, which leads to the placeholder text in Compose.
        _groups = groups ?? new List<InspectionDashboardGroupRow>();
    }

    public void Compose(IContainer container)
    {
        var ranked = _groups.Take(TopGroups).ToList();
        if (ranked.Count == 0)
        {
            container.PaddingVertical(20).AlignCenter().Text("No go/no-go checks were recorded.").FontSize(9).FontColor("#898781");
            return;
        }

        // Height grows with the group count; three groups give 3 * 22 + 18 = 84 points.
        container.Height(ranked.Count * RowHeight + AxisHeight).Canvas((canvas, size) => Draw(canvas, size.Width, size.Height, ranked));
    }

    private static void Draw(SKCanvas canvas, float width, float height, List<InspectionDashboardGroupRow> ranked)
    {
        // A null rate is drawn as 0, so every row still gets a bar and a label.
        var rates = ranked.Select(group => DashboardFormat.Rate(group.FailedChecks, group.ChecksRecorded) ?? 0).ToList();
        var detailTexts = ranked.Select((group, index) => DashboardFormat.FormatPercent(rates[index], 1) + " · " + DashboardFormat.FormatCount(group.FailedChecks)).ToList();

        using var nameText = new SKPaint { Color = SKColor.Parse("#52514E"), IsAntialias = true, TextSize = NameSize, Typeface = ShiftReport.ShiftReportSkiaFonts.Bold };
        using var valueText = new SKPaint { Color = SKColor.Parse("#52514E"), IsAntialias = true, TextSize = ValueSize, Typeface = ShiftReport.ShiftReportSkiaFonts.Regular };
        using var axisText = new SKPaint { Color = SKColor.Parse("#898781"), IsAntialias = true, TextSize = AxisSize, Typeface = ShiftReport.ShiftReportSkiaFonts.Regular };
        using var grid = new SKPaint { Color = SKColor.Parse("#E1E0D9"), IsAntialias = true, StrokeWidth = 0.5f, Style = SKPaintStyle.Stroke };
        using var fill = new SKPaint { Color = SKColor.Parse(BarColor), IsAntialias = true, Style = SKPaintStyle.Fill };

        var labelColumn = Math.Min(ranked.Max(group => nameText.MeasureText(group.Name)) + LabelGap, MaxGutter);
        var detailColumn = detailTexts.Max(value => valueText.MeasureText(value)) + LabelGap;
        var plotLeft = labelColumn;
        var plotRight = width - detailColumn;
        var plotWidth = plotRight - plotLeft;
        var axisY = ranked.Count * RowHeight;
        // When the name and detail columns take the full width, there is no room for bars and
        // nothing is drawn.
        if (plotWidth <= 0)
        {
            return;
        }

        var worst = rates.Count > 0 ? rates.Max() : 0;
        var step = AxisStep(worst);
        // The axis maximum is the worst rate rounded up to a multiple of step, and at least one
        // step, so a worst of 0 cannot divide by zero. Example: worst 37.5 gives step 10 and max
        // 40, with ticks at 0, 10, 20, 30 and 40.
        var max = Math.Max(Math.Ceiling(worst / step) * step, step);

        // Vertical gridlines with percentage tick labels
        for (var value = 0d; value <= max + 0.001; value += step)
        {
            // The 0.001 tolerance in the loop condition keeps the final tick at max when repeated
            // additions of step drift slightly above it.
            var x = plotLeft + (float)(plotWidth * value / max);
            canvas.DrawLine(x, 0, x, axisY, grid);
            var label = DashboardFormat.FormatPercent(value, 0);
            canvas.DrawText(label, x - (axisText.MeasureText(label) / 2), axisY + AxisSize + LabelGap, axisText);
        }

        for (var index = 0; index < ranked.Count; index++)
        {
            var y = index * RowHeight;
            var top = y + ((RowHeight - BarHeight) / 2);
            // A zero rate still gets a 1.5-point stub so that every row shows a bar.
            var barWidth = Math.Max((float)(plotWidth * rates[index] / max), 1.5f);
            var baseline = top + (BarHeight / 2) + (NameSize / 3);
            // A square rectangle over the first 3 points covers the rounded left corners, leaving
            // only the right end rounded.
            canvas.DrawRoundRect(new SKRect(plotLeft, top, plotLeft + barWidth, top + BarHeight), 2, 2, fill);
            canvas.DrawRect(new SKRect(plotLeft, top, plotLeft + Math.Min(barWidth, 3), top + BarHeight), fill);
            var nameLabel = ranked[index].Name;
            canvas.DrawText(nameLabel, Math.Max(plotLeft - LabelGap - nameText.MeasureText(nameLabel), 0), baseline, nameText);
            // The detail text follows the bar end; the right column is sized so that even a bar at
            // full plot width leaves room for it.
            canvas.DrawText(detailTexts[index], plotLeft + barWidth + LabelGap, baseline, valueText);
        }
    }

    private static readonly double[] NiceSteps = { 1, 2, 5, 10, 20, 25, 50 };

    /// <summary>
    /// Returns the smallest step that needs at most six intervals to reach the worst rate, and
    /// falls back to 100 above 300.
    /// </summary>
    private static double AxisStep(double worst)
    {
        foreach (var step in NiceSteps)
        {
            if (worst / step <= 6)
            {
                return step;
            }
        }

        return 100;
    }
}
