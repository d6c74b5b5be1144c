/*
 * Report contract: load data for a request, build the PDF document, and derive its file name.
 */
using MES.Framework.API.Models.InspectionReport;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Services;

public interface IInspectionReportService
{
    Task<InspectionReportData> GetAllReportData(InspectionReportRequest request);

    Task<IDocument> GenerateInspectionReportPdf(InspectionReportData data);

    string BuildFileName(InspectionReportData data);
}
