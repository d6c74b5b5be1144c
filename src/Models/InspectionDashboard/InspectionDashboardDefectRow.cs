/*
 * Holds one defect's count, with an optional color and id. The name defaults to an empty string.
 */
namespace MES.Framework.API.Models.InspectionDashboard;

public class InspectionDashboardDefectRow
{
    public string SurfaceDefectName { get; set; } = "";
    public string? Color { get; set; }
    public int? SurfaceDefectId { get; set; }
    public int DefectCount { get; set; }
}
