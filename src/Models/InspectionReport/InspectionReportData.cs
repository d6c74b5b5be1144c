/*
 * Bundles a report: its filters, the sheet rows, and three int-keyed dictionaries holding template
 * columns, readings per inspection, and raw drawing bytes per upload file id.
 */
using System.Collections.Generic;

namespace MES.Framework.API.Models.InspectionReport;

public class InspectionReportData
{
    public InspectionReportRequest Filters { get; set; } = new();
    public List<InspectionSheetRow> Sheets { get; set; } = new();
    public Dictionary<int, List<InspectionTemplateColumnRow>> ColumnsByTemplate { get; set; } = new();
    public Dictionary<int, List<InspectionReadingRow>> ReadingsByInspection { get; set; } = new();
    public Dictionary<int, byte[]> DrawingsByUploadFileId { get; set; } = new();
}
