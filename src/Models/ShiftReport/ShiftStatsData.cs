/*
 * Holds one shift's statistics: billet, rolled and finished tons, bundles, yields, cobbles,
 * adjustments, production, delay and gap time, TPH against budget and target, and push times.
 */
namespace MES.Framework.API.Models.ShiftReport;

public class ShiftStatsData
{
    public int ShiftId { get; set; }
    public string? ShiftName { get; set; }
    public decimal BilletTons { get; set; }
    public int BilletPcs { get; set; }
    public decimal RolledTons { get; set; }
    public decimal FinishedTons { get; set; }
    public int FinishedBundles { get; set; }
    /// <summary>
    /// MillYield, FinishedYield, Production, Delays, GapTime and TPH are nullable and stay null
    /// when absent. The other fields default to zero instead.
    /// </summary>
    public decimal? MillYield { get; set; }
    public decimal? FinishedYield { get; set; }
    public int TotalCobbles { get; set; }
    public int TotalAdjustments { get; set; }
    public decimal? Production { get; set; }
    public decimal? Delays { get; set; }
    public decimal? GapTime { get; set; }
    public decimal? TPH { get; set; }
    public decimal BudgetTPH { get; set; }
    public decimal TargetTPH { get; set; }
    public decimal HoursActual { get; set; }
    /// <summary>
    /// The current and previous average push times are kept side by side, next to the minimum and
    /// maximum.
    /// </summary>
    public decimal AvgPushTimeSecondsCurrent { get; set; }
    public decimal AvgPushTimeSecondsPrevious { get; set; }
    public decimal MinPushTimeSeconds { get; set; }
    public decimal MaxPushTimeSeconds { get; set; }
}
