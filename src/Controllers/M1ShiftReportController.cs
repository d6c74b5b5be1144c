/*
 * Serves one POST endpoint that renders the shift summary PDF for a shift ID and an optional asset
 * ID. Both IDs are packed into a ShiftReportConfig. The injected service loads the report data and
 * turns it into a QuestPDF document, which the controller writes into memory and returns inline.
 * The file name is built here from the loaded shift info rather than by the service. Errors are
 * sorted by their message text into 404 for missing shift data and 500 for everything else.
 */
using Microsoft.AspNetCore.Mvc;
using MES.Framework.API.Services;
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Logging;

namespace MES.Framework.API.Controllers
{
    /// <summary>
    /// Exposes HTTP endpoints to generate the shift summary report PDF.
    /// </summary>
    [ApiController]
    [Route("api/m1-shift-reports")]
    public class M1ShiftReportController : Controller
    {
        private readonly IM1ShiftReportService _shiftReportService;
        private readonly ILogger<M1ShiftReportController> _logger;

        public M1ShiftReportController(
            IM1ShiftReportService shiftReportService,
            ILogger<M1ShiftReportController> logger)
        {
            _shiftReportService = shiftReportService ?? throw new ArgumentNullException(nameof(shiftReportService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns the generated shift report PDF for the given shift ID.
        /// </summary>
        [HttpPost("pdf/{shiftId:int}")]
        [ProducesResponseType(typeof(FileResult), 200)]
        [ProducesResponseType(typeof(string), 400)]
        [ProducesResponseType(typeof(string), 500)]
        public async Task<IActionResult> GenerateShiftReportByShiftId([FromRoute] int shiftId, [FromQuery] int? assetId = null)
        {
            // Logging happens before the ID check, so rejected IDs are logged too.
            _logger.LogInformation("Generating M1 shift report by shiftId: shiftId={ShiftId}, assetId={AssetId}", shiftId, assetId);

            // The int route constraint only keeps out non-numeric values, so zero and negative IDs
            // are turned away here.
            if (shiftId <= 0)
            {
                return BadRequest("Invalid shift ID");
            }

            try
            {
                var config = new ShiftReportConfig { ShiftId = shiftId, AssetId = assetId };
                var data = await _shiftReportService.GetAllReportData(config);
                var document = await _shiftReportService.GenerateShiftReportPdf(data);

                using (var stream = new MemoryStream())
                {
                    document.GeneratePdf(stream);
                    stream.Position = 0;

                    // The production date is formatted MM-dd-yyyy, followed by the shift and crew
                    // joined by a hyphen. The name contains spaces, which is why it is quoted in
                    // the header below.
                    string fileName = $"Mill #1 Shift Report - {data.ShiftInfo.CurrentProductionDate:MM-dd-yyyy} {data.ShiftInfo.CurrentShift}-{data.ShiftInfo.CurrentCrew}.pdf";

                    Response.Headers[HeaderNames.ContentDisposition] = "inline; filename=\"" + fileName + "\"";
                    return File(stream.ToArray(), "application/pdf");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating M1 shift report by shiftId. shiftId={ShiftId}, assetId={AssetId}", shiftId, assetId);

                // Only these three message fragments map to 404, and the match is a case-sensitive
                // substring search. A reworded service message therefore falls through to 500.
                if (ex.Message.Contains("No data available for this shift") ||
                    ex.Message.Contains("No production data available for this shift") ||
                    ex.Message.Contains("Shift not found"))
                {
                    return NotFound(ex.Message);
                }

                string errorMessage = "An error occurred while generating the M1 shift report: " + ex.Message;

                if (ex.InnerException != null)
                    errorMessage += " Inner: " + ex.InnerException.Message;

                return StatusCode(500, errorMessage);
            }
        }
    }
}
