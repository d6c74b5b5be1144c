using MES.Framework.API.Models.InspectionReport;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace MES.Framework.API.Components.InspectionReport
{
    /// <summary>
    /// The dynamic readings grid for one inspection sheet. # / Time / Heat are fixed,
    /// then one column per planned inspection item (a named group spans its
    /// consecutive columns; an unnamed item's own label spans both header rows).
    /// Values that failed their check print bold red.
    /// </summary>
    public class InspectionReadingsTableComponent : IComponent
    {
        // Column 1 = #, 2 = Time, 3 = Heat, 4+ = template columns.
        private const uint FirstTemplateColumn = 4;

        private readonly InspectionSheetRow _sheet;
        private readonly List<InspectionTemplateColumnRow> _columns;
        private readonly List<InspectionReadingRow> _readings;
        private readonly int _firstIndex;
        private readonly bool _isContinuation;
        private readonly bool _underSectionHeader;

        // underSectionHeader: the slot just below the section name/dot line renders
        // sheet-scoped details (date/inspector/event) instead of the section and
        // rev restated.
        public InspectionReadingsTableComponent(
            InspectionSheetRow sheet,
            List<InspectionTemplateColumnRow> columns,
            List<InspectionReadingRow> readings,
            int firstIndex = 1,
            bool isContinuation = false,
            bool underSectionHeader = false)
        {
            _sheet = sheet;
            // Null lists become empty ones, so the rest of the class never checks for null. With
            // no template columns, only the fixed columns render.
            _columns = columns ?? new List<InspectionTemplateColumnRow>();
            _readings = readings ?? new List<InspectionReadingRow>();
            _firstIndex = firstIndex;
            _isContinuation = isContinuation;
            _underSectionHeader = underSectionHeader;
        }

        public void Compose(IContainer container)
        {
            container.Column(column =>
            {
                // A continuation slice repeats no caption unless it sits directly under a section
                // header. In that case it shows only the sheet-scoped details.
                if (!_isContinuation || _underSectionHeader)
                {
                    column.Item().Row(row =>
                    {
                        if (_underSectionHeader)
                        {
                            row.RelativeItem().Text(Caption()).FontSize(10).SemiBold().FontColor("#424242");
                        }
                        else
                        {
                            row.ConstantItem(12).AlignMiddle().Element(dot => InspectionDot.Section(dot, _sheet.SectionId, 7f));
                            row.RelativeItem().Text(Caption()).FontSize(11).Bold();
                        }
                    });
                    column.Item().Height(4);
                }

                // With no readings, a note is printed instead of the table, so no header-only
                // table appears.
                if (!_readings.Any())
                {
                    column.Item().Text("Nothing was read on this sheet.").FontSize(9).Italic().FontColor("#78909C");
                    return;
                }

                column.Item().Table(ComposeTable);
            });
        }

        private void ComposeTable(TableDescriptor table)
        {
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(20);
                columns.ConstantColumn(62);
                columns.ConstantColumn(39);
                // Each template item gets an equal share of the width left after the three fixed
                // columns.
                foreach (var templateColumn in _columns)
                {
                    columns.RelativeColumn();
                }
            });

            table.Header(ComposeHeader);

            // Numbering starts at firstIndex, so a continuation slice carries on the count from
            // the previous one.
            var index = _firstIndex;
            foreach (var reading in _readings)
            {
                // A reading with defects draws its cells without a bottom border. The divider is
                // drawn instead by the last defect row beneath it.
                var hasDefects = reading.Defects.Any();

                BodyCell(table, hasDefects, 3).Text(index.ToString("0")).FontSize(7.5f);
                BodyCell(table, hasDefects, 3).Text(InspectionValueFormatter.FormatTimestamp(reading.RowTimestamp, "MM/dd HH:mm")).FontSize(7.5f);
                BodyCell(table, hasDefects, 3).Text(reading.HeatName ?? "").FontSize(7.5f);

                foreach (var column in _columns)
                {
                    // An item with no stored value leaves value null, and the formatter receives
                    // null.
                    reading.ValueByColumnId.TryGetValue(column.ColumnId, out var value);
                    var formatted = InspectionValueFormatter.FormatValue(column, value);

                    var span = BodyCell(table, hasDefects, 3).Text(formatted).FontSize(7.5f);
                    // Only an explicit failed check is highlighted. A null value or a null
                    // PassFail prints normally.
                    if (value is { PassFail: false })
                    {
                        span.Bold().FontColor("#C62828");
                    }
                }

                DefectRows(table, reading.Defects);
                index++;
            }
        }

        // Two-row header when any item has a group: row 1 has group names (which
        // span their consecutive columns), row 2 their items' labels. Items with
        // no group, and the fixed columns, put their label in one cell spanning
        // both rows.
        private void ComposeHeader(TableCellDescriptor header)
        {
            var runs = GroupRuns();
            var hasGroups = runs.Any(run => run.Name != null);
            // With groups, the fixed columns and unnamed items span rows 1–2. The labels of
            // grouped items sit in row 2 under their group cell. Without groups, everything is a
            // single row 1.
            var rowSpan = (uint)(hasGroups ? 2 : 1);
            // This value is used as the row index for grouped item labels, not as a span.
            var labelRow = (uint)(hasGroups ? 2 : 1);

            HeaderCell(header, 1, 1, "#", rowSpan);
            HeaderCell(header, 1, 2, "Time", rowSpan);
            HeaderCell(header, 1, 3, "Heat", rowSpan);

            foreach (var run in runs)
            {
                // Column numbers are 1-based and the three fixed columns come first. A run
                // starting at template index 2 therefore begins at table column 6.
                var start = FirstTemplateColumn + (uint)run.Start;
                if (run.Name == null)
                {
                    for (var i = 0; i < run.Length; i++)
                    {
                        HeaderCell(header, 1, start + (uint)i, Label(run.Start + i), rowSpan);
                    }
                }
                else
                {
                    HeaderCell(header, 1, start, run.Name, 1, (uint)run.Length, isGroup: true);
                    for (var i = 0; i < run.Length; i++)
                    {
                        HeaderCell(header, labelRow, start + (uint)i, Label(run.Start + i));
                    }
                }
            }
        }

        private List<(string Name, int Start, int Length)> GroupRuns()
        {
            var runs = new List<(string Name, int Start, int Length)>();
            for (var i = 0; i < _columns.Count; i++)
            {
                // A whitespace-only group name counts as no group. Names are trimmed, so "A " and
                // "A" merge into one run.
                var group = string.IsNullOrWhiteSpace(_columns[i].GroupName) ? null : _columns[i].GroupName.Trim();
                var last = runs.Count > 0 ? runs[runs.Count - 1] : default;
                // Only adjacent items with the same non-null group merge. Unnamed items always get
                // a run of length 1 each. For example, groups A, A, none, B, A give the runs
                // (A,0,2), (none,2,1), (B,3,1), (A,4,1). The second A becomes its own header cell
                // because it is not adjacent to the first.
                if (group != null && runs.Count > 0 && last.Name == group)
                {
                    runs[runs.Count - 1] = (last.Name, last.Start, last.Length + 1);
                }
                else
                {
                    runs.Add((group, i, 1));
                }
            }
            return runs;
        }

        private string Label(int index) => _columns[index].ColumnLabel ?? "";

        // One-line caption: section · rev (left out under a section header, which
        // already shows it), then date and shift-crew, inspector and event.
        private string Caption()
        {
            // Under a section header the list starts empty. If there is no date, inspector or
            // event, the caption is an empty string.
            var details = _underSectionHeader
                ? new List<string>()
                : new List<string> { $"{_sheet.SectionName} · Rev {_sheet.Rev}" };
            if (_sheet.ProductionDate.HasValue)
            {
                var shift = _sheet.Shift + (string.IsNullOrEmpty(_sheet.Crew) ? "" : "-" + _sheet.Crew);
                // Trim drops the trailing space when Shift is empty and there is no crew.
                details.Add($"{_sheet.ProductionDate.Value:MM/dd/yy} {shift}".Trim());
            }
            if (!string.IsNullOrWhiteSpace(_sheet.InspectorName))
            {
                details.Add(_sheet.InspectorName!);
            }
            if (_sheet.EventId.HasValue)
            {
                details.Add($"Event #{_sheet.EventId}");
            }
            return string.Join(" · ", details);
        }

        // One row per defect under its reading: a blank # cell, then a chip and
        // the comment spanning the remaining columns. Only the last defect row
        // draws the bottom divider.
        private void DefectRows(QuestPDF.Fluent.TableDescriptor table, List<InspectionDefectTag> defects)
        {
            // The defect content spans Time, Heat and every template column. Together with the
            // blank # cell, that fills all 3 + n columns. With 5 template columns, it spans 7.
            var bodyColumns = (uint)(2 + _columns.Count);

            for (var i = 0; i < defects.Count; i++)
            {
                var defect = defects[i];
                var last = i == defects.Count - 1;

                // The blank # cell keeps the defect row aligned. It draws a bottom border only on
                // the last defect, so the reading and all its defects read as one block.
                BodyCell(table, !last, 3);

                // Zero top padding keeps the defect row tight under the reading it belongs to.
                BodyCell(table, !last, 0, bodyColumns)
                    .Row(row =>
                    {
                        row.AutoItem().AlignMiddle().Element(chip => InspectionDefectChip.Compose(chip, defect.Name, defect.Color));
                        row.ConstantItem(6);
                        row.RelativeItem().AlignMiddle()
                            .Text(defect.Comments ?? "No comments")
                            .FontSize(7.5f)
                            .FontColor(defect.Comments == null ? "#9E9E9E" : "#424242");
                    });
            }
        }

        private static void HeaderCell(TableCellDescriptor header, uint row, uint column, string label, uint rowSpan = 1, uint columnSpan = 1, bool isGroup = false)
        {
            IContainer cell = header.Cell().Row(row).Column(column).RowSpan(rowSpan).ColumnSpan(columnSpan)
                .Background(isGroup ? "#b0bec5" : "#eeeeee")
                .BorderRight(1)
                .BorderColor("#ffffff")
                .Padding(3);

            (isGroup ? cell.AlignCenter() : cell).Text(label).FontSize(6.75f).Bold();
        }

        // `continues` drops this cell's bottom border so a defect row visually
        // belongs to the row above it.
        private static IContainer BodyCell(TableDescriptor table, bool continues = false, float top = 3, uint columnSpan = 1)
        {
            IContainer cell = table.Cell().ColumnSpan(columnSpan);
            if (!continues)
            {
                // Without this border, the next row (usually a defect row) visually joins this
                // cell.
                cell = cell.BorderBottom(1).BorderColor("#e0e0e0");
            }
            return cell.PaddingTop(top).PaddingBottom(3).PaddingHorizontal(3);
        }
    }

    /// <summary>One sheet together with the readings shown for it.</summary>
    public sealed record InspectionSheetSlice(InspectionSheetRow Sheet, List<InspectionReadingRow> Readings);

    /// <summary>One section's group of sheets, with the section's header details.</summary>
    public class InspectionSectionGroup
    {
        public int SectionId { get; set; }
        public string SectionName { get; set; } = null!;
        public int Rev { get; set; }
        public int? UploadFileId { get; set; }
        public List<InspectionSheetRow> Sheets { get; set; } = new();
    }
}
