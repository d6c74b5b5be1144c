using System.Globalization;
using MES.Framework.API.Models.InspectionDashboard;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;
using InspectionValueFormatter = MES.Framework.API.Components.InspectionReport.InspectionValueFormatter;

namespace MES.Framework.API.Components.InspectionDashboard;

/// <summary>
/// The report's own numbers: every rate the dashboard prints is a count over a count, the
/// labels below are what one bucket is called, and the components share how a figure is
/// written.
/// </summary>
public static class DashboardFormat
{
    /// <summary>
    /// The ink roles, exposed as hex for the charts that draw themselves outside the
    /// QuestPDF layout.
    /// </summary>
    public const string InkPrimary = "#0B0B0B";
    public const string InkSecondary = "#52514E";
    public const string InkMuted = "#898781";
    public const string InkGrid = "#E1E0D9";
    public const string InkAxis = "#C3C2B7";

    // The two reading outcomes: no-go blue and defect orange.
    public const string NoGoColor = "#2A78D6";
    public const string DefectColor = "#EB6834";
    public const string OtherColor = "#6F6E69";

    /// <summary>
    /// Invariant culture keeps commas for thousands and a point for decimals whatever the host's
    /// culture is.
    /// </summary>
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>part/whole as a percentage, or null when the whole is empty.</summary>
    public static double? Rate(int part, int whole) =>
        whole <= 0 ? null : (double)part / whole * 100.0;

    /// <summary>
    /// 12345 prints as "12,345".
    /// </summary>
    public static string FormatCount(int value) => value.ToString("N0", Invariant);

    /// <summary>
    /// A null rate prints as "-", marking "no data" apart from a real 0.0%.
    /// </summary>
    public static string FormatPercent(double? value, int decimals = 1) =>
        value == null ? "-" : value.Value.ToString($"F{decimals}", Invariant) + "%";

    /// <summary>part/whole as a percentage; an empty whole reads as 0%.</summary>
    public static string FormatShare(int part, int whole) =>
        FormatPercent(Rate(part, whole) ?? 0);

    /// <summary>"2.4" readings per sheet — a density, not a percentage, so no % sign.</summary>
    public static string FormatRatio(int part, int whole, int decimals = 0) =>
        whole <= 0 ? "0" : ((double)part / whole).ToString($"F{decimals}", Invariant);

    /// <summary>The period's label: the shop's own shift naming when the bucket knows it.</summary>
    public static string BucketLabel(DateTime bucketStartUtc, DateTime? productionDate, string? shift, string grain, bool isEvent)
    {
        // A known production date and shift take priority over the bucket's clock time. The date
        // is printed as given, with no zone conversion.
        if (productionDate != null && !string.IsNullOrWhiteSpace(shift))
        {
            var day = productionDate.Value.ToString(isEvent ? "MMM d" : "ddd d", Invariant);
            return day + " " + shift;
        }
        // Without a shift, the label comes from the bucket start in Eastern Time, so a day bucket
        // near midnight UTC reads as the Eastern date.
        var local = InspectionValueFormatter.ToLocalTime(bucketStartUtc);
        // A null or unrecognised grain falls to the date-and-time form, the same default that
        // BucketNaming calls "by shift".
        return grain?.ToLowerInvariant() switch
        {
            "day" => local.ToString("MMM d", Invariant),
            "month" => local.ToString("MMM yy", Invariant),
            _ => local.ToString("MMM d HH:mm", Invariant),
        };
    }

    /// <summary>How the bucket is named, for the breakdown's header: the page says what it counts.</summary>
    public static string BucketNaming(string? grain) => grain?.ToLowerInvariant() switch
    {
        "day" => "by day",
        "month" => "by month",
        _ => "by shift",
    };

    /// <summary>“Worst sections” for sheets, “Worst heats” for heats.</summary>
    public static string WorstTitle(InspectionDashboardRequest filters) =>
        filters.IsEvent ? "Worst heats" : "Worst sections";
}

/// <summary>
/// The dashboard's four KPI tiles: four framed cells side by side with hairline
/// dividers.
/// </summary>
public class DashboardTilesComponent(InspectionDashboardTotals totals) : IComponent
{
    /// <summary>
    /// Null totals render as a row of zeros rather than failing.
    /// </summary>
    private readonly InspectionDashboardTotals _totals = totals ?? new InspectionDashboardTotals();

    public void Compose(IContainer container)
    {
        var tiles = BuildTiles();

        container
            .Border(1).BorderColor(DashboardFormat.InkGrid)
            .Row(row =>
            {
                for (var i = 0; i < tiles.Count; i++)
                {
                    var (label, value, meta) = tiles[i];
                    var cell = row.RelativeItem();
                    // Only cells after the first get a left border. The first cell's left edge is
                    // already drawn by the outer frame, so it is not doubled.
                    if (i > 0)
                    {
                        cell = cell.BorderLeft(1).BorderColor(DashboardFormat.InkGrid);
                    }

                    cell.PaddingVertical(5.5f).PaddingHorizontal(12)
                        .Column(column =>
                        {
                            column.Item().Text(label).FontSize(9)
                                .FontColor(DashboardFormat.InkSecondary).SemiBold();
                            column.Item().Row(line =>
                            {
                                line.AutoItem().Text(value).FontSize(18).FontColor(DashboardFormat.InkPrimary).Bold();
                                // A fixed 7-point gap separates the big value from its note.
                                line.ConstantItem(7);
                                // The note is bottom-aligned and lifted 2.5 points so it sits near
                                // the big figure's baseline.
                                line.RelativeItem().AlignBottom().PaddingBottom(2.5f)
                                    .Text(meta).FontSize(9).FontColor(DashboardFormat.InkMuted);
                            });
                        });
                }
            });
    }

    private List<(string Label, string Value, string Meta)> BuildTiles() =>
    [
        ("Sheets", DashboardFormat.FormatCount(_totals.Sheets), DashboardFormat.FormatCount(_totals.SheetsWithFinding) + " with a finding"),
        ("Readings", DashboardFormat.FormatCount(_totals.Readings), DashboardFormat.FormatRatio(_totals.Readings, _totals.Sheets, 0) + " per sheet"),
        ("With a no-go", DashboardFormat.FormatShare(_totals.ReadingsWithNoGo, _totals.Readings), DashboardFormat.FormatCount(_totals.ReadingsWithNoGo) + " readings"),
        ("With a defect", DashboardFormat.FormatShare(_totals.ReadingsWithDefect, _totals.Readings), DashboardFormat.FormatCount(_totals.ReadingsWithDefect) + " readings"),
    ];
}
