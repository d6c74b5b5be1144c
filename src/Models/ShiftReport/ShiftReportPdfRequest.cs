/*
 * Request model carrying one optional Gantt chart image, null when absent.
 */
namespace MES.Framework.API.Models.ShiftReport
{
    public class ShiftReportPdfRequest
    {
        public string? GanttImage { get; set; }  // base64 encoded PNG
    }
}
