/*
 * Describes one defect tagged on a reading. Name reads "?" until it is set.
 */
namespace MES.Framework.API.Models.InspectionReport;

public class InspectionDefectTag
{
    public string Name { get; set; } = "?";
    public string? Color { get; set; }
    public string? Comments { get; set; }
}
