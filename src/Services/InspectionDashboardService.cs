using MES.Framework.API.Components.InspectionDashboard;
using MES.Framework.API.Components.InspectionReport;
using MES.Framework.API.Models.InspectionDashboard;
using MESF.Core.API.Models;
using MESF.Core.API.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Services
{
    /// <summary>
    /// Builds the Inspections Dashboard - one A4 landscape page: a header band (title +
    /// filter period), the KPI tiles, a card with the share of readings with a finding, then
    /// two cards side by side - What kind of defect and the worst sections or heats.
    /// </summary>
    public class InspectionDashboardService(IExecutionService executionService) : IInspectionDashboardService
    {
        private const string ReportTitle = "SWVA Mill #1 Inspections Dashboard";

        private readonly IExecutionService _executionService = executionService ?? throw new ArgumentNullException(nameof(executionService));

        /// <summary>Inner padding of each card, and the gutter between paired cards.</summary>
        private const float CardPadding = 10f;

        /// <summary>Space kept between the sections stacked on the page.</summary>
        private const float CardGap = 10f;

        /// <summary>Loads the recordset behind the dashboard.</summary>
        /// <param name="request">Period filter from the dashboard's query string, as received.</param>
        /// <returns>Shaped dashboard data.</returns>
        public async Task<InspectionDashboardData> GetAllDashboardData(InspectionDashboardRequest request)
        {
            // A null request is rejected before the wrapping catch, so it surfaces as
            // ArgumentNullException rather than the wrapped error.
            ArgumentNullException.ThrowIfNull(request);

            try
            {
                return await GetDashboardData(request);
            }
            catch (Exception ex)
            {
                // Any failure while loading is rethrown with the original exception kept as the
                // inner exception.
                throw new Exception("Error creating Inspections Dashboard PDF: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Renders the dashboard: KPI tiles, the rate line, and side by side what-kind-of-defect
        /// and worst-spots.
        /// </summary>
        /// <param name="data">Shaped recordset as the Get returns it, as received.</param>
        /// <returns>The still unrendered document, so the controller can serve the bytes.</returns>
        public Task<IDocument> GenerateInspectionDashboardPdf(InspectionDashboardData data)
        {
            ArgumentNullException.ThrowIfNull(data);

            // Both the header stamp and the file name use local time, so they agree with each
            // other.
            DateTime generatedAt = InspectionValueFormatter.ToLocalTime(DateTime.UtcNow);
            // A label supplied with the filters wins; otherwise the period is phrased from the
            // dates or the event.
            string period = string.IsNullOrWhiteSpace(data.Filters.PeriodLabel) ? Period(data.Filters) : data.Filters.PeriodLabel;

            IDocument document = QuestPDF.Fluent.Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(QuestPDF.Helpers.PageSizes.A4.Landscape());
                    page.Margin(1f, Unit.Centimetre);

                    page.Header().Row(row =>
                    {
                        row.RelativeItem(1f).Column(column =>
                        {
                            column.Item().Text(ReportTitle).FontSize(16f).Bold();
                            // The filter period sits under the title.
                            column.Item().Text(period).FontSize(9f).FontColor("#52514E");
                        });
                        row.ConstantItem(180f).AlignRight().AlignBottom().Text($"Generated at {generatedAt:MM/dd/yyyy HH:mm}").FontSize(8f).FontColor("#9E9E9E");
                    });

                    page.Content().PaddingVertical(CardPadding).Column(column =>
                    {
                        column.Item().Component(new DashboardTilesComponent(data.Totals));

                        column.Item().Height(CardGap);

                        column.Item().Element(section => Card(
                            section,
                            "Share of readings with a finding",
                            DashboardFormat.BucketNaming(data.BucketGrain) + " · % of that bucket's readings",
                            content => content.Component(new FindingRateChartComponent(data.Buckets, data.BucketGrain, data.Filters.IsEvent))));

                        column.Item().Height(CardGap);

                        column.Item().Element(pair => SideBySideCards(
                            pair,
                            new CardParts(
                                "What kind of defect",
                                DashboardFormat.FormatCount(data.Totals.Defects) + " tagged",
                                content => content.Component(new DefectMixComponent(data.Defects)),
                                data.Defects.Count > 0 ? "% of all defects tagged · times tagged" : null),
                            new CardParts(
                                DashboardFormat.WorstTitle(data.Filters),
                                $"top {Math.Min(data.Worst.Count, WorstGroupsComponent.TopGroups)}",
                                content => content.Component(new WorstGroupsComponent(data.Worst)),
                                data.Worst.Count > 0 ? "% of go/no-go checks that failed per " + (data.Filters.IsEvent ? "heat" : "section") + " · failed checks" : null)));
                    });

                    page.Footer().AlignRight().Text(text =>
                    {
                        text.CurrentPageNumber().FontSize(8f).FontColor("#9E9E9E");
                        text.Span(" / ").FontSize(8f).FontColor("#9E9E9E");
                        text.TotalPages().FontSize(8f).FontColor("#9E9E9E");
                    });
                });
            }).WithMetadata(new QuestPDF.Drawing.DocumentMetadata
            {
                Title = "SWVA Mill #1 Inspections Dashboard · " + period,
                Author = "SWVA Mill #1",
                Creator = "Inspections Dashboard Service"
            });

            // The document is returned unrendered; generating the bytes is left to the caller.
            return Task.FromResult(document);
        }

        /// <summary>
        /// One dashboard card: a light ruled frame with a heading (title + subtitle) and its content.
        /// </summary>
        /// <param name="container">Container to fill with the card.</param>
        /// <param name="title">Bold heading above the card.</param>
        /// <param name="subtitle">Small grey note beside the heading - what is being measured.</param>
        /// <param name="content">Content rendered inside the card.</param>
        private static void Card(IContainer container, string title, string subtitle, Action<IContainer> content)
        {
            container
                .Border(1f)
                .BorderColor("#E1E0D9")
                .Padding(CardPadding)
                .Column(column =>
                {
                    column.Item().Element(heading => CardHeading(heading, title, subtitle));
                    column.Item().PaddingTop(8f).Element(content);
                });
        }

        /// <summary>
        /// Two cards laid side by side, kept together on one page. Each card is built from three
        /// stacked bands - heading, body and footer - that share the card's left and right
        /// borders; the heading band adds the top border and the footer band the bottom one,
        /// so each card's frame stays closed however tall its content grows. A gutter of
        /// CardPadding separates the two cards.
        /// </summary>
        /// <param name="container">Container to fill with the paired cards.</param>
        /// <param name="left">Heading and content for the card on the left.</param>
        /// <param name="right">Heading and content for the card on the right.</param>
        private static void SideBySideCards(IContainer container, CardParts left, CardParts right)
        {
            // ShowEntire keeps the whole pair of cards on one page; splitting it across pages
            // would break each card's frame, which is drawn as three separate bands.
            container
                .ShowEntire()
                .Column(bands =>
                {
                    // Heading band - carries the top border of each card.
                    bands.Item().Row(row =>
                    {
                        // The left card takes the wider share of the row.
                        row.RelativeItem(7f).Element(heading => Band(heading, top: true, bottom: false))
                            .PaddingTop(CardPadding)
                            .Element(heading => CardHeading(heading, left.Title, left.Subtitle));
                        // The gutter spacer must sit in every band row; if it were missing from
                        // one row the bands of that row would shift and the frame would break.
                        row.ConstantItem(CardPadding);
                        row.RelativeItem(5f).Element(heading => Band(heading, top: true, bottom: false))
                            .PaddingTop(CardPadding)
                            .Element(heading => CardHeading(heading, right.Title, right.Subtitle));
                    });

                    // Body bands, one per card, side by side under the headings.
                    bands.Item().Row(row =>
                    {
                        row.RelativeItem(7f).Element(band => Band(band, top: false, bottom: false))
                            .PaddingTop(8f)
                            .Element(left.Content);
                        row.ConstantItem(CardPadding);
                        row.RelativeItem(5f).Element(band => Band(band, top: false, bottom: false))
                            .PaddingTop(8f)
                            .Element(right.Content);
                    });

                    // Footer band - carries the bottom border of each card and its footer line.
                    bands.Item().Row(row =>
                    {
                        // The footer band is always rendered, even with no footer text, because it
                        // carries the bottom border of the card.
                        CardFooter(
                            row.RelativeItem(7f).Element(band => Band(band, top: false, bottom: true)),
                            left.Footer);
                        row.ConstantItem(CardPadding);
                        CardFooter(
                            row.RelativeItem(5f).Element(band => Band(band, top: false, bottom: true)),
                            right.Footer);
                    });
                });
        }

        /// <summary>
        /// One band of a side by side card: always a left and right border, plus the
        /// top or bottom border where requested.
        /// </summary>
        /// <param name="container">Container for the band.</param>
        /// <param name="top">True to also paint the top border.</param>
        /// <param name="bottom">True to also paint the bottom border.</param>
        /// <returns>The container with its borders painted and horizontal padding applied.</returns>
        private static IContainer Band(IContainer container, bool top, bool bottom)
        {
            // Left and right borders are always painted so the stacked bands join into one
            // continuous frame.
            IContainer bordered = container.BorderLeft(1f).BorderRight(1f);
            if (top)
                bordered = bordered.BorderTop(1f);
            if (bottom)
                bordered = bordered.BorderBottom(1f);

            // The colour is set after all border sides are chosen so it applies to every painted
            // side.
            return bordered.BorderColor("#E1E0D9").PaddingHorizontal(CardPadding);
        }

        /// <summary>
        /// Heading shared by every dashboard card - bold title with its small grey subtitle.
        /// </summary>
        /// <param name="container">Container inside the card.</param>
        /// <param name="title">Bold title.</param>
        /// <param name="subtitle">Small grey note beside it.</param>
        private static void CardHeading(IContainer container, string title, string subtitle)
        {
            container.Row(row =>
            {
                row.AutoItem().AlignBottom().Text(title).FontSize(11f).Bold().FontColor("#0B0B0B");
                row.ConstantItem(6f);
                row.RelativeItem(1f).AlignBottom().Text(subtitle).FontSize(8f).FontColor("#898781");
            });
        }

        /// <summary>
        /// Thin card-totals strip beneath a dashboard card, inside its side by side band.
        /// The footer band keeps its padding and bottom border even when there is no
        /// line to print.
        /// </summary>
        /// <param name="container">The footer band's frame.</param>
        /// <param name="footer">Line to print; nothing renders when null.</param>
        private static void CardFooter(IContainer container, string? footer)
        {
            // Padding is applied before the null check so the band keeps its height and bottom
            // border when no footer line is printed.
            IContainer band = container
                .PaddingTop(4f)
                .PaddingBottom(CardPadding);

            // A null footer leaves the band empty; the callers pass null when the card has no rows
            // to explain.
            if (footer is null)
                return;

            band.Text(footer).FontSize(7.5f).FontColor("#898781");
        }

        /// <summary>
        /// Generates a file name for the dashboard PDF.
        /// </summary>
        /// <param name="data">Shaped dashboard data.</param>
        /// <returns>File name such as inspections-dashboard-20260301-20260519-1029.pdf.</returns>
        public string BuildFileName(InspectionDashboardData data)
        {
            DateTime localTime = InspectionValueFormatter.ToLocalTime(DateTime.UtcNow);
            string timestamp = localTime.ToString("yyyyMMdd-HHmm");

            // An event is named by its number; a range by the date it opens on.
            string scope = data.Filters.EventId.HasValue
                ? $"event-{data.Filters.EventId.Value}"
                : (data.Filters.StartDate is null ? "period" : InspectionValueFormatter.ToLocalTime(data.Filters.StartDate.Value).ToString("yyyyMMdd"));

            return $"inspections-dashboard-{scope}-{timestamp}.pdf";
        }

        /// <summary>
        /// Phrases the filter period for display - the report header and the PDF metadata. An
        /// event is named by its number; a range treats its end bound as exclusive, so the
        /// last day printed is the last day included.
        /// </summary>
        /// <param name="filters">The request the data was filtered with.</param>
        /// <returns>Period label - an event number, a date span, one-day range, or open-ended range.</returns>
        private static string Period(InspectionDashboardRequest filters)
        {
            if (filters.IsEvent)
                return filters.EventId is null ? "This run" : $"Event #{filters.EventId.Value}";

            string? start = filters.StartDate is null ? null : InspectionValueFormatter.ToLocalTime(filters.StartDate.Value).ToString("MM/dd/yyyy");
            // The end bound is exclusive, so one second is taken off before formatting; an end of
            // 03/20 00:00 prints as 03/19, the last day the range includes.
            string? end = filters.EndDate is null ? null : InspectionValueFormatter.ToLocalTime(filters.EndDate.Value).AddSeconds(-1).ToString("MM/dd/yyyy");

            // With neither bound the period is the whole history, labelled "All".
            if (start is null && end is null)
                return "All";
            if (start is null)
                return "Up to " + end;
            if (end is null)
                return "From " + start;

            // A range that covers a single day prints just that date, e.g. start 03/19 and
            // exclusive end 03/20 both format to 03/19.
            return start == end ? start : $"{start} - {end}";
        }

        /// <summary>
        /// Wraps dependency injection call of IExecutionService.ExecuteWithoutUser
        /// </summary>
        private async Task<ExecuteResponse> ExecuteWithoutUserWrapped(ExecuteRequest request)
        {
            // The execution call is run on the thread pool so the async caller is not blocked
            // while the procedure runs.
            return await Task.Run(() => _executionService.ExecuteWithoutUser(request));
        }

        /// <summary>
        /// Runs M1.GetInspectionDashboard and shapes its result sets into the dashboard
        /// data.
        /// </summary>
        /// <param name="request">Period filter, as received - one range or one event (mutually exclusive).</param>
        /// <returns>Shaped dashboard data.</returns>
        private async Task<InspectionDashboardData> GetDashboardData(InspectionDashboardRequest request)
        {
            ExecuteResponse response = await ExecuteWithoutUserWrapped(new ExecuteRequest
            {
                Method = "M1.GetInspectionDashboard",
                Parameters = new List<Parameter>
                {
                    new() { Name = "StartDate", Value = AsSqlDate(request.StartDate) },
                    new() { Name = "EndDate", Value = AsSqlDate(request.EndDate) },
                    new() { Name = "EventId", Value = request.EventId }
                }
            });

            if (response is null)
                throw new Exception("M1.GetInspectionDashboard returned no response.");
            if (!string.IsNullOrWhiteSpace(response.ErrorMessage))
                throw new Exception(response.ErrorMessage);

            // Fewer than five result sets fails outright, because the totals, buckets, defects,
            // sections and heats all come from sets 0 to 4; the sixth set, the defect trend, is
            // read only if present.
            if (response.Tables is null || response.Tables.Count < 5)
                throw new Exception(
                    $"M1.GetInspectionDashboard returned {response.Tables?.Count ?? 0} result sets, expected 5. " +
                    "Is the deployed procedure the one that takes @EventId?");

            InspectionDashboardData dashboard = new() { Filters = request };

            // Only the first totals row is used; with no row the totals and bucket grain keep
            // their defaults.
            Dictionary<string, object?>? totals = Rows(response, 0).FirstOrDefault();
            if (totals is not null)
            {
                string grain = GetString(totals, "BucketGrain");
                // A blank grain keeps the default on the dashboard rather than overwriting it with
                // an empty string.
                if (!string.IsNullOrWhiteSpace(grain))
                    dashboard.BucketGrain = grain.Trim();

                dashboard.Totals = new InspectionDashboardTotals
                {
                    Sheets = GetInt(totals, "Sheets"),
                    SheetsWithFinding = GetInt(totals, "SheetsWithFinding"),
                    Readings = GetInt(totals, "Readings"),
                    ReadingsWithNoGo = GetInt(totals, "ReadingsWithNoGo"),
                    ReadingsWithDefect = GetInt(totals, "ReadingsWithDefect"),
                    ChecksRecorded = GetInt(totals, "ChecksRecorded"),
                    FailedChecks = GetInt(totals, "FailedChecks"),
                    Defects = GetInt(totals, "Defects")
                };
            }

            foreach (Dictionary<string, object?> row in Rows(response, 1))
            {
                dashboard.Buckets.Add(new InspectionDashboardBucketRow
                {
                    BucketOrdinal = GetInt(row, "BucketOrdinal"),
                    BucketStartUtc = GetNullableDateTime(row, "BucketStartUtc") ?? DateTime.UtcNow,
                    ProductionDate = GetNullableDateTime(row, "ProductionDate"),
                    Shift = NullIfBlank(GetString(row, "Shift")),
                    Readings = GetInt(row, "Readings"),
                    ReadingsWithNoGo = GetInt(row, "ReadingsWithNoGo"),
                    ReadingsWithDefect = GetInt(row, "ReadingsWithDefect")
                });
            }

            foreach (Dictionary<string, object?> row in Rows(response, 2))
            {
                dashboard.Defects.Add(new InspectionDashboardDefectRow
                {
                    SurfaceDefectId = GetNullableInt(row, "SurfaceDefectId"),
                    SurfaceDefectName = GetString(row, "SurfaceDefectName"),
                    Color = GetString(row, "Color"),
                    DefectCount = GetInt(row, "DefectCount")
                });
            }

            foreach (Dictionary<string, object?> row in Rows(response, 3))
                dashboard.Sections.Add(ReadGroup(row, "SectionId", "SectionName"));

            foreach (Dictionary<string, object?> row in Rows(response, 4))
                dashboard.Heats.Add(ReadGroup(row, "HeatId", "HeatName"));

            // Result set 5 is optional: Rows yields nothing when the response has only five sets,
            // so DefectTrend stays empty rather than failing.
            foreach (Dictionary<string, object?> row in Rows(response, 5))
            {
                string color = GetString(row, "Color");

                dashboard.DefectTrend.Add(new InspectionDashboardDefectTrendRow
                {
                    BucketOrdinal = GetInt(row, "BucketOrdinal"),
                    BucketStartUtc = GetNullableDateTime(row, "BucketStartUtc") ?? DateTime.UtcNow,
                    ProductionDate = GetNullableDateTime(row, "ProductionDate"),
                    Shift = NullIfBlank(GetString(row, "Shift")),
                    TopRank = GetInt(row, "TopRank"),
                    SurfaceDefectName = GetString(row, "SurfaceDefectName"),
                    Color = string.IsNullOrWhiteSpace(color) ? null : color,
                    DefectCount = GetInt(row, "DefectCount")
                });
            }

            return dashboard;
        }

        /// <summary>NULL for a blank or absent string column.</summary>
        private static string? NullIfBlank(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>
        /// Reads the section or heat group the Worst panels are built from.
        /// </summary>
        /// <param name="row">Result set row.</param>
        /// <param name="idKey">Column holding the id - SectionId or HeatId.</param>
        /// <param name="nameKey">Column holding the display value.</param>
        /// <returns>The shaped group.</returns>
        private static InspectionDashboardGroupRow ReadGroup(Dictionary<string, object?> row, string idKey, string nameKey)
        {
            return new InspectionDashboardGroupRow
            {
                Id = GetInt(row, idKey),
                Name = GetString(row, nameKey),
                Readings = GetInt(row, "Readings"),
                ChecksRecorded = GetInt(row, "ChecksRecorded"),
                FailedChecks = GetInt(row, "FailedChecks"),
                Defects = GetInt(row, "Defects")
            };
        }

        /// <summary>
        /// Yields the non-null rows of one result set, by index.
        /// </summary>
        /// <param name="response">Stored procedure response.</param>
        /// <param name="index">Zero-based result set index.</param>
        /// <returns>Rows of the result set.</returns>
        private static IEnumerable<Dictionary<string, object?>> Rows(ExecuteResponse response, int index)
        {
            // A missing or short table list yields no rows instead of throwing, so optional result
            // sets read as empty.
            if (response?.Tables is null || response.Tables.Count <= index)
                yield break;

            List<Dictionary<string, object?>>? rows = response.Tables[index]?.Rows;
            if (rows is null)
                yield break;

            foreach (Dictionary<string, object?> row in rows)
                if (row is not null)
                    yield return row;
        }

        /// <summary>
        /// Formats a filter bound as a UTC SQL date string. NULL stays NULL.
        /// </summary>
        /// <param name="value">The filter bound with the offset the UI sent.</param>
        /// <returns>SQL date string, or NULL.</returns>
        private static string? AsSqlDate(DateTimeOffset? value)
        {
            // The offset the UI sent is folded into UTC first; 2026-03-01 00:00 at -05:00 becomes
            // "2026-03-01 05:00:00".
            return value?.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>Reads an int column, 0 when the row lacks it.</summary>
        /// <param name="row">Result set row.</param>
        /// <param name="key">Column name.</param>
        private static int GetInt(Dictionary<string, object?> row, string key)
        {
            // Absent, null and DBNull columns all read as 0, so counts are never null.
            return GetNullableInt(row, key) ?? 0;
        }

        /// <summary>
        /// Reads an int column that may be null.
        /// </summary>
        /// <param name="row">Result set row.</param>
        /// <param name="key">Column name.</param>
        private static int? GetNullableInt(Dictionary<string, object?> row, string key)
        {
            // DBNull is treated like a missing column; Convert.ToInt32 accepts the other numeric
            // column types the rows may hold.
            if (row.TryGetValue(key, out object? value) && value is not null and not DBNull)
                return Convert.ToInt32(value);

            return null;
        }

        /// <summary>
        /// Reads a string column, empty when the row lacks it.
        /// </summary>
        /// <param name="row">Result set row.</param>
        /// <param name="key">Column name.</param>
        private static string GetString(Dictionary<string, object?> row, string key)
        {
            if (row.TryGetValue(key, out object? value) && value is not null and not DBNull)
                return value.ToString() ?? "";

            return "";
        }

        /// <summary>
        /// Reads a datetime column that may be null.
        /// </summary>
        /// <param name="row">Result set row.</param>
        /// <param name="key">Column name.</param>
        private static DateTime? GetNullableDateTime(Dictionary<string, object?> row, string key)
        {
            if (row.TryGetValue(key, out object? value) && value is not null and not DBNull)
                return Convert.ToDateTime(value);

            return null;
        }

        private sealed record CardParts(string Title, string Subtitle, Action<IContainer> Content, string? Footer);
    }
}
