/*
 * Groups the six Gantt layers (production, delays, cobbles, gap times, events and roll changes) as
 * settable lists that start empty, not null.
 */
using System.Collections.Generic;

namespace MES.Framework.API.Models.ShiftReport;

public class GanttData
{
    public List<GanttProductionRow> Production { get; set; } = new();
    public List<GanttDelayRow> Delays { get; set; } = new();
    public List<GanttCobbleRow> Cobbles { get; set; } = new();
    public List<GanttGapTimeRow> GapTimes { get; set; } = new();
    public List<GanttEventRow> Events { get; set; } = new();
    public List<GanttRollChangeRow> RollChanges { get; set; } = new();
}
