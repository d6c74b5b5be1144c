/*
 * Places one event on the Gantt by its id and type code. End may be null.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class GanttEventRow
{
    public int EventId { get; set; }
    public string? EventTypeCode { get; set; }
    public DateTime Start { get; set; }
    public DateTime? End { get; set; }
}
