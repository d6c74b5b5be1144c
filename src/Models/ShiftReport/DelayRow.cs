/*
 * Describes one delay: its id, start, optional end, int duration, category name and color, code
 * name and path, and comments. End may be null, but Duration may not.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class DelayRow
{
    public int DelayId { get; set; }
    public DateTime Start { get; set; }
    public DateTime? End { get; set; }
    public int Duration { get; set; }
    public string? DelayCategoryName { get; set; }
    public string? DelayCategoryColor { get; set; }
    public string? DelayCodeName { get; set; }
    public string? DelayCodePath { get; set; }
    public string? Comments { get; set; }
}
