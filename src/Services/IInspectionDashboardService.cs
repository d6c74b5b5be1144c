/*
 * Dashboard contract: gather data for a request, render it as a PDF document, and name its file.
 */
using MES.Framework.API.Models.InspectionDashboard;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Services;

public interface IInspectionDashboardService
{
    Task<InspectionDashboardData> GetAllDashboardData(InspectionDashboardRequest request);

    Task<IDocument> GenerateInspectionDashboardPdf(InspectionDashboardData data);

    string BuildFileName(InspectionDashboardData data);
}
