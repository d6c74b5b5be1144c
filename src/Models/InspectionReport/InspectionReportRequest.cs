/*
 * Carries the report filters as optional ids and lists. ProblemsOnly is the one required field,
 * and it defaults to false.
 */
using System;
using System.Collections.Generic;

namespace MES.Framework.API.Models.InspectionReport;

public class InspectionReportRequest
{
    public DateTimeOffset? StartDate { get; set; }
    public DateTimeOffset? EndDate { get; set; }
    public int? SectionId { get; set; }
    public int? EventId { get; set; }
    public int? HeatId { get; set; }
    public List<int>? SurfaceDefectIds { get; set; }
    public bool ProblemsOnly { get; set; }

    /// <summary>
    /// These name fields sit beside the ids but are never derived from them here, so each one must
    /// be set on its own.
    /// </summary>
    public string? SectionName { get; set; }
    public string? HeatName { get; set; }
    public List<string>? SurfaceDefectNames { get; set; }
}
