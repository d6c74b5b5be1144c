/*
 * Renders the list of inspection sheets as a titled PDF table: a bold count heading, then either
 * an italic empty-state line or a nine-column table with a header row and one row per sheet.
 * Compose builds the layout, and the static helpers each fill one cell. Every body cell goes
 * through BodyCell, so all rows share the same bottom border and padding. Cells must be added in
 * the same order as the column definitions, because the table fills them left to right.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

using MES.Framework.API.Models.InspectionReport;

namespace MES.Framework.API.Components.InspectionReport;

/// <summary>
/// The inspections the report covers: a count, then one row per inspection with its
/// section, revision, event, shift, inspector, counts and comments.
/// </summary>
public class InspectionSheetsTableComponent(List<InspectionSheetRow> sheets) : IComponent
{
    /// <summary>
    /// A null list is treated as empty, so Compose shows the "no sheets" message instead of
    /// failing.
    /// </summary>
    private readonly List<InspectionSheetRow> _sheets = sheets ?? [];

    public void Compose(IContainer container)
    {
        container.Column(column =>
        {
            // The singular form is used only for exactly one sheet; an empty list prints "0
            // sheets".
            column.Item()
                .Text(_sheets.Count == 1 ? "1 sheet" : $"{_sheets.Count} sheets")
                .FontSize(14)
                .Bold();

            column.Item().Height(8);

            if (!_sheets.Any())
            {
                column.Item()
                    .Text("No sheets matched these filters")
                    .FontSize(10)
                    .Italic();
                // Returning here ends the column lambda early, so no table or header row is drawn.
                return;
            }

            column.Item().Table(table =>
            {
                // Constant widths are taken first, and the relative columns share what remains in
                // the ratio 1.3 : 1.8 : 4.2, so comments get 4.2 of the 7.3 relative units.
                table.ColumnsDefinition(columns =>
                {
                    columns.RelativeColumn(1.3f);   // section
                    columns.ConstantColumn(38);     // rev
                    columns.ConstantColumn(48);     // event
                    columns.ConstantColumn(80);     // shift
                    columns.RelativeColumn(1.8f);   // inspector
                    columns.ConstantColumn(58);     // readings
                    columns.ConstantColumn(45);     // no-go
                    columns.ConstantColumn(48);     // defects
                    columns.RelativeColumn(4.2f);   // comments
                });

                table.Header(header =>
                {
                    HeaderCell(header, "Section");
                    HeaderCell(header, "Rev");
                    HeaderCell(header, "Event");
                    HeaderCell(header, "Shift");
                    HeaderCell(header, "Inspector");
                    HeaderCell(header, "Readings", alignRight: true);
                    HeaderCell(header, "No-Go", alignRight: true);
                    HeaderCell(header, "Defects", alignRight: true);
                    HeaderCell(header, "Comments");
                });

                // Each iteration must add exactly nine cells in column order; one extra or missing
                // cell shifts every later cell into the wrong column.
                foreach (InspectionSheetRow row in _sheets)
                {
                    SectionCell(table, row);
                    BodyCell(table).Text($"Rev {row.Rev}").FontSize(8);
                    BodyCell(table).Text(row.EventId is { } eventId ? $"#{eventId}" : "-").FontSize(8);
                    BodyCell(table).Text(ShiftLabel(row)).FontSize(8);
                    BodyCell(table).Text(row.InspectorName ?? "-").FontSize(8);
                    BodyCell(table).AlignRight().Text(ReadingsLabel(row)).FontSize(8);
                    CountCell(table, row.NoGoCount, "#C62828");
                    CountCell(table, row.DefectCount, "#E65100");
                    BodyCell(table).Text(row.Comments ?? "-").FontSize(8);
                }
            });
        });
    }

    private static void SectionCell(TableDescriptor table, InspectionSheetRow sheet)
    {
        BodyCell(table).Row(row =>
        {
            InspectionDot.Section(row.ConstantItem(10).AlignMiddle(), sheet.SectionId, 7f);
            row.RelativeItem().Text(sheet.SectionName ?? "-").FontSize(8);
        });
    }

    /// <summary>
    /// Shift "B" with crew "2" gives the date followed by "B-2", and an empty crew gives just "B".
    /// A missing date prints "-" even when a shift is set.
    /// </summary>
    private static string ShiftLabel(InspectionSheetRow sheet) =>
        sheet.ProductionDate is null
            ? "-"
            : $"{sheet.ProductionDate.Value:MM/dd/yy} {sheet.Shift + (string.IsNullOrEmpty(sheet.Crew) ? "" : "-" + sheet.Crew)}".Trim();

    /// <summary>
    /// A ReadingCount of 12 against a SheetReadingCount of 20 prints "12 of 20"; equal or larger
    /// counts print just "12".
    /// </summary>
    private static string ReadingsLabel(InspectionSheetRow sheet) =>
        sheet.ReadingCount < sheet.SheetReadingCount
            ? $"{sheet.ReadingCount} of {sheet.SheetReadingCount}"
            : $"{sheet.ReadingCount}";

    /// <summary>
    /// Zero counts are shown in grey at regular weight; positive counts take the given colour and
    /// are bold.
    /// </summary>
    private static void CountCell(TableDescriptor table, int count, string color)
    {
        var text = BodyCell(table).AlignRight().Text($"{count}").FontSize(8).FontColor(count > 0 ? color : "#9E9E9E");

        if (count > 0)
        {
            text.Bold();
        }
    }

    private static void HeaderCell(TableCellDescriptor header, string label, bool alignRight = false)
    {
        var cell = header.Cell().Background("#cfd8dc").Padding(4);
        (alignRight ? cell.AlignRight() : cell).Text(label).FontSize(8.1f).Bold();
    }

    /// <summary>
    /// Each call adds a new cell to the table and returns its container, so callers can chain
    /// alignment and text onto it.
    /// </summary>
    private static IContainer BodyCell(TableDescriptor table) =>
        table.Cell()
             .BorderBottom(1)
             .BorderColor("#e0e0e0")
             .Padding(4);
}
