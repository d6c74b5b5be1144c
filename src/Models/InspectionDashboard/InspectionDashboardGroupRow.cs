/*
 * Holds the counts for one named group with an id. InspectionDashboardData uses it for both its
 * Sections and its Heats lists.
 */
namespace MES.Framework.API.Models.InspectionDashboard;

public class InspectionDashboardGroupRow
{
    public string Name { get; set; } = "";
    public int Id { get; set; }
    public int Readings { get; set; }
    public int ChecksRecorded { get; set; }
    public int FailedChecks { get; set; }
    public int Defects { get; set; }
}
