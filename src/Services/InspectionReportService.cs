/*
 * Builds a landscape PDF inspections report in two stages. GetAllReportData sends the filter
 * request to the execution service as one named call and maps up to five result tables into an
 * InspectionReportData graph: sheets, template columns per template, readings per inspection, and
 * each reading's cell values and defect tags. It then loads each sheet's drawing from the uploads
 * folder as PNG bytes. GenerateInspectionReportPdf takes that data and describes a QuestPDF
 * document with a header, a filter summary, a sheets table and per-sheet details. BuildFileName
 * supplies a timestamped file name for the result.
 */
using MES.Framework.API.Components.InspectionReport;
using MES.Framework.API.Models.InspectionReport;
using MESF.Core.API.Models;
using MESF.Core.API.Services;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;

namespace MES.Framework.API.Services
{
    public class InspectionReportService : IInspectionReportService
    {
        /// <summary>
        /// Used both as the header text on every page and as the PDF metadata title.
        /// </summary>
        private const string ReportTitle = "EVTAVO Mill #2 Inspections Report";

        private readonly IExecutionService _executionService;
        private readonly IWebHostEnvironment _environment;
        private readonly IConfiguration _configuration;
        private readonly ILogger<InspectionReportService> _logger;

        /// <summary>
        /// Upper bound, in pixels, on the longer side of every stored drawing. SVGs are rasterized
        /// to exactly this size, and larger bitmaps are shrunk down to it.
        /// </summary>
        private const int DrawingMaxPixels = 1600;

        public InspectionReportService(
            IExecutionService executionService,
            IWebHostEnvironment environment,
            IConfiguration configuration,
            ILogger<InspectionReportService> logger)
        {
            _executionService = executionService ?? throw new ArgumentNullException(nameof(executionService));
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Any failure while loading or mapping is rethrown as a plain Exception that carries the
        /// prefixed message and keeps the original as its inner exception.
        /// </summary>
        public async Task<InspectionReportData> GetAllReportData(InspectionReportRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            try
            {
                return await GetReportData(request);
            }
            catch (Exception ex)
            {
                throw new Exception("Error creating Inspections Report PDF: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Only describes the document; QuestPDF runs these layout callbacks when the caller
        /// generates output, so the returned task is already complete.
        /// </summary>
        public Task<IDocument> GenerateInspectionReportPdf(InspectionReportData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            // Captured once, outside the page callbacks, so every page header shows the same
            // timestamp.
            var generatedAt = InspectionValueFormatter.ToLocalTime(DateTime.UtcNow);
            var pageMetrics = new InspectionPageMetrics();

            var document = Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4.Landscape());
                    page.Margin(1, Unit.Centimetre);

                    page.Header().Row(row =>
                    {
                        row.RelativeItem().Text(ReportTitle).FontSize(16).Bold();
                        // Fixed 180-point column on the right, while the title takes the remaining
                        // width.
                        row.ConstantItem(180).AlignRight().AlignBottom()
                            .Text($"Generated at {generatedAt:MM/dd/yyyy HH:mm}").FontSize(8).FontColor("#9E9E9E");
                    });

                    page.Content().PaddingVertical(10).Column(column =>
                    {
                        // The probe and the details component receive the same pageMetrics
                        // instance, so anything the probe records while it is laid out here is
                        // visible to the details component placed further down.
                        column.Item().Dynamic(new InspectionPageHeightProbe(pageMetrics));

                        column.Item().Text(FilterLine(data.Filters)).FontSize(8).FontColor("#616161");
                        column.Item().Height(12);
                        column.Item().Component(new InspectionSheetsTableComponent(data.Sheets));

                        // The details section and its spacer are added only when at least one
                        // sheet was returned; an empty result prints just the filter line and the
                        // sheets table.
                        if (data.Sheets.Any())
                        {
                            column.Item().Height(16);
                            column.Item().Dynamic(new InspectionSheetDetailsComponent(data, pageMetrics));
                        }
                    });

                    // Renders as "current / total", for example "3 / 12".
                    page.Footer().AlignCenter().Text(text =>
                    {
                        text.CurrentPageNumber().FontSize(8).FontColor("#9E9E9E");
                        text.Span(" / ").FontSize(8).FontColor("#9E9E9E");
                        text.TotalPages().FontSize(8).FontColor("#9E9E9E");
                    });
                });
            }).WithMetadata(new DocumentMetadata
            {
                Title = ReportTitle,
                Author = "EVTAVO Mill #2",
                Creator = "Inspections Report Service"
            });

