/*
 * Picks a report by a required shift id and an optional asset id.
 */
namespace MES.Framework.API.Models.ShiftReport;

public class ShiftReportConfig
{
    public int ShiftId { get; set; }
    public int? AssetId { get; set; }
}
