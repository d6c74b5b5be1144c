/*
 * Describes one roll change between a previous section and a next one: optional times, scheduled
 * hours defaulting to zero, optional actual hours, a status code, and remaining and warning
 * minutes.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class GanttRollChangeRow
{
    public int EventId { get; set; }
    public string? PrevSectionName { get; set; }
    public string? NextSectionName { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public decimal ScheduledRollChangeHours { get; set; }
    public decimal? ActualRollChangeHours { get; set; }
    public string? StatusCode { get; set; }
    public int? RemainingMinutes { get; set; }
    public int? WarningThresholdMinutes { get; set; }
}