            return Task.FromResult<IDocument>(document);
        }

        /// <summary>
        /// The data argument is not read; the name depends only on the current local time, for
        /// example 14:05 gives "...1405.pdf" with no colon.
        /// </summary>
        public string BuildFileName(InspectionReportData data)
        {
            var stamp = InspectionValueFormatter.ToLocalTime(DateTime.UtcNow).ToString("MM-dd-yyyy HHmm");
            return $"Inspections Report - {stamp}.pdf";
        }

        /// <summary>
        /// Always starts with the date range, and each optional filter is added only when set. For
        /// example, section "A" with ProblemsOnly and no dates gives "Dates: All   ·   Section: A
        /// ·   Problems only".
        /// </summary>
        private static string FilterLine(InspectionReportRequest filters)
        {
            var parts = new List<string> { "Dates: " + DateRange(filters) };

            if (!string.IsNullOrWhiteSpace(filters.SectionName)) parts.Add("Section: " + filters.SectionName);
            if (filters.EventId.HasValue) parts.Add($"Event: #{filters.EventId}");
            if (!string.IsNullOrWhiteSpace(filters.HeatName)) parts.Add("Heat: " + filters.HeatName);
            if (filters.SurfaceDefectNames != null && filters.SurfaceDefectNames.Any())
                parts.Add("Surface defects: " + string.Join(", ", filters.SurfaceDefectNames));
            if (filters.ProblemsOnly) parts.Add("Problems only");

            return string.Join("   ·   ", parts);
        }

        /// <summary>
        /// Four cases: no dates gives "All", only an end date gives "Up to ...", only a start date
        /// gives "From ...", and both give "From ... to ...". Each date is converted to local time
        /// before formatting.
        /// </summary>
        private static string DateRange(InspectionReportRequest filters)
        {
            var from = filters.StartDate.HasValue ? InspectionValueFormatter.ToLocalTime(filters.StartDate.Value).ToString("MM/dd/yyyy") : null;
            var to = filters.EndDate.HasValue ? InspectionValueFormatter.ToLocalTime(filters.EndDate.Value).ToString("MM/dd/yyyy") : null;

            if (from == null && to == null) return "All";
            if (from == null) return "Up to " + to;
            if (to == null) return "From " + from;
            return "From " + from + " to " + to;
        }

        /// <summary>
        /// Runs the synchronous ExecuteWithoutUser call on a thread-pool thread so the awaiting
        /// caller is not blocked while it runs.
        /// </summary>
        private async Task<ExecuteResponse> ExecuteWithoutUserWrapped(ExecuteRequest request)
        {
            return await Task.Run(() => _executionService.ExecuteWithoutUser(request));
        }

