/*
 * Describes one column of a template. ValueTypeCode is declared non-null but starts as null,
 * because null! only silences the compiler warning.
 */
namespace MES.Framework.API.Models.InspectionReport;

public class InspectionTemplateColumnRow
{
    public int ColumnId { get; set; }
    public int TemplateId { get; set; }
    public string? GroupName { get; set; }
    public string? ColumnLabel { get; set; }
    public string ValueTypeCode { get; set; } = null!;
    public int SortOrder { get; set; }
}
