/*
 * Holds the campaign figures for one heat. Every field is nullable, so a missing value stays null
 * instead of zero.
 */
namespace MES.Framework.API.Models.ShiftReport;

public class CampaignRow
{
    public int? CampaignId { get; set; }
    public int? HeatId { get; set; }
    public string? HeatName { get; set; }
    public decimal? ChargedColdTons { get; set; }
    public int? ChargedBillets { get; set; }
    public decimal? RolledColdTons { get; set; }
    public int? RolledBillets { get; set; }
    public decimal? TonsPerHour { get; set; }
    public int? Duration { get; set; }
    public int? CampaignDuration { get; set; }
    public int? RejectedBillets { get; set; }
    public int? Cobbles { get; set; }
    /// <summary>
    /// Both yield-loss values are stored as given. Unlike ProductionSummaryRow, this class computes
    /// nothing.
    /// </summary>
    public decimal? ChargedYieldLoss { get; set; }
    public decimal? RolledYieldLoss { get; set; }
}
