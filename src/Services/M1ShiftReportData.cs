/*
 * Holds the sections of one M1 shift report in a single object, with each section set
 * independently by whatever code fills it.
 */
using System.Collections.Generic;
using MES.Framework.API.Models.ShiftReport;

namespace MES.Framework.API.Services;

// M1 Shift Report Data Model
public class M1ShiftReportData
{
    /// <summary>
    /// These first three sections have no initializer, so they stay null until assigned.
    /// </summary>
    public ShiftInfo ShiftInfo { get; set; }
    public RollingTimeRow RollingTime { get; set; }
    public IncentiveData Incentive { get; set; }
    /// <summary>
    /// The remaining sections start as empty instances or lists, so readers need no null checks.
    /// </summary>
    public ShiftStatsData ShiftStats { get; set; } = new ShiftStatsData();
    public KPIData KPI { get; set; } = new KPIData();
    public GanttData Gantt { get; set; } = new GanttData();
    public List<CampaignRow> Campaigns { get; set; } = [];
    public List<ProductionSummaryRow> ProductionSummary { get; set; } = [];
    public List<DelayRow> Delays { get; set; } = [];
    public List<LogbookRow> Logbook { get; set; } = [];
    /// <summary>
    /// Defaults to 180 seconds, which is three minutes.
    /// </summary>
    public int MinGapTimeDisplaySeconds { get; set; } = 180;
    public List<PushRateCrewRow> PushRateData { get; set; } = [];
    public List<M1StackerBundleRow> StackerBundles { get; set; } = [];
}
