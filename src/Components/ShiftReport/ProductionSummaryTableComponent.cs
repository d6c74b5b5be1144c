/*
 * Renders a shift report's production summary as a QuestPDF table with one body row per summary
 * row, eight fixed columns and up to four optional ones. The constructor turns null inputs into
 * empty collections. Compose counts the visible columns, decides whether to keep the block on one
 * page, then emits column definitions, header cells and body cells under the same visibility
 * checks. The formatting helpers blank out zero or negative values, except that the decimal and
 * integer helpers show them when showZeroValues is set.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;
using QuestPDF.Elements;

namespace MES.Framework.API.Components.ShiftReport;

/// <summary>
/// QuestPDF component that renders the production summary table of the shift report,
/// one row per section.
/// </summary>
public class ProductionSummaryTableComponent : IComponent
{
    private readonly List<ProductionSummaryRow> _productionSummary;
    /// <summary>
    /// Only the names "Rejects", "Cobbles", "Charged Yield Loss" and "Rolled Yield Loss" are
    /// checked, so any other entry has no effect; matching follows the set's own comparer.
    /// </summary>
    private readonly HashSet<string> _hiddenColumns;
    /// <summary>
    /// Read only by FormatDecimalValue and FormatIntValue; heats and rejects always print, while
    /// cobbles and hours stay blank at zero whatever this flag is.
    /// </summary>
    private readonly bool _showZeroValues;

    public ProductionSummaryTableComponent(
        List<ProductionSummaryRow> productionSummary,
        HashSet<string>? hiddenColumns = null,
        bool showZeroValues = false)
    {
        // Replacing null with an empty list lets Compose call Any and Count safely and show the
        // empty-state message instead of a table.
        _productionSummary = productionSummary ?? new List<ProductionSummaryRow>();
        _hiddenColumns = hiddenColumns ?? new HashSet<string>();
        _showZeroValues = showZeroValues;
    }

    private bool IsVisible(string column) => !_hiddenColumns.Contains(column);

    private string FormatDecimalValue(decimal value, int decimals)
    {
        // Negative values count as zero here: with the flag off, both 0 and -1.5 give an empty
        // cell; with it on, both are passed to the formatter.
        if (value <= 0 && !_showZeroValues)
        {
            return "";
        }
        return ShiftReportNumberFormatter.Fixed(value, decimals, false);
    }

    private string FormatIntValue(int value)
    {
        if (value <= 0 && !_showZeroValues)
        {
            return "";
        }
        return value.ToString();
    }

    /// <summary>
    /// Converts seconds to hours with two decimals, e.g. 5400 / 3600.0 = 1.5, and returns an empty
    /// string for zero or negative input; being static, it ignores _showZeroValues.
    /// </summary>
    private static string FormatHours(int clippedSecs)
    {
        if (clippedSecs <= 0)
        {
            return "";
        }
        return ShiftReportNumberFormatter.Fixed(clippedSecs / 3600.0, 2);
    }

    public void Compose(IContainer container)
    {
        // colCount must equal the number of column definitions below, because the title cell spans
        // colCount columns; the total ranges from 8 to 12.
        uint colCount = 8;
        if (IsVisible("Rejects")) colCount++;
        if (IsVisible("Cobbles")) colCount++;
        if (IsVisible("Charged Yield Loss")) colCount++;
        if (IsVisible("Rolled Yield Loss")) colCount++;

        // A rough height of 40 points plus 14 per row: 50 rows give 740 and keep ShowEntire, while
        // 51 rows give 754 and let the table split across pages.
        float estimatedHeight = 40f + (_productionSummary.Count * 14f);
        var targetContainer = _productionSummary.Any() && estimatedHeight <= 740 ? container.ShowEntire() : container;

        targetContainer.Column(column =>
        {
            // With no rows, no table is built, only the title and an italic notice.
            if (!_productionSummary.Any())
            {
                column.Item().Text("Production Summary").Bold().FontSize(14);
                column.Item().Height(8);
                column.Item().Text("No production summary for this shift").Italic().FontSize(10);
            }
            else
            {
                column.Item().Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1); // Section
                        columns.RelativeColumn(1); // Heats
                        columns.RelativeColumn(1); // Tons Chg
                        columns.RelativeColumn(1); // Blt Qty
                        columns.RelativeColumn(1); // Tons Rld
                        columns.RelativeColumn(1); // Blt Rld
                        columns.RelativeColumn(1); // TPH
                        columns.RelativeColumn(1); // Hrs
                        if (IsVisible("Rejects")) columns.RelativeColumn(1);
                        if (IsVisible("Cobbles")) columns.RelativeColumn(1);
                        if (IsVisible("Charged Yield Loss")) columns.RelativeColumn(1);
                        if (IsVisible("Rolled Yield Loss")) columns.RelativeColumn(1);
                    });

                    // The title cell spans the full width, and the column header cells that follow
                    // must keep the order and visibility conditions of the column definitions.
                    table.Header(header =>
                    {
                        header.Cell().ColumnSpan(colCount).PaddingBottom(6).Text("Production Summary").Bold().FontSize(14);
                        header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Section").Bold().FontSize(7);
                        header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Heats").Bold().FontSize(7);
                        header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Tons Chg").Bold().FontSize(7);
                        header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Blt Qty").Bold().FontSize(7);
                        header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Tons Rld").Bold().FontSize(7);
                        header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Blt Rld").Bold().FontSize(7);
                        header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("TPH").Bold().FontSize(7);
                        header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Hrs").Bold().FontSize(7);
                        if (IsVisible("Rejects")) header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Rejects").Bold().FontSize(7);
                        if (IsVisible("Cobbles")) header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Cobbles").Bold().FontSize(7);
                        if (IsVisible("Charged Yield Loss")) header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Chg YL").Bold().FontSize(7);
                        if (IsVisible("Rolled Yield Loss")) header.Cell().Background("#eeeeee").Padding(2).AlignCenter().Text("Rld YL").Bold().FontSize(7);
                    });

                    // Table cells fill left to right and wrap after colCount, so each row must add
                    // exactly one cell per defined column; a skipped or extra cell would shift
                    // every later value.
                    foreach (var row in _productionSummary)
                    {
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).Row(cellRow =>
                        {
                            // Only the border color from the shared palette is used, painted as a
                            // filled 3-point-radius dot centered in a 10 by 8 box before the
                            // section name.
                            var (bgColor, borderColor, _) = GanttChartComponent.GetColors(row.SectionId);
                            cellRow.ConstantItem(10).Height(8).Canvas((canvas, size) =>
                            {
                                using var paint = new SKPaint
                                {
                                    Color = borderColor,
                                    IsAntialias = true,
                                    Style = SKPaintStyle.Fill,
                                };
                                canvas.DrawCircle(size.Width / 2, size.Height / 2, 3f, paint);
                            });
                            cellRow.ConstantItem(2);
                            // A null section name prints as "-".
                            cellRow.RelativeItem(1).AlignMiddle().Text(row.SectionName ?? "-").FontSize(7);
                        });
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(row.HeatsCount.ToString()).FontSize(7);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(FormatDecimalValue(row.ChargedColdTons, 2)).FontSize(7);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(FormatIntValue(row.ChargedBillets)).FontSize(7);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(FormatDecimalValue(row.RolledColdTons, 2)).FontSize(7);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(FormatIntValue(row.RolledBillets)).FontSize(7);
                        // Rows with zero or negative duration show "-" for tons per hour;
                        // otherwise the value still goes through FormatDecimalValue, so a zero
                        // rate can appear blank.
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(row.Duration > 0 ? FormatDecimalValue(row.AvgTonsPerHour, 2) : "-").FontSize(7);
                        var durationStr = FormatHours(row.Duration);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(durationStr).FontSize(7);

                        // Rejects always print, zero included, while cobbles print only when
                        // greater than zero, regardless of _showZeroValues.
                        if (IsVisible("Rejects")) table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(row.RejectedBillets.ToString()).FontSize(7);
                        if (IsVisible("Cobbles")) table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(row.Cobbles > 0 ? row.Cobbles.ToString() : "").FontSize(7);
                        // Both yield-loss columns format to two decimals through PercentFixed,
                        // passing "-" as its third argument.
                        if (IsVisible("Charged Yield Loss")) table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(ShiftReportNumberFormatter.PercentFixed(row.ChargedYieldLoss, 2, "-")).FontSize(7);
                        if (IsVisible("Rolled Yield Loss")) table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(2).AlignCenter().Text(ShiftReportNumberFormatter.PercentFixed(row.RolledYieldLoss, 2, "-")).FontSize(7);
                    }
                });
            }
        });
    }
}
