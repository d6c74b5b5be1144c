/*
 * Shift report contract: look up shift details by production date and shift or by id, validate a
 * shift's data, and load report data from a configuration to render as a PDF document.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Services;

public interface IShiftReportService
{
    Task<ShiftInfo?> GetShiftInfoByDateAndShiftAsync(DateTime productionDate, string productionShift, int? assetId = null);

    Task<ShiftReportData> GetAllReportData(ShiftReportConfig config);

    Task<IDocument> GenerateShiftReportPdf(ShiftReportData data);

    Task<bool> ValidateShiftData(int shiftId);

    Task<ShiftInfo?> GetShiftInfo(int? shiftId = null);
}
