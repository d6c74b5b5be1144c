/*
 * Serves the mill shift report through three endpoints that share one service. A POST renders the
 * report PDF, one GET returns the same report data as JSON for a preview screen, and another GET
 * asks the service whether a shift's data is usable. The PDF and preview paths both load data
 * through GetAllReportData, using a ShiftReportConfig built from the shift ID and optional asset
 * ID. Only the PDF path can drop the incentive section and maps known not-found messages to 404.
 * The other two endpoints hide exception details behind a fixed 500 message.
 */
using Microsoft.AspNetCore.Mvc;
using MES.Framework.API.Services;
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;

namespace MES.Framework.API.Controllers
{
    /// <summary>
    /// Exposes HTTP endpoints to generate the shift summary report PDF.
    /// </summary>
    [ApiController]
    [Route("api/shift-reports")]
    public class ShiftReportController : Controller
    {
        private readonly IShiftReportService _shiftReportService;
        private readonly ILogger<ShiftReportController> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShiftReportController"/> class.
        /// </summary>
        public ShiftReportController(
            IShiftReportService shiftReportService,
            ILogger<ShiftReportController> logger)
        {
            // Null dependencies fail when the controller is constructed, not on the first request.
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
        public async Task<IActionResult> GenerateShiftReportByShiftId([FromRoute] int shiftId, [FromQuery] int? assetId = null, [FromQuery] bool includeIncentive = true)
        {
            // The entry is logged before validation, and includeIncentive is not part of it.
            _logger.LogInformation("Generating mill shift report by shiftId: shiftId={ShiftId}, assetId={AssetId}", shiftId, assetId);

            // Zero and negative IDs get 400, because the int route constraint only keeps out
            // non-numeric values.
            if (shiftId <= 0)
            {
                return BadRequest("Invalid shift ID");
            }

            try
            {
                var config = new ShiftReportConfig { ShiftId = shiftId, AssetId = assetId };
                ShiftReportData data = await _shiftReportService.GetAllReportData(config);


                // The data is loaded in full and Incentive is cleared afterwards. Opting out
                // changes only what the PDF is built from, not what the service loads.
                if (!includeIncentive)
                {
                    data.Incentive = null;
                }

                var document = await _shiftReportService.GenerateShiftReportPdf(data);

                using (var stream = new MemoryStream())
                {
                    document.GeneratePdf(stream);
                    stream.Position = 0;

                    // The production date is formatted MM-dd-yyyy, followed by the shift and crew
                    // joined by a hyphen. The spaces in the name are why the header value is
                    // quoted.
                    string fileName = $"Mill #2 Shift Report - {data.ShiftInfo.CurrentProductionDate:MM-dd-yyyy} {data.ShiftInfo.CurrentShift}-{data.ShiftInfo.CurrentCrew}.pdf";

                    Response.Headers[HeaderNames.ContentDisposition] = "inline; filename=\"" + fileName + "\"";
                    return File(stream.ToArray(), "application/pdf");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating mill shift report by shiftId. shiftId={ShiftId}, assetId={AssetId}", shiftId, assetId);

                // The match is a case-sensitive substring search, so only these three service
                // messages produce 404. All others become 500 with the outer and inner exception
                // text.
                if (ex.Message.Contains("No data available for this shift") ||
                    ex.Message.Contains("No production data available for this shift") ||
                    ex.Message.Contains("Shift not found"))
                {
                    return NotFound(ex.Message);
                }

                string errorMessage = "An error occurred while generating the shift report: " + ex.Message;

                if (ex.InnerException != null)
                    errorMessage += " Inner: " + ex.InnerException.Message;

                return StatusCode(500, errorMessage);
            }
        }

        /// <summary>
        /// Gets shift report data for the preview screen
        /// </summary>
        [HttpGet("shift-report/preview")]
        [ProducesResponseType(typeof(ShiftReportData), 200)]
        [ProducesResponseType(typeof(string), 400)]
        [ProducesResponseType(typeof(string), 500)]
        public async Task<IActionResult> GetShiftReportData(
            [Required][FromQuery] int shiftId,
            [FromQuery] int? assetId = null)
        {
            _logger.LogInformation("Fetching mill shift report data. ShiftId: {ShiftId}, AssetId: {AssetId}", shiftId, assetId);

            // This applies the same ID rule as the PDF endpoint, except that shiftId arrives in
            // the query string rather than the route.
            if (shiftId <= 0)
            {
                return BadRequest("Invalid shift ID");
            }

            try
            {
                var config = new ShiftReportConfig { ShiftId = shiftId, AssetId = assetId };
                var data = await _shiftReportService.GetAllReportData(config);
                // The data is returned as loaded, and Incentive is never cleared here, unlike on
                // the PDF path.
                return Ok(data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error fetching mill shift report data for ShiftId: {ShiftId}", shiftId);

                // Unlike the PDF endpoint, not-found messages are not mapped to 404, and no
                // exception text is sent back. The details exist only in the log.
                return StatusCode(500, "An error occurred while fetching the shift report data. Please try again or contact support if the problem persists.");
            }
        }

        /// <summary>
        /// Validates if shift data exists and is valid for report generation
        /// </summary>
        [HttpGet("shift-report/validate/{shiftId}")]
        [ProducesResponseType(typeof(ValidationResultDto), 200)]
        [ProducesResponseType(typeof(string), 400)]
        [ProducesResponseType(typeof(string), 500)]
        public async Task<IActionResult> ValidateShiftReport(
            [FromRoute] int shiftId)
        {
            _logger.LogInformation("Validating mill shift report for ShiftId: {ShiftId}", shiftId);

            if (shiftId <= 0)
            {
                return BadRequest("Invalid shift ID");
            }

            try
            {
                // The service alone decides validity, and a false result still returns 200 with
                // IsValid set to false.
                var isValid = await _shiftReportService.ValidateShiftData(shiftId);
                return Ok(new ValidationResultDto
                {
                    IsValid = isValid,
                    Message = isValid ? "Shift report data is valid" : "Shift report data is incomplete or invalid"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error validating mill shift report for ShiftId: {ShiftId}", shiftId);
                // The fixed message keeps exception details out of the response, leaving them only
                // in the log entry above.
                return StatusCode(500, "An error occurred while validating the shift report. Please try again or contact support if the problem persists.");
            }
        }
    }

    /// <summary>
    /// Validation result DTO for shift report validation
    /// </summary>
    public class ValidationResultDto
    {
        /// <summary>
        /// Carries the result of ValidateShiftData unchanged.
        /// </summary>
        public bool IsValid { get; set; }
        /// <summary>
        /// ValidateShiftReport fills this with one of two fixed texts that match IsValid.
        /// </summary>
        public string? Message { get; set; }
    }
}
