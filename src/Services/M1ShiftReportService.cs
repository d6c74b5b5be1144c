/*
 * Loads every dataset for one Mill 1 shift from the execution service and lays it out as a
 * QuestPDF document. Callers first call GetAllReportData. It resolves the shift header, then
 * fetches the multi-table shift report, the logbook entries and a gap-time display setting
 * concurrently, and packs them into an M1ShiftReportData. GenerateShiftReportPdf then stacks that
 * data into a single page column. Every backend call goes through one thread-pool wrapper, and
 * result rows are read as string-keyed dictionaries through helpers that turn missing or
 * database-null values into defaults. Within GetAllReportData, header and shift report failures
 * are rethrown wrapped, while setting and logbook failures are logged and fall back.
 */
using MESF.Core.API.Models;
using MESF.Core.API.Services;
using MES.Framework.API.Models.ShiftReport;
using MES.Framework.API.Components.ShiftReport;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Collections.Generic;

namespace MES.Framework.API.Services {
    /// <summary>
    /// Implementation of shift report data service for Mill 1
    /// </summary>
    public class M1ShiftReportService : IM1ShiftReportService {
        /// <summary>
        /// Backend gateway shared by every fetch method; set once in the constructor and never null
        /// after it.
        /// </summary>
        private readonly IExecutionService _executionService;

        /// <summary>
        /// A null service is rejected here, so the fetch methods can call it without checking.
        /// </summary>
        public M1ShiftReportService(IExecutionService executionService) {
            _executionService = executionService ?? throw new ArgumentNullException(nameof(executionService));
        }

