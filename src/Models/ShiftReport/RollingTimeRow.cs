/*
 * Holds the rolling-time state: target and elapsed seconds, expected and scheduled roll-out times,
 * seconds left with a color, changeover seconds, current and next sections, and scheduled hours.
 * Every field is nullable.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class RollingTimeRow
{
    public int? TargetedRollingTimeSecs { get; set; }
    public DateTime? ExpectedRollOutTime { get; set; }
    public DateTime? ScheduledRollOutTime { get; set; }
    public int? TimeLeftTillRollChangeSecs { get; set; }
    public string? TimeLeftColor { get; set; }
    public int? ElapsedRollingTimeSecs { get; set; }
    public int? ChangeoverTimeSecs { get; set; }
    public string? CurrentSectionName { get; set; }
    public string? NextSectionName { get; set; }
    public decimal? ScheduledRollChangeHours { get; set; }
}
