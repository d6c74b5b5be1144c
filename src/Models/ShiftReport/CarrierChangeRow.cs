/*
 * Describes one carrier instance on a stand: stand and sort order, carrier, section, rollset and
 * roll names, the selected pass with its tons, install and uninstall times, and carrier tons.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class CarrierChangeRow
{
    public int CarrierInstanceId { get; set; }
    public string? StandName { get; set; }
    public int StandSortOrder { get; set; }
    public string? CarrierName { get; set; }
    public int? SectionId { get; set; }
    public string? SectionName { get; set; }
    public string? RollsetLetter { get; set; }
    public string? TopRollName { get; set; }
    public string? BottomRollName { get; set; }
    public int? SelectedPass { get; set; }
    public decimal? SelectedPassTons { get; set; }
    public DateTime? InstalledAt { get; set; }
    /// <summary>
    /// ShiftReportData keeps both installed and uninstalled carriers in lists of this same type.
    /// </summary>
    public DateTime? UninstalledAt { get; set; }
    public decimal? CarrierTons { get; set; }
}
