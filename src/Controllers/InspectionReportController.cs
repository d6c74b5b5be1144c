/*
 * Serves a POST endpoint that builds the inspections report PDF from a filter request and returns
 * it inline. The injected report service is called in sequence: it loads report data for the
 * filters, builds a QuestPDF document from that data, and supplies the file name. The controller
 * only renders the document into a memory buffer and sets the response headers. A failure at any
 * of these steps is logged and returned as a 500 carrying the exception text.
 */
using Microsoft.AspNetCore.Mvc;
using MES.Framework.API.Services;
using MES.Framework.API.Models.InspectionReport;
using QuestPDF.Fluent;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Logging;

namespace MES.Framework.API.Controllers
{
    /// <summary>
    /// Exposes endpoints to generate the inspections report PDF.
    /// </summary>
    [ApiController]
    [Route("api/inspection-reports")]
    public class InspectionReportController : Controller
    {
        private readonly IInspectionReportService _inspectionReportService;
        private readonly ILogger<InspectionReportController> _logger;

        public InspectionReportController(
            IInspectionReportService inspectionReportService,
            ILogger<InspectionReportController> logger)
        {
            _inspectionReportService = inspectionReportService ?? throw new ArgumentNullException(nameof(inspectionReportService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Generates the inspections report PDF (inline).
        /// </summary>
        [HttpPost("pdf")]
        [ProducesResponseType(typeof(FileResult), 200)]
        [ProducesResponseType(typeof(string), 400)]
        [ProducesResponseType(typeof(string), 500)]
        public async Task<IActionResult> GenerateInspectionReport([FromBody] InspectionReportRequest request)
        {
            // A null body gets 400 before the filters are logged or the service is touched.
            if (request == null)
            {
                return BadRequest("Missing report filters");
            }

            // The filters are logged as received, and the controller itself checks none of them.
            _logger.LogInformation(
                "Generating inspections report PDF: sectionId={SectionId}, eventId={EventId}, heatId={HeatId}, problemsOnly={ProblemsOnly}",
                request.SectionId, request.EventId, request.HeatId, request.ProblemsOnly);

            try
            {
                InspectionReportData data = await _inspectionReportService.GetAllReportData(request);
                // The document is built from the loaded data, so the filters reach the PDF layout
                // only through what GetAllReportData put into it.
                var document = await _inspectionReportService.GenerateInspectionReportPdf(data);

                using var stream = new MemoryStream();
                document.GeneratePdf(stream);
                stream.Position = 0;

                // The service-built file name holds spaces, so it goes into the header quoted.
                Response.Headers[HeaderNames.ContentDisposition] = "inline; filename=\"" + _inspectionReportService.BuildFileName(data) + "\"";
                return File(stream.ToArray(), "application/pdf");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating the inspections report PDF");
                // The 500 body joins the outer message and, when there is one, the inner message.
                string msg = "An error occurred while generating the inspections report: " + ex.Message;
                if (ex.InnerException != null)
                    msg += " Inner: " + ex.InnerException.Message;
                return StatusCode(500, msg);
            }
        }
    }
}
