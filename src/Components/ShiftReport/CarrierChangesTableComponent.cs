/*
 * Renders a shift report's carrier change section as QuestPDF content: a heading, then an optional
 * table pairing uninstalled and installed carriers per stand side by side, then an optional pass
 * changes table. The constructor turns null lists into empty ones, so Compose can test each list
 * with Any() and add nothing at all when all three are empty. Before layout, carrier rows are
 * merged into one row per stand through a dictionary. Both tables sort by stand sort order,
 * highest first. Every timestamp is treated as UTC and converted to Eastern time through one
 * shared TimeZoneInfo before it is formatted.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using MES.Framework.API.Models.ShiftReport;

namespace MES.Framework.API.Components.ShiftReport;

public class CarrierChangesTableComponent : IComponent
{
    /// <summary>
    /// Resolved once when the type is initialised and shared by all instances. Conversion follows
    /// the zone's daylight saving rules, so 14:30 UTC shows as 10:30 in summer and as 09:30 in
    /// winter.
    /// </summary>
    private static readonly TimeZoneInfo EstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
    /// <summary>
    /// Border colour shared by the header dividers and every body cell, including the cells built
    /// by BodyCell.
    /// </summary>
    private static readonly string GridColor = "#e0e0e0";

    /// <summary>
    /// These three lists are never null after construction, so every method can enumerate them
    /// without checks.
    /// </summary>
    private readonly List<CarrierChangeRow> _uninstalledCarriers;
    private readonly List<CarrierChangeRow> _installedCarriers;
    private readonly List<PassChangeRow> _passChanges;

    public CarrierChangesTableComponent(
        List<CarrierChangeRow> uninstalledCarriers,
        List<CarrierChangeRow> installedCarriers,
        List<PassChangeRow> passChanges)
    {
        _uninstalledCarriers = uninstalledCarriers ?? new List<CarrierChangeRow>();
        _installedCarriers = installedCarriers ?? new List<CarrierChangeRow>();
        _passChanges = passChanges ?? new List<PassChangeRow>();
    }

    public void Compose(IContainer container)
    {
        bool hasUninstalled = _uninstalledCarriers.Any();
        bool hasInstalled = _installedCarriers.Any();
        bool hasPassChanges = _passChanges.Any();

        // Returns without touching the container, so a shift with no changes gets no "Carrier
        // Changes" heading either.
        if (!hasUninstalled && !hasInstalled && !hasPassChanges)
            return;

        container.Column(column =>
        {
            column.Item().Text("Carrier Changes").FontSize(14).Bold();
            column.Item().Height(8);

            // The carrier table appears if either side has rows. The 10-point spacer is added only
            // after that table, so a report with only pass changes has no extra gap.
            if (hasUninstalled || hasInstalled)
            {
                ComposeCarrierChangesTable(column);
                column.Item().Height(10);
            }

            if (hasPassChanges)
            {
                ComposePassChangesTable(column);
            }
        });
    }

    private void ComposeCarrierChangesTable(ColumnDescriptor column)
    {
        // Group all carrier changes by Stand, pairing uninstalled and installed side by side.
        var groups = new Dictionary<string, CarrierRow>();

        foreach (var uninstalled in _uninstalledCarriers)
        {
            // A row is keyed by stand name, or by the sort order as text when the name is null. An
            // uninstalled and an installed carrier at the same stand therefore share one row. If
            // two uninstalled entries have the same key, only the last one is kept.
            var key = uninstalled.StandName ?? uninstalled.StandSortOrder.ToString();
            if (!groups.TryGetValue(key, out var carrierRow))
            {
                // Whichever side reaches a key first creates the row and supplies its StandName
                // and StandSortOrder.
                carrierRow = new CarrierRow { StandName = uninstalled.StandName, StandSortOrder = uninstalled.StandSortOrder };
                groups[key] = carrierRow;
            }
            carrierRow.Uninstalled = uninstalled;
        }

        foreach (var installed in _installedCarriers)
        {
            var key = installed.StandName ?? installed.StandSortOrder.ToString();
            if (!groups.TryGetValue(key, out var carrierRow))
            {
                carrierRow = new CarrierRow { StandName = installed.StandName, StandSortOrder = installed.StandSortOrder };
                groups[key] = carrierRow;
            }
            carrierRow.Installed = installed;
        }

        // Highest sort order first, so stands with sort orders 2, 7 and 5 print in the order 7, 5,
        // 2.
        var rows = groups.Values
            .OrderByDescending(r => r.StandSortOrder)
            .ToList();

        string uninstalledColor = "#ffe0b2";
        string installedColor = "#bbdefb";

        column.Item().Table(table =>
        {
            // Thirteen columns: the stand, then six per side. QuestPDF fills cells left to right,
            // so the header and each body row must add up to exactly 13 cells. Changing a column
            // means changing the headers and ComposeSideCells to match.
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(0.9f); // Stand
                columns.RelativeColumn(0.9f); // Carrier
                columns.RelativeColumn(1.5f); // Top Roll
                columns.RelativeColumn(1.5f); // Bottom Roll
                columns.RelativeColumn(0.9f); // Section
                columns.RelativeColumn(0.9f); // Uninstalled timestamp
                // This pass column is wider than the installed one because only the uninstalled
                // side prints pass tons under the pass number.
                columns.ConstantColumn(45); // Pass
                columns.RelativeColumn(0.9f); // Carrier
                columns.RelativeColumn(1.5f); // Top Roll
                columns.RelativeColumn(1.5f); // Bottom Roll
                columns.RelativeColumn(0.9f); // Section
                columns.RelativeColumn(0.9f); // Installed timestamp
                columns.ConstantColumn(25); // Pass
            });

            // Header row 1: Stand + group spans + pass headers
            table.Header(header =>
            {
                // RowSpan(2) covers the stand column in both header rows. The first row is 1 + 6 +
                // 6 cells; the second fills only the 12 side columns.
                header.Cell().RowSpan(2).Background("#eeeeee").BorderRight(1).BorderColor(GridColor).Padding(3).AlignMiddle()
                    .Text("Stand").FontSize(7).Bold();
                header.Cell().ColumnSpan(6).Background(uninstalledColor).BorderRight(1).BorderColor(GridColor).Padding(3).AlignCenter()
                    .Text("Previous (Uninstalled)").FontSize(7).Bold();
                header.Cell().ColumnSpan(6).Background(installedColor).Padding(3).AlignCenter()
                    .Text("New (Installed)").FontSize(7).Bold();

                // Header row 2: Subheaders
                header.Cell().Background(uninstalledColor).Padding(3).Text("Carrier").FontSize(7).Bold();
                header.Cell().Background(uninstalledColor).Padding(3).Text("Top Roll").FontSize(7).Bold();
                header.Cell().Background(uninstalledColor).Padding(3).Text("Bottom Roll").FontSize(7).Bold();
                header.Cell().Background(uninstalledColor).Padding(3).Text("Section").FontSize(7).Bold();
                header.Cell().Background(uninstalledColor).Padding(3).Text("Uninst.").FontSize(7).Bold();
                header.Cell().Background(uninstalledColor).BorderRight(1).BorderColor(GridColor).Padding(3).Text("Pass").FontSize(7).Bold();

                header.Cell().Background(installedColor).Padding(3).Text("Carrier").FontSize(7).Bold();
                header.Cell().Background(installedColor).Padding(3).Text("Top Roll").FontSize(7).Bold();
                header.Cell().Background(installedColor).Padding(3).Text("Bottom Roll").FontSize(7).Bold();
                header.Cell().Background(installedColor).Padding(3).Text("Section").FontSize(7).Bold();
                header.Cell().Background(installedColor).Padding(3).Text("Installed").FontSize(7).Bold();
                header.Cell().Background(installedColor).Padding(3).Text("Pass").FontSize(7).Bold();
            });

            foreach (var carrier in rows)
            {
                // This has to be the first cell of each row. Its right divider separates the stand
                // from the uninstalled side.
                BodyCell(table, true).Text(carrier.StandName ?? "-").FontSize(7);

                // Only the uninstalled half shows UninstalledAt and the tons lines, and it ends
                // with the divider between the two halves.
                ComposeSideCells(table, carrier.Uninstalled, showUninstalledAt: true, withRightDivider: true, showTons: true);
                ComposeSideCells(table, carrier.Installed, showUninstalledAt: false, withRightDivider: false);
            }
        });
    }

    /// <summary>
    /// Each call takes the next table cell and gives it a bottom border, an optional right border,
    /// the grid colour and 3 points of padding. The caller must add exactly one piece of content to
    /// the returned container.
    /// </summary>
    private static IContainer BodyCell(TableDescriptor table, bool withRightDivider = false)
    {
        IContainer cell = table.Cell().BorderBottom(1);
        if (withRightDivider)
            cell = cell.BorderRight(1);
        return cell.BorderColor(GridColor).Padding(3);
    }

    /// <summary>
    /// Writes exactly six cells in a fixed order: carrier, top roll, bottom roll, section,
    /// timestamp and pass. With a null carrier every cell shows "-", so a stand that only has one
    /// side still lines up with the headers.
    /// </summary>
    private void ComposeSideCells(TableDescriptor table, CarrierChangeRow? carrier, bool showUninstalledAt, bool withRightDivider, bool showTons = false)
    {
        string carrierName = carrier?.CarrierName ?? "-";
        string topRoll = carrier?.TopRollName ?? "-";
        string bottomRoll = carrier?.BottomRollName ?? "-";
        string section = carrier?.SectionName ?? "-";
        string pass = carrier?.SelectedPass?.ToString() ?? "-";
        DateTime? timestamp = null;
        if (carrier != null)
        {
            // Picks the timestamp field that matches the side: UninstalledAt for the previous
            // carrier, InstalledAt for the new one.
            timestamp = showUninstalledAt ? carrier.UninstalledAt : carrier.InstalledAt;
        }

        // The grey tons line is built only when showTons is set and CarrierTons has a value.
        // Otherwise it stays null and the cell holds only the name. The formatted number gets a "
        // t" suffix.
        string? carrierTonsStr = (showTons && carrier != null && carrier.CarrierTons.HasValue)
            ? $"{ShiftReportNumberFormatter.LocaleFixed(carrier.CarrierTons.Value, 2, "-")} t"
            : null;

        // Carrier cell — carrier name with tons below
        BodyCell(table).Column(col =>
        {
            col.Item().Text(carrierName).FontSize(7);
            if (carrierTonsStr != null)
                col.Item().Text(carrierTonsStr).FontSize(6).FontColor("#9e9e9e");
        });

        BodyCell(table).Text(topRoll).FontSize(7);
        BodyCell(table).Text(bottomRoll).FontSize(7);
        BodyCell(table).Text(section).FontSize(7);
        ComposeDateTimeCell(table, timestamp);

        // Built the same way as the carrier tons, but from SelectedPassTons, and shown under the
        // pass number.
        string? passTonsStr = (showTons && carrier != null && carrier.SelectedPassTons.HasValue)
            ? $"{ShiftReportNumberFormatter.LocaleFixed(carrier.SelectedPassTons.Value, 2, "-")} t"
            : null;

        // Pass cell — pass number with tons below
        BodyCell(table, withRightDivider).Column(col =>
        {
            col.Item().Text(pass).FontSize(7);
            if (passTonsStr != null)
                col.Item().Text(passTonsStr).FontSize(6).FontColor("#9e9e9e");
        });
    }

    /// <summary>
    /// A null timestamp gives a single "-". Otherwise the local date is printed above the time in
    /// 24-hour format, so 2:05 PM shows "14:05" on the second line.
    /// </summary>
    private static void ComposeDateTimeCell(TableDescriptor table, DateTime? timestamp)
    {
        if (timestamp == null)
        {
            BodyCell(table).Text("-").FontSize(7);
            return;
        }

        var localTimestamp = ConvertToLocalTime(timestamp.Value);
        BodyCell(table)
            .Column(col =>
            {
                col.Item().Text(localTimestamp.ToString("MM/dd")).FontSize(7);
                col.Item().Text(localTimestamp.ToString("HH:mm")).FontSize(6);
            });
    }
    
    /// <summary>
    /// Gives one row per pass change, with no grouping, so several changes at the same stand each
    /// get their own row. The rows are sorted by StandSortOrder, highest first.
    /// </summary>
    private void ComposePassChangesTable(ColumnDescriptor column)
    {
        column.Item().Text("Pass Changes").FontSize(10).Bold();
        column.Item().Height(4);

        column.Item().Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(1f);      // Stand
                columns.RelativeColumn(1.3f);    // Carrier
                columns.RelativeColumn(1.3f);    // Top Roll
                columns.RelativeColumn(1.3f);    // Bottom Roll
                columns.RelativeColumn(1f);      // Section
                columns.ConstantColumn(45);      // Previous
                columns.ConstantColumn(70);      // Previous Pass Tons
                columns.ConstantColumn(45);      // Current
                columns.RelativeColumn(1f);      // Timestamp
            });

            table.Header(header =>
            {
                header.Cell().Background("#e1bee7").Padding(3).Text("Stand").FontSize(7).Bold();
                header.Cell().Background("#e1bee7").Padding(3).Text("Carrier").FontSize(7).Bold();
                header.Cell().Background("#e1bee7").Padding(3).Text("Top Roll").FontSize(7).Bold();
                header.Cell().Background("#e1bee7").Padding(3).Text("Bottom Roll").FontSize(7).Bold();
                header.Cell().Background("#e1bee7").Padding(3).Text("Section").FontSize(7).Bold();
                header.Cell().Background("#e1bee7").Padding(3).Text("Previous").FontSize(7).Bold();
                // This header and its column's body cells are right-aligned so the decimal tonnage
                // values line up.
                header.Cell().Background("#e1bee7").Padding(3).AlignRight().Text("Previous Pass Tons").FontSize(7).Bold();
                header.Cell().Background("#e1bee7").Padding(3).Text("Current").FontSize(7).Bold();
                header.Cell().Background("#e1bee7").Padding(3).Text("Timestamp").FontSize(7).Bold();
            });

            foreach (var passChange in _passChanges.OrderByDescending(pc => pc.StandSortOrder))
            {
                table.Cell().BorderBottom(1).BorderColor(GridColor).Padding(3).Text(passChange.StandName ?? "-").FontSize(7);
                table.Cell().BorderBottom(1).BorderColor(GridColor).Padding(3).Text(passChange.CarrierName ?? "-").FontSize(7);
                table.Cell().BorderBottom(1).BorderColor(GridColor).Padding(3).Text(passChange.TopRollName ?? "-").FontSize(7);
                table.Cell().BorderBottom(1).BorderColor(GridColor).Padding(3).Text(passChange.BottomRollName ?? "-").FontSize(7);
                table.Cell().BorderBottom(1).BorderColor(GridColor).Padding(3).Text(passChange.SectionName ?? "-").FontSize(7);
                table.Cell().BorderBottom(1).BorderColor(GridColor).Padding(3).Text(passChange.PreviousPass?.ToString() ?? "-").FontSize(7);
                string prevTons = passChange.PreviousPassTons.HasValue
                    ? ShiftReportNumberFormatter.LocaleFixed(passChange.PreviousPassTons.Value, 2, "-")
                    : "-";
                table.Cell().BorderBottom(1).BorderColor(GridColor).Padding(3).AlignRight().Text(prevTons).FontSize(7);
                // CurrentPass is printed without a null fallback, unlike the other columns.
                table.Cell().BorderBottom(1).BorderColor(GridColor).Padding(3).Text(passChange.CurrentPass.ToString()).FontSize(7);
                // This is a single-line "MM/dd HH:mm" string, unlike the two-line date and time
                // cell in the carrier table.
                string timestampStr = passChange.Timestamp == null
                    ? "-"
                    : ConvertToLocalTime(passChange.Timestamp.Value).ToString("MM/dd HH:mm");
                table.Cell().BorderBottom(1).BorderColor(GridColor).Padding(3).Text(timestampStr).FontSize(7);
            }
        });
    }

    /// <summary>
    /// The input must be UTC or Unspecified. ConvertTimeFromUtc throws an ArgumentException for a
    /// value whose Kind is Local.
    /// </summary>
    private static DateTime ConvertToLocalTime(DateTime utcTime)
    {
        return TimeZoneInfo.ConvertTimeFromUtc(utcTime, EstTimeZone);
    }

    /// <summary>
    /// Holds one stand's pair of changes. Either side may stay null when the stand only had an
    /// uninstall or only an install.
    /// </summary>
    private class CarrierRow
    {
        public string? StandName { get; set; }
        public int StandSortOrder { get; set; }
        public CarrierChangeRow? Uninstalled { get; set; }
        public CarrierChangeRow? Installed { get; set; }
    }
}
