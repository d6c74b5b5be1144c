/*
 * Holds one stacker bundle row counted in bundles: good bundles and pieces per bundle, total
 * pieces, optional weight, and optional scrap bundles, pieces per bundle and reason.
 */
namespace MES.Framework.API.Models.ShiftReport;

public class StackerBundleRow
{
    public int StackerBundleId { get; set; }
    public int SectionId { get; set; }
    public string? SectionName { get; set; }
    public int? GradeId { get; set; }
    public string? GradeName { get; set; }
    public int? HeatId { get; set; }
    public string? HeatName { get; set; }
    public int LengthInches { get; set; }
    public int GoodBundles { get; set; }
    public int GoodPiecesPerBundle { get; set; }
    /// <summary>
    /// TotalPieces is stored, not computed from GoodBundles times GoodPiecesPerBundle, so nothing
    /// here keeps the three in step.
    /// </summary>
    public int TotalPieces { get; set; }
    public decimal? TotalWeight { get; set; }
    public int? ScrapBundles { get; set; }
    public int? ScrapPiecesPerBundle { get; set; }
    public string? ScrapReason { get; set; }
}
