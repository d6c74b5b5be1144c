/*
 * Renders a shift report's delay section as a six-column table, or as a single italic line when
 * there are no rows. The constructor stores the rows, and Compose walks them in list order. For
 * each row, Compose converts the UTC start and end times to Eastern time, turns the second count
 * into a compact week/day/hour/minute string, and shortens long delay-code paths from the left.
 * The helpers are static and share only the cached time zone.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components.ShiftReport
{
    public class DelaysTableComponent : IComponent
    {
        private readonly List<DelayRow> _delays;
        /// <summary>
        /// Resolved once, when the type initializes; if this id cannot be found on the host, the
        /// lookup throws and the component cannot be used.
        /// </summary>
        private static readonly TimeZoneInfo EstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

        public DelaysTableComponent(List<DelayRow> delays)
        {
            // A null list is treated as empty, so Compose prints the "No delays" line instead of
            // failing.
            _delays = delays ?? new List<DelayRow>();
        }

        public void Compose(IContainer container)
        {
            container.Column(column =>
            {
                // Section Title
                column.Item().Text("Delays").FontSize(14).Bold();
                column.Item().Text("Top 5 Delays sorted by duration").FontSize(8).FontColor("#9E9E9E");
                column.Item().Height(8);

                // Returning here keeps the title and subtitle but emits no table, not even its
                // header row.
                if (!_delays.Any())
                {
                    column.Item().Text("No delays for this shift").FontSize(10).Italic();
                    return;
                }

                // Table
                column.Item().Table(table =>
                {
                    // Column definitions: Start, End, Duration (fixed), Category, Code, Comments (relative)
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(55);   // Start
                        columns.ConstantColumn(55);   // End
                        columns.ConstantColumn(70);   // Duration
                        columns.RelativeColumn(2);    // Category
                        columns.RelativeColumn(3);    // Code
                        columns.RelativeColumn(5);    // Comments
                    });

                    // Header row
                    table.Header(header =>
                    {
                        header.Cell().Background("#ffe0b2").Padding(4).Text("Start").FontSize(9).Bold();
                        header.Cell().Background("#ffe0b2").Padding(4).Text("End").FontSize(9).Bold();
                        header.Cell().Background("#ffe0b2").Padding(4).Text("Duration").FontSize(9).Bold();
                        header.Cell().Background("#ffe0b2").Padding(4).Text("Category").FontSize(9).Bold();
                        header.Cell().Background("#ffe0b2").Padding(4).Text("Code").FontSize(9).Bold();
                        header.Cell().Background("#ffe0b2").Padding(4).Text("Comments").FontSize(9).Bold();
                    });

                    // Data rows
                    foreach (var delay in _delays)
                    {
                        // Start
                        var startTime = ConvertToLocalTime(delay.Start);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4)
                            .Text(startTime.ToString("HH:mm:ss")).FontSize(8);

                        // End (may be null for running delays)
                        var endTime = delay.End.HasValue ? ConvertToLocalTime(delay.End.Value) : (DateTime?)null;
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4)
                            .Text(endTime?.ToString("HH:mm:ss") ?? "").FontSize(8);

                        // Duration
                        var duration = FormatDuration(delay.Duration);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4)
                            .Text(duration).FontSize(8);

                        // Category
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4)
                            .Text(delay.DelayCategoryName ?? "-").FontSize(8);

                        // Code (truncated path if needed)
                        var code = TruncateDelayCodePath(delay.DelayCodeName, delay.DelayCodePath);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4)
                            .Text(code).FontSize(8);

                        // Comments
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4)
                            .Text(delay.Comments ?? "").FontSize(8);
                    }
                });
            });
        }

        /// <summary>
        /// Eastern time here includes daylight-saving rules, so the offset shifts with the date; a
        /// DateTime whose Kind is Local makes ConvertTimeFromUtc throw, and an Unspecified one is
        /// read as UTC.
        /// </summary>
        private static DateTime ConvertToLocalTime(DateTime utcTime)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(utcTime, EstTimeZone);
        }

        /// <summary>
        /// Seconds are dropped and zero-valued units are skipped. For example, 200000 seconds gives
        /// TotalDays of about 2.31, so weeks is 0, days is 2, hours is 7 and minutes is 33, which
        /// yields "2d 7h 33m". An input of 45 seconds yields "0m", and zero or negative input
        /// yields an empty cell.
        /// </summary>
        private static string FormatDuration(int totalSeconds)
        {
            if (totalSeconds <= 0) return "";

            var parts = new List<string>();

            var timespan = TimeSpan.FromSeconds(totalSeconds);
            // Weeks come from TotalDays and days from Days modulo 7, so 10 days shows as "1w 3d".
            var weeks = (int)(timespan.TotalDays / 7);
            var days = timespan.Days % 7;
            var hours = timespan.Hours;
            var minutes = timespan.Minutes;

            if (weeks > 0) parts.Add($"{weeks}w");
            if (days > 0) parts.Add($"{days}d");
            if (hours > 0) parts.Add($"{hours}h");
            if (minutes > 0) parts.Add($"{minutes}m");

            // If less than a minute
            if (!parts.Any()) return "0m";

            return string.Join(" ", parts);
        }

        /// <summary>
        /// The three listed code names are shown as they are, whatever their path.
        /// </summary>
        private static string TruncateDelayCodePath(string? delayCodeName, string? delayCodePath)
        {
            // Convert system code path to just the name
            if (delayCodeName == "Adjustment" || delayCodeName == "Undeclared Mill" || delayCodeName == "Undeclared Cold Shear")
                return delayCodeName;

            if (string.IsNullOrEmpty(delayCodePath))
                return delayCodeName ?? "-";

            var result = delayCodePath;

            // If path length is higher than 40, we truncate it
            if (delayCodePath.Length > 40)
            {
                var truncated = delayCodePath;
                // Leading segments are dropped one "/" at a time until the rest fits in 40
                // characters. For example, "Mill/Rolling Stand/Hydraulic System/Pump Failure" has
                // 48 characters; dropping "Mill/" leaves 43, and dropping "Rolling Stand/" leaves
                // 29. A final segment longer than 40 stays whole once no "/" is left.
                while (truncated.Length > 40 && truncated.Contains("/"))
                {
                    var indexOf = truncated.IndexOf("/");
                    truncated = truncated.Substring(indexOf + 1);
                }

                // A long path with no "/" is returned unchanged, without the prefix. The added
                // ".../" can push the shown text past 40 characters.
                if (truncated != delayCodePath)
                    result = ".../" + truncated;
            }

            return result;
        }
    }
}