        private async Task<InspectionReportData> GetReportData(InspectionReportRequest request)
        {
            // Dates go out as UTC text and the defect ids as a comma-separated string. Missing
            // dates and an empty or null id list are sent as null parameter values.
            var response = await ExecuteWithoutUserWrapped(new ExecuteRequest
            {
                Method = "M1.GetInspectionReport",
                Parameters = new List<Parameter>
                {
                    new() { Name = "StartDate", Value = AsSqlDate(request.StartDate) },
                    new() { Name = "EndDate", Value = AsSqlDate(request.EndDate) },
                    new() { Name = "SectionId", Value = request.SectionId },
                    new() { Name = "EventId", Value = request.EventId },
                    new() { Name = "HeatId", Value = request.HeatId },
                    new() { Name = "SurfaceDefectIds", Value = AsIdList(request.SurfaceDefectIds) },
                    new() { Name = "ProblemsOnly", Value = request.ProblemsOnly }
                }
            });

            var data = new InspectionReportData { Filters = request };

            // With no tables, the caller gets data that holds only the filters, with nothing added
            // to sheets, columns or readings.
            if (response?.Tables == null || response.Tables.Count == 0)
            {
                return data;
            }

            // Table 0 holds one row per inspection sheet. Missing or null integer columns become 0
            // through GetInt, and missing text becomes an empty string.
            foreach (var row in Rows(response, 0))
            {
                data.Sheets.Add(new InspectionSheetRow
                {
                    InspectionId = GetInt(row, "InspectionId"),
                    TemplateId = GetInt(row, "TemplateId"),
                    Rev = GetInt(row, "Rev"),
                    SectionId = GetInt(row, "SectionId"),
                    SectionName = GetString(row, "SectionName"),
                    ProductionDate = GetNullableDateTime(row, "ProductionDate"),
                    Shift = GetString(row, "Shift"),
                    Crew = GetString(row, "Crew"),
                    InspectorName = GetString(row, "InspectorName"),
                    Comments = GetString(row, "Comments"),
                    ReadingCount = GetInt(row, "ReadingCount"),
                    SheetReadingCount = GetInt(row, "SheetReadingCount"),
                    Heats = GetString(row, "Heats"),
                    EventId = GetNullableInt(row, "EventId"),
                    NoGoCount = GetInt(row, "NoGoCount"),
                    DefectCount = GetInt(row, "DefectCount"),
                    SurfaceDefects = GetString(row, "SurfaceDefects"),
                    UploadFileId = GetNullableInt(row, "UploadFileId"),
                    DrawingPath = GetString(row, "DrawingPath")
                });
            }

            // Table 1 holds template columns, which are grouped into lists keyed by TemplateId in
            // the order they arrive.
            foreach (var row in Rows(response, 1))
            {
                var column = new InspectionTemplateColumnRow
                {
                    ColumnId = GetInt(row, "ColumnId"),
                    TemplateId = GetInt(row, "TemplateId"),
                    GroupName = GetString(row, "GroupName"),
                    ColumnLabel = GetString(row, "ColumnLabel"),
                    ValueTypeCode = GetString(row, "ValueTypeCode"),
                    SortOrder = GetInt(row, "SortOrder")
                };
                if (!data.ColumnsByTemplate.TryGetValue(column.TemplateId, out var columns))
                {
                    columns = new List<InspectionTemplateColumnRow>();
                    data.ColumnsByTemplate[column.TemplateId] = columns;
                }
                columns.Add(column);
            }

            // Index from RowId to reading, used to attach the table 3 values and table 4 defects.
            // Table 2 must therefore be processed before those two tables.
            var readingsByRowId = new Dictionary<int, InspectionReadingRow>();
            foreach (var row in Rows(response, 2))
            {
                var reading = new InspectionReadingRow
                {
                    RowId = GetInt(row, "RowId"),
                    InspectionId = GetInt(row, "InspectionId"),
                    RowTimestamp = GetNullableDateTime(row, "RowTimestamp"),
                    HeatName = GetString(row, "HeatName")
                };
                // If a RowId repeats, the index keeps the last reading, but both are still added
                // to the per-inspection list. Later values and defects then attach only to the
                // last one.
                readingsByRowId[reading.RowId] = reading;

                if (!data.ReadingsByInspection.TryGetValue(reading.InspectionId, out var readings))
                {
                    readings = new List<InspectionReadingRow>();
                    data.ReadingsByInspection[reading.InspectionId] = readings;
                }
                readings.Add(reading);
            }

            // Table 3 holds cell values. A value whose RowId matches no reading is dropped, and a
            // repeated RowId/ColumnId pair keeps the last value.
            foreach (var row in Rows(response, 3))
            {
                if (readingsByRowId.TryGetValue(GetInt(row, "RowId"), out var reading))
                {
                    reading.ValueByColumnId[GetInt(row, "ColumnId")] = new InspectionValueCell
                    {
                        NumericValue = GetNullableDecimal(row, "NumericValue"),
                        PassFail = GetNullableBool(row, "PassFail"),
                        TextValue = GetString(row, "TextValue"),
                        DateTimeValue = GetNullableDateTime(row, "DateTimeValue")
                    };
                }
            }

            // Table 4 holds defect tags per reading. A blank name prints as "?", while a blank
            // color or comment is stored as null, and comments are trimmed.
            foreach (var row in Rows(response, 4))
            {
                if (readingsByRowId.TryGetValue(GetInt(row, "RowId"), out var reading))
                {
                    var name = GetString(row, "SurfaceDefectName");
                    var color = GetString(row, "Color");
                    var comments = GetString(row, "Comments");
                    reading.Defects.Add(new InspectionDefectTag
                    {
                        Name = string.IsNullOrWhiteSpace(name) ? "?" : name,
                        Color = string.IsNullOrWhiteSpace(color) ? null : color,
                        Comments = string.IsNullOrWhiteSpace(comments) ? null : comments.Trim()
                    });
                }
            }

            LoadDrawings(data);

            return data;
        }

