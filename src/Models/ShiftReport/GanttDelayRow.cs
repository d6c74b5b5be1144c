/*
 * A slimmer delay row for the Gantt, with DelayRow's fields minus code name, code path and
 * comments.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class GanttDelayRow
{
    public int DelayId { get; set; }
    public DateTime Start { get; set; }
    public DateTime? End { get; set; }
    public int Duration { get; set; }
    public string? DelayCategoryName { get; set; }
    public string? DelayCategoryColor { get; set; }
}
