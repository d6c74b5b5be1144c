/*
 * Builds a shift report for one shift: it reads the shift's identity and neighbours, a multi-table
 * report result and logbook entries through the injected execution service, maps each result row
 * into typed models, and lays those models out as a QuestPDF document. GetAllReportData is the
 * data entry point. It resolves the shift first, then runs the report query and the logbook query
 * side by side and merges them into one ShiftReportData. GenerateShiftReportPdf takes that object
 * and only describes the layout, leaving rendering to the caller. Report and logbook rows are
 * dictionaries of column name to value read through the lenient Get helpers at the bottom, while
 * the two shift-info lookups read their columns strictly by indexer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MES.Framework.API.Components.ShiftReport;
using MES.Framework.API.Models.ShiftReport;
using MESF.Core.API.Models;
using MESF.Core.API.Services;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Services
{
    /// <summary>
    /// PDF report generator for the mill shift.
    ///
    /// Layout follows the EVTAVO Mill #2 Shift Report reference:
    /// SHIFT NAVIGATION → SHIFT STATS → GANTT → PRODUCTION SUMMARY →
    /// CAMPAIGNS → COMPLETED PACKAGES → KPI CHARTS → (conditional) ROLL CHANGE ACTIVITY →
    /// DELAYS → LOGBOOK.
    /// </summary>
    public class ShiftReportService : IShiftReportService
    {
        /// <summary>
        /// Every query in this class goes through this service. During GetAllReportData two calls
        /// can be in flight on it at the same time.
        /// </summary>
        private readonly IExecutionService _executionService;

        /// <summary>
        /// Resolved once, when the type is first used, and shared by all instances. The zone covers
        /// both standard and daylight time, so a conversion subtracts five or four hours depending
        /// on the date. If the id cannot be found on the host, the lookup throws during type
        /// initialization and the class cannot be used at all.
        /// </summary>
        private static readonly TimeZoneInfo EstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

        /// <summary>
        /// Fails fast on a null service so the query helpers never need their own null check.
        /// </summary>
        public ShiftReportService(IExecutionService executionService)
        {
            _executionService = executionService ?? throw new ArgumentNullException(nameof(executionService));
        }

        /// <summary>
        /// Gathers everything the PDF needs for config.ShiftId. The shift lookup runs alone first,
        /// so an unknown shift fails before the heavier report query starts; only then do the
        /// report and logbook queries run side by side. Any failure inside the try, including a
        /// missing shift, reaches the caller as a new Exception with a prefixed message and the
        /// original as InnerException. Callers that need the root cause must unwrap it. A null
        /// config is the one case rejected with ArgumentNullException before the try block.
        /// </summary>
        public async Task<ShiftReportData> GetAllReportData(ShiftReportConfig config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            try
            {
                // GetShiftInfo already throws on an empty result, so the null test below is a
                // second guard. Either way the message "No data available for this shift" ends up
                // inside the wrapping exception.
                var shiftInfo = await GetShiftInfo(config.ShiftId);
                if (shiftInfo == null)
                {
                    throw new Exception("No data available for this shift");
                }

                // Both tasks are started before either is awaited, so the two backend calls
                // overlap. The logbook call swallows its own errors and yields a list, so only
                // report-data failures can fault the WhenAll below.
                var reportDataTask = GetShiftReportData(config.ShiftId);
                var logbookTask = GetLogbookData(config.ShiftId, config.AssetId);

                // After WhenAll completes, the two awaits below return the already finished
                // results without waiting again.
                await Task.WhenAll(reportDataTask, logbookTask);

                // Deconstruction is positional, so these names must stay in the same order as the
                // tuple declared on GetShiftReportData. Swapping the two carrier lists, which
                // share a type, would still compile and silently exchange them.
                var (stats, kpi, gantt, campaigns, delays, productionSummary, rollingTime, uninstalledCarriers, installedCarriers, passChanges, incentive, stackerBundles, pushRateData) = await reportDataTask;
                var logbook = await logbookTask;

                // Copies every piece into the model unchanged. ShiftInfo comes from the first
                // lookup, not from the report tables.
                return new ShiftReportData
                {
                    ShiftInfo = shiftInfo,
                    ShiftStats = stats,
                    KPI = kpi,
                    Gantt = gantt,
                    Campaigns = campaigns,
                    ProductionSummary = productionSummary,
                    Delays = delays,
                    Logbook = logbook,
                    RollingTime = rollingTime,
                    UninstalledCarriers = uninstalledCarriers,
                    InstalledCarriers = installedCarriers,
                    PassChanges = passChanges,
                    Incentive = incentive,
                    StackerBundles = stackerBundles,
                    PushRateData = pushRateData
                };
            }
            catch (Exception ex)
            {
                // An exception from GetShiftReportData is already wrapped once, so its message
                // arrives here as "Error creating Shift Report PDF: Error calling
                // M2.GetShiftReport: …".
                throw new Exception($"Error creating Shift Report PDF: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Builds a QuestPDF document description from already loaded data and returns it in a
        /// completed task. No I/O happens here. data.ShiftInfo must be non-null, because the title
        /// is built from it before the layout. The other members are handed to the components as
        /// they are, and only the three roll-change lists are null-checked here.
        /// </summary>
        public Task<IDocument> GenerateShiftReportPdf(ShiftReportData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // The date is formatted as MM/dd/yyyy, then the shift and crew are joined by a hyphen;
            // shift "D" and crew "B", for example, end the title with "D-B". The "/" in a custom
            // format is replaced by the current culture's date separator.
            var metadataTitle = $"Mill #2 Shift Report - " +
                $"{data.ShiftInfo.CurrentProductionDate:MM/dd/yyyy} " +
                $"{data.ShiftInfo.CurrentShift}-{data.ShiftInfo.CurrentCrew}";

            // The lambdas passed to Document.Create are stored and run when the document is
            // generated, so the data object should stay unchanged until the caller produces
            // output.
            var document = Document.Create(container =>
            {
                container.Page(page =>
                {
                    // One page definition covers the whole report. Content that overflows
                    // continues onto further A4 pages with the same 1 cm margin on every side.
                    page.Size(PageSizes.A4);
                    page.Margin(1, Unit.Centimetre);

                    // Sections stack in a single column. Blocks wrapped in ShowEntire move whole
                    // to the next page when they do not fit in the remaining space.
                    // EnsureSpace(120) starts a table on a new page when fewer than 120 points
                    // remain, so a table never begins in a sliver at a page bottom. ShowEntire
                    // content taller than a full page cannot be placed, so those blocks must stay
                    // within one page.
                    page.Content().Column(column =>
                    {
                        // Header
                        column.Item().AlignCenter().Text("EVTAVO Mill #2 Shift Report").FontSize(20).Bold();
                        // Empty fixed-height items act as spacers: 6 points under the title and 18
                        // points after each later section.
                        column.Item().Height(6);

                        // 1. Shift navigation (prev / current / next shifts)
                        column.Item().Component(new ShiftNavigatorComponent(data.ShiftInfo));
                        column.Item().Height(18);

                        // 2. Shift stats (Tons Billeted / Bundled, Total time, Mill Yield,
                        //    Total Yield, Cobbles, Adjustments, Production/Delays/Gap,
                        //    Shift TPH, Bundler Uptime)
                        column.Item().ShowEntire().Component(new ShiftStatsNativeComponent(
                            data.ShiftStats, data.KPI,
                            data.RollingTime, null,
                            data.Incentive, data.PushRateData,
                            ShiftStatsNativeComponent.RenderMode.SummaryOnly,
                            ShiftStatsNativeComponent.SummaryLayout.Mill2Pdf));
                        column.Item().Height(18);

                        // 3. Gantt chart (Plate / Billeting / Bundling / Delays)
                        column.Item().ShowEntire().Component(new GanttChartComponent(
                            data.Gantt, data.ShiftInfo.CurrentStart, data.ShiftInfo.CurrentEnd, 180));
                        // The Gantt receives its time window from ShiftInfo's CurrentStart and
                        // CurrentEnd, not from the report tables.
                        column.Item().Height(18);

                        // 4. Production summary per section
                        column.Item().Component(new ProductionSummaryTableComponent(
                            data.ProductionSummary, hiddenColumns: null));
                        column.Item().Height(18);

                        // 5. Campaigns / heats
                        column.Item().EnsureSpace(120).Component(new CampaignsTableComponent(
                            data.Campaigns, hiddenColumns: null));
                        column.Item().Height(18);

                        // 5b. Completed packages (all bundles produced this shift)
                        column.Item().Component(new StackerBundlesTableComponent(data.StackerBundles));
                        // Completed packages come straight from report table 14. An empty list is
                        // still handed to the component.
                        column.Item().Height(18);

                        // 6. Trends graph row (TPH Trend + Uptime + Push Rate) — before changes so charts sit alone at top of page 2
                        column.Item().Component(new ShiftStatsNativeComponent(
                            data.ShiftStats, data.KPI, data.RollingTime, null,
                            data.Incentive, data.PushRateData,
                            ShiftStatsNativeComponent.RenderMode.KpiChartsOnly));
                        // The second ShiftStatsNativeComponent receives the same inputs as the
                        // summary block, with KpiChartsOnly selecting the chart part. Its layout
                        // argument is omitted here, unlike the Mill2Pdf layout passed above.
                        column.Item().Height(18);

                        // 8. Roll change activity (conditional)
                        if ((data.UninstalledCarriers?.Any() ?? false) ||
                            (data.InstalledCarriers?.Any() ?? false) ||
                            (data.PassChanges?.Any() ?? false))
                        {
                            // Shown only when at least one of the three lists is non-null and
                            // non-empty, because ?? false treats a null list as absent. With no
                            // roll-change data the section and its spacer are dropped together.
                            // The component still receives all three lists, any of which may be
                            // null or empty.
                            column.Item().ShowEntire().Component(new CarrierChangesTableComponent(
                                data.UninstalledCarriers,
                                data.InstalledCarriers,
                                data.PassChanges));
                            column.Item().Height(18);
                        }

                        // 9. Delays
                        column.Item().EnsureSpace(120).Component(new DelaysTableComponent(data.Delays));
                        // The logbook table comes last and has no trailing spacer. Its list comes
                        // from GetLogbookData, which is never null.
                        column.Item().Height(18);

                        // 10. Logbook entries
                        column.Item().Component(new LogbookTableComponent(data.Logbook));
                    });
                });
            })
            .WithMetadata(new DocumentMetadata
            {
                Title = metadataTitle,
                Author = "EVTAVO Mill #2",
                Creator = "Mill Shift Report Service"
            });

            // The work above is synchronous; the document is wrapped in an already completed task.
            return Task.FromResult<IDocument>(document);
        }

        // ---------------------------------------------------------------------
        // Validation
        // ---------------------------------------------------------------------

        public async Task<bool> ValidateShiftData(int shiftId)
        {
            // Only positive ids are accepted, and zero or a negative id throws before any backend
            // call. The check reuses the shift lookup method but sends only ShiftId.
            if (shiftId <= 0)
                throw new ArgumentException("Invalid shift ID", nameof(shiftId));

            var request = new ExecuteRequest
            {
                Method = "MES.GetShiftByParameters",
                Parameters = new List<Parameter>
                {
                    new Parameter { Name = "ShiftId", Value = shiftId }
                }
            };

            var response = await ExecuteWithoutUserWrapped(request);
            // True only when the first table has at least one row. A null response, table list or
            // row collection makes the comparison with null, which yields false.
            return response?.Tables?[0]?.Rows?.Count > 0;
        }

        /// <summary>
        /// Task.Run moves the synchronous ExecuteWithoutUser call onto a thread-pool thread, so the
        /// calling thread is released while it runs and the two calls in GetAllReportData can
        /// overlap. Exceptions thrown by the call surface at the await.
        /// </summary>
        private async Task<ExecuteResponse> ExecuteWithoutUserWrapped(ExecuteRequest request)
        {
            // Run the service call on a background thread to avoid blocking any threads
            return await Task.Run(() => _executionService.ExecuteWithoutUser(request));
        }

        // ---------------------------------------------------------------------
        // Time zone conversion
        // ---------------------------------------------------------------------

        private static DateTime ConvertToLocalTime(DateTime utcTime)
        {
            // Treats the input as UTC: 12:00 UTC becomes 07:00 in January and 08:00 in July.
            // ConvertTimeFromUtc rejects a DateTime whose Kind is Local with an ArgumentException
            // and takes Unspecified values as UTC.
            return TimeZoneInfo.ConvertTimeFromUtc(utcTime, EstTimeZone);
        }

        private static string ConvertToLocalTimeWithFormat(DateTime utcTime, string format)
        {
            // The format string is applied to the converted local time using the current culture.
            return ConvertToLocalTime(utcTime).ToString(format);
        }

        // ---------------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------------

        private static int MapShiftToInt(string shift)
        {
           // Compares in upper case, so "d", "Day" and "1" all give 1, and "n", "night" and "2"
           // give 2. Anything else, including an empty string and null, is treated as 1. With
           // null, the null-conditional leaves null, which only the discard arm matches.
           return shift?.ToUpper() switch
           {
              "D" => 1,
              "N" => 2,
              "DAY" => 1,
              "NIGHT" => 2,
              "1" => 1,
              "2" => 2,
              _ => 1
           };
        }

        // ---------------------------------------------------------------------
        // Shift info
        // ---------------------------------------------------------------------

        public async Task<ShiftInfo> GetShiftInfoByDateAndShiftAsync(DateTime productionDate, string shift, int? assetId = null)
        {
            // The shift text is reduced to 1 or 2 before the query, while the exception message
            // below still shows the caller's original string.
            var productionShift = MapShiftToInt(shift);

            // ShiftId is sent explicitly as null so the query selects by date and shift number.
            // AssetId is passed as given, null included.
            var parameters = new List<Parameter>
            {
                new Parameter { Name = "ShiftId", Value = null }, // no ShiftId limits, use ProductionDate + ProductionShift
                new Parameter { Name = "ProductionDate", Value = productionDate },
                new Parameter { Name = "ProductionShift", Value = productionShift },
                new Parameter { Name = "AssetId", Value = assetId },
            };

            var request = new ExecuteRequest
            {
                Method = "MES.GetShiftByParameters",
                Parameters = parameters
            };

            var response = await ExecuteWithoutUserWrapped(request);

            // Only the first row is used if several come back.
            if (response?.Tables?[0]?.Rows?.Count > 0)
            {
                var row = response.Tables[0].Rows[0];
                // Unlike the Get helpers, these reads are strict. The indexer throws
                // KeyNotFoundException for a missing column, and Convert.ToInt32 or
                // Convert.ToDateTime throw InvalidCastException on DBNull, so every id, date and
                // time for the previous, current and next shifts must be present. The shift and
                // crew strings tolerate DBNull, which turns into an empty string.
                return new ShiftInfo
                {
                    CurrentShiftId = Convert.ToInt32(row["CurrentShiftId"]),
                    CurrentProductionDate = Convert.ToDateTime(row["CurrentProductionDate"]),
                    CurrentProductionShift = Convert.ToInt32(row["CurrentProductionShift"]),
                    CurrentShift = row["CurrentShift"]?.ToString(),
                    CurrentCrew = row["CurrentCrew"]?.ToString(),
                    CurrentStart = Convert.ToDateTime(row["CurrentStart"]),
                    CurrentEnd = Convert.ToDateTime(row["CurrentEnd"]),

                    PreviousShiftId = Convert.ToInt32(row["PreviousShiftId"]),
                    PreviousProductionDate = Convert.ToDateTime(row["PreviousProductionDate"]),
                    PreviousProductionShift = Convert.ToInt32(row["PreviousProductionShift"]),
                    PreviousShift = row["PreviousShift"]?.ToString(),
                    PreviousCrew = row["PreviousCrew"]?.ToString(),
                    PreviousStart = Convert.ToDateTime(row["PreviousStart"]),
                    PreviousEnd = Convert.ToDateTime(row["PreviousEnd"]),

                    NextShiftId = Convert.ToInt32(row["NextShiftId"]),
                    NextProductionDate = Convert.ToDateTime(row["NextProductionDate"]),
                    NextProductionShift = Convert.ToInt32(row["NextProductionShift"]),
                    NextShift = row["NextShift"]?.ToString(),
                    NextCrew = row["NextCrew"]?.ToString(),
                    NextStart = Convert.ToDateTime(row["NextStart"]),
                    NextEnd = Convert.ToDateTime(row["NextEnd"])
                };
            }

            // Reached when the response, its first table or its rows are null or empty. The date
            // is printed as yyyy-MM-dd.
            throw new Exception($"Shift not found for date {productionDate:yyyy-MM-dd} and shift {shift}.");
        }

        /// <summary>
        /// With a shiftId the lookup is keyed by it. With null the parameter list is sent empty,
        /// and which shift comes back is decided by the backend method. Columns are mapped with the
        /// same strict reads as in GetShiftInfoByDateAndShiftAsync, and an empty result throws
        /// rather than returning null.
        /// </summary>
        public async Task<ShiftInfo> GetShiftInfo(int? shiftId = null)
        {
            var parameters = new List<Parameter>();

            // Unlike the date-based lookup, a missing ShiftId is left out of the list rather than
            // sent as null.
            if (shiftId.HasValue)
            {
                parameters.Add(new Parameter { Name = "ShiftId", Value = shiftId.Value });
            }

            var request = new ExecuteRequest
            {
                Method = "MES.GetShiftByParameters",
                Parameters = parameters
            };

            var response = await ExecuteWithoutUserWrapped(request);

            // One test covers a null response, table list, first table and row collection. Count
            // is read only after Rows is known to be non-null.
            if (response?.Tables?[0]?.Rows == null || response.Tables[0].Rows.Count == 0)
            {
                throw new Exception("No data available for this shift");
            }

            var row = response.Tables[0].Rows[0];
            // A null first row gets the same message as an empty result.
            if (row == null)
            {
                throw new Exception("No data available for this shift");
            }

            return new ShiftInfo
            {
                CurrentShiftId = Convert.ToInt32(row["CurrentShiftId"]),
                CurrentProductionDate = Convert.ToDateTime(row["CurrentProductionDate"]),
                CurrentProductionShift = Convert.ToInt32(row["CurrentProductionShift"]),
                CurrentShift = row["CurrentShift"]?.ToString(),
                CurrentCrew = row["CurrentCrew"]?.ToString(),
                CurrentStart = Convert.ToDateTime(row["CurrentStart"]),
                CurrentEnd = Convert.ToDateTime(row["CurrentEnd"]),

                PreviousShiftId = Convert.ToInt32(row["PreviousShiftId"]),
                PreviousProductionDate = Convert.ToDateTime(row["PreviousProductionDate"]),
                PreviousProductionShift = Convert.ToInt32(row["PreviousProductionShift"]),
                PreviousShift = row["PreviousShift"]?.ToString(),
                PreviousCrew = row["PreviousCrew"]?.ToString(),
                PreviousStart = Convert.ToDateTime(row["PreviousStart"]),
                PreviousEnd = Convert.ToDateTime(row["PreviousEnd"]),

                NextShiftId = Convert.ToInt32(row["NextShiftId"]),
                NextProductionDate = Convert.ToDateTime(row["NextProductionDate"]),
                NextProductionShift = Convert.ToInt32(row["NextProductionShift"]),
                NextShift = row["NextShift"]?.ToString(),
                NextCrew = row["NextCrew"]?.ToString(),
                NextStart = Convert.ToDateTime(row["NextStart"]),
                NextEnd = Convert.ToDateTime(row["NextEnd"])
            };
        }

        // ---------------------------------------------------------------------
        // Shift report data
        // ---------------------------------------------------------------------

        private async Task<(
            ShiftStatsData stats,
            KPIData kpi,
            GanttData gantt,
            List<CampaignRow> campaigns,
            List<DelayRow> delays,
            List<ProductionSummaryRow> productionSummary,
            RollingTimeRow? rollingTime,
            List<CarrierChangeRow> uninstalledCarriers,
            List<CarrierChangeRow> installedCarriers,
            List<PassChangeRow> passChanges,
            IncentiveData? incentive,
            List<StackerBundleRow> stackerBundles,
            List<PushRateCrewRow> pushRateData
        )> GetShiftReportData(int shiftId)
        {
            // Every result starts as an empty object or list, so a missing or short result set
            // yields zeros and empty sections instead of nulls. Only rollingTime and incentive
            // stay null when their tables are absent.
            var stats = new ShiftStatsData();
            var kpi = new KPIData();
            var gantt = new GanttData();
            var campaigns = new List<CampaignRow>();
            var delays = new List<DelayRow>();
            var productionSummary = new List<ProductionSummaryRow>();
            RollingTimeRow rollingTime = null;
            var uninstalledCarriers = new List<CarrierChangeRow>();
            var installedCarriers = new List<CarrierChangeRow>();
            var passChanges = new List<PassChangeRow>();
            IncentiveData incentive = null;
            var stackerBundles = new List<StackerBundleRow>();
            var pushRateData = new List<PushRateCrewRow>();

            try
            {
                // Tables are read by position, 0 through 15, and any further tables are ignored.
                // Reordering result sets in the backend would shift every later mapping.
                var request = new ExecuteRequest
                {
                    Method = "M2.GetShiftReport",
                    Parameters = new List<Parameter>
                {
                    new Parameter { Name = "ShiftId", Value = shiftId }
                }
                };

                var response = await ExecuteWithoutUserWrapped(request);
                // When nothing came back, the default-filled tuple is returned and all mapping is
                // skipped.
                if (response?.Tables == null || response.Tables.Count == 0)
                    return (stats, kpi, gantt, campaigns, delays, productionSummary, rollingTime,
                            uninstalledCarriers, installedCarriers, passChanges, incentive, stackerBundles, pushRateData);

                // Table 0 – ShiftStats
                if (response.Tables.Count > 0 && response.Tables[0]?.Rows?.Count > 0)
                {
                    // Single-row tables (0, 1, 7 and 13) use only their first row. List tables (2
                    // to 6, 8 to 12, 14 and 15) map every row.
                    var row = response.Tables[0].Rows[0];
                    if (row != null)
                    {
                        // Columns absent from the row become 0, an empty string or null through
                        // the Get helpers rather than throwing, so a renamed column shows up as a
                        // zero or blank in the PDF instead of an error.
                        stats.ShiftId = GetInt(row, "ShiftId");
                        stats.ShiftName = GetString(row, "ShiftName");
                        stats.BilletTons = GetDecimal(row, "BilletTons");
                        stats.BilletPcs = GetInt(row, "BilletPcs");
                        stats.RolledTons = GetDecimal(row, "RolledTons");
                        stats.FinishedTons = GetDecimal(row, "FinishedTons");
                        stats.FinishedBundles = GetInt(row, "FinishedBundles");
                        // Yield, production, delay, gap and TPH use nullable reads, so no value
                        // stays distinct from zero. BudgetTPH, TargetTPH, HoursActual and the
                        // push-time figures turn a missing value into 0.
                        stats.MillYield = GetNullableDecimal(row, "MillYield");
                        stats.FinishedYield = GetNullableDecimal(row, "FinishedYield");
                        stats.TotalCobbles = GetInt(row, "TotalCobbles");
                        stats.TotalAdjustments = GetInt(row, "TotalAdjustments");
                        stats.Production = GetNullableDecimal(row, "Production");
                        stats.Delays = GetNullableDecimal(row, "Delays");
                        stats.GapTime = GetNullableDecimal(row, "GapTime");
                        stats.TPH = GetNullableDecimal(row, "TPH");
                        stats.BudgetTPH = GetDecimal(row, "BudgetTPH");
                        stats.TargetTPH = GetDecimal(row, "TargetTPH");
                        stats.HoursActual = GetDecimal(row, "HoursActual");
                        stats.AvgPushTimeSecondsCurrent = GetDecimal(row, "AvgPushTimeSecondsCurrent");
                        stats.AvgPushTimeSecondsPrevious = GetDecimal(row, "AvgPushTimeSecondsPrevious");
                        stats.MinPushTimeSeconds = GetDecimal(row, "MinPushTimeSeconds");
                        stats.MaxPushTimeSeconds = GetDecimal(row, "MaxPushTimeSeconds");
                    }
                }

                // Table 1 – KPIData
                if (response.Tables.Count > 1 && response.Tables[1]?.Rows?.Count > 0)
                {
                    var row = response.Tables[1].Rows[0];
                    if (row != null)
                    {
                        kpi.TPH = GetDecimal(row, "TPH");
                        kpi.TPHActualAvg = GetDecimal(row, "TPHActualAvg");
                        kpi.TPHBudget = GetDecimal(row, "TPHBudget");
                        kpi.TPHTarget = GetDecimal(row, "TPHTarget");
                        kpi.TPHAvgLastHour = GetDecimal(row, "TPHAvgLastHour");
                        kpi.Uptime = GetDecimal(row, "Uptime");
                        kpi.UptimeMillsOn = GetDecimal(row, "UptimeMillsOn");
                        kpi.HoursAvailable = GetDecimal(row, "HoursAvailable");
                        kpi.UptimePercentage = GetDecimal(row, "UptimePercentage");
                        kpi.AvgTPHDuringUptime = GetDecimal(row, "AvgTPHDuringUptime");
                        kpi.PushRateActual = GetDecimal(row, "PushRateActual");
                        // KPI fields map from same-named columns with these exceptions:
                        // PushRateActualAvg reads PushRateWithDelays, and ProductivityTPH, two
                        // lines down, reads ProductivityOverTarget.
                        kpi.PushRateActualAvg = GetDecimal(row, "PushRateWithDelays");
                        kpi.PushRateScheduled = GetDecimal(row, "PushRateScheduled");
                        kpi.Productivity = GetDecimal(row, "Productivity");
                        kpi.ProductivityTPH = GetDecimal(row, "ProductivityOverTarget");
                        // This reads the same HoursAvailable column as kpi.HoursAvailable above,
                        // so the two always hold equal values.
                        kpi.ProductivityHoursAvailable = GetDecimal(row, "HoursAvailable");
                        kpi.TPHPct = GetDecimal(row, "TPHPct");
                        kpi.UptimePct = GetDecimal(row, "UptimePct");
                        kpi.PushRatePct = GetDecimal(row, "PushRatePct");
                        // The columns from Red through Weird for TPH, uptime, push rate and
                        // productivity are copied unchanged. Any missing one becomes 0.
                        kpi.TPHRed = GetDecimal(row, "TPHRed");
                        kpi.TPHOrange = GetDecimal(row, "TPHOrange");
                        kpi.TPHYellow = GetDecimal(row, "TPHYellow");
                        kpi.TPHGreenSoft = GetDecimal(row, "TPHGreenSoft");
                        kpi.TPHGreenNormal = GetDecimal(row, "TPHGreenNormal");
                        kpi.TPHGreenHard = GetDecimal(row, "TPHGreenHard");
                        kpi.TPHWeird = GetDecimal(row, "TPHWeird");
                        kpi.UptimeRed = GetDecimal(row, "UptimeRed");
                        kpi.UptimeOrange = GetDecimal(row, "UptimeOrange");
                        kpi.UptimeYellow = GetDecimal(row, "UptimeYellow");
                        kpi.UptimeGreenSoft = GetDecimal(row, "UptimeGreenSoft");
                        kpi.UptimeGreenNormal = GetDecimal(row, "UptimeGreenNormal");
                        kpi.UptimeGreenHard = GetDecimal(row, "UptimeGreenHard");
                        kpi.UptimeWeird = GetDecimal(row, "UptimeWeird");
                        kpi.PushRateRed = GetDecimal(row, "PushRateRed");
                        kpi.PushRateOrange = GetDecimal(row, "PushRateOrange");
                        kpi.PushRateYellow = GetDecimal(row, "PushRateYellow");
                        kpi.PushRateGreenSoft = GetDecimal(row, "PushRateGreenSoft");
                        kpi.PushRateGreenNormal = GetDecimal(row, "PushRateGreenNormal");
                        kpi.PushRateGreenHard = GetDecimal(row, "PushRateGreenHard");
                        kpi.PushRateWeird = GetDecimal(row, "PushRateWeird");
                        kpi.ProductivityRed = GetDecimal(row, "ProductivityRed");
                        kpi.ProductivityOrange = GetDecimal(row, "ProductivityOrange");
                        kpi.ProductivityYellow = GetDecimal(row, "ProductivityYellow");
                        kpi.ProductivityGreenSoft = GetDecimal(row, "ProductivityGreenSoft");
                        kpi.ProductivityGreenNormal = GetDecimal(row, "ProductivityGreenNormal");
                        kpi.ProductivityGreenHard = GetDecimal(row, "ProductivityGreenHard");
                        kpi.ProductivityWeird = GetDecimal(row, "ProductivityWeird");
                    }
                }

                // Table 2 – Gantt production segments
                if (response.Tables.Count > 2)
                {
                    // A table that exists with null rows is skipped, and an empty one adds
                    // nothing.
                    if (response.Tables[2]?.Rows != null)
                    {
                        foreach (var row in response.Tables[2].Rows)
                        {
                            // Start falls back to DateTime.MinValue when absent. Duration goes
                            // through Convert.ToInt32, which rounds a fractional value to the
                            // nearest integer with ties to even, so 2.5 becomes 2 and 3.5 becomes
                            // 4.
                            gantt.Production.Add(new GanttProductionRow
                            {
                                SectionId = GetInt(row, "SectionId"),
                                SectionName = GetString(row, "SectionName"),
                                HeatId = GetInt(row, "HeatId"),
                                HeatName = GetString(row, "HeatName"),
                                Start = GetDateTime(row, "Start"),
                                End = GetDateTime(row, "End"),
                                Duration = GetInt(row, "Duration"),
                                TPH = GetDecimal(row, "TPH"),
                                Billets = GetInt(row, "Billets"),
                                Weight = GetDecimal(row, "Weight"),
                                PushRate = GetDecimal(row, "PushRate"),
                            });
                        }
                    }
                }

                // Table 3 – Gantt delay segments
                if (response.Tables.Count > 3)
                {
                    if (response.Tables[3]?.Rows != null)
                    {
                        foreach (var row in response.Tables[3].Rows)
                        {
                            // End is nullable while Start is not, so an open delay keeps End null
                            // and a missing Start becomes DateTime.MinValue.
                            gantt.Delays.Add(new GanttDelayRow
                            {
                                DelayId = GetInt(row, "DelayId"),
                                Start = GetDateTime(row, "Start"),
                                End = GetNullableDateTime(row, "End"),
                                Duration = GetInt(row, "Duration"),
                                DelayCategoryName = GetString(row, "DelayCategoryName"),
                                DelayCategoryColor = GetString(row, "DelayCategoryColor")
                            });
                        }
                    }
                }

                // Table 4 – Campaigns / heats
                if (response.Tables.Count > 4)
                {
                    if (response.Tables[4]?.Rows != null)
                    {
                        foreach (var row in response.Tables[4].Rows)
                        {
                            // Lost-tons percentages for the macro-to-micro chain.
                            // "Charged" yield-loss = share of what was charged to
                            // the mill that was rejected (macro loss). "Rolled"
                            // yield-loss = of what was left after rejects, how
                            // much was not rolled (micro loss).
                            var chargedCold   = GetNullableDecimal(row, "ChargedColdTons");
                            var rolledCold    = GetNullableDecimal(row, "RolledColdTons");
                            var rejectedCold  = GetNullableDecimal(row, "RejectedColdTons");

                            // With 100 tons charged, 5 rejected and 90 rolled, ChargedYieldLoss is
                            // 5 / 100 × 100 = 5. The rolled base is 95, so RolledYieldLoss is (95
                            // − 90) / 95 × 100 ≈ 5.26. A missing or zero charged value leaves
                            // ChargedYieldLoss null, and a missing rejected value counts as 0.
                            decimal? chargedYieldLoss = null;
                            if (chargedCold.HasValue && chargedCold.Value > 0m)
                                chargedYieldLoss = (rejectedCold ?? 0m) / chargedCold.Value * 100m;

                            decimal? rolledYieldLoss = null;
                            // rolledTotal is computed even when charged is null, and is then 0 or
                            // negative; charged null with rejected 3, for example, gives −3. The >
                            // 0 test then fails and RolledYieldLoss stays null, which also avoids
                            // dividing by zero. Rolled tons above the base produce a negative
                            // loss.
                            var rolledTotal = (chargedCold ?? 0m) - (rejectedCold ?? 0m);
                            if (rolledTotal > 0m)
                                rolledYieldLoss = (rolledTotal - (rolledCold ?? 0m)) / rolledTotal * 100m;

                            // Campaign values keep null for missing columns, except HeatName,
                            // which becomes an empty string. The computed percentages are stored
                            // without rounding.
                            campaigns.Add(new CampaignRow
                            {
                                CampaignId = GetNullableInt(row, "CampaignId"),
                                HeatId = GetNullableInt(row, "HeatId"),
                                HeatName = GetString(row, "HeatName"),
                                ChargedColdTons = chargedCold,
                                ChargedBillets = GetNullableInt(row, "ChargedBillets"),
                                RolledColdTons = rolledCold,
                                RolledBillets = GetNullableInt(row, "RolledBillets"),
                                TonsPerHour = GetNullableDecimal(row, "TonsPerHour"),
                                Duration = GetNullableInt(row, "Duration"),
                                CampaignDuration = GetNullableInt(row, "CampaignDuration"),
                                RejectedBillets = GetNullableInt(row, "RejectedBillets"),
                                Cobbles = GetNullableInt(row, "Cobbles"),
                                ChargedYieldLoss = chargedYieldLoss,
                                RolledYieldLoss = rolledYieldLoss,
                            });
                        }
                    }
                }

                // Table 5 – Delay segments
                if (response.Tables.Count > 5)
                {
                    if (response.Tables[5]?.Rows != null)
                    {
                        foreach (var row in response.Tables[5].Rows)
                        {
                            // Reads the same delay columns as table 3 plus code name, code path
                            // and comments. List delays and Gantt delays are built separately,
                            // each from its own table.
                            delays.Add(new DelayRow
                            {
                                DelayId = GetInt(row, "DelayId"),
                                Start = GetDateTime(row, "Start"),
                                End = GetNullableDateTime(row, "End"),
                                Duration = GetInt(row, "Duration"),
                                DelayCategoryName = GetString(row, "DelayCategoryName"),
                                DelayCategoryColor = GetString(row, "DelayCategoryColor"),
                                DelayCodeName = GetString(row, "DelayCodeName"),
                                DelayCodePath = GetString(row, "DelayCodePath"),
                                Comments = GetString(row, "Comments")
                            });
                        }
                    }
                }

                // Table 6 – Production summary per section
                if (response.Tables.Count > 6)
                {
                    if (response.Tables[6]?.Rows != null)
                    {
                        foreach (var row in response.Tables[6].Rows)
                        {
                            // Section counts and tonnages use non-nullable reads, so a missing one
                            // appears as 0, while Start and End may stay null.
                            productionSummary.Add(new ProductionSummaryRow
                            {
                                SectionId = GetInt(row, "SectionId"),
                                SectionName = GetString(row, "SectionName"),
                                HeatsCount = GetInt(row, "HeatsCount"),
                                Start = GetNullableDateTime(row, "Start"),
                                End = GetNullableDateTime(row, "End"),
                                Duration = GetInt(row, "Duration"),
                                CampaignDuration = GetInt(row, "CampaignDuration"),
                                ChargedBillets = GetInt(row, "ChargedBillets"),
                                ChargedColdTons = GetDecimal(row, "ChargedColdTons"),
                                RolledBillets = GetInt(row, "RolledBillets"),
                                RolledColdTons = GetDecimal(row, "RolledColdTons"),
                                RejectedBillets = GetInt(row, "RejectedBillets"),
                                RejectedColdTons = GetDecimal(row, "RejectedColdTons"),
                                Cobbles = GetInt(row, "Cobbles"),
                                AvgTonsPerHour = GetDecimal(row, "AvgTonsPerHour")
                            });
                        }
                    }
                }

                // Table 7 – Rolling time / roll-change clock
                if (response.Tables.Count > 7 && response.Tables[7]?.Rows?.Count > 0)
                {
                    var row = response.Tables[7].Rows[0];
                    if (row != null)
                    {
                        // rollingTime stays null when table 7 is absent or empty. When the row is
                        // present, each timer and name field can still be null or empty on its
                        // own.
                        rollingTime = new RollingTimeRow
                        {
                            TargetedRollingTimeSecs = GetNullableInt(row, "TargetedRollingTimeSecs"),
                            ExpectedRollOutTime = GetNullableDateTime(row, "ExpectedRollOutTime"),
                            ScheduledRollOutTime = GetNullableDateTime(row, "ScheduledRollOutTime"),
                            TimeLeftTillRollChangeSecs = GetNullableInt(row, "TimeLeftTillRollChangeSecs"),
                            TimeLeftColor = GetString(row, "TimeLeftColor"),
                            ElapsedRollingTimeSecs = GetNullableInt(row, "ElapsedRollingTimeSecs"),
                            ChangeoverTimeSecs = GetNullableInt(row, "ChangeoverTimeSecs"),
                            CurrentSectionName = GetString(row, "CurrentSectionName"),
                            NextSectionName = GetString(row, "NextSectionName"),
                            ScheduledRollChangeHours = GetNullableDecimal(row, "ScheduledRollChangeHours"),
                        };
                    }
                }

                // Table 8 – Uninstalled carriers
                if (response.Tables.Count > 8)
                {
                    if (response.Tables[8]?.Rows != null)
                    {
                        foreach (var row in response.Tables[8].Rows)
                        {
                            // SectionId, the selected pass and the time and tonnage fields are
                            // nullable, so missing values stay null. StandSortOrder defaults to 0
                            // when missing.
                            uninstalledCarriers.Add(new CarrierChangeRow
                            {
                                CarrierInstanceId = GetInt(row, "CarrierInstanceId"),
                                StandName = GetString(row, "StandName"),
                                StandSortOrder = GetInt(row, "StandSortOrder"),
                                CarrierName = GetString(row, "CarrierName"),
                                SectionId = GetNullableInt(row, "SectionId"),
                                SectionName = GetString(row, "SectionName"),
                                RollsetLetter = GetString(row, "RollsetLetter"),
                                TopRollName = GetString(row, "TopRollName"),
                                BottomRollName = GetString(row, "BottomRollName"),
                                SelectedPass = GetNullableInt(row, "SelectedPass"),
                                SelectedPassTons = GetNullableDecimal(row, "SelectedPassTons"),
                                InstalledAt = GetNullableDateTime(row, "InstalledAt"),
                                UninstalledAt = GetNullableDateTime(row, "UninstalledAt"),
                                CarrierTons = GetNullableDecimal(row, "CarrierTons")
                            });
                        }
                    }
                }

                // Table 9 – Installed carriers
                if (response.Tables.Count > 9)
                {
                    if (response.Tables[9]?.Rows != null)
                    {
                        foreach (var row in response.Tables[9].Rows)
                        {
                            // Same mapping as the uninstalled list except CarrierTons, which is
                            // not read for installed carriers and keeps the model's default.
                            installedCarriers.Add(new CarrierChangeRow
                            {
                                CarrierInstanceId = GetInt(row, "CarrierInstanceId"),
                                StandName = GetString(row, "StandName"),
                                StandSortOrder = GetInt(row, "StandSortOrder"),
                                CarrierName = GetString(row, "CarrierName"),
                                SectionId = GetNullableInt(row, "SectionId"),
                                SectionName = GetString(row, "SectionName"),
                                RollsetLetter = GetString(row, "RollsetLetter"),
                                TopRollName = GetString(row, "TopRollName"),
                                BottomRollName = GetString(row, "BottomRollName"),
                                SelectedPass = GetNullableInt(row, "SelectedPass"),
                                SelectedPassTons = GetNullableDecimal(row, "SelectedPassTons"),
                                InstalledAt = GetNullableDateTime(row, "InstalledAt"),
                                UninstalledAt = GetNullableDateTime(row, "UninstalledAt")
                            });
                        }
                    }
                }

                // Table 10 – Pass changes
                if (response.Tables.Count > 10)
                {
                    if (response.Tables[10]?.Rows != null)
                    {
                        foreach (var row in response.Tables[10].Rows)
                        {
                            // CurrentPass is non-nullable and becomes 0 when absent, whereas
                            // PreviousPass and PreviousPassTons stay null when missing.
                            passChanges.Add(new PassChangeRow
                            {
                                CarrierInstanceId = GetInt(row, "CarrierInstanceId"),
                                StandName = GetString(row, "StandName"),
                                StandSortOrder = GetInt(row, "StandSortOrder"),
                                CarrierName = GetString(row, "CarrierName"),
                                SectionId = GetNullableInt(row, "SectionId"),
                                SectionName = GetString(row, "SectionName"),
                                TopRollName = GetString(row, "TopRollName"),
                                BottomRollName = GetString(row, "BottomRollName"),
                                PreviousPass = GetNullableInt(row, "PreviousPass"),
                                CurrentPass = GetInt(row, "CurrentPass"),
                                Timestamp = GetNullableDateTime(row, "Timestamp"),
                                InstalledAt = GetNullableDateTime(row, "InstalledAt"),
                                UninstalledAt = GetNullableDateTime(row, "UninstalledAt"),
                                Status = GetString(row, "Status"),
                                PreviousPassTons = GetNullableDecimal(row, "PreviousPassTons")
                            });
                        }
                    }
                }

                // Table 11 – Roll change gantt track
                if (response.Tables.Count > 11)
                {
                    if (response.Tables[11]?.Rows != null)
                    {
                        foreach (var row in response.Tables[11].Rows)
                        {
                            // ScheduledRollChangeHours is read as non-nullable and becomes 0 when
                            // missing. The actual hours, remaining minutes and warning minutes may
                            // be null.
                            gantt.RollChanges.Add(new GanttRollChangeRow
                            {
                                EventId = GetInt(row, "EventId"),
                                PrevSectionName = GetString(row, "PrevSectionName"),
                                NextSectionName = GetString(row, "NextSectionName"),
                                Start = GetNullableDateTime(row, "Start"),
                                End = GetNullableDateTime(row, "End"),
                                ScheduledRollChangeHours = GetDecimal(row, "ScheduledRollChangeHours"),
                                ActualRollChangeHours = GetNullableDecimal(row, "ActualRollChangeHours"),
                                StatusCode = GetString(row, "StatusCode"),
                                RemainingMinutes = GetNullableInt(row, "RemainingMinutes"),
                                WarningThresholdMinutes = GetNullableInt(row, "WarningThresholdMinutes")
                            });
                        }
                    }
                }

                // Table 12 – Event-type gantt track
                if (response.Tables.Count > 12)
                {
                    if (response.Tables[12]?.Rows != null)
                    {
                        foreach (var row in response.Tables[12].Rows)
                        {
                            // Event rows go into the same GanttData as tables 2, 3 and 11, so this
                            // one call fills all four of its lists.
                            gantt.Events.Add(new GanttEventRow
                            {
                                EventId = GetInt(row, "EventId"),
                                EventTypeCode = GetString(row, "EventTypeCode"),
                                Start = GetDateTime(row, "Start"),
                                End = GetNullableDateTime(row, "End"),
                            });
                        }
                    }
                }

                // Table 13 – Incentive
                if (response.Tables.Count > 13 && response.Tables[13]?.Rows?.Count > 0)
                {
                    var row = response.Tables[13].Rows[0];
                    if (row != null)
                    {
                        // TargetTons, FinishedTons and IncPercent stay nullable. The IncRed
                        // through IncGreenHard columns become 0 when missing.
                        incentive = new IncentiveData
                        {
                            TargetTons = GetNullableDecimal(row, "TargetTons"),
                            FinishedTons = GetNullableDecimal(row, "FinishedTons"),
                            IncPercent = GetNullableDecimal(row, "IncPercent"),
                            IncRed = GetDecimal(row, "IncRed"),
                            IncOrange = GetDecimal(row, "IncOrange"),
                            IncYellow = GetDecimal(row, "IncYellow"),
                            IncGreenSoft = GetDecimal(row, "IncGreenSoft"),
                            IncGreenNormal = GetDecimal(row, "IncGreenNormal"),
                            IncGreenHard = GetDecimal(row, "IncGreenHard"),
                        };
                    }
                }

                // Table 14 – Stacker bundles
                if (response.Tables.Count > 14)
                {
                    if (response.Tables[14]?.Rows != null)
                    {
                        foreach (var row in response.Tables[14].Rows)
                        {
                            // Section, length, bundle and piece counts fall back to 0. Grade and
                            // heat ids, weight and the scrap counts keep null, so missing scrap
                            // columns give null rather than zero.
                            stackerBundles.Add(new StackerBundleRow
                            {
                                StackerBundleId = GetInt(row, "StackerBundleId"),
                                SectionId = GetInt(row, "SectionId"),
                                SectionName = GetString(row, "SectionName"),
                                GradeId = GetNullableInt(row, "GradeId"),
                                GradeName = GetString(row, "GradeName"),
                                HeatId = GetNullableInt(row, "HeatId"),
                                HeatName = GetString(row, "HeatName"),
                                LengthInches = GetInt(row, "LengthInches"),
                                GoodBundles = GetInt(row, "GoodBundles"),
                                GoodPiecesPerBundle = GetInt(row, "GoodPiecesPerBundle"),
                                TotalPieces = GetInt(row, "TotalPieces"),
                                TotalWeight = GetNullableDecimal(row, "TotalWeight"),
                                ScrapBundles = GetNullableInt(row, "ScrapBundles"),
                                ScrapPiecesPerBundle = GetNullableInt(row, "ScrapPiecesPerBundle"),
                                ScrapReason = GetString(row, "ScrapReason"),
                            });
                        }
                    }
                }

                // Table 15 – Push rate per crew
                if (response.Tables.Count > 15)
                {
                    if (response.Tables[15]?.Rows != null)
                    {
                        foreach (var row in response.Tables[15].Rows)
                        {
                            // IsCurrentCrew is true only when the column converts to exactly 1.
                            // Null, missing, 0 or any other number give false. Rows keep the order
                            // the backend returned them in.
                            pushRateData.Add(new PushRateCrewRow
                            {
                                Crew             = GetString(row, "Crew"),
                                Shift            = GetString(row, "Shift"),
                                PushRate         = GetNullableDecimal(row, "PushRate"),
                                PushRatePct      = GetNullableDecimal(row, "PushRatePct"),
                                ShiftStart       = GetNullableDateTime(row, "ShiftStart"),
                                ShiftEnd         = GetNullableDateTime(row, "ShiftEnd"),
                                ShiftId          = GetNullableInt(row, "ShiftId"),
                                IsCurrentCrew    = GetInt(row, "IsCurrentCrew") == 1,
                                SectionName      = GetString(row, "SectionName"),
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A conversion error from any table, such as non-numeric text in a numeric column,
                // ends up here. It is rethrown with the backend method name in the message and the
                // original as InnerException, and no partial result is returned.
                throw new Exception($"Error calling M2.GetShiftReport: {ex.Message}", ex);
            }

            // The tuple order here must match the declaration above and the deconstruction in
            // GetAllReportData.
            return (stats, kpi, gantt, campaigns, delays, productionSummary, rollingTime,
                    uninstalledCarriers, installedCarriers, passChanges, incentive, stackerBundles, pushRateData);
        }

        // ---------------------------------------------------------------------
        // Logbook
        // ---------------------------------------------------------------------

        private async Task<List<LogbookRow>> GetLogbookData(int shiftId, int? assetId)
        {
            // Whatever was collected is returned. Because the catch keeps entries added before a
            // failure, an error part-way through the rows gives a partial list rather than an
            // exception.
            var entries = new List<LogbookRow>();

            try
            {
                // AssetId falls back to 12 when the caller passes null. ShiftId is passed through
                // unchanged.
                var request = new ExecuteRequest
                {
                    Method = "LB.GetEntries",
                    Parameters = new List<Parameter>
                {
                    new Parameter { Name = "ShiftId", Value = shiftId },
                    new Parameter { Name = "AssetId", Value = assetId ?? 12 }
                }
                };

                var response = await ExecuteWithoutUserWrapped(request);
                // A null response, no tables or null rows give an empty list. Only the first table
                // is read.
                if (response?.Tables == null || response.Tables.Count == 0 || response.Tables[0]?.Rows == null)
                    return entries;

                foreach (var row in response.Tables[0].Rows)
                {
                    // EntryId and AttachmentCount fall back to 0, and CreateTimestamp falls back
                    // to DateTime.MinValue when missing. Title, Author and Content become empty
                    // strings.
                    entries.Add(new LogbookRow
                    {
                        EntryId = GetInt(row, "EntryId"),
                        CreateTimestamp = GetDateTime(row, "CreateTimestamp"),
                        Title = GetString(row, "Title"),
                        Author = GetString(row, "Author"),
                        Content = GetString(row, "Content"),
                        AttachmentCount = GetInt(row, "AttachmentCount")
                    });
                }
            }
            catch (Exception)
            {
                // Guard logbook errors so the report can complete even if this SP is unavailable/disabled.
            }

            return entries;
        }

        // ---------------------------------------------------------------------
        // Result mapping helpers
        // ---------------------------------------------------------------------

        private static int GetInt(Dictionary<string, object> row, string key)
        {
            // A missing key, null and DBNull all give 0, so an absent value looks like a real
            // zero; GetNullableInt keeps them apart. Convert.ToInt32 rounds fractions to the
            // nearest integer with ties to even. It throws OverflowException outside the int range
            // and FormatException for non-numeric text.
            if (row.TryGetValue(key, out var value) && value != null && value != DBNull.Value)
                return Convert.ToInt32(value);
            return 0;
        }

        private static decimal GetDecimal(Dictionary<string, object> row, string key)
        {
            // A missing key, null and DBNull give 0m. Other values go through Convert.ToDecimal,
            // which parses strings with the current culture.
            if (row.TryGetValue(key, out var value) && value != null && value != DBNull.Value)
                return Convert.ToDecimal(value);
            return 0m;
        }

        private static string GetString(Dictionary<string, object> row, string key)
        {
            // Any non-null value is stringified, so numbers and dates come back as text formatted
            // in the current culture. The ?? "" covers a ToString that returns null.
            if (row.TryGetValue(key, out var value) && value != null && value != DBNull.Value)
                return value.ToString() ?? "";
            // Missing values yield an empty string, never null, so callers can use the result
            // without a null check.
            return "";
        }

        private static int? GetNullableInt(Dictionary<string, object> row, string key)
        {
            // Same conversion as GetInt, but a missing key, null and DBNull give null instead of
            // 0.
            if (row.TryGetValue(key, out var value) && value != null && value != DBNull.Value)
                return Convert.ToInt32(value);
            return null;
        }

        private static decimal? GetNullableDecimal(Dictionary<string, object> row, string key)
        {
            // Same conversion as GetDecimal, but a missing key, null and DBNull give null instead
            // of 0m.
            if (row.TryGetValue(key, out var value) && value != null && value != DBNull.Value)
                return Convert.ToDecimal(value);
            return null;
        }

        private static DateTime GetDateTime(Dictionary<string, object> row, string key)
        {
            // Strings are parsed with the current culture, and a DateTime value is returned with
            // its Kind as it was.
            if (row.TryGetValue(key, out var value) && value != null && value != DBNull.Value)
                return Convert.ToDateTime(value);
            // DateTime.MinValue is a sentinel, not null, so callers that need to detect a missing
            // time must compare against it.
            return DateTime.MinValue;
        }

        private static DateTime? GetNullableDateTime(Dictionary<string, object> row, string key)
        {
            // Same conversion as GetDateTime, but a missing key, null and DBNull give null instead
            // of DateTime.MinValue.
            if (row.TryGetValue(key, out var value) && value != null && value != DBNull.Value)
                return Convert.ToDateTime(value);
            return null;
        }
    }
}
