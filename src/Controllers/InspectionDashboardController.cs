/*
 * Serves a POST endpoint that turns a dashboard request into a PDF returned inline. The injected
 * service runs in order: it gathers the dashboard data, then builds a QuestPDF document from that
 * data. The controller renders the document into memory and returns its bytes. The same data
 * object feeds the service's file-name builder, and any exception from these steps becomes a 500
 * carrying its message text.
 */
using Microsoft.AspNetCore.Mvc;
using MES.Framework.API.Services;
using MES.Framework.API.Models.InspectionDashboard;
using QuestPDF.Fluent;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Logging;

namespace MES.Framework.API.Controllers
{
    /// <summary>
    /// Exposes endpoints to generate the inspections dashboard PDF.
    /// </summary>
    [ApiController]
    [Route("api/inspection-dashboards")]
    public class InspectionDashboardController : Controller
    {
        private readonly IInspectionDashboardService _inspectionDashboardService;
        private readonly ILogger<InspectionDashboardController> _logger;

        public InspectionDashboardController(
            IInspectionDashboardService inspectionDashboardService,
            ILogger<InspectionDashboardController> logger)
        {
            // Missing dependencies fail when the controller is constructed rather than on the
            // first request.
            _inspectionDashboardService = inspectionDashboardService ?? throw new ArgumentNullException(nameof(inspectionDashboardService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Generates the inspections dashboard PDF (inline).
        /// </summary>
        [HttpPost("pdf")]
        [ProducesResponseType(typeof(FileResult), 200)]
        [ProducesResponseType(typeof(string), 400)]
        [ProducesResponseType(typeof(string), 500)]
        public async Task<IActionResult> GenerateInspectionDashboard([FromBody] InspectionDashboardRequest request)
        {
            // A body that binds to null is rejected with 400 before any logging or service call.
            if (request == null)
            {
                return BadRequest("Missing dashboard period");
            }

            _logger.LogInformation(
                "Generating inspections dashboard PDF: eventId={EventId}, start={StartDate}, end={EndDate}",
                request.EventId, request.StartDate, request.EndDate);

            try
            {
                // Data must be fetched first, because the PDF step receives only this object and
                // not the request.
                InspectionDashboardData data = await _inspectionDashboardService.GetAllDashboardData(request);
                var document = await _inspectionDashboardService.GenerateInspectionDashboardPdf(data);

                using var stream = new MemoryStream();
                document.GeneratePdf(stream);
                stream.Position = 0;

                // The inline disposition lets the browser display the PDF, and the service-built
                // name is appended here without quotes.
                Response.Headers[HeaderNames.ContentDisposition] = "inline; filename=" + _inspectionDashboardService.BuildFileName(data);
                return File(stream.ToArray(), "application/pdf");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating the inspections dashboard PDF");
                // The 500 body joins the outer and, when present, inner exception messages, so
                // service error text reaches the caller.
                string msg = "An error occurred while generating the inspections dashboard: " + ex.Message;
                if (ex.InnerException != null)
                    msg += " Inner: " + ex.InnerException.Message;
                return StatusCode(500, msg);
            }
        }
    }
}
