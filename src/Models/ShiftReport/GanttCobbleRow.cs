/*
 * Marks one billet's cobble on the Gantt with a required start and end, plus the section and the
 * name of the last stand.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class GanttCobbleRow
{
    public int BilletId { get; set; }
    public string? BilletName { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string? SectionName { get; set; }
    public string? LastStandName { get; set; }
}
