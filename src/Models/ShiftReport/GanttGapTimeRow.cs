/*
 * Holds one gap on the Gantt, with a required start, end and int duration.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class GanttGapTimeRow
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int Duration { get; set; }
}
