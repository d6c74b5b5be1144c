/*
 * Contract that loads shift report data from a configuration and renders it as a PDF document.
 */
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Services;

public interface IM1ShiftReportService
{
    Task<M1ShiftReportData> GetAllReportData(Models.ShiftReport.ShiftReportConfig config);

    Task<IDocument> GenerateShiftReportPdf(M1ShiftReportData data);
}