        /// <summary>
        /// Get all report data in one call - combines multiple data fetching methods.
        /// </summary>
        public async Task<M1ShiftReportData> GetAllReportData(ShiftReportConfig config) {
            // A null config fails fast with ArgumentNullException, before the try block, so it is
            // not wrapped in the generic exception below.
            if (config == null) {
                throw new ArgumentNullException(nameof(config));
            }

            // Any failure inside, including the exceptions thrown by GetShiftInfo and
            // GetShiftReportData, is rethrown as one Exception whose message is prefixed and whose
            // InnerException keeps the original.
            try {
                // The shift header is awaited on its own before anything else starts, so an
                // unknown shift id stops the report before the three other backend calls are
                // issued.
                var shiftInfo = await GetShiftInfo(config.ShiftId);
                if (shiftInfo == null) {
                    throw new Exception("No data available for this shift");
                }
                // The three tasks are started without awaiting, so their backend calls run side by
                // side; only then does WhenAll wait for all of them.
                var reportDataTask = GetShiftReportData(config.ShiftId);
                var logbookTask = GetLogbookData(config.ShiftId, config.AssetId);
                // If the setting is missing, unparsable or its read fails, 180 is used, so this
                // task never faults.
                var minGapTimeTask = GetSettingInt("MIN_GAP_TIME_DISPLAY_SECONDS", 180);
                // WhenAll faults if any task faults; only the shift report task can, since the
                // logbook and setting reads catch their own errors.
                await Task.WhenAll(reportDataTask, logbookTask, minGapTimeTask);
                // Awaiting an already completed task just returns its result, so these awaits do
                // not wait again; the tuple is unpacked by position into ten locals.
                var (stats, kpi, gantt, campaigns, delays, productionSummary, rollingTime, pushRateData, stackerBundles, incentive) = await reportDataTask;
                var logbook = await logbookTask;
                var minGapTimeDisplaySeconds = await minGapTimeTask;

                // Each fetched part is copied into one data object, which is the only input
                // GenerateShiftReportPdf needs.
                return new M1ShiftReportData {
                    ShiftInfo = shiftInfo,
                    ShiftStats = stats,
                    KPI = kpi,
                    Gantt = gantt,
                    Campaigns = campaigns,
                    ProductionSummary = productionSummary,
                    Delays = delays,
                    Logbook = logbook,
                    RollingTime = rollingTime,
                    MinGapTimeDisplaySeconds = minGapTimeDisplaySeconds,
                    PushRateData = pushRateData,
                    StackerBundles = stackerBundles,
                    Incentive = incentive
                };
            } catch (Exception ex) {
                // The message keeps the inner message text appended, e.g. a shift lookup failure
                // becomes the prefix followed by "No data available for this shift".
                throw new Exception("Error creating M1 Shift Report PDF: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Generate the Shift Report PDF document
        /// </summary>
        public Task<IDocument> GenerateShiftReportPdf(M1ShiftReportData data) {
            // ShiftInfo is dereferenced below without a check, so data must come from
            // GetAllReportData or otherwise carry a non-null ShiftInfo.
            if (data == null) {
                throw new ArgumentNullException(nameof(data));
            }

            // The document title uses the production date formatted as MM/dd/yyyy, then the shift
            // and crew joined by a hyphen; a null shift or crew string interpolates as empty.
            var title = $"Mill #1 Shift Report - {data.ShiftInfo.CurrentProductionDate:MM/dd/yyyy} {data.ShiftInfo.CurrentShift}-{data.ShiftInfo.CurrentCrew}";
            // Document.Create only records the layout callbacks; QuestPDF runs them when the
            // returned document is generated, so rendering errors surface at that point and not in
            // this method.
            var document = Document.Create(container => {
                container.Page(page => {
                    // One A4 page definition with 1 cm margins; the single Column flows onto as
                    // many pages as the content needs.
                    page.Size(PageSizes.A4);
                    page.Margin(1, Unit.Centimetre);
                    page.Content().Column(column => {
                        column.Item().AlignCenter().Text("EVTAVO Mill #1 Shift Report")
                            .FontSize(20)
                            .Bold();
                        // Height-only items act as vertical spacers between sections (6 and 18
                        // points).
                        column.Item().Height(6);
                        // The navigator component receives the whole ShiftInfo, including previous
                        // and next shift values read by GetShiftInfo.
                        column.Item().Component(new ShiftNavigatorComponent(data.ShiftInfo));
                        column.Item().Height(18);

                        // Summary strip: KPI cards + rolling bar
                        var summaryExcludeKpis = new HashSet<string> { "Billet Tons", "Finished Tons", "Mill Yield", "Fin. Yield", "Cobbles" };
                        // ShowEntire keeps the summary strip from being split across a page break;
                        // it is moved whole to the next page instead.
                        column.Item()
                            .ShowEntire()
                            .Component(new ShiftStatsNativeComponent(
                                data.ShiftStats,
                                data.KPI,
                                data.RollingTime,
                                summaryExcludeKpis,
                                null,
                                data.PushRateData,
                                ShiftStatsNativeComponent.RenderMode.SummaryOnly,
                                ShiftStatsNativeComponent.SummaryLayout.Mill1Pdf));
                        // Same 18-point gap used between every section below.
                        column.Item().Height(18);

                        // The Gantt chart is bounded by the current shift's start and end, and the
                        // setting value from GetSettingInt controls its gap display; ShowEntire
                        // again prevents a split.
                        column.Item()
                            .ShowEntire()
                            .Component(new GanttChartComponent(data.Gantt, data.ShiftInfo.CurrentStart, data.ShiftInfo.CurrentEnd, data.MinGapTimeDisplaySeconds));
                        column.Item().Height(18);

                        // Production Summary table
                        var summaryExcludeColumns = new HashSet<string> { "Rejects", "Cobbles", "Charged Yield Loss", "Rolled Yield Loss" };
                        // The same exclusion set is reused by the campaigns table, so the two
                        // tables hide the same column names; the third argument is passed as true.
                        column.Item()
                            .Component(new ProductionSummaryTableComponent(data.ProductionSummary, summaryExcludeColumns, true));
                        column.Item().Height(18);

                        // EnsureSpace(120) starts the campaigns table on a new page when less than
                        // 120 points remain, so its header is not left alone at a page bottom.
                        column.Item()
                            .EnsureSpace(120)
                            .Component(new CampaignsTableComponent(data.Campaigns, summaryExcludeColumns));
                        column.Item().Height(18);

                        // Mill-1-only: finished bundles produced via stacker, with per-write-off reason column.
                        column.Item()
                            .Component(new M1StackerBundlesTableComponent(data.StackerBundles));
                        column.Item().Height(18);

                        // KPI vs target % + efficiency-vs-hours charts
                        column.Item()
                            .Component(new ShiftStatsNativeComponent(
                                data.ShiftStats,
                                data.KPI,
                                data.RollingTime,
                                summaryExcludeKpis,
                                data.Incentive,
                                data.PushRateData,
                                ShiftStatsNativeComponent.RenderMode.KpiChartsOnly));
                        // Space before the delays table.
                        column.Item().Height(18);

                        // Same 120-point space check as the campaigns table, applied to the delay
                        // list.
                        column.Item()
                            .EnsureSpace(120)
                            .Component(new DelaysTableComponent(data.Delays));
                        // Space before the logbook, the last section of the column.
                        column.Item().Height(18);

                        // The logbook list may be empty or partial when its fetch failed, since
                        // GetLogbookData logs and returns what it collected.
                        column.Item()
                            .Component(new LogbookTableComponent(data.Logbook));

                    });
                });
            });
            // The work is synchronous, so the finished document is wrapped in a completed task;
            // the metadata title is the string built above.
            return Task.FromResult<IDocument>(
                document.WithMetadata(new DocumentMetadata {
                    Title = title,
                    Author = "EVTAVO Mill #1",
                    Creator = "M1 Shift Report Service"
                })
            );
        }

        /// <summary>
        /// Reads one integer setting by exact, case-sensitive name from the full settings list,
        /// returning defaultValue when it cannot be found or read.
        /// </summary>
        private async Task<int> GetSettingInt(string settingName, int defaultValue) {
            try {
                // The settings call takes no parameters and returns every setting, so filtering
                // happens in the loop below.
                var settingsRequest = new ExecuteRequest {
                    Method = "UTL.GetSettings",
                    Parameters = new List<Parameter>(),
                };
                var response = await ExecuteWithoutUserWrapped(settingsRequest);
                // Only the first result table is searched; a null response, empty table list or
                // null row list skips straight to the default.
                if (response?.Tables?.Count > 0 && response.Tables[0]?.Rows != null) {
                    // Rows are scanned in order and the first row whose name matches and whose
                    // value parses as an int wins; a matching row with a value such as "abc" is
                    // skipped, and a later row may still match.
                    foreach (var row in response.Tables[0].Rows) {
                        var rowName = row.TryGetValue("SettingName", out var n) ? n?.ToString() : null;
                        if (rowName == settingName &&
                            row.TryGetValue("Value", out var v) && v != null && v != DBNull.Value &&
                            int.TryParse(v.ToString(), out var intVal)) {
                            return intVal;
                        }
                    }
                }
            } catch (Exception ex) {
                // Errors go to standard error and are swallowed, so a failed read yields the
                // default rather than failing the report.
                Console.Error.WriteLine($"[M1ShiftReportService] Failed to read setting '{settingName}', using default {defaultValue}: {ex.Message}");
            }
            return defaultValue;
        }

        /// <summary>
        /// Task.Run moves the execution call onto a thread-pool thread, so when it blocks, the
        /// caller is not held and the concurrent fetches in GetAllReportData can overlap.
        /// </summary>
        private async Task<ExecuteResponse> ExecuteWithoutUserWrapped(ExecuteRequest request) {
            return await Task.Run(() => _executionService.ExecuteWithoutUser(request));
        }

        // Convert UTC DateTime to local time (Eastern Time zone)
        private static readonly TimeZoneInfo EstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

        /// <summary>
        /// ConvertTimeFromUtc applies the zone's daylight-saving rules for the given instant, and
        /// it throws ArgumentException when utcTime has DateTimeKind.Local.
        /// </summary>
        private static DateTime ConvertToLocalTime(DateTime utcTime) {
            return TimeZoneInfo.ConvertTimeFromUtc(utcTime, EstTimeZone);
        }

        /// <summary>
        /// Reads the current, previous and next shift header for shiftId from the first row of the
        /// first result table; an empty result throws instead of returning null.
        /// </summary>
        private async Task<ShiftInfo?> GetShiftInfo(int shiftId) {
            var request = new ExecuteRequest {
                Method = "MES.GetShiftByParameters",
                Parameters = new List<Parameter> {
                    new Parameter { Name = "ShiftId", Value = shiftId }
                }
            };

            // The request carries only ShiftId; the same message is thrown for a null response,
            // null rows or zero rows.
            var response = await ExecuteWithoutUserWrapped(request);
            if (response?.Tables?[0]?.Rows == null || response.Tables[0].Rows.Count == 0) {
                throw new Exception("No data available for this shift");
            }
            // Only the first row is used; any further rows are ignored.
            var row = response.Tables[0].Rows[0];

            // A null first row is treated the same as no rows.
            if (row == null) {
                throw new Exception("No data available for this shift");
            }

            // Unlike the helper methods, these read columns through the indexer, so a missing
            // column throws KeyNotFoundException. Convert turns a null value into 0 or
            // DateTime.MinValue, but a DBNull value throws InvalidCastException. Every such error
            // reaches GetAllReportData's catch.
            return new ShiftInfo {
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

        /// <summary>
        /// Reads up to fourteen result tables from one M1.GetShiftReport call by fixed position and
        /// returns them as a ten-part tuple. Parts start as empty objects or lists (null for
        /// rolling time and incentive), so any table the response lacks leaves its part at that
        /// default.
        /// </summary>
        private async Task<(ShiftStatsData Stats, KPIData Kpi, GanttData Gantt, List<CampaignRow> Campaigns, List<DelayRow> Delays, List<ProductionSummaryRow> ProductionSummary, RollingTimeRow? RollingTime, List<PushRateCrewRow> PushRateData, List<M1StackerBundleRow> StackerBundles, IncentiveData? Incentive)> GetShiftReportData(int shiftId) {
            // All defaults are created before the call so that both the early return and the final
            // return hand back non-null collections.
            var statsData = new ShiftStatsData();
            var kpiData = new KPIData();
            var ganttData = new GanttData();
            var campaigns = new List<CampaignRow>();
            var delays = new List<DelayRow>();
            var productionSummary = new List<ProductionSummaryRow>();
            RollingTimeRow? rollingTime = null;
            var pushRateData = new List<PushRateCrewRow>();
            var stackerBundles = new List<M1StackerBundleRow>();
            IncentiveData? incentive = null;

            // Any exception while calling or mapping, e.g. a value Convert cannot parse, is
            // rethrown with a prefixed message and the original as inner exception.
            try {
                var request = new ExecuteRequest {
                    Method = "M1.GetShiftReport",
                    Parameters = new List<Parameter> {
                        new Parameter { Name = "ShiftId", Value = shiftId }
                    }
                };

                // The shift id is the only parameter; the result tables are then mapped in index
                // order.
                var response = await ExecuteWithoutUserWrapped(request);

                // A null or empty table list is not an error: the empty defaults are returned and
                // the report renders with blank sections.
                if (response?.Tables == null || response.Tables.Count == 0) {
                    return (statsData, kpiData, ganttData, campaigns, delays, productionSummary, rollingTime, pushRateData, stackerBundles, incentive);
                }

                // Table[0]: Stats
                if (response.Tables.Count > 0 && response.Tables[0]?.Rows?.Count > 0) {
                    var row = response.Tables[0].Rows[0];
                    if (row != null) {
                        // Missing or null numeric columns become 0 through GetInt and GetDecimal,
                        // while yields and timing values use the nullable helpers and stay null.
                        statsData.ShiftId = GetInt(row, "ShiftId");
                        statsData.ShiftName = GetString(row, "ShiftName");
                        statsData.BilletTons = GetDecimal(row, "BilletTons");
                        statsData.BilletPcs = GetInt(row, "BilletPcs");
                        statsData.RolledTons = GetDecimal(row, "RolledTons");
                        statsData.FinishedTons = GetDecimal(row, "FinishedTons");
                        statsData.FinishedBundles = GetInt(row, "FinishedBundles");
                        statsData.MillYield = GetNullableDecimal(row, "MillYield");
                        statsData.FinishedYield = GetNullableDecimal(row, "FinishedYield");
                        statsData.TotalCobbles = GetInt(row, "TotalCobbles");
                        // Adjustments are not read from the response; the total is always set to
                        // 0.
                        statsData.TotalAdjustments = 0;
                        statsData.Production = GetNullableDecimal(row, "Production");
                        statsData.Delays = GetNullableDecimal(row, "Delays");
                        statsData.GapTime = GetNullableDecimal(row, "GapTime");
                        statsData.TPH = GetNullableDecimal(row, "TPH");
                        statsData.BudgetTPH = GetDecimal(row, "BudgetTPH");
                        statsData.TargetTPH = GetDecimal(row, "TargetTPH");
                        statsData.HoursActual = GetDecimal(row, "HoursActual");
                        statsData.AvgPushTimeSecondsCurrent = GetDecimal(row, "AvgPushTimeSecondsCurrent");
                        statsData.AvgPushTimeSecondsPrevious = GetDecimal(row, "AvgPushTimeSecondsPrevious");
                        statsData.MinPushTimeSeconds = GetDecimal(row, "MinPushTimeSeconds");
                        statsData.MaxPushTimeSeconds = GetDecimal(row, "MaxPushTimeSeconds");
                    }
                }

                // Table[1]: KPI
                if (response.Tables.Count > 1 && response.Tables[1]?.Rows?.Count > 0) {
                    var row = response.Tables[1].Rows[0];
                    if (row != null) {
                        // Most KPI values use GetDecimal, so a missing value shows as 0 rather
                        // than null.
                        kpiData.TPH = GetDecimal(row, "TPH");
                        kpiData.TPHActualAvg = GetDecimal(row, "TPHActualAvg");
                        kpiData.TPHBudget = GetDecimal(row, "TPHBudget");
                        kpiData.TPHTarget = GetDecimal(row, "TPHTarget");
                        kpiData.TPHAvgLastHour = GetDecimal(row, "TPHAvgLastHour");
                        kpiData.Uptime = GetDecimal(row, "Uptime");
                        kpiData.UptimeMillsOn = GetDecimal(row, "UptimeMillsOn");
                        kpiData.HoursAvailable = GetDecimal(row, "HoursAvailable");
                        kpiData.UptimePercentage = GetDecimal(row, "UptimePercentage");
                        kpiData.AvgTPHDuringUptime = GetDecimal(row, "AvgTPHDuringUptime");
                        kpiData.PushRateActual = GetDecimal(row, "PushRateActual");
                        // Property and column names differ here: the average push rate is filled
                        // from the PushRateWithDelays column.
                        kpiData.PushRateActualAvg = GetDecimal(row, "PushRateWithDelays");
                        kpiData.PushRateScheduled = GetDecimal(row, "PushRateScheduled");
                        kpiData.Productivity = GetDecimal(row, "Productivity");
                        // ProductivityTPH is read from the ProductivityOverTarget column.
                        kpiData.ProductivityTPH = GetDecimal(row, "ProductivityOverTarget");
                        // Filled from the same HoursAvailable column as kpiData.HoursAvailable
                        // above, so both hold the same value.
                        kpiData.ProductivityHoursAvailable = GetDecimal(row, "HoursAvailable");
                        // The Pct values and the Red through GreenHard values below are copied
                        // as-is; this method applies no rule to them.
                        kpiData.TPHPct = GetDecimal(row, "TPHPct");
                        kpiData.UptimePct = GetDecimal(row, "UptimePct");
                        kpiData.PushRatePct = GetDecimal(row, "PushRatePct");
                        kpiData.TPHRed = GetDecimal(row, "TPHRed");
                        kpiData.TPHOrange = GetDecimal(row, "TPHOrange");
                        kpiData.TPHYellow = GetDecimal(row, "TPHYellow");
                        kpiData.TPHGreenSoft = GetDecimal(row, "TPHGreenSoft");
                        kpiData.TPHGreenNormal = GetDecimal(row, "TPHGreenNormal");
                        kpiData.TPHGreenHard = GetDecimal(row, "TPHGreenHard");
                        kpiData.UptimeRed = GetDecimal(row, "UptimeRed");
                        kpiData.UptimeOrange = GetDecimal(row, "UptimeOrange");
                        kpiData.UptimeYellow = GetDecimal(row, "UptimeYellow");
                        kpiData.UptimeGreenSoft = GetDecimal(row, "UptimeGreenSoft");
                        kpiData.UptimeGreenNormal = GetDecimal(row, "UptimeGreenNormal");
                        kpiData.UptimeGreenHard = GetDecimal(row, "UptimeGreenHard");
                        kpiData.PushRateRed = GetDecimal(row, "PushRateRed");
                        kpiData.PushRateOrange = GetDecimal(row, "PushRateOrange");
                        kpiData.PushRateYellow = GetDecimal(row, "PushRateYellow");
                        kpiData.PushRateGreenSoft = GetDecimal(row, "PushRateGreenSoft");
                        kpiData.PushRateGreenNormal = GetDecimal(row, "PushRateGreenNormal");
                        kpiData.PushRateGreenHard = GetDecimal(row, "PushRateGreenHard");
                        kpiData.ProductivityRed = GetDecimal(row, "ProductivityRed");
                        kpiData.ProductivityOrange = GetDecimal(row, "ProductivityOrange");
                        kpiData.ProductivityYellow = GetDecimal(row, "ProductivityYellow");
                        kpiData.ProductivityGreenSoft = GetDecimal(row, "ProductivityGreenSoft");
                        kpiData.ProductivityGreenNormal = GetDecimal(row, "ProductivityGreenNormal");
                        kpiData.ProductivityGreenHard = GetDecimal(row, "ProductivityGreenHard");
                    }
                }

                // Table[2]: GanttProduction
                if (response.Tables.Count > 2 && response.Tables[2]?.Rows != null) {
                    foreach (var row in response.Tables[2].Rows) {
                        // Missing start or end times become DateTime.MinValue here, since
                        // GetDateTime has no null result.
                        ganttData.Production.Add(new GanttProductionRow {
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
                            PushRate = GetDecimal(row, "PushRate")
                        });
                    }
                }

                // Table[3]: GanttDelay
                if (response.Tables.Count > 3 && response.Tables[3]?.Rows != null) {
                    // Delay end times are nullable, so a delay without an end keeps a null End
                    // rather than MinValue.
                    foreach (var row in response.Tables[3].Rows) {
                        ganttData.Delays.Add(new GanttDelayRow {
                            DelayId = GetInt(row, "DelayId"),
                            Start = GetDateTime(row, "Start"),
                            End = GetNullableDateTime(row, "End"),
                            Duration = GetInt(row, "Duration"),
                            DelayCategoryName = GetString(row, "DelayCategoryName"),
                            DelayCategoryColor = GetString(row, "DelayCategoryColor")
                        });
                    }
                }

                // Table[4]: Campaigns
                if (response.Tables.Count > 4 && response.Tables[4]?.Rows != null) {
                    // Both yield-loss percentages are computed per row here from the three
                    // cold-ton columns, not read from the response.
                    foreach (var row in response.Tables[4].Rows) {
                        var chargedColdTons = GetNullableDecimal(row, "ChargedColdTons");
                        var rolledColdTons = GetNullableDecimal(row, "RolledColdTons");
                        var rejectedColdTons = GetNullableDecimal(row, "RejectedColdTons");

                        // Charged loss is the share of charged tons not rolled, e.g. 100 charged
                        // and 95 rolled gives (100 - 95) / 100 * 100 = 5. It stays null when
                        // either value is null or charged is 0, so no division by zero occurs.
                        decimal? chargedYieldLoss = null;
                        if (chargedColdTons.HasValue && chargedColdTons.Value > 0 && rolledColdTons.HasValue) {
                            // Rolled more than charged gives a negative value, e.g. 100 charged
                            // and 102 rolled gives -2.
                            chargedYieldLoss = ((chargedColdTons.Value - rolledColdTons.Value) / chargedColdTons.Value) * 100;
                        }

                        // Rolled loss is rejected over rolled tons, e.g. 2 rejected of 95 rolled
                        // gives about 2.105. It stays null when rolled is 0 or null, and also when
                        // rejected is 0 or null, so zero rejects give null rather than 0.
                        decimal? rolledYieldLoss = null;
                        if (rolledColdTons.HasValue && rolledColdTons.Value > 0 && rejectedColdTons.HasValue && rejectedColdTons.Value > 0) {
                            rolledYieldLoss = (rejectedColdTons.Value / rolledColdTons.Value) * 100;
                        }

                        // Most campaign fields use the nullable helpers, so absent values stay
                        // null instead of becoming 0.
                        campaigns.Add(new CampaignRow {
                            CampaignId = GetNullableInt(row, "CampaignId"),
                            HeatId = GetNullableInt(row, "HeatId"),
                            HeatName = GetString(row, "HeatName"),
                            ChargedColdTons = chargedColdTons,
                            ChargedBillets = GetNullableInt(row, "ChargedBillets"),
                            RolledColdTons = rolledColdTons,
                            RolledBillets = GetNullableInt(row, "RolledBillets"),
                            TonsPerHour = GetNullableDecimal(row, "TonsPerHour"),
                            Duration = GetNullableInt(row, "Duration"),
                            CampaignDuration = GetNullableInt(row, "CampaignDuration"),
                            RejectedBillets = GetNullableInt(row, "RejectedBillets"),
                            Cobbles = GetNullableInt(row, "Cobbles"),
                            ChargedYieldLoss = chargedYieldLoss,
                            RolledYieldLoss = rolledYieldLoss
                        });
                    }
                }

                // Table[5]: Delays
                if (response.Tables.Count > 5 && response.Tables[5]?.Rows != null) {
                    // Same mapping as the Gantt delays, plus code name, path and comments; missing
                    // strings become "".
                    foreach (var row in response.Tables[5].Rows) {
                        delays.Add(new DelayRow {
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

                // Table[6]: Production Summary
                if (response.Tables.Count > 6 && response.Tables[6]?.Rows != null) {
                    // Summary rows use the non-nullable helpers for counts and tons, so missing
                    // values become 0, while Start and End may stay null.
                    foreach (var row in response.Tables[6].Rows) {
                        productionSummary.Add(new ProductionSummaryRow {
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

                // Table[7]: Rolling Time
                if (response.Tables.Count > 7 && response.Tables[7]?.Rows?.Count > 0) {
                    // Rolling time is created only when table 7 has a non-null first row;
                    // otherwise the tuple carries null.
                    var row = response.Tables[7].Rows[0];
                    if (row != null) {
                        rollingTime = new RollingTimeRow {
                            TargetedRollingTimeSecs = GetNullableInt(row, "TargetedRollingTimeSecs"),
                            ExpectedRollOutTime = GetNullableDateTime(row, "ExpectedRollOutTime"),
                            ScheduledRollOutTime = GetNullableDateTime(row, "ScheduledRollOutTime"),
                            TimeLeftTillRollChangeSecs = GetNullableInt(row, "TimeLeftTillRollChangeSecs"),
                            TimeLeftColor = GetString(row, "TimeLeftColor"),
                            ElapsedRollingTimeSecs = GetNullableInt(row, "ElapsedRollingTimeSecs"),
                            ChangeoverTimeSecs = GetNullableInt(row, "ChangeoverTimeSecs"),
                            CurrentSectionName = GetString(row, "CurrentSectionName"),
                            NextSectionName = GetString(row, "NextSectionName"),
                            ScheduledRollChangeHours = GetNullableDecimal(row, "ScheduledRollChangeHours")
                        };
                    }
                }

                // Table[8]: Gantt Gap Times
                if (response.Tables.Count > 8 && response.Tables[8]?.Rows != null) {
                    // Gap rows keep every gap the backend returns; the gap-time setting is passed
                    // separately to the Gantt component.
                    foreach (var row in response.Tables[8].Rows) {
                        ganttData.GapTimes.Add(new GanttGapTimeRow {
                            Start = GetDateTime(row, "Start"),
                            End = GetDateTime(row, "End"),
                            Duration = GetInt(row, "Duration")
                        });
                    }
                }

                // Table[9]: Gantt Roll Changes
                if (response.Tables.Count > 9 && response.Tables[9]?.Rows != null) {
                    // Roll change Start and End are nullable, while ScheduledRollChangeHours
                    // becomes 0 when missing.
                    foreach (var row in response.Tables[9].Rows) {
                        ganttData.RollChanges.Add(new GanttRollChangeRow {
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

                // Table[10]: Gantt Events
                if (response.Tables.Count > 10 && response.Tables[10]?.Rows != null) {
                    // Event End stays null for an event with no end value.
                    foreach (var row in response.Tables[10].Rows) {
                        ganttData.Events.Add(new GanttEventRow {
                            EventId = GetInt(row, "EventId"),
                            EventTypeCode = GetString(row, "EventTypeCode"),
                            Start = GetDateTime(row, "Start"),
                            End = GetNullableDateTime(row, "End")
                        });
                    }
                }

                // Table[11]: Push Rate by Crew
                if (response.Tables.Count > 11 && response.Tables[11]?.Rows != null) {
                    // Each row is one crew and shift entry; several rows may exist per shift.
                    foreach (var row in response.Tables[11].Rows) {
                        // IsCurrentCrew is true only when the column holds 1; a missing or null
                        // value reads as 0, so it is false.
                        pushRateData.Add(new PushRateCrewRow {
                            Crew = GetString(row, "Crew"),
                            Shift = GetString(row, "Shift"),
                            PushRate = GetNullableDecimal(row, "PushRate"),
                            PushRatePct = GetNullableDecimal(row, "PushRatePct"),
                            ShiftStart = GetNullableDateTime(row, "ShiftStart"),
                            ShiftEnd = GetNullableDateTime(row, "ShiftEnd"),
                            ShiftId = GetNullableInt(row, "ShiftId"),
                            IsCurrentCrew = GetInt(row, "IsCurrentCrew") == 1,
                            SectionName = GetString(row, "SectionName")
                        });
                    }
                }

                // Table[12]: M1 Stacker Bundles (finished bundles produced via stacker, with scrap reason resolved)
                if (response.Tables.Count > 12 && response.Tables[12]?.Rows != null) {
                    // One row per bundle; a missing ScrapReason becomes "" and missing ScrapPieces
                    // stays null.
                    foreach (var row in response.Tables[12].Rows) {
                        stackerBundles.Add(new M1StackerBundleRow {
                            StackerBundleId = GetInt(row, "StackerBundleId"),
                            SectionId = GetInt(row, "SectionId"),
                            SectionName = GetString(row, "SectionName"),
                            GradeId = GetNullableInt(row, "GradeId"),
                            GradeName = GetString(row, "GradeName"),
                            HeatId = GetNullableInt(row, "HeatId"),
                            HeatName = GetString(row, "HeatName"),
                            LengthInches = GetInt(row, "LengthInches"),
                            GoodPieces = GetInt(row, "GoodPieces"),
                            TotalWeight = GetNullableDecimal(row, "TotalWeight"),
                            ScrapPieces = GetNullableInt(row, "ScrapPieces"),
                            ScrapReason = GetString(row, "ScrapReason")
                        });
                    }
                }

                // Table[13]: Incentive — TargetTons, FinishedTons, IncPercent, thresholds
                if (response.Tables.Count > 13 && response.Tables[13]?.Rows?.Count > 0) {
                    // Incentive stays null when table 13 is absent or empty, and the PDF then
                    // passes null to the KPI charts.
                    var row = response.Tables[13].Rows[0];
                    if (row != null) {
                        // Tons and percentage stay nullable, while the six threshold values
                        // default to 0.
                        incentive = new IncentiveData {
                            TargetTons = GetNullableDecimal(row, "TargetTons"),
                            FinishedTons = GetNullableDecimal(row, "FinishedTons"),
                            IncPercent = GetNullableDecimal(row, "IncPercent"),
                            IncRed = GetDecimal(row, "IncRed"),
                            IncOrange = GetDecimal(row, "IncOrange"),
                            IncYellow = GetDecimal(row, "IncYellow"),
                            IncGreenSoft = GetDecimal(row, "IncGreenSoft"),
                            IncGreenNormal = GetDecimal(row, "IncGreenNormal"),
                            IncGreenHard = GetDecimal(row, "IncGreenHard")
                        };
                    }
                }
            } catch (Exception ex) {
                // Wrapping keeps the inner exception, and GetAllReportData wraps it again with its
                // own prefix.
                throw new Exception("Error calling M1.GetShiftReport: " + ex.Message, ex);
            }
            return (statsData, kpiData, ganttData, campaigns, delays, productionSummary, rollingTime, pushRateData, stackerBundles, incentive);
        }

        /// <summary>
        /// Fetches logbook entries for the shift and asset; on any error it logs and returns the
        /// list as filled so far, so the caller never sees an exception.
        /// </summary>
        private async Task<List<LogbookRow>> GetLogbookData(int shiftId, int? assetId) {
            var entries = new List<LogbookRow>();
            try {
                var request = new ExecuteRequest {
                    Method = "LB.GetEntries",
                    Parameters = new List<Parameter> {
                        new Parameter { Name = "ShiftId", Value = shiftId },
                        new Parameter { Name = "AssetId", Value = assetId ?? 11 }
                    }
                };

                var response = await ExecuteWithoutUserWrapped(request);

                // A missing response, empty table list or null first-table rows yields an empty
                // list.
                if (response?.Tables == null || response.Tables.Count == 0 || response.Tables[0]?.Rows == null) {
                    return entries;
                }

                // Only the first result table is read; each row becomes one entry in response
                // order.
                foreach (var row in response.Tables[0].Rows) {
                    entries.Add(new LogbookRow {
                        EntryId = GetInt(row, "EntryId"),
                        CreateTimestamp = GetDateTime(row, "CreateTimestamp"),
                        Title = GetString(row, "Title"),
                        Author = GetString(row, "Author"),
                        Content = GetString(row, "Content"),
                        AttachmentCount = GetInt(row, "AttachmentCount")
                    });
                }
            } catch (Exception ex) {
                // Because entries are added one by one, a conversion error midway returns the rows
                // mapped before it, not an empty list.
                Console.Error.WriteLine("[M1ShiftReportService] Failed to fetch logbook data: " + ex.Message);
            }
            return entries;
        }

        // Helper methods to safely extract values from dictionary rows
        private static int GetInt(Dictionary<string, object?> row, string key) {
            // Missing key, null or DBNull gives 0. Convert.ToInt32 rounds fractional values half
            // to even, so 2.5 becomes 2 and 3.5 becomes 4, and a non-numeric string throws
            // FormatException.
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? Convert.ToInt32(value) : 0;
        }

        private static decimal GetDecimal(Dictionary<string, object?> row, string key) {
            // Missing key, null or DBNull gives 0; other values go through Convert.ToDecimal,
            // which throws on non-numeric text.
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? Convert.ToDecimal(value) : 0;
        }

        private static string GetString(Dictionary<string, object?> row, string key) {
            // Missing key, null or DBNull gives ""; a value whose ToString returns null also gives
            // "", so callers never receive null.
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? value.ToString() ?? "" : "";
        }

        private static int? GetNullableInt(Dictionary<string, object?> row, string key) {
            // Like GetInt, but absent values give null instead of 0, so callers can tell "no
            // value" from a real zero.
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? Convert.ToInt32(value) : null;
        }

        private static decimal? GetNullableDecimal(Dictionary<string, object?> row, string key) {
            // Like GetDecimal, but absent values give null instead of 0.
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? Convert.ToDecimal(value) : null;
        }

        private static DateTime GetDateTime(Dictionary<string, object?> row, string key) {
            // Missing key, null or DBNull gives DateTime.MinValue, which callers must treat as "no
            // time"; strings are parsed by Convert.ToDateTime using the current culture.
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? Convert.ToDateTime(value) : DateTime.MinValue;
        }

        private static DateTime? GetNullableDateTime(Dictionary<string, object?> row, string key) {
            // Like GetDateTime, but absent values give null instead of DateTime.MinValue.
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? Convert.ToDateTime(value) : null;
        }
    }
}
