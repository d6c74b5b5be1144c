/*
 * Gathers every part of a shift report. Each part is nullable and stays null until set, except
 * PushRateData, which starts as an empty list. PushRateCrewRow holds one crew's push rate for a
 * shift.
 */
using System;
using System.Collections.Generic;

namespace MES.Framework.API.Models.ShiftReport;

public class ShiftReportData
{
    public ShiftInfo? ShiftInfo { get; set; }
    public ShiftStatsData? ShiftStats { get; set; }
    public KPIData? KPI { get; set; }
    public GanttData? Gantt { get; set; }
    public List<CampaignRow>? Campaigns { get; set; }
    public List<ProductionSummaryRow>? ProductionSummary { get; set; }
    public List<DelayRow>? Delays { get; set; }
    public List<LogbookRow>? Logbook { get; set; }
    public RollingTimeRow? RollingTime { get; set; }
    /// <summary>
    /// Uninstalled and installed carriers share the CarrierChangeRow type, so only the list a row
    /// sits in tells them apart.
    /// </summary>
    public List<CarrierChangeRow>? UninstalledCarriers { get; set; }
    public List<CarrierChangeRow>? InstalledCarriers { get; set; }
    public List<PassChangeRow>? PassChanges { get; set; }
    public IncentiveData? Incentive { get; set; }
    /// <summary>
    /// This list uses StackerBundleRow, and M1StackerBundleRow is never referenced here.
    /// </summary>
    public List<StackerBundleRow>? StackerBundles { get; set; }
    public List<PushRateCrewRow> PushRateData { get; set; } = new();
}

public class PushRateCrewRow
{
    public string? Crew { get; set; }
    public string? Shift { get; set; }
    public decimal? PushRate { get; set; }
    public decimal? PushRatePct { get; set; }
    public DateTime? ShiftStart { get; set; }
    public DateTime? ShiftEnd { get; set; }
    public int? ShiftId { get; set; }
    /// <summary>
    /// IsCurrentCrew is a stored flag that defaults to false. Nothing here checks it against
    /// ShiftInfo.
    /// </summary>
    public bool IsCurrentCrew { get; set; }
    public string? SectionName { get; set; }
}
