/*
 * Holds one defect's count within one bucket. It has the bucket fields of
 * InspectionDashboardBucketRow plus a defect name, TopRank and an optional color.
 */
using System;

namespace MES.Framework.API.Models.InspectionDashboard;

public class InspectionDashboardDefectTrendRow
{
    public int BucketOrdinal { get; set; }
    public DateTime BucketStartUtc { get; set; }
    public DateTime? ProductionDate { get; set; }
    public string? Shift { get; set; }
    public string SurfaceDefectName { get; set; } = "";
    public int TopRank { get; set; }
    public string? Color { get; set; }
    public int DefectCount { get; set; }
}
