/*
 * Holds the header of one inspection sheet: ids, template and revision, section, production date
 * and shift, crew, inspector, comments, counts, and optional drawing references.
 */
using System;

namespace MES.Framework.API.Models.InspectionReport;

public class InspectionSheetRow
{
    public int InspectionId { get; set; }
    public int TemplateId { get; set; }
    public int Rev { get; set; }
    public int SectionId { get; set; }
    public string? SectionName { get; set; }
    public DateTime? ProductionDate { get; set; }
    public string? Shift { get; set; }
    public string? Crew { get; set; }
    public string? InspectorName { get; set; }
    public string? Comments { get; set; }
    public int ReadingCount { get; set; }
    /// <summary>
    /// ReadingCount and SheetReadingCount are separate stored ints, and nothing here relates one to
    /// the other.
    /// </summary>
    public int SheetReadingCount { get; set; }
    /// <summary>
    /// Heats and SurfaceDefects are each a single string, not a list.
    /// </summary>
    public string? Heats { get; set; }
    public int? EventId { get; set; }
    public int NoGoCount { get; set; }
    public int DefectCount { get; set; }
    public string? SurfaceDefects { get; set; }
    /// <summary>
    /// When UploadFileId is set, it has the same int type as the keys of
    /// InspectionReportData.DrawingsByUploadFileId.
    /// </summary>
    public int? UploadFileId { get; set; }
    public string? DrawingPath { get; set; }
}
