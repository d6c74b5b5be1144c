/*
 * Holds one KPI snapshot: throughput, uptime, push rate and productivity values, three
 * percentages, and seven zone thresholds for each of four metrics. Every field is a non-nullable
 * decimal, so anything never set reads as zero. KPIThresholds repeats the same seven zone names as
 * one set without a metric prefix.
 */
namespace MES.Framework.API.Models.ShiftReport;

public class KPIData
{
    /// <summary>
    /// TPH, TPHActualAvg and TPHAvgLastHour are separate stored values. This class computes none of
    /// them from another, nor from the percentages below.
    /// </summary>
    public decimal TPH { get; set; }
    public decimal TPHActualAvg { get; set; }
    public decimal TPHBudget { get; set; }
    public decimal TPHTarget { get; set; }
    public decimal TPHAvgLastHour { get; set; }
    public decimal Uptime { get; set; }
    public decimal UptimeMillsOn { get; set; }
    public decimal HoursAvailable { get; set; }
    public decimal UptimePercentage { get; set; }
    public decimal AvgTPHDuringUptime { get; set; }
    public decimal PushRateActual { get; set; }
    public decimal PushRateActualAvg { get; set; }
    public decimal PushRateScheduled { get; set; }
    /// <summary>
    /// Productivity keeps its own TPH and hours-available inputs, apart from TPH and HoursAvailable
    /// above.
    /// </summary>
    public decimal Productivity { get; set; }
    public decimal ProductivityTPH { get; set; }
    public decimal ProductivityHoursAvailable { get; set; }

    // Pct fields
    public decimal TPHPct { get; set; }
    public decimal UptimePct { get; set; }
    public decimal PushRatePct { get; set; }

    // TPH zone thresholds
    public decimal TPHRed { get; set; }
    public decimal TPHOrange { get; set; }
    public decimal TPHYellow { get; set; }
    public decimal TPHGreenSoft { get; set; }
    public decimal TPHGreenNormal { get; set; }
    public decimal TPHGreenHard { get; set; }
    /// <summary>
    /// Weird follows GreenHard in each of the four metric sets, just as it does in KPIThresholds.
    /// </summary>
    public decimal TPHWeird { get; set; }

    // Uptime zone thresholds
    public decimal UptimeRed { get; set; }
    public decimal UptimeOrange { get; set; }
    public decimal UptimeYellow { get; set; }
    public decimal UptimeGreenSoft { get; set; }
    public decimal UptimeGreenNormal { get; set; }
    public decimal UptimeGreenHard { get; set; }
    public decimal UptimeWeird { get; set; }

    // PushRate zone thresholds
    public decimal PushRateRed { get; set; }
    public decimal PushRateOrange { get; set; }
    public decimal PushRateYellow { get; set; }
    public decimal PushRateGreenSoft { get; set; }
    public decimal PushRateGreenNormal { get; set; }
    public decimal PushRateGreenHard { get; set; }
    public decimal PushRateWeird { get; set; }

    // Productivity zone thresholds
    public decimal ProductivityRed { get; set; }
    public decimal ProductivityOrange { get; set; }
    public decimal ProductivityYellow { get; set; }
    public decimal ProductivityGreenSoft { get; set; }
    public decimal ProductivityGreenNormal { get; set; }
    public decimal ProductivityGreenHard { get; set; }
    public decimal ProductivityWeird { get; set; }
}

/// <summary>
/// An instance carries no metric name, so which metric it belongs to must be known from where it is
/// used.
/// </summary>
public class KPIThresholds
{
    public decimal Red { get; set; }
    public decimal Orange { get; set; }
    public decimal Yellow { get; set; }
    public decimal GreenSoft { get; set; }
    public decimal GreenNormal { get; set; }
    public decimal GreenHard { get; set; }
    public decimal Weird { get; set; }
}
