/*
 * Describes one pass change on a carrier instance: stand, carrier, section and roll names,
 * previous and current pass, the timestamps, a status string, and the tons of the previous pass.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class PassChangeRow
{
    public int CarrierInstanceId { get; set; }
    public string? StandName { get; set; }
    public int StandSortOrder { get; set; }
    public string? CarrierName { get; set; }
    public int? SectionId { get; set; }
    public string? SectionName { get; set; }
    public string? TopRollName { get; set; }
    public string? BottomRollName { get; set; }
    /// <summary>
    /// PreviousPass is nullable while CurrentPass is required, so a row can record a current pass
    /// with no earlier one.
    /// </summary>
    public int? PreviousPass { get; set; }
    public int CurrentPass { get; set; }
    public DateTime? Timestamp { get; set; }
    public DateTime? InstalledAt { get; set; }
    public DateTime? UninstalledAt { get; set; }
    public string? Status { get; set; }
    public decimal? PreviousPassTons { get; set; }
}
