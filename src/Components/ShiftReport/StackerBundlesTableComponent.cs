/*
 * Renders the shift report's stacker production table into a QuestPDF container, with one
 * nine-cell row per StackerBundleRow showing good and scrap output as bundles × pieces pairs.
 * Compose uses a height estimate based on row count to choose between a block kept on one page and
 * a table that may break. It then writes either a placeholder message or the table, building cell
 * text with FormatLength and FormatBundlesPcs.
 */
using QuestPDF;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using MES.Framework.API.Models.ShiftReport;

namespace MES.Framework.API.Components.ShiftReport;

public class StackerBundlesTableComponent : IComponent
{
    private readonly List<StackerBundleRow> _bundles;

    public StackerBundlesTableComponent(List<StackerBundleRow> bundles)
    {
        // A null list becomes empty, so Compose can count and enumerate it safely and shows the
        // placeholder.
        _bundles = bundles ?? new List<StackerBundleRow>();
    }

    private static string FormatLength(int totalInches)
    {
        // The sign is dropped before splitting into feet and inches, so 150 and -150 both render
        // as 12' 6".
        var abs = Math.Abs(totalInches);
        return $"{abs / 12}' {abs % 12}\"";
    }

    private static string FormatBundlesPcs(int? bundles, int? pcs)
    {
        // Returns "-" only when both counts are null or zero. Otherwise a null prints as 0, so (3,
        // null) gives "3 × 0".
        if ((bundles ?? 0) == 0 && (pcs ?? 0) == 0) return "-";
        return $"{bundles ?? 0} × {pcs ?? 0}";
    }

    public void Compose(IContainer container)
    {
        // The estimate is 40 plus 18 per row. Up to 38 rows (724) stay within 740 and are kept on
        // one page by ShowEntire, while 39 rows (742) let the table split across pages.
        var estimatedHeight = 40 + (_bundles.Count * 18);
        var finalContainer = _bundles.Any() && estimatedHeight <= 740
            ? container.ShowEntire()
            : container;

        // EnsureSpace(90) starts a new page when less than 90 points remain for the block.
        finalContainer.EnsureSpace(90).Column(column =>
        {
            // The title is written here as plain text, because the empty case never builds the
            // table header that normally carries it.
            if (!_bundles.Any())
            {
                column.Item().Text("Stacker Production").FontSize(14).Bold();
                column.Item().Height(8);
                column.Item().Text("No production data for this shift").FontSize(10).Italic();
                return;
            }

            column.Item().Table(table =>
            {
                // The weights are relative and sum to 9.0, so a 1.0 column takes a ninth of the
                // width and Reason for Scrap, at 1.4, takes the widest share.
                table.ColumnsDefinition(c =>
                {
                    c.RelativeColumn(1.0f);   // Section
                    c.RelativeColumn(1.0f);   // Heat
                    c.RelativeColumn(1.0f);   // Grade
                    c.RelativeColumn(0.8f);   // Length
                    c.RelativeColumn(1.0f);   // Good (Bdl × Pcs)
                    c.RelativeColumn(0.9f);   // Total Pieces
                    c.RelativeColumn(0.9f);   // Total Weight
                    c.RelativeColumn(1.0f);   // Scrap (Bdl × Pcs)
                    c.RelativeColumn(1.4f);   // Reason for Scrap
                });

                table.Header(header =>
                {
                    // Placing the title in the header makes it repeat with the column labels on
                    // each page the table covers.
                    header.Cell().ColumnSpan(9).PaddingBottom(6).Text("Stacker Production").FontSize(14).Bold();
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Section").Bold().FontSize(8);
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Heat").Bold().FontSize(8);
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Grade").Bold().FontSize(8);
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Length").Bold().FontSize(8);
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Good (Bdl × Pcs)").Bold().FontSize(8);
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Total Pieces").Bold().FontSize(8);
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Total Weight").Bold().FontSize(8);
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Scrap (Bdl × Pcs)").Bold().FontSize(8);
                    header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Reason for Scrap").Bold().FontSize(8);
                });

                // Each bundle must add exactly nine cells in header order, because QuestPDF places
                // cells left to right and wraps to the next row.
                foreach (var bundle in _bundles)
                {
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(bundle.SectionName ?? "-").FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(bundle.HeatName ?? "-").FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(bundle.GradeName ?? "-").FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(FormatLength(bundle.LengthInches)).FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text($"{bundle.GoodBundles} × {bundle.GoodPiecesPerBundle}").FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(bundle.TotalPieces.ToString("N0")).FontSize(8);
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(ShiftReportNumberFormatter.LocaleFixed(bundle.TotalWeight, 2, "-")).FontSize(8);
                    // Scrap goes through FormatBundlesPcs, so a row with no scrap shows "-"
                    // instead of "0 × 0".
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(FormatBundlesPcs(bundle.ScrapBundles, bundle.ScrapPiecesPerBundle)).FontSize(8);
                    // This cell has no AlignCenter, so the reason text is left-aligned, unlike the
                    // other columns.
                    table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).Text(bundle.ScrapReason ?? "-").FontSize(8);
                }
            });
        });
    }
}
