/*
 * Renders cooling bed bundle rows as an eight-column PDF table, or a title and an empty-state line
 * when there are none. Compose first estimates the table height from the row count. It uses that
 * estimate to decide whether to keep the whole table on one page. The section title lives in the
 * table header, so it repeats with the column labels on every page the table spans.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components.ShiftReport;

/// <summary>
/// Component for rendering the Cooling Bed bundles table section of the shift report.
/// </summary>
public class M1StackerBundlesTableComponent : IComponent
{
    private readonly List<M1StackerBundleRow> _bundles;

    public M1StackerBundlesTableComponent(List<M1StackerBundleRow> bundles)
    {
        // A null list becomes empty, so the Count and Any calls below are safe.
        _bundles = bundles ?? new List<M1StackerBundleRow>();
    }

    /// <summary>
    /// Trace: 150 gives "12' 6\""; the absolute value is taken first, so -150 prints the same.
    /// </summary>
    private static string FormatLength(int totalInches)
    {
        var abs = Math.Abs(totalInches);
        return $"{abs / 12}' {abs % 12}\"";
    }

    public void Compose(IContainer container)
    {
        // Rough height of 40 points for the header plus 18 per row: 38 rows gives 724 and fits
        // under 740, while 39 rows gives 742 and does not.
        var estimatedHeight = 40 + (_bundles.Count * 18);
        // ShowEntire keeps the table in one piece on a single page; larger tables are left
        // unwrapped so they can flow across pages.
        var containerToUse = _bundles.Any() && estimatedHeight <= 740
            ? container.ShowEntire()
            : container;

        containerToUse
            .EnsureSpace(90)
            .Column(column =>
            {
                if (!_bundles.Any())
                {
                    // The title is written here because the empty case has no table header to
                    // carry it.
                    column.Item().Text("Cooling Bed Production").Bold().FontSize(14);
                    column.Item().Height(8);
                    column.Item().Text("No production data for this shift").Italic().FontSize(10);
                    return;
                }

                column.Item().Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // Eight relative widths share the available width; the last, widest one
                        // holds the free-text scrap reason.
                        columns.RelativeColumn(1.0f);
                        columns.RelativeColumn(1.0f);
                        columns.RelativeColumn(1.0f);
                        columns.RelativeColumn(0.8f);
                        columns.RelativeColumn(0.9f);
                        columns.RelativeColumn(0.9f);
                        columns.RelativeColumn(0.9f);
                        columns.RelativeColumn(1.4f);
                    });

                    table.Header(header =>
                    {
                        // Spans all eight columns so the title sits above the column labels inside
                        // the repeating header.
                        header.Cell().ColumnSpan(8).PaddingBottom(6).Text("Cooling Bed Production").Bold().FontSize(14);
                        header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Section").Bold().FontSize(8);
                        header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Heat").Bold().FontSize(8);
                        header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Grade").Bold().FontSize(8);
                        header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Length").Bold().FontSize(8);
                        header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Good Pieces").Bold().FontSize(8);
                        header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Total Weight").Bold().FontSize(8);
                        header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Scrap Pieces").Bold().FontSize(8);
                        header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Reason for Scrap").Bold().FontSize(8);
                    });

                    foreach (var row in _bundles)
                    {
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(row.SectionName ?? "-").FontSize(8);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(row.HeatName ?? "-").FontSize(8);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(row.GradeName ?? "-").FontSize(8);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(FormatLength(row.LengthInches)).FontSize(8);
                        // "N0" adds culture-specific group separators and drops decimals.
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(row.GoodPieces.ToString("N0")).FontSize(8);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(ShiftReportNumberFormatter.LocaleFixed(row.TotalWeight, 2, "-")).FontSize(8);
                        // A missing scrap count shows "-", while a recorded zero shows "0".
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(row.ScrapPieces.HasValue ? row.ScrapPieces.Value.ToString("N0") : "-").FontSize(8);
                        // The reason column is left-aligned, unlike the other centred cells, so
                        // long text reads naturally.
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).Text(row.ScrapReason ?? "-").FontSize(8);
                    }
                });
            });
    }
}
