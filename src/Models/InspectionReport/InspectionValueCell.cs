/*
 * Holds one cell value in four nullable typed slots (numeric, pass/fail, text and date-time), and
 * any of them may be unset.
 */
using System;

namespace MES.Framework.API.Models.InspectionReport;

public class InspectionValueCell
{
    public decimal? NumericValue { get; set; }
    public bool? PassFail { get; set; }
    public string? TextValue { get; set; }
    public DateTime? DateTimeValue { get; set; }
}
