/*
 * Holds one production bar for a section and heat, with start, end, duration, TPH, billet count,
 * weight and push rate. None of these fields is nullable.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class GanttProductionRow
{
    public int SectionId { get; set; }
    public string? SectionName { get; set; }
    public int HeatId { get; set; }
    public string? HeatName { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int Duration { get; set; }
    public decimal TPH { get; set; }
    public int Billets { get; set; }
    public decimal Weight { get; set; }
    public decimal PushRate { get; set; }
}
