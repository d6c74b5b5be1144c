/*
 * Runs the shift report jobs through the running program on its default data folder. It posts
 * shift ids to the Mill #2 and Mill #1 PDF routes, reads the text back with PdfText, and checks
 * the file names and one figure from each section. It also reads letter and path colours from the
 * PDF with PdfPig to check the gauge and bar colour scales. The error statuses, the preview JSON
 * and the validate answer are checked as well. The date-and-shift lookup is called on
 * IShiftReportService resolved from a DI scope.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MES.Framework.API.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Graphics.Colors;

namespace MES.Framework.API.Tests;

/// <summary>The shift report jobs, through the program's own start on the stand-in database.</summary>
public class ShiftReportTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own client over the single
    /// shared host.
    /// </summary>
    private readonly HttpClient _client = factory.CreateClient();

    [Fact]
    public async Task Mill2Pdf_ShowsEverySectionFromTheData()
    {
        // The shift id travels in the route and no body is sent.
        var response = await _client.PostAsync("api/shift-reports/pdf/101", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The name is fixed by the shift's data: mill, production date as MM-dd-yyyy, and the
        // shift and crew letters.
        Assert.Equal("inline; filename=\"Mill #2 Shift Report - 10-14-2025 D-B.pdf\"", response.Content.Headers.NonValidated["Content-Disposition"].ToString());
        string text = PdfText.All(await response.Content.ReadAsByteArrayAsync());
        // Shift navigator in Eastern time, stats, heats, stacker, incentive, roll changes, delays, logbook.
        Assert.Contains("06:00 - 18:00", text);
        Assert.Contains("967.91", text);
        Assert.Contains("25B4417", text);
        Assert.Contains("Bent bars at cooling", text);
        Assert.Contains("91.4%", text);
        Assert.Contains("Roughing pinch roll", text);
    }

    [Fact]
    public async Task Mill2Pdf_WithoutIncentive_LeavesTheIncentiveOut()
    {
        // With the incentive switched off, the shift stats still print but the incentive
        // percentage does not.
        var response = await _client.PostAsync("api/shift-reports/pdf/101?includeIncentive=false", null);

        string text = PdfText.All(await response.Content.ReadAsByteArrayAsync());
        Assert.Contains("967.91", text);
        Assert.DoesNotContain("91.4%", text);
    }

    [Fact]
    public async Task Mill1Pdf_ShowsItsOwnSectionsFromTheData()
    {
        // Mill #1 has its own route and data, so different figures and a different section title
        // are expected.
        var response = await _client.PostAsync("api/m1-shift-reports/pdf/201", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("inline; filename=\"Mill #1 Shift Report - 01-15-2025 D-B.pdf\"", response.Content.Headers.NonValidated["Content-Disposition"].ToString());
        string text = PdfText.All(await response.Content.ReadAsByteArrayAsync());
        Assert.Contains("478.24", text);
        Assert.Contains("Cooling Bed Production", text);
        Assert.Contains("Cobble at stand 9", text);
        Assert.Contains("75.0%", text);
        Assert.Contains("Stand 14 drive trip", text);
    }

    [Fact]
    public async Task Mill2Pdf_ColoursGaugeValuesAndCrewBarsByTheirOwnScale()
    {
        var response = await _client.PostAsync("api/shift-reports/pdf/101", null);

        using var pdf = PdfDocument.Open(await response.Content.ReadAsByteArrayAsync());
        // The gauge page is found by the uptime value printed on it.
        var page = pdf.GetPages().Single(p => p.GetWords().Any(w => w.Text == "9.97"));
        var words = page.GetWords().ToList();
        // Uptime 9.97 h (thresholds 9 and 10 h) and push rate 43.3 billets/h (40 and 44) sit in the
        // soft green zone, where their needles point.
        Assert.Equal("8BC34A", Hex(words.Single(w => w.Text == "9.97").Letters[0].Color));
        // 43.3 can appear more than once on the page, so only one of its colours needs to match.
        Assert.Contains("8BC34A", words.Where(w => w.Text == "43.3").Select(w => Hex(w.Letters[0].Color)));
        // Crew D's 39.6 billets/h lies between the 36 and 40 thresholds, so its bar is yellow.
        var label = words.Single(w => w.Text == "39.6").BoundingBox;
        // PDF y grows upward, so a Top below the label's Bottom means the path lies under the
        // label. It is kept if it is centred within 1 point of the label. MaxBy picks the highest
        // of those, the bar right under its value.
        var bar = page.ExperimentalAccess.Paths
            .Where(p => p.IsFilled && p.GetBoundingRectangle()!.Value.Top < label.Bottom
                && Math.Abs(p.GetBoundingRectangle()!.Value.Centroid.X - label.Centroid.X) < 1)
            .MaxBy(p => p.GetBoundingRectangle()!.Value.Top)!;
        Assert.Equal("FFC107", Hex(bar.FillColor!));
    }

    private static string Hex(IColor color)
    {
        // PdfPig gives each channel from 0 to 1. Each is scaled to 255, rounded and written as two
        // hex digits, so 0.5451 becomes 139, which is 8B.
        var (r, g, b) = color.ToRGBValues();
        return $"{(int)Math.Round(r * 255):X2}{(int)Math.Round(g * 255):X2}{(int)Math.Round(b * 255):X2}";
    }

    /// <summary>
    /// Both mills answer an unknown id with 404 and a zero or negative id with 400, each with its
    /// own message.
    /// </summary>
    [Theory]
    [InlineData("api/shift-reports/pdf/999", HttpStatusCode.NotFound, "No data available for this shift")]
    [InlineData("api/shift-reports/pdf/0", HttpStatusCode.BadRequest, "Invalid shift ID")]
    [InlineData("api/m1-shift-reports/pdf/999", HttpStatusCode.NotFound, "No data available for this shift")]
    [InlineData("api/m1-shift-reports/pdf/-1", HttpStatusCode.BadRequest, "Invalid shift ID")]
    public async Task Pdf_ErrorAnswers(string url, HttpStatusCode status, string message)
    {
        // The body is read as text so the error message can be checked.
        var response = await _client.PostAsync(url, null);

        Assert.Equal(status, response.StatusCode);
        Assert.Contains(message, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Preview_ReturnsTheReportData()
    {
        // The preview returns the report data as camelCase JSON, read loosely as a JsonElement.
        var data = await _client.GetFromJsonAsync<JsonElement>("api/shift-reports/shift-report/preview?shiftId=101");

        Assert.Equal(967.91m, data.GetProperty("shiftStats").GetProperty("billetTons").GetDecimal());
        Assert.Equal(7, data.GetProperty("campaigns").GetArrayLength());
        Assert.Equal(4, data.GetProperty("logbook").GetArrayLength());
    }

    [Theory]
    [InlineData(101, true)]
    [InlineData(999, false)]
    public async Task Validate_TellsWhetherTheShiftExists(int shiftId, bool valid)
    {
        // An unknown shift still answers 200, with isValid set to false.
        var result = await _client.GetFromJsonAsync<JsonElement>($"api/shift-reports/shift-report/validate/{shiftId}");

        Assert.Equal(valid, result.GetProperty("isValid").GetBoolean());
    }

    /// <summary>
    /// The lookup takes the shift as text, and "D" and "night" resolve to different shifts on the
    /// same date.
    /// </summary>
    [Theory]
    [InlineData("D", 101)]
    [InlineData("night", 102)]
    public async Task ShiftLookup_ByDateAndShift(string shift, int shiftId)
    {
        using var scope = factory.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IShiftReportService>();

        var info = await service.GetShiftInfoByDateAndShiftAsync(new DateTime(2025, 10, 14), shift);

        // A null result fails the comparison with the expected id.
        Assert.Equal(shiftId, info?.CurrentShiftId);
    }
}
