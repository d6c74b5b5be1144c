/*
 * Holds the incentive target, the finished tons and a percent, all nullable. It also holds six
 * non-nullable zone thresholds from red to hard green, which default to zero.
 */
namespace MES.Framework.API.Models.ShiftReport;

public class IncentiveData
{
    public decimal? TargetTons { get; set; }
    public decimal? FinishedTons { get; set; }
    public decimal? IncPercent { get; set; }
    public decimal IncRed { get; set; }
    public decimal IncOrange { get; set; }
    public decimal IncYellow { get; set; }
    public decimal IncGreenSoft { get; set; }
    public decimal IncGreenNormal { get; set; }
    public decimal IncGreenHard { get; set; }
}
