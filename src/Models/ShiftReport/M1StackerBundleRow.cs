/*
 * Holds one stacker bundle counted in pieces: section, optional grade and heat, length in inches,
 * good pieces, and optional weight and scrap pieces with a reason.
 */
namespace MES.Framework.API.Models.ShiftReport;

public class M1StackerBundleRow
{
    public int StackerBundleId { get; set; }
    public int SectionId { get; set; }
    public string? SectionName { get; set; }
    public int? GradeId { get; set; }
    public string? GradeName { get; set; }
    public int? HeatId { get; set; }
    public string? HeatName { get; set; }
    public int LengthInches { get; set; }
    public int GoodPieces { get; set; }
    public decimal? TotalWeight { get; set; }
    /// <summary>
    /// StackerBundleRow is the variant counted in bundles. ShiftReportData lists that type, not
    /// this one.
    /// </summary>
    public int? ScrapPieces { get; set; }
    public string? ScrapReason { get; set; }
}
