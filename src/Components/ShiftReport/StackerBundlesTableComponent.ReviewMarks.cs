/*
 * Renders the shift report's stacker production table into a QuestPDF container, with one
 * nine-cell row per StackerBundleRow and a heat-coloured dot before each heat name. Compose first
 * decides whether the whole block must stay on one page, then writes either a placeholder message
 * or the table, using FormatLength and FormatScrap for cell text. Rows with suspicious or pending
 * bundles get an orange asterisk. The same counts, summed over all rows, drive an orange footnote
 * under the table.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace MES.Framework.API.Components.ShiftReport;

public class StackerBundlesTableComponent : IComponent
{
    private readonly List<StackerBundleRow> _bundles;

    public StackerBundlesTableComponent(List<StackerBundleRow> bundles)
    {
        // A null list becomes empty, so Compose can count and enumerate without null checks and
        // shows the placeholder instead.
        _bundles = bundles ?? [];
    }

    /// <summary>
    /// Abs drops the sign before splitting into feet and inches, so 150 and -150 both give 12' 6".
    /// </summary>
    private static string FormatLength(int totalInches)
    {
        var abs = Math.Abs(totalInches);
        return $"{abs / 12}' {abs % 12}\"";
    }

    private static string FormatScrap(StackerBundleRow b)
    {
        // A null or zero piece count shows "-" and leaves out the weight. Otherwise 1234 pieces
        // gives "1,234 · <weight> t", with grouping from the current culture's N0 format.
        if ((b.ScrapPieces ?? 0) == 0)
        {
            return "-";
        }

        return $"{b.ScrapPieces:N0} · {ShiftReportNumberFormatter.LocaleFixed(b.ScrapWeight, 2, "-")} t";
    }

    public void Compose(IContainer container)
    {
        // The rough height is 40 for the title and header plus 18 per row. Up to 38 rows (40 + 38
        // × 18 = 724) stay within 740, and the block is wrapped in ShowEntire so it is kept on one
        // page. With 39 rows the estimate is 742, and the table may split across pages.
        var estimated = 40f + _bundles.Count * 18f;
        var outer = _bundles.Any() && estimated <= 740f ? container.ShowEntire() : container;
        // EnsureSpace(90) moves the block to a new page when less than 90 points remain on the
        // current one.
        outer.EnsureSpace(90).Column(column =>
        {
            // With no rows the title is written as plain text here, because the table header that
            // normally carries it is never built.
            if (!_bundles.Any())
            {
                column.Item().Text("Stacker Production").FontSize(14).Bold();
                column.Item().Height(8);
                column.Item().Text("No production data for this shift").FontSize(10).Italic();
                return;
            }

            column.Item().Table(table =>
            {
                // The nine columns are matched in order by the nine header labels and the nine
                // cells each bundle adds. QuestPDF fills cells row by row, so a missing or extra
                // cell would shift every later row.
                table.ColumnsDefinition(columns =>
                {
                    columns.RelativeColumn(1f);
                    columns.RelativeColumn(1f);
                    columns.RelativeColumn(1f);
                    columns.RelativeColumn(0.8f);
                    columns.RelativeColumn(1.4f);
                    columns.RelativeColumn(0.9f);
                    columns.RelativeColumn(0.9f);
                    columns.RelativeColumn(1f);
                    columns.RelativeColumn(1.4f);
                });

                table.Header(header =>
                {
                    // The title sits inside the header and spans all nine columns, so it is
                    // repeated with the column labels on each page the table covers.
                    header.Cell().ColumnSpan(9).PaddingBottom(6).Text("Stacker Production").FontSize(14).Bold();

                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Heat").FontSize(8).Bold();
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Section").FontSize(8).Bold();
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Grade").FontSize(8).Bold();
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Length").FontSize(8).Bold();
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Good (Bdl × Pcs)").FontSize(8).Bold();
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Total Pieces").FontSize(8).Bold();
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Total Weight").FontSize(8).Bold();
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Scrap (Pcs)").FontSize(8).Bold();
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Reason for Scrap").FontSize(8).Bold();
                });

                foreach (var b in _bundles)
                {
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).Row(row =>
                    {
                        var heatId = b.HeatId;
                        // The 12×10 slot is reserved even when the heat id is null and is then
                        // left blank, keeping heat names aligned across rows.
                        row.ConstantItem(12).Height(10).Canvas((canvas, size) =>
                        {
                            if (heatId.HasValue)
                            {
                                // Uses the border colour from GanttChartComponent's colour pair
                                // for this heat, drawn as a filled circle of radius 4 centred in
                                // the slot.
                                var ring = GanttChartComponent.GetColors(heatId.Value).border;
                                using var paint = new SKPaint { Color = ring, IsAntialias = true, Style = SKPaintStyle.Fill };
                                canvas.DrawCircle(size.Width / 2, size.Height / 2, 4, paint);
                            }
                        });
                        row.ConstantItem(3);
                        // A row is flagged when its suspicious and pending counts add up to more
                        // than zero. For example, 0 + 2 adds the orange asterisk after the heat
                        // name.
                        var awaitingReview = b.HeatSuspiciousBundles + b.PendingBundles > 0;
                        row.RelativeItem().AlignMiddle().Text(text =>
                        {
                            text.Span(b.HeatName ?? "-").FontSize(8);
                            if (awaitingReview)
                            {
                                text.Span(" *").FontSize(8).Bold().FontColor("#ef6c00");
                            }
                        });
                    });

                    // The remaining eight cells follow the header order, and any missing text
                    // field shows "-".
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(b.SectionName ?? "-").FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(b.GradeName ?? "-").FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(FormatLength(b.LengthInches)).FontSize(8);
                    // Both a null and an empty breakdown show "-".
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter()
                        .Text(string.IsNullOrEmpty(b.BundlesBreakdown) ? "-" : b.BundlesBreakdown)
                        .FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(b.TotalPieces.ToString("N0")).FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(ShiftReportNumberFormatter.LocaleFixed(b.TotalWeight, 2, "-")).FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(FormatScrap(b)).FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(b.ScrapReason ?? "-").FontSize(8);
                }
            });

            // The footnote totals both counts across all rows. For example, 1 suspicious and 2
            // pending give "* 3 bundles awaiting review on Stacker Manager", and a total of
            // exactly 1 uses the singular "bundle".
            var suspiciousBundles = _bundles.Sum(b => b.HeatSuspiciousBundles);
            var pendingReview = _bundles.Sum(b => b.PendingBundles);
            if (suspiciousBundles + pendingReview > 0)
            {
                var awaiting = suspiciousBundles + pendingReview;
                column.Item().PaddingTop(4).AlignRight().Text($"* {awaiting} {(awaiting == 1 ? "bundle" : "bundles")} awaiting review on Stacker Manager")
                    .FontSize(8)
                    .Italic()
                    .FontColor("#ef6c00");
            }
        });
    }
}
