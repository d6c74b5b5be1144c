/*
 * Describes the current, previous and next shifts side by side. Each has the same seven fields:
 * id, production date, shift number, shift and crew names, start and end.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class ShiftInfo
{
    public int CurrentShiftId { get; set; }
    public DateTime CurrentProductionDate { get; set; }
    public int CurrentProductionShift { get; set; }
    public string? CurrentShift { get; set; }
    public string? CurrentCrew { get; set; }
    public DateTime CurrentStart { get; set; }
    public DateTime CurrentEnd { get; set; }

    /// <summary>
    /// Each block mirrors the current one field for field. Its DateTime fields are non-nullable, so
    /// a block never set reads as DateTime.MinValue with an id of zero.
    /// </summary>
    public int PreviousShiftId { get; set; }
    public DateTime PreviousProductionDate { get; set; }
    public int PreviousProductionShift { get; set; }
    public string? PreviousShift { get; set; }
    public string? PreviousCrew { get; set; }
    public DateTime PreviousStart { get; set; }
    public DateTime PreviousEnd { get; set; }

    public int NextShiftId { get; set; }
    public DateTime NextProductionDate { get; set; }
    public int NextProductionShift { get; set; }
    public string? NextShift { get; set; }
    public string? NextCrew { get; set; }
    public DateTime NextStart { get; set; }
    public DateTime NextEnd { get; set; }
}
