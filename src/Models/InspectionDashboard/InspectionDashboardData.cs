/*
 * Gathers one dashboard result: the filters, a bucket grain string that defaults to "day", the
 * totals, and five row lists that start empty.
 */
using System.Collections.Generic;

namespace MES.Framework.API.Models.InspectionDashboard;

public class InspectionDashboardData
{
    public InspectionDashboardRequest Filters { get; set; } = new();
    public string BucketGrain { get; set; } = "day";
    public InspectionDashboardTotals Totals { get; set; } = new();
    /// <summary>
    /// These lists are get-only, so callers fill them with Add and cannot replace them.
    /// </summary>
    public List<InspectionDashboardBucketRow> Buckets { get; } = new();
    public List<InspectionDashboardDefectRow> Defects { get; } = new();
    public List<InspectionDashboardGroupRow> Sections { get; } = new();
    public List<InspectionDashboardGroupRow> Heats { get; } = new();
    public List<InspectionDashboardDefectTrendRow> DefectTrend { get; } = new();
    /// <summary>
    /// Returns the list itself, not a copy. It is Heats when Filters.EventId has a value and
    /// Sections otherwise.
    /// </summary>
    public List<InspectionDashboardGroupRow> Worst => Filters.IsEvent ? Heats : Sections;
}
