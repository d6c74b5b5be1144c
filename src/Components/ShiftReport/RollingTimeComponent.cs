/*
 * Draws the "Next Roll Change" block of a shift PDF from one RollingTimeRow: time left until the
 * roll change, the section change, and the projected and scheduled roll-out times. Compose works
 * out what share of the targeted rolling time remains and passes it to GetColor, which picks the
 * colour of the large time-left figure. Durations go through FormatDuration and FormatSpan. UTC
 * timestamps go through ConvertToLocalTime into Eastern time before being printed as MM/dd HH:mm.
 * Missing values print as a dash.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components.ShiftReport
{
    public class RollingTimeComponent : IComponent
    {
        private readonly RollingTimeRow? _data;

        // Timezone for display
        private static readonly TimeZoneInfo EstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

        public RollingTimeComponent(RollingTimeRow? data)
        {
            _data = data;
        }

        public void Compose(IContainer container)
        {
            // With no row, nothing is added to the container, so the caller's slot stays empty.
            if (_data == null) return;

            var timeLeftSecs = _data.TimeLeftTillRollChangeSecs;
            // This is the share of the target still left, as a percentage: 1800 s left of a 7200 s
            // target gives 25, which GetColor turns orange. A null or non-positive target can't be
            // divided by, so any positive time left then counts as 100 and anything else as 0.
            // Negative time left gives a negative share, which is red.
            double timeLeftPct = _data.TargetedRollingTimeSecs > 0
                ? ((double)(timeLeftSecs ?? 0) / _data.TargetedRollingTimeSecs.Value) * 100.0
                : (timeLeftSecs.GetValueOrDefault() > 0 ? 100 : 0);
            string color = GetColor(timeLeftPct);

            container.Column(column =>
            {
                column.Item().Text("Next Roll Change").FontSize(14).Bold();
                column.Item().Height(8);

                // Status box with border
                column.Item().Border(1).BorderColor("#e0e0e0").Padding(10).Column(innerCol =>
                {
                    // Sections being changed from/to
                    if (!string.IsNullOrEmpty(_data.CurrentSectionName) || !string.IsNullOrEmpty(_data.NextSectionName))
                    {
                        // Shown when either section name is set. Only a null name becomes the em
                        // dash; an empty name prints as nothing.
                        innerCol.Item().Text($"{_data.CurrentSectionName ?? "—"} → {_data.NextSectionName ?? "—"}")
                            .FontSize(10).FontColor("#757575");
                        innerCol.Item().Height(8);
                    }

                    // Time left + details side by side
                    innerCol.Item().Row(row =>
                    {
                        // Time left - large display
                        row.RelativeItem(1).Column(timeCol =>
                        {
                            timeCol.Item().Text("Time Left").FontSize(9).FontColor("#757575");
                            // Show dash if no time data available
                            timeCol.Item().Text(timeLeftSecs.HasValue ? FormatSpan(timeLeftSecs.Value) : "-")
                                .FontSize(18).Bold().FontColor(color);
                        });

                        // Roll change details
                        row.RelativeItem(2).Column(detailsCol =>
                        {
                            // The time column gets one share of the row width and these details
                            // get two, so roughly a third and two thirds.
                            detailsCol.Item().Row(detailRow =>
                            {
                                detailRow.RelativeItem(1).Text("Projected Roll Out:").FontSize(8);
                                detailRow.RelativeItem(1).AlignRight().Text(_data.ExpectedRollOutTime.HasValue
                                    ? ConvertToLocalTime(_data.ExpectedRollOutTime.Value).ToString("MM/dd HH:mm")
                                    : "-").FontSize(8).Bold();
                            });
                            detailsCol.Item().Height(4);

                            detailsCol.Item().Row(detailRow =>
                            {
                                detailRow.RelativeItem(1).Text("Scheduled Roll Out:").FontSize(8);
                                detailRow.RelativeItem(1).AlignRight().Text(_data.ScheduledRollOutTime.HasValue
                                    ? ConvertToLocalTime(_data.ScheduledRollOutTime.Value).ToString("MM/dd HH:mm")
                                    : "-").FontSize(8).Bold();
                            });
                            detailsCol.Item().Height(4);

                            detailsCol.Item().Row(detailRow =>
                            {
                                detailRow.RelativeItem(1).Text("Targeted Duration:").FontSize(8);
                                // A null or zero target becomes 0, which FormatDuration prints as
                                // a dash.
                                detailRow.RelativeItem(1).AlignRight().Text(FormatDuration(_data.TargetedRollingTimeSecs ?? 0))
                                    .FontSize(8).Bold();
                            });
                            detailsCol.Item().Height(4);

                            detailsCol.Item().Row(detailRow =>
                            {
                                detailRow.RelativeItem(1).Text("Scheduled Roll Change:").FontSize(8);
                                // Hours are turned into whole seconds and any fraction of a second
                                // is truncated: 1.5 becomes 5400, which prints as 1h 30m.
                                detailRow.RelativeItem(1).AlignRight().Text(_data.ScheduledRollChangeHours.HasValue
                                    ? FormatDuration((int)(_data.ScheduledRollChangeHours.Value * 3600))
                                    : "-").FontSize(8).Bold();
                            });
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Thresholds are checked from the top down with strict greater-than. Exactly 50 is yellow,
        /// exactly 25 is orange, and 10 or below is red, including negative shares.
        /// </summary>
        private static string GetColor(double timeLeftPct)
        {
            if (timeLeftPct > 50) return "#4CAF50";   // Green
            if (timeLeftPct > 25) return "#FFC107";   // Yellow
            if (timeLeftPct > 10) return "#FF9800";   // Orange
            return "#F44336";                          // Red
        }

        /// <summary>
        /// Zero or negative durations print as a dash instead of 0m.
        /// </summary>
        private static string FormatDuration(int totalSeconds)
        {
            if (totalSeconds <= 0) return "-";
            return FormatSpan(totalSeconds);
        }

        private static string FormatSpan(int totalSeconds)
        {
            // Widening to long before Math.Abs keeps int.MinValue from overflowing. The sign is
            // dropped, so -5400 and 5400 both print as 1h 30m.
            var ts = TimeSpan.FromSeconds(Math.Abs((long)totalSeconds));
            // Whole hours come from TotalHours, so days fold into the hour count: 90000 s gives
            // 25h 0m. Leftover seconds are dropped, so 59 s prints as 0m.
            int hours = (int)ts.TotalHours;
            int minutes = ts.Minutes;

            if (hours > 0) return $"{hours}h {minutes}m";
            return $"{minutes}m";
        }

        /// <summary>
        /// The argument is read as UTC, and ConvertTimeFromUtc throws if its Kind is Local.
        /// </summary>
        private static DateTime ConvertToLocalTime(DateTime utcTime)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(utcTime, EstTimeZone);
        }
    }
}
