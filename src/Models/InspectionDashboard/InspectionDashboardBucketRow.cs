/*
 * Holds the counts for one time bucket of the dashboard: an ordinal, a UTC start, an optional
 * production date and shift, and three reading counters.
 */
using System;

namespace MES.Framework.API.Models.InspectionDashboard;

public class InspectionDashboardBucketRow
{
    public int BucketOrdinal { get; set; }
    public DateTime BucketStartUtc { get; set; }
    public DateTime? ProductionDate { get; set; }
    public string? Shift { get; set; }
    public int Readings { get; set; }
    public int ReadingsWithNoGo { get; set; }
    public int ReadingsWithDefect { get; set; }
}
