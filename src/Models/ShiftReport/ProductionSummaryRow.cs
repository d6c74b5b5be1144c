/*
 * Sums up one section's production: heat count, times, billets and cold tons charged, rolled and
 * rejected, cobbles and average TPH. Two yield-loss percentages are recomputed on every read.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class ProductionSummaryRow
{
    public int SectionId { get; set; }
    public string? SectionName { get; set; }
    public int HeatsCount { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public int Duration { get; set; }
    public int CampaignDuration { get; set; }
    public int ChargedBillets { get; set; }
    public decimal ChargedColdTons { get; set; }
    public int RolledBillets { get; set; }
    public decimal RolledColdTons { get; set; }
    public int RejectedBillets { get; set; }
    public decimal RejectedColdTons { get; set; }
    public int Cobbles { get; set; }
    public decimal AvgTonsPerHour { get; set; }
    /// <summary>
    /// Gives the rejected share of charged tons. For example, 5 rejected of 100 charged gives 5. It
    /// returns null when charged tons are not positive, which avoids dividing by zero.
    /// </summary>
    public decimal? ChargedYieldLoss => ChargedColdTons > 0 ? (RejectedColdTons / ChargedColdTons) * 100 : null;
    public decimal? RolledYieldLoss
    {
        get
        {
            // Usable tons are charged minus rejected. With 100 charged, 5 rejected and 90 rolled,
            // (95 - 90) / 95 * 100 is about 5.26. The result is null when usable tons are not
            // positive.
            var usableColdTons = ChargedColdTons - RejectedColdTons;
            return usableColdTons > 0 ? ((usableColdTons - RolledColdTons) / usableColdTons) * 100 : null;
        }
    }
}
