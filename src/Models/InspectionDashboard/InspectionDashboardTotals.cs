/*
 * Holds the dashboard-wide counters for sheets, readings, checks and defects. Each is an int that
 * defaults to zero, and nothing here ties a subset count to its total.
 */
namespace MES.Framework.API.Models.InspectionDashboard;

public class InspectionDashboardTotals
{
    public int Sheets { get; set; }
    public int SheetsWithFinding { get; set; }
    public int Readings { get; set; }
    public int ReadingsWithNoGo { get; set; }
    public int ReadingsWithDefect { get; set; }
    public int ChecksRecorded { get; set; }
    public int FailedChecks { get; set; }
    public int Defects { get; set; }
}
