/*
 * Renders a shift's production timeline as a PNG and places it, with a title and a legend, into a
 * QuestPDF column. Compose converts each timestamp to Eastern time, maps it linearly onto the
 * 1340-pixel-wide plot between the left and right padding, and paints lanes onto one SkiaSharp
 * bitmap: production bars scaled by TPH, section bands, roll-change and daily events, delays, and
 * gap times. The shift window is fixed in the constructor, and every drawing helper uses it for
 * clipping and x placement. Bar and band colors come from GetColors, delay colors from ParseColor,
 * and the legend lists only categories present in the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;
using MES.Framework.API.Models.ShiftReport;

namespace MES.Framework.API.Components.ShiftReport
{
    public class GanttChartComponent : IComponent
    {
        /// <summary>
        /// Source rows for every chart lane. The constructor substitutes an empty instance for
        /// null, so the helpers read its collections without checking the object itself for null.
        /// </summary>
        private readonly GanttData _gantt;
        private readonly DateTime _shiftStart;
        /// <summary>
        /// Both window bounds are stored already converted to Eastern time, and each row time is
        /// converted the same way before it is compared with them.
        /// </summary>
        private readonly DateTime _shiftEnd;
        /// <summary>
        /// Gap rows whose Duration is below this value are not drawn. Duration is compared with it
        /// as is.
        /// </summary>
        private readonly int _minGapTimeDisplaySeconds;
        
        /// <summary>
        /// Bitmap width in pixels. The plot runs from x 130 to x 1470, which gives the 1340-pixel
        /// chartWidth that every x position is scaled to.
        /// </summary>
        private const float TOTAL_WIDTH = 1500f;
        private const float CHART_LEFT_PADDING = 130f;
        private const float CHART_RIGHT_PADDING = 30f;
        /// <summary>
        /// Lane layout in bitmap pixels, top to bottom: the production area is 20–145 with bars
        /// standing on 145, the section band 147–165, events 170–182, delays 190–202 and gap time
        /// 210–222. Hour labels have their baseline at 245, and the image is 265 pixels tall.
        /// </summary>
        private const float CHART_AREA_TOP = 20f;
        private const float BAR_AREA_TOP = 30f;
        private const float PRODUCTION_BAR_BOTTOM = 145f;
        private const float SECTIONS_BAND_TOP = 147f;
        private const float SECTIONS_BAND_HEIGHT = 18f;
        private const float EVENTS_AREA_TOP = 170f;
        private const float EVENTS_RECT_HEIGHT = 12f;
        private const float DELAYS_AREA_TOP = 190f;
        private const float DELAYS_RECT_HEIGHT = 12f;
        private const float GAP_TIME_AREA_TOP = 210f;
        private const float GAP_TIME_RECT_HEIGHT = 12f;
        private const float TIME_AXIS_Y = 245f;
        private const float TOTAL_HEIGHT = 265f;
        
        // Misc
        private const float BAR_HEIGHT_BASE_FACTOR = 2f;
        /// <summary>
        /// Bar height is BAR_ROW_HEIGHT × (2 + ratio × 3), so production bars range from 42 to 105
        /// pixels as the TPH ratio goes from 0 to 1.
        /// </summary>
        private const float BAR_HEIGHT_AMP_FACTOR = 3f;
        private const float BAR_ROW_HEIGHT = 21f;
        /// <summary>
        /// Duration is compared with this value directly. Rows under it are drawn at the median
        /// TPH, so a short run's rate does not set an extreme bar height.
        /// </summary>
        private const int MIN_RELIABLE_DURATION_SEC = 300; // Bars with Duration < 5 min use median TPH
        /// <summary>
        /// Multiplying an id by this fraction of a full turn spreads consecutive ids to
        /// well-separated hues in GetColors.
        /// </summary>
        private const double GOLDEN_RATIO = 0.618033988749;

        /// <summary>
        /// Legend sizes are in QuestPDF points, unlike the pixel sizes used on the bitmap.
        /// </summary>
        private const float LEGEND_FONT_SIZE = 6f;
        private const float LEGEND_MARKER_SIZE = 7f;
        private const string LEGEND_TEXT_COLOR = "#404040";
        private const string LEGEND_GROUP_TEXT_COLOR = "#555555";
        private const string LEGEND_DIVIDER_COLOR = "#D8D8D8";

        // Sizes
        private const float TIME_AXIS_FONT_SIZE = 18f;
        private const float ROW_LABEL_FONT_SIZE = 18f;
        private const float SECTION_NAME_FONT_SIZE = 16f;
        private const float DAY_LABEL_FONT_SIZE = 18f;
        private const float DAY_LABEL_Y = 14f;
        
        /// <summary>
        /// An in-progress roll change counts as a warning when its remaining minutes are at or
        /// below this value, if the row has no threshold of its own.
        /// </summary>
        private const int RC_DEFAULT_WARNING_MINUTES = 10; // Fallback when warning threshold is null

        // Timezone conversion helper
        private static readonly TimeZoneInfo EstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
        
        /// <summary>
        /// Used for delays whose category color is empty or unreadable, and for their legend dots.
        /// </summary>
        private static readonly SKColor DelayFallbackColor = SKColor.Parse("#3d556f"); // (61,85,111)

        // Roll change and DMH event colors
        private static readonly SKColor RcGreen = SKColor.Parse("#24DA1E");
        /// <summary>
        /// Red marks overdue or over-schedule roll changes, orange marks the warning window, and
        /// green marks the normal case.
        /// </summary>
        private static readonly SKColor RcOrange = SKColor.Parse("#FFE0B2");
        private static readonly SKColor RcRed = SKColor.Parse("#FFCDD2");
        /// <summary>
        /// Fill colors for daily events with codes D, M and H. Any other code is drawn with the
        /// downtime color.
        /// </summary>
        private static readonly SKColor DowntimeColor = SKColor.Parse("#67E8F9");
        private static readonly SKColor MaintenanceColor = SKColor.Parse("#FDBA74");
        private static readonly SKColor HolidayColor = SKColor.Parse("#D0A3FF");

        // CSS named colors (subset for legend parsing)
        private static readonly Dictionary<string, SKColor> CssNamedColors = new(StringComparer.OrdinalIgnoreCase)
        {
            ["red"] = SKColors.Red,
            ["blue"] = SKColors.Blue,
            ["green"] = new SKColor(0, 128, 0)
        };
        
        /// <summary>
        /// Both bounds are converted once. The end is pushed one minute later, so activity in the
        /// first minute after the nominal end stays inside the window; a 12-hour shift therefore
        /// spans 721 minutes of chart width.
        /// </summary>
        public GanttChartComponent(GanttData gantt, DateTime shiftStart, DateTime shiftEnd, int minGapTimeDisplaySeconds = 180)
        {
            _gantt = gantt ?? new GanttData();
            _shiftStart = ToEasternTime(shiftStart);
            _shiftEnd = ToEasternTime(shiftEnd).AddMinutes(1);
            _minGapTimeDisplaySeconds = minGapTimeDisplaySeconds;
        }
        
        /// <summary>
        /// Local-kind values are returned unchanged and taken as already Eastern. Utc and
        /// Unspecified values are both read as UTC and shifted by the Eastern offset in force at
        /// that instant, so daylight saving is applied per timestamp. Example: 12:00 UTC in July
        /// becomes 08:00.
        /// </summary>
        private static DateTime ToEasternTime(DateTime utcTime)
        {
            if (utcTime.Kind == DateTimeKind.Local)
                return utcTime;
            var utc = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(utc, EstTimeZone);
        }
        
        /// <summary>
        /// Draw order matters, because each layer covers the ones drawn before it: day labels, the
        /// plot fill, hour grid lines, bars, then the lower lanes. The encoded PNG is added at page
        /// width and followed by the legend.
        /// </summary>
        public void Compose(IContainer container)
        {
            // Filter production rows by overlap with shift window (use EST times for comparison)
            var allProduction = _gantt.Production
                .Where(p => ToEasternTime(p.Start) < _shiftEnd && ToEasternTime(p.End) > _shiftStart)
                .OrderBy(p => p.Start)
                .ToList();
            
            // Calculate chart dimensions using EST times
            var chartWidth = TOTAL_WIDTH - CHART_LEFT_PADDING - CHART_RIGHT_PADDING;
            // Example: a 07:00–19:00 Eastern shift gives 721 minutes here because of the added
            // minute. A row starting at 13:00 then sits at 360/721 ≈ 0.499 of chartWidth, so x ≈
            // 130 + 669 = 799.
            var totalDuration = _shiftEnd - _shiftStart;
            // An empty or reversed window falls back to 12 hours, so the offset divisions below
            // never divide by zero. Positions are still measured from _shiftStart.
            if (totalDuration.TotalSeconds <= 0) totalDuration = TimeSpan.FromHours(12);
            
            // Calculate min/max TPH and MEDIAN TPH for scaling bar heights
            var allTPH = allProduction.Where(p => p.TPH > 0).Select(p => p.TPH).OrderBy(t => t).ToList();
            decimal medianTPH = 0, minTPH = 0, maxTPH = 0;
            if (allTPH.Count > 0)
            {
                // Example: sorted TPH [100, 120, 150, 200] gives mid = 2 and median (120 + 150) /
                // 2 = 135, while [100, 120, 150] gives mid = 1 and median 120. With no positive
                // TPH all three values stay 0, so short rows keep their own TPH and
                // CalculateBarHeight takes its tph ≤ 0 branch.
                int mid = allTPH.Count / 2;
                medianTPH = allTPH.Count % 2 == 0 ? (allTPH[mid - 1] + allTPH[mid]) / 2m : allTPH[mid];
                minTPH = allTPH.First();
                maxTPH = allTPH.Last();
            }
            
            // Create bitmap for chart
            using var bitmap = new SKBitmap((int)TOTAL_WIDTH, (int)TOTAL_HEIGHT);
            using var canvas = new SKCanvas(bitmap);
            
            // White background
            canvas.Clear(SKColors.White);
            
            // Day labels at top-left - draw first
            DrawDayLabels(canvas, totalDuration, chartWidth);
            
            // Draw light gray background for chart area
            var chartBackground = new SKRect(CHART_LEFT_PADDING, CHART_AREA_TOP, TOTAL_WIDTH - CHART_RIGHT_PADDING, PRODUCTION_BAR_BOTTOM);
            using (var bgPaint = new SKPaint
            {
                Color = new SKColor(250, 250, 252), // Very light gray
                IsAntialias = true
            })
            {
                canvas.DrawRect(chartBackground, bgPaint);
            }
            
            // Draw time grid (vertical lines) - draw after background
            DrawTimeGrid(canvas, totalDuration, chartWidth);
            
            // Draw top axis line
            using (var axisLinePaint = new SKPaint
            {
                Color = new SKColor(220, 220, 220), // Light gray
                StrokeWidth = 1f,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke
            })
            {
                canvas.DrawLine(CHART_LEFT_PADDING, CHART_AREA_TOP, TOTAL_WIDTH - CHART_RIGHT_PADDING, CHART_AREA_TOP, axisLinePaint);
            }
            
            // Draw Production label on left
            DrawSectionLabel(canvas, 10f, 82.5f, "Production");
            
            // Draw production bars
            foreach (var prod in allProduction)
            {
                var startEst = ToEasternTime(prod.Start);
                var endEst = ToEasternTime(prod.End);
                
                // Clip bars to shift window if extending before start or after end
                var barStartEst = startEst < _shiftStart ? _shiftStart : startEst;
                var barEndEst = endEst > _shiftEnd ? _shiftEnd : endEst;
                
                if (barEndEst <= barStartEst) continue; // Skip if bar is completely outside window
                
                var startOffset = (float)((barStartEst - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
                var endOffset = (float)((barEndEst - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
                
                var startX = CHART_LEFT_PADDING + (startOffset * chartWidth);
                var endX = CHART_LEFT_PADDING + (endOffset * chartWidth);
                
                // Skips intervals so short after clipping that float rounding maps both edges to
                // the same x.
                if (endX <= startX) continue;
                
                // Unreliable duration (< 5 min): use median TPH
                var effectiveTPH = prod.Duration < MIN_RELIABLE_DURATION_SEC && medianTPH > 0 ? medianTPH : prod.TPH;
                
                // Calculate BAR height (production rectangle) based on TPH (relative to min/max)
                var barHeight = CalculateBarHeight(effectiveTPH, minTPH, maxTPH);
                // Bars grow upward from the shared baseline at 145, so a taller bar means higher
                // TPH within this shift's range.
                var barTop = PRODUCTION_BAR_BOTTOM - barHeight;
                var barBottom = PRODUCTION_BAR_BOTTOM;
                
                // Bar rectangle with rounded corners
                var barRect = new SKRect(startX, barTop, endX, barBottom);
                // Fill and border both come from the heat id, so the same heat keeps the same
                // color across separate rows.
                var barColor = GetBarColor(prod);
                var barBorderColor = GetBarBorderColor(prod);
                
                // Check if bar is clipped on either side
                var clippedLeft = startEst < _shiftStart;
                var clippedRight = endEst > _shiftEnd;
                
                // Create path with rounded corners, but open left/right edges if clipped
                using var barPath = CreateRoundedRectPath(barRect, 3f, clippedLeft, clippedRight);
                using (var barPaint = new SKPaint
                {
                    Color = barColor,
                    IsAntialias = true
                })
                {
                    canvas.DrawPath(barPath, barPaint);
                }
                
                // Border with rounded corners (mirror fill clipping)
                using (var borderPaint = new SKPaint
                {
                    Color = barBorderColor,
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 1f,
                    IsAntialias = true
                })
                {
                    // Create border path with same clipping logic
                    using var borderPath = CreateRoundedRectPath(barRect, 3f, clippedLeft, clippedRight);
                    // On each clipped side, a rectangle inset one pixel from that edge is
                    // subtracted from the outline path before the path is stroked.
                    if (clippedLeft || clippedRight)
                    {
                        // Remove borders on clipped edges
                        var clippedRect = new SKRect(
                            clippedLeft ? barRect.Left + 1f : barRect.Left,
                            barRect.Top,
                            clippedRight ? barRect.Right - 1f : barRect.Right,
                            barRect.Bottom
                        );
                        using var clippedPath = new SKPath();
                        clippedPath.AddRect(clippedRect);
                        borderPath.Op(clippedPath, SKPathOp.Difference);
                    }
                    canvas.DrawPath(borderPath, borderPaint);
                }
                
            }
            
            // Draw sections band
            DrawSectionsBand(canvas, allProduction, chartWidth, totalDuration);
            
            // Draw Events section (Roll Changes + DMH events)
            DrawEventsSection(canvas, chartWidth, totalDuration);
            
            // Draw Delays section (delays only)
            DrawDelaysSection(canvas, chartWidth, totalDuration);
            
            // Draw Gap Time section (gaps >= _minGapTimeDisplaySeconds)
            if (_gantt.GapTimes.Count > 0)
                DrawGapTimeSection(canvas, chartWidth, totalDuration);
            
            // Quality 100 is passed to the encoder; PNG output is lossless either way.
            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            var imageBytes = data.ToArray();
            
            container
                .Column(col =>
                {
                    col.Item().Text("Gantt").FontSize(14).Bold();
                    col.Item().Height(4);
                    // FitWidth scales the 1500×265 image to the available width and keeps its
                    // aspect ratio, so the whole pixel layout shrinks uniformly.
                    col.Item().Image(imageBytes, ImageScaling.FitWidth);
                    col.Item().Height(8);
                    // ComposeLegend adds nothing when no events or delays qualify, which leaves
                    // this item empty.
                    col.Item().Element(ComposeLegend);
                });
        }

        private void ComposeLegend(IContainer container)
        {
            // Delays are grouped by trimmed category name, and blank names go under "Undeclared".
            // Group order follows first appearance. Each group's color is parsed from its first
            // delay only, so other colors under the same name are not shown.
            var delayGroups = _gantt.Delays
                .GroupBy(d => string.IsNullOrWhiteSpace(d.DelayCategoryName)
                    ? "Undeclared"
                    : d.DelayCategoryName.Trim())
                .Select(g =>
                {
                    var color = ParseColor(g.First().DelayCategoryColor, DelayFallbackColor);
                    return new LegendItem
                    {
                        Name = g.Key,
                        Color = color,
                        IsSquare = false
                    };
                })
                .ToList();

            var eventsGroup = BuildEventsLegend();

            // Events come before Delays, and a group is added only when it has items. When neither
            // group has items, the method returns before adding any content.
            var legendGroups = new List<(string Title, List<LegendItem> Items)>();
            if (eventsGroup.Count > 0) legendGroups.Add(("Events", eventsGroup));
            if (delayGroups.Count > 0) legendGroups.Add(("Delays", delayGroups));

            if (legendGroups.Count == 0)
                return;

            container.Inlined(inlined =>
            {
                inlined.HorizontalSpacing(3);
                inlined.VerticalSpacing(4);
                inlined.BaselineMiddle();
                inlined.AlignCenter();

                bool firstGroup = true;
                foreach (var (title, items) in legendGroups)
                {
                    // A thin gray bar separates consecutive groups; the first group has none.
                    if (!firstGroup)
                    {
                        inlined.Item().PaddingHorizontal(2).Width(1).Height(8)
                            .Background(LEGEND_DIVIDER_COLOR);
                    }
                    inlined.Item().Text($"{title}:")
                        .FontSize(LEGEND_FONT_SIZE)
                        .FontColor(LEGEND_GROUP_TEXT_COLOR)
                        .Bold();
                    firstGroup = false;

                    foreach (var item in items)
                    {
                        // Each entry is a fixed 7-point marker slot, a 2-point spacer and the name
                        // sized to its text.
                        inlined.Item().Row(r =>
                        {
                            r.ConstantItem(LEGEND_MARKER_SIZE)
                                .Height(LEGEND_MARKER_SIZE)
                                .AlignMiddle()
                                .Canvas((canvas, size) => DrawMarker(canvas, size, item));

                            r.ConstantItem(2);

                            r.AutoItem()
                                .AlignMiddle()
                                .Text(item.Name)
                                .FontSize(LEGEND_FONT_SIZE)
                                .FontColor(LEGEND_TEXT_COLOR);
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Draws inside the 7-point slot set by ComposeLegend. The square therefore fills the slot
        /// exactly with offset 0, and the circle has radius 3.5 at the slot center.
        /// </summary>
        private static void DrawMarker(SKCanvas canvas, Size size, LegendItem item)
        {
            using var paint = new SKPaint
            {
                Color = item.Color,
                IsAntialias = true,
                Style = SKPaintStyle.Fill
            };

            if (item.IsSquare)
            {
                // 7pt square with 1.5pt corner radius, centered in slot
                float sqX = (size.Width - LEGEND_MARKER_SIZE) / 2f;
                float sqY = (size.Height - LEGEND_MARKER_SIZE) / 2f;
                canvas.DrawRoundRect(
                    new SKRect(sqX, sqY, sqX + LEGEND_MARKER_SIZE, sqY + LEGEND_MARKER_SIZE),
                    1.5f, 1.5f, paint);
            }
            else
            {
                canvas.DrawCircle(size.Width / 2f, size.Height / 2f, LEGEND_MARKER_SIZE / 2f, paint);
            }
        }

        /// <summary>
        /// Builds legend entries for the roll-change states and daily event types present in the
        /// data. Projected roll changes (status "P") are left out, as they are in the Events lane.
        /// </summary>
        private List<LegendItem> BuildEventsLegend()
        {
            var items = new List<LegendItem>();
            var now = DateTime.UtcNow;

            // Roll changes: only add legend colors for states present in this shift (excluding projected)
            var rcStates = _gantt.RollChanges
                .Where(rc => rc.StatusCode != "P")
                .Select(rc =>
                {
                    // These state rules mirror GetRollChangeColor: a missing End means in
                    // progress. A null RemainingMinutes counts as 0, which is at or under any
                    // non-negative threshold, so it reads as a warning. Example with threshold 10:
                    // remaining -3 is overdue, 8 is a warning and 25 is plain in progress.
                    bool isInProgress = !rc.End.HasValue;
                    bool isClosed = !isInProgress;
                    // A closed change is over schedule when its actual hours exceed a positive
                    // scheduled value. Rows without actual hours never count as over schedule.
                    bool isOverSchedule = isClosed && rc.ScheduledRollChangeHours > 0m && rc.ActualRollChangeHours.HasValue
                        && rc.ActualRollChangeHours.Value > rc.ScheduledRollChangeHours;
                    int remaining = isInProgress ? (rc.RemainingMinutes ?? 0) : 0;
                    bool isOverdue = isInProgress && remaining < 0;
                    int warning = rc.WarningThresholdMinutes ?? RC_DEFAULT_WARNING_MINUTES;
                    bool isWarning = isInProgress && !isOverdue && remaining <= warning;

                    return (isInProgress, isOverdue, isWarning, isOverSchedule);
                })
                .ToList();

            if (rcStates.Count > 0)
            {
                // When at least one change is in progress, only in-progress states get entries,
                // and closed changes add nothing.
                if (rcStates.Any(v => v.isInProgress))
                {
                    if (rcStates.Any(v => v.isOverdue))
                        items.Add(new LegendItem { Name = "RC Overdue", Color = RcRed, IsSquare = true });
                    if (rcStates.Any(v => v.isWarning && !v.isOverdue))
                        items.Add(new LegendItem { Name = "RC Warning", Color = RcOrange, IsSquare = true });
                    if (rcStates.Any(v => v.isInProgress && !v.isOverdue && !v.isWarning))
                        items.Add(new LegendItem { Name = "RC In Progress", Color = RcGreen, IsSquare = true });
                }

                // When all changes are closed, "RC Overdue" appears if any ran over schedule, and
                // "Roll Change" only if none did. A mix of late and on-time closed changes
                // therefore shows only the red entry.
                if (rcStates.All(v => !v.isInProgress))
                {
                    if (rcStates.Any(v => v.isOverSchedule))
                        items.Add(new LegendItem { Name = "RC Overdue", Color = RcRed, IsSquare = true });
                    if (rcStates.All(v => !v.isOverSchedule))
                        items.Add(new LegendItem { Name = "Roll Change", Color = RcGreen, IsSquare = true });
                }
            }

            // DMH events: only categories with events that have already started
            var activeEventTypes = _gantt.Events
                .Where(e => e.Start <= now && !string.IsNullOrEmpty(e.EventTypeCode))
                .Select(e => e.EventTypeCode!.Trim().ToUpperInvariant())
                .ToList();
            if (activeEventTypes.Contains("D"))
                items.Add(new LegendItem { Name = "Downtime", Color = DowntimeColor, IsSquare = true });
            if (activeEventTypes.Contains("M"))
                items.Add(new LegendItem { Name = "Maintenance", Color = MaintenanceColor, IsSquare = true });
            if (activeEventTypes.Contains("H"))
                items.Add(new LegendItem { Name = "Holiday", Color = HolidayColor, IsSquare = true });

            return items;
        }
        
        /// <summary>
        /// Example with min 100 and max 200: TPH 150 gives ratio 0.5, multiplier 3.5 and height
        /// 73.5, so the bar top is at 145 − 73.5 = 71.5. A TPH at or below 0 gives 21 × 0.8 × 2 =
        /// 33.6.
        /// </summary>
        private static float CalculateBarHeight(decimal tph, decimal minTPH, decimal maxTPH)
        {
            if (tph <= 0) return BAR_ROW_HEIGHT * 0.8f * BAR_HEIGHT_BASE_FACTOR;
            
            // low = minTPH, high = maxTPH
            float heightRatio;
            // When every positive TPH is equal, or there is only one, all bars get the middle
            // height 21 × 3.5 = 73.5.
            if (maxTPH <= minTPH)
            {
                heightRatio = 0.5f;
            }
            else
            {
                heightRatio = (float)((tph - minTPH) / (maxTPH - minTPH));
                // Keeps the ratio within 0–1 for any input, so bar heights stay between 42 and
                // 105.
                heightRatio = Math.Max(0f, Math.Min(heightRatio, 1f));
            }
            
            // Scale from 2-5 rows (BAR_HEIGHT_BASE_FACTOR + ratio * BAR_HEIGHT_AMP_FACTOR)
            var heightMultiplier = BAR_HEIGHT_BASE_FACTOR + (heightRatio * BAR_HEIGHT_AMP_FACTOR);
            var barHeight = BAR_ROW_HEIGHT * heightMultiplier;
            
            // Ensure minimum height
            return Math.Max(BAR_ROW_HEIGHT * 0.8f, barHeight);
        }
        
        /// <summary>
        /// Places the first day's label at x 120, just left of the plot. When the window crosses
        /// midnight, the next day's label goes at midnight's x. Example: 19:00 to 07:01 puts
        /// midnight 300/721 of the way across, at x ≈ 130 + 557.5 = 687.5.
        /// </summary>
        private void DrawDayLabels(SKCanvas canvas, TimeSpan totalDuration, float chartWidth)
        {
            using var textPaint = new SKPaint
            {
                Color = new SKColor(51, 51, 51), // Dark gray
                TextSize = DAY_LABEL_FONT_SIZE,
                IsAntialias = true,
                Typeface = ShiftReportSkiaFonts.Bold
            };
            
            // Draw day label at top-left (120px from left edge)
            DrawDayLabel(canvas, CHART_LEFT_PADDING - 10f, DAY_LABEL_Y, _shiftStart, textPaint);
            
            // Draw second day label if shift spans multiple days
            var nextMidnight = _shiftStart.Date.AddDays(1);
            // The second label is drawn only when the next midnight falls strictly inside the
            // window.
            if (nextMidnight > _shiftStart && nextMidnight < _shiftEnd && totalDuration.TotalSeconds > 0)
            {
                var midnightOffset = (float)((nextMidnight - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
                var midnightX = CHART_LEFT_PADDING + (midnightOffset * chartWidth);
                DrawDayLabel(canvas, midnightX, DAY_LABEL_Y, nextMidnight, textPaint);
            }
        }
        
        private static void DrawDayLabel(SKCanvas canvas, float x, float y, DateTime date, SKPaint textPaint)
        {
            // Invariant culture keeps the day and month abbreviations in English whatever the
            // server locale is.
            var text = date.ToString("ddd, MMM dd", System.Globalization.CultureInfo.InvariantCulture);
            canvas.DrawText(text, x, y, textPaint);
        }
        
        /// <summary>
        /// Starts at the first whole hour at or after _shiftStart. A window starting at 06:30 gets
        /// its first line at 07:00, and one starting at 07:00 gets a line on its left edge. Lines
        /// run from the top of the plot to the bottom of the gap row at 222.
        /// </summary>
        private void DrawTimeGrid(SKCanvas canvas, TimeSpan totalDuration, float chartWidth)
        {
            using var gridPaint = new SKPaint
            {
                Color = new SKColor(230, 230, 230), // Light gray
                StrokeWidth = 1f,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke
            };
            
            using var textPaint = new SKPaint
            {
                Color = new SKColor(80, 80, 80), // Dark gray
                TextSize = TIME_AXIS_FONT_SIZE,
                IsAntialias = true,
                Typeface = ShiftReportSkiaFonts.Regular
            };
            
            // Draw hour grid lines and labels
            var currentTime = new DateTime(_shiftStart.Year, _shiftStart.Month, _shiftStart.Day, _shiftStart.Hour, 0, 0);
            if (currentTime < _shiftStart)
                currentTime = currentTime.AddHours(1);
                
            // Because of the one-minute extension, a shift nominally ending on the hour still gets
            // a line and label at that hour, just left of the right edge.
            while (currentTime <= _shiftEnd)
            {
                var offset = (float)((currentTime - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
                var x = CHART_LEFT_PADDING + (offset * chartWidth);
                
                // Vertical grid line (light gray) down to the bottom of the gap time row
                canvas.DrawLine(x, CHART_AREA_TOP, x, GAP_TIME_AREA_TOP + GAP_TIME_RECT_HEIGHT, gridPaint);
                
                // Time label below chart
                var timeLabel = currentTime.ToString("HH:mm");
                var labelWidth = textPaint.MeasureText(timeLabel);
                
                // Position time label below chart at TIME_AXIS_Y
                canvas.DrawText(timeLabel, x - labelWidth / 2, TIME_AXIS_Y, textPaint);
                
                currentTime = currentTime.AddHours(1);
            }
        }
        
        /// <summary>
        /// Draws one left-margin lane label with its baseline at (x, y), using the regular
        /// row-label font.
        /// </summary>
        private void DrawSectionLabel(SKCanvas canvas, float x, float y, string label)
        {
            using var textPaint = new SKPaint
            {
                Color = new SKColor(80, 80, 80), // Dark gray
                TextSize = ROW_LABEL_FONT_SIZE,
                IsAntialias = true,
                Typeface = ShiftReportSkiaFonts.Regular
            };
            
            canvas.DrawText(label, x, y, textPaint);
        }
        
        /// <summary>
        /// Draws one band per contiguous run of rows that share a section. Each band spans from the
        /// run's earliest start to its latest end, is clipped to the window and is colored by
        /// section id.
        /// </summary>
        private void DrawSectionsBand(SKCanvas canvas, List<GanttProductionRow> allProduction, float chartWidth, TimeSpan totalDuration)
        {
            // Draw Sections label on left
            DrawSectionLabel(canvas, 10f, 160f, "Sections");
            
            // Group production rows by section run to find section boundaries. The rows are in start
            // order, and a section that comes back after another one starts a new run, so bands never
            // overlap. A run is numbered by the index of its first row.
            var named = allProduction.Where(p => !string.IsNullOrEmpty(p.SectionName)).ToList();
            var runs = new int[named.Count];
            for (var i = 1; i < named.Count; i++)
                runs[i] = named[i].SectionId == named[i - 1].SectionId ? runs[i - 1] : i;
            var sections = named
                .Select((p, i) => (Row: p, Run: runs[i]))
                .GroupBy(x => new { x.Row.SectionId, x.Row.SectionName, x.Run })
                .Select(g => new
                {
                    SectionId = g.Key.SectionId,
                    SectionName = g.Key.SectionName,
                    MinStart = g.Min(x => ToEasternTime(x.Row.Start)),
                    MaxEnd = g.Max(x => ToEasternTime(x.Row.End))
                })
                .ToList();
            
            foreach (var section in sections)
            {
                // Clip section boundaries to shift window
                var sectionStart = section.MinStart < _shiftStart ? _shiftStart : section.MinStart;
                var sectionEnd = section.MaxEnd > _shiftEnd ? _shiftEnd : section.MaxEnd;
                
                if (sectionEnd <= sectionStart) continue; // Skip if section is completely outside window
                
                var startOffset = (float)((sectionStart - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
                var endOffset = (float)((sectionEnd - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
                
                var startX = CHART_LEFT_PADDING + (startOffset * chartWidth);
                var endX = CHART_LEFT_PADDING + (endOffset * chartWidth);
                
                if (endX <= startX) continue;
                
                // Section band: SECTIONS_BAND_TOP to SECTIONS_BAND_TOP + SECTIONS_BAND_HEIGHT
                var sectionTop = SECTIONS_BAND_TOP;
                var sectionBottom = SECTIONS_BAND_TOP + SECTIONS_BAND_HEIGHT;
                var sectionRect = new SKRect(startX, sectionTop, endX, sectionBottom);
                
                // Use section color (same HSL algorithm as bars)
                var colors = GetColors(section.SectionId);
                var sectionColor = colors.background;
                var sectionBorderColor = colors.border;
                var textColor = colors.textColor;
                
                // Draw section band with rounded corners
                using (var sectionPaint = new SKPaint
                {
                    Color = sectionColor,
                    IsAntialias = true
                })
                {
                    canvas.DrawRoundRect(sectionRect, 2f, 2f, sectionPaint);
                }
                
                // Draw border
                using (var borderPaint = new SKPaint
                {
                    Color = sectionBorderColor,
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 1f,
                    IsAntialias = true
                })
                {
                    canvas.DrawRoundRect(sectionRect, 2f, 2f, borderPaint);
                }

                // Section name in bold
                if (sectionRect.Width > 30 && !string.IsNullOrEmpty(section.SectionName))
                {
                    using var textPaint = new SKPaint
                    {
                        Color = textColor,
                        TextSize = SECTION_NAME_FONT_SIZE,
                        IsAntialias = true,
                        Typeface = ShiftReportSkiaFonts.Bold
                    };
                    var sectionText = section.SectionName;
                    var textWidth = textPaint.MeasureText(sectionText);
                    // When the name is wider than the band minus 6 pixels, characters are removed
                    // from the end until the name plus an ellipsis fits within the band minus 10
                    // pixels. At least three characters are kept before the ellipsis.
                    if (textWidth > sectionRect.Width - 6f)
                    {
                        while (textWidth > sectionRect.Width - 10f && sectionText.Length > 3)
                        {
                            sectionText = sectionText[..^1];
                            textWidth = textPaint.MeasureText(sectionText + "…");
                        }
                        sectionText += "…";
                        textWidth = textPaint.MeasureText(sectionText);
                    }
                    var textX = sectionRect.Left + (sectionRect.Width - textWidth) / 2f;
                    // The baseline sits at top + (18 + 16) / 2 − 2 = top + 15, i.e. y 162, which
                    // roughly centers the text vertically in the band.
                    var textY = sectionRect.Top + (sectionRect.Height + textPaint.TextSize) / 2f - 2f;
                    canvas.DrawText(sectionText, textX, textY, textPaint);
                }
            }
        }
        
        /// <summary>
        /// Draws one block per delay in the delay lane, colored by its category color, with a thin
        /// gray border.
        /// </summary>
        private void DrawDelaysSection(SKCanvas canvas, float chartWidth, TimeSpan totalDuration)
        {
            // Delays label
            using var delaysLabelPaint = new SKPaint
            {
                Color = new SKColor(80, 80, 80), // Dark gray
                TextSize = ROW_LABEL_FONT_SIZE,
                IsAntialias = true,
                Typeface = ShiftReportSkiaFonts.Regular
            };
            var delaysY = DELAYS_AREA_TOP + 10f;
            canvas.DrawText("Delays", 10, delaysY, delaysLabelPaint);
            
            // Draw delays only
            foreach (var delay in _gantt.Delays)
            {
                var startEst = ToEasternTime(delay.Start);
                // Open-ended delays run until the current time, so the block grows with each
                // render until it is clipped at the window end.
                var endEst = delay.End.HasValue ? ToEasternTime(delay.End.Value) : ToEasternTime(DateTime.UtcNow);
                var startClipped = startEst < _shiftStart ? _shiftStart : startEst;
                var endClipped = endEst > _shiftEnd ? _shiftEnd : endEst;
                if (endClipped <= startClipped) continue;
                
                var startOffset = (float)((startClipped - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
                var endOffset = (float)((endClipped - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
                
                var delayStartX = CHART_LEFT_PADDING + (startOffset * chartWidth);
                var delayEndX = CHART_LEFT_PADDING + (endOffset * chartWidth);
                
                if (delayEndX > delayStartX)
                {
                    var delayColor = ParseColor(delay.DelayCategoryColor, DelayFallbackColor);
                    
                    var delayRect = new SKRect(delayStartX, DELAYS_AREA_TOP, delayEndX, DELAYS_AREA_TOP + DELAYS_RECT_HEIGHT);
                    using (var delayPaint = new SKPaint
                    {
                        Color = delayColor,
                        IsAntialias = true
                    })
                    {
                        canvas.DrawRoundRect(delayRect, 2f, 2f, delayPaint);
                    }
                    
                    // Border
                    using (var borderPaint = new SKPaint
                    {
                        Color = new SKColor(120, 120, 120), // Gray border
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 0.5f,
                        IsAntialias = true
                    })
                    {
                        canvas.DrawRoundRect(delayRect, 2f, 2f, borderPaint);
                    }
                }
            }
        }

        /// <summary>
        /// Roll changes are drawn first and daily events after them in the same lane, so where they
        /// overlap the events paint over the roll changes.
        /// </summary>
        private void DrawEventsSection(SKCanvas canvas, float chartWidth, TimeSpan totalDuration)
        {
            using var eventsLabelPaint = new SKPaint
            {
                Color = new SKColor(80, 80, 80),
                TextSize = ROW_LABEL_FONT_SIZE,
                IsAntialias = true,
                Typeface = ShiftReportSkiaFonts.Regular
            };
            var eventsY = EVENTS_AREA_TOP + 10f;
            canvas.DrawText("Events", 10, eventsY, eventsLabelPaint);

            // Roll changes (closed + in-progress)
            foreach (var rc in _gantt.RollChanges.Where(rc => rc.StatusCode != "P" && rc.Start.HasValue))
            {
                var startEst = ToEasternTime(rc.Start!.Value);
                var endEst = rc.End.HasValue ? ToEasternTime(rc.End.Value) : ToEasternTime(DateTime.UtcNow);
                var color = GetRollChangeColor(rc);
                DrawTimelineBlock(canvas, chartWidth, totalDuration, startEst, endEst, color, EVENTS_AREA_TOP, EVENTS_RECT_HEIGHT);
            }

            // DMH daily events (active only: start <= now)
            var now = DateTime.UtcNow;
            // Only events that have started by now are drawn, and each end is capped at now, so
            // future parts of an event stay off the chart. Start and End are compared with UtcNow
            // before conversion, so they are taken as UTC.
            foreach (var evt in _gantt.Events.Where(e => e.Start <= now && !string.IsNullOrEmpty(e.EventTypeCode)))
            {
                var startEst = ToEasternTime(evt.Start);
                var endUtc = evt.End.HasValue && evt.End.Value <= now ? evt.End.Value : now;
                var endEst = ToEasternTime(endUtc);
                var color = GetDmhColor(evt.EventTypeCode);
                DrawTimelineBlock(canvas, chartWidth, totalDuration, startEst, endEst, color, EVENTS_AREA_TOP, EVENTS_RECT_HEIGHT);
            }
        }

        /// <summary>
        /// Shared by both event kinds. It clips the interval to the window, maps it to x like the
        /// other lanes and draws a rounded block with a thin gray border. Intervals that vanish
        /// after clipping or rounding draw nothing, and the times passed in must already be
        /// Eastern.
        /// </summary>
        private void DrawTimelineBlock(SKCanvas canvas, float chartWidth, TimeSpan totalDuration,
            DateTime startLocal, DateTime endLocal, SKColor color, float top, float height)
        {
            var startClipped = startLocal < _shiftStart ? _shiftStart : startLocal;
            var endClipped = endLocal > _shiftEnd ? _shiftEnd : endLocal;
            if (endClipped <= startClipped) return;

            var startOffset = (float)((startClipped - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
            var endOffset = (float)((endClipped - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
            var startX = CHART_LEFT_PADDING + (startOffset * chartWidth);
            var endX = CHART_LEFT_PADDING + (endOffset * chartWidth);
            if (endX <= startX) return;

            var rect = new SKRect(startX, top, endX, top + height);
            using (var paint = new SKPaint { Color = color, IsAntialias = true })
            {
                canvas.DrawRoundRect(rect, 2f, 2f, paint);
                using (var border = new SKPaint { Color = new SKColor(120, 120, 120), Style = SKPaintStyle.Stroke, StrokeWidth = 0.5f, IsAntialias = true })
                {
                    canvas.DrawRoundRect(rect, 2f, 2f, border);
                }
            }
        }

        /// <summary>
        /// Red wins over orange: overdue in-progress changes and closed changes over schedule are
        /// red. In-progress changes within the warning threshold are orange. Everything else,
        /// including closed on-schedule changes, is green.
        /// </summary>
        private static SKColor GetRollChangeColor(GanttRollChangeRow rc)
        {
            bool isClosed = rc.End.HasValue;
            bool isOverSchedule = isClosed && rc.ScheduledRollChangeHours > 0m && rc.ActualRollChangeHours.HasValue
                && rc.ActualRollChangeHours.Value > rc.ScheduledRollChangeHours;
            int remaining = !isClosed ? (rc.RemainingMinutes ?? 0) : 0;
            bool isOverdue = !isClosed && remaining < 0;
            int warning = rc.WarningThresholdMinutes ?? RC_DEFAULT_WARNING_MINUTES;
            bool isWarning = !isClosed && !isOverdue && remaining <= warning;

            if (isOverdue || isOverSchedule) return RcRed;
            if (isWarning) return RcOrange;
            return RcGreen;
        }

        /// <summary>
        /// Null, blank and unknown codes fall through to the downtime color.
        /// </summary>
        private static SKColor GetDmhColor(string? eventTypeCode)
        {
            var code = eventTypeCode?.Trim().ToUpperInvariant();
            return code switch
            {
                "D" => DowntimeColor,
                "M" => MaintenanceColor,
                "H" => HolidayColor,
                _ => DowntimeColor
            };
        }
        
        /// <summary>
        /// Each gap at or above the minimum duration becomes one gray block. The duration test uses
        /// the full gap before clipping, so a long gap lying mostly outside the window can still
        /// show as a sliver.
        /// </summary>
        private void DrawGapTimeSection(SKCanvas canvas, float chartWidth, TimeSpan totalDuration)
        {
            // One gray rect per gap over its own [start, end] interval; gaps are not merged.
            
            // Gap Time label
            DrawSectionLabel(canvas, 10f, GAP_TIME_AREA_TOP + 10f, "Gap Time");
            
            // Filter gap segments by minimum display threshold AND clip to shift window
            foreach (var gap in _gantt.GapTimes.Where(g => g.Duration >= _minGapTimeDisplaySeconds))
            {
                var startEst = ToEasternTime(gap.Start);
                var endEst = ToEasternTime(gap.End);
                var gapStartClipped = startEst < _shiftStart ? _shiftStart : startEst;
                var gapEndClipped = endEst > _shiftEnd ? _shiftEnd : endEst;
                
                if (gapEndClipped <= gapStartClipped) continue;
                
                var startOffset = (float)((gapStartClipped - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
                var endOffset = (float)((gapEndClipped - _shiftStart).TotalSeconds / totalDuration.TotalSeconds);
                
                var gapStartX = CHART_LEFT_PADDING + (startOffset * chartWidth);
                var gapEndX = CHART_LEFT_PADDING + (endOffset * chartWidth);
                
                if (gapEndX > gapStartX)
                {
                    var gapRect = new SKRect(gapStartX, GAP_TIME_AREA_TOP, gapEndX, GAP_TIME_AREA_TOP + GAP_TIME_RECT_HEIGHT);
                    using (var gapPaint = new SKPaint
                    {
                        Color = new SKColor(158, 158, 158), // Gray
                        IsAntialias = true
                    })
                    {
                        canvas.DrawRoundRect(gapRect, 2f, 2f, gapPaint);
                    }
                    
                    // Border
                    using (var borderPaint = new SKPaint
                    {
                        Color = new SKColor(120, 120, 120), // Darker gray border
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 0.5f,
                        IsAntialias = true
                    })
                    {
                        canvas.DrawRoundRect(gapRect, 2f, 2f, borderPaint);
                    }
                }
            }
        }
        
        /// <summary>
        /// Section color derived from the heat / section id via the golden ratio hue spread.
        /// Returns: (background, border, textColor)
        /// </summary>
        public static (SKColor background, SKColor border, SKColor textColor) GetColors(int heatId)
        {
            // Example for id 1: hue 222.5, saturation 40 + 17 = 57, lightness 70 + 13 = 83. For id
            // 2: hue 85.0, saturation 40 + 14 = 54, lightness 70 + 11 = 81. The modulo is applied
            // before the addition, so for non-negative ids saturation is 40–59 and lightness
            // 70–84.
            double hue = heatId * GOLDEN_RATIO * 360 % 360;
            double saturation = 40 + heatId * 17 % 20;
            double lightness = 70 + heatId * 13 % 15;

            var background = HslToSkColor(hue, saturation, lightness);
            // The border is 10 points more saturated and 20 points darker than the background,
            // giving lightness 50–64 for non-negative ids.
            var border = HslToSkColor(hue, saturation + 10, lightness - 20);

            // Dark text on light backgrounds, light text on dark ones
            var textColor = lightness > 60
                ? HslToSkColor(hue, saturation + 20, 15)
                : HslToSkColor(hue, saturation - 10, 90);

            return (background, border, textColor);
        }

        /// <summary>HSL color conversion without System.Drawing dependency (works in containers/Linux).</summary>
        private static SKColor HslToSkColor(double h, double s, double l)
        {
            // Saturation and lightness are clamped to 0–100 and scaled to 0–1, and hue is wrapped
            // into 0–360 even when negative.
            s = Math.Max(0, Math.Min(100, s)) / 100.0;
            l = Math.Max(0, Math.Min(100, l)) / 100.0;
            h = ((h % 360) + 360) % 360;
            
            // c is the chroma, x the second-largest component for the hue's 60-degree sector, and
            // m the offset added to every channel. Example: h 0, s 100, l 50 gives c 1, x 0 and m
            // 0, which is pure red (255, 0, 0).
            var c = (1 - Math.Abs(2 * l - 1)) * s;
            var x = c * (1 - Math.Abs((h / 60) % 2 - 1));
            var m = l - c / 2;
            
            double r1, g1, b1;
            if (h < 60)       { r1 = c; g1 = x; b1 = 0; }
            else if (h < 120) { r1 = x; g1 = c; b1 = 0; }
            else if (h < 180) { r1 = 0; g1 = c; b1 = x; }
            else if (h < 240) { r1 = 0; g1 = x; b1 = c; }
            else if (h < 300) { r1 = x; g1 = 0; b1 = c; }
            else              { r1 = c; g1 = 0; b1 = x; }
            
            return new SKColor(
                (byte)Math.Round((r1 + m) * 255),
                (byte)Math.Round((g1 + m) * 255),
                (byte)Math.Round((b1 + m) * 255)
            );
        }
        
        private static SKColor GetBarColor(GanttProductionRow prod)
        {
            // Use HeatID at this production timestamp
            return GetColors(prod.HeatId).background;
        }
        
        private static SKColor GetBarBorderColor(GanttProductionRow prod)
        {
            // Use HeatID for border colors
            return GetColors(prod.HeatId).border;
        }

        /// <summary>
        /// Creates a rounded rectangle path, with optional open (non-rounded) left and/or right edges.
        /// Used for bars that are clipped to the shift window.
        /// </summary>
        private static SKPath CreateRoundedRectPath(SKRect rect, float radius, bool openLeft, bool openRight)
        {
            // Create individual radii for each corner
            float topLeftRadius = openLeft ? 0f : radius;
            float topRightRadius = openRight ? 0f : radius;
            float bottomRightRadius = openRight ? 0f : radius;
            float bottomLeftRadius = openLeft ? 0f : radius;
            
            // SKRoundRect takes radii in the order upper-left, upper-right, lower-right,
            // lower-left, and a zero radius gives a square corner. The caller owns the returned
            // path and disposes it.
            using var roundRect = new SKRoundRect();
            roundRect.SetRectRadii(rect, new SKPoint[]
            {
                new SKPoint(topLeftRadius, topLeftRadius), // X and Y radius for top-left corner
                new SKPoint(topRightRadius, topRightRadius), // X and Y radius for top-right corner
                new SKPoint(bottomRightRadius, bottomRightRadius), // X and Y radius for bottom-right corner
                new SKPoint(bottomLeftRadius, bottomLeftRadius) // X and Y radius for bottom-left corner
            });
            
            var path = new SKPath();
            path.AddRoundRect(roundRect);
            return path;
        }


        // Parse "#rrggbb" / "#rgb" / CSS color names into an SKColor.
        // Falls back when the value is empty or unparseable (e.g. invalid hex).
        internal static SKColor ParseColor(string? colorValue, SKColor fallback)
        {
            if (string.IsNullOrEmpty(colorValue)) return fallback;

            var trimmed = colorValue.Trim();
            if (trimmed.Length == 0) return fallback;

            // Values starting with # go to SKColor.Parse, and any exception it throws yields the
            // fallback. Other strings match only the three names in CssNamedColors,
            // case-insensitively; anything else yields the fallback.
            if (trimmed.StartsWith("#"))
            {
                // SKColor.Parse accepts both 3- and 6-digit hex.
                try { return SKColor.Parse(trimmed); }
                catch { return fallback; }
            }

            if (CssNamedColors.TryGetValue(trimmed, out var color))
                return color;

            return fallback;
        }
        
        /// <summary>
        /// Immutable legend entry holding the name, the marker color, and whether DrawMarker draws
        /// a rounded square (events) or a circle (delays).
        /// </summary>
        private sealed class LegendItem
        {
            public string Name { get; init; } = "";
            public SKColor Color { get; init; }
            public bool IsSquare { get; init; }
        }
    }
}