        /// <summary>
        /// The uploads folder is ContentRootPath combined with the configured
        /// AppSettings:UploadsFolder. When that setting is absent, the content root itself is used.
        /// </summary>
        private void LoadDrawings(InspectionReportData data)
        {
            // Sheets that share an upload share one decoded drawing.
            var uploadsFolder = Path.GetFullPath(Path.Combine(_environment.ContentRootPath, _configuration["AppSettings:UploadsFolder"] ?? ""));

            foreach (var sheet in data.Sheets)
            {
                // A sheet is skipped if it has no upload id, has a blank path, or its upload was
                // already loaded. A failed load stores nothing, so a later sheet with the same
                // upload id tries again.
                if (!sheet.UploadFileId.HasValue || string.IsNullOrWhiteSpace(sheet.DrawingPath) || data.DrawingsByUploadFileId.ContainsKey(sheet.UploadFileId.Value))
                    continue;

                try
                {
                    // Backslashes are turned into forward slashes before combining, so stored
                    // paths with either separator resolve the same way.
                    var filePath = Path.GetFullPath(Path.Combine(uploadsFolder, sheet.DrawingPath.Replace('\\', '/')));

                    // The resolved path must lie strictly inside the uploads folder and exist. A
                    // DrawingPath whose ".." segments lead outside the folder is skipped.
                    if (!filePath.StartsWith(Path.TrimEndingDirectorySeparator(uploadsFolder) + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(filePath))
                        continue;

                    // The extension check ignores case, so ".SVG" is rasterized too. Any other
                    // file goes to SkiaSharp's decoder, which yields null for formats it cannot
                    // read.
                    using var bitmap = Path.GetExtension(filePath).Equals(".svg", StringComparison.OrdinalIgnoreCase)
                        ? RasterizeSvg(filePath)
                        : SKBitmap.Decode(filePath);

                    if (bitmap == null)
                        continue;

                    data.DrawingsByUploadFileId[sheet.UploadFileId.Value] = EncodeForPaper(bitmap);
                }
                catch (Exception ex)
                {
                    // One unreadable drawing must not sink the whole report; the sheet simply prints without it.
                    _logger.LogWarning(ex, "Skipping drawing {UploadFileId} for inspection {InspectionId}", sheet.UploadFileId, sheet.InspectionId);
                }
            }
        }

        /// <summary>
        /// Scales the SVG so that its longer side is exactly DrawingMaxPixels, which enlarges small
        /// drawings as well. For example, 400x200 bounds give a scale of 4 and a 1600x800 bitmap.
        /// Empty or zero-area pictures return null.
        /// </summary>
        private static SKBitmap RasterizeSvg(string path)
        {
            using var svg = new SKSvg();
            var picture = svg.Load(path);
            if (picture == null)
                return null;

            var bounds = picture.CullRect;
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return null;

            var scale = DrawingMaxPixels / Math.Max(bounds.Width, bounds.Height);
            var width = (int)Math.Ceiling(bounds.Width * scale);
            var height = (int)Math.Ceiling(bounds.Height * scale);

            var bitmap = new SKBitmap(width, height);
            using var canvas = new SKCanvas(bitmap);
            // White background first, so transparent areas of the SVG print white instead of
            // clear.
            canvas.Clear(SKColors.White);
            canvas.Scale(scale);
            // Shifts the picture so that its bounds start at the origin; without this, content
            // with a non-zero left or top offset would be cut off.
            canvas.Translate(-bounds.Left, -bounds.Top);
            canvas.DrawPicture(picture);
            canvas.Flush();

            return bitmap;
        }

        /// <summary>
        /// Only shrinks. For example, 3200x2400 gives a scale of 0.5 and a 1600x1200 PNG, while a
        /// 800x600 bitmap is encoded unchanged. When no resize is done, resized stays null and the
        /// original bitmap is encoded.
        /// </summary>
        private static byte[] EncodeForPaper(SKBitmap bitmap)
        {
            var scale = Math.Min(1d, DrawingMaxPixels / (double)Math.Max(bitmap.Width, bitmap.Height));
            using var resized = scale < 1d
                ? bitmap.Resize(new SKImageInfo((int)Math.Round(bitmap.Width * scale), (int)Math.Round(bitmap.Height * scale)), SKFilterQuality.High)
                : null;
            using var image = SKImage.FromBitmap(resized ?? bitmap);
            using var encoded = image.Encode(SKEncodedImageFormat.Png, 100);
            return encoded.ToArray();
        }

        /// <summary>
        /// Returns an empty sequence when the table index is past the end or the table is null, and
        /// null rows are filtered out. Callers can therefore loop over any of the five tables
        /// without checks.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> Rows(ExecuteResponse response, int index)
        {
            return response.Tables == null || response.Tables.Count <= index
                ? Enumerable.Empty<Dictionary<string, object>>()
                : (response.Tables[index]?.Rows ?? new List<Dictionary<string, object>>()).Where(row => row != null);
        }

        private static string AsIdList(List<int> ids)
        {
            return ids == null || !ids.Any() ? null : string.Join(",", ids);
        }

        /// <summary>
        /// Converts to UTC before formatting, so 10:00 at offset +02:00 is sent as 08:00:00.
        /// </summary>
        private static string AsSqlDate(DateTimeOffset? value)
        {
            return value.HasValue ? value.Value.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss") : null;
        }

        /// <summary>
        /// A missing key, null or DBNull reads as 0, so callers cannot tell an absent value from a
        /// real zero.
        /// </summary>
        private static int GetInt(Dictionary<string, object> row, string key)
        {
            return GetNullableInt(row, key) ?? 0;
        }

        private static int? GetNullableInt(Dictionary<string, object> row, string key)
        {
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? Convert.ToInt32(value) : null;
        }

        private static decimal? GetNullableDecimal(Dictionary<string, object> row, string key)
        {
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? Convert.ToDecimal(value) : null;
        }

        private static bool? GetNullableBool(Dictionary<string, object> row, string key)
        {
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? Convert.ToBoolean(value) : null;
        }

        /// <summary>
        /// A missing key, null or DBNull reads as an empty string, never null; other values use
        /// their ToString text.
        /// </summary>
        private static string GetString(Dictionary<string, object> row, string key)
        {
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? value.ToString() ?? "" : "";
        }

        private static DateTime? GetNullableDateTime(Dictionary<string, object> row, string key)
        {
            return row.TryGetValue(key, out var value) && value != null && value != DBNull.Value ? Convert.ToDateTime(value) : null;
        }
    }
}
