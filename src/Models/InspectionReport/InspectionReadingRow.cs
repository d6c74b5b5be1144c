/*
 * Holds one reading of an inspection: ids, an optional timestamp and heat, cell values keyed by an
 * int column id, and defect tags. Both collections start empty.
 */
using System;
using System.Collections.Generic;

namespace MES.Framework.API.Models.InspectionReport;

public class InspectionReadingRow
{
    public int RowId { get; set; }
    public int InspectionId { get; set; }
    public DateTime? RowTimestamp { get; set; }
    public string? HeatName { get; set; }
    public Dictionary<int, InspectionValueCell> ValueByColumnId { get; set; } = new();
    public List<InspectionDefectTag> Defects { get; set; } = new();
}
