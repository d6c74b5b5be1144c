/*
 * Drives the inspections dashboard PDF endpoint through the running program and reads the returned
 * PDF back as text with PdfText. The first test checks the header, the single page, the period
 * line and the chart titles for one week. The theory checks how each request shape is phrased as a
 * period. The last test swaps the data folder through StandInDatabase.Folder and On to check the
 * error statuses and messages.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace MES.Framework.API.Tests;

/// <summary>The inspections dashboard job, through the program's own start.</summary>
public class InspectionDashboardTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Pdf_ShowsTilesChartsAndPeriodFromTheData()
    {
        var response = await factory.CreateClient().PostAsJsonAsync("api/inspection-dashboards/pdf",
            new { StartDate = "2026-03-01T00:00:00-05:00", EndDate = "2026-03-08T00:00:00-05:00" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Only the start of the file name is fixed: the start date as yyyyMMdd followed by a dash.
        // The header is read through NonValidated so the raw string is compared.
        Assert.StartsWith("inline; filename=inspections-dashboard-20260301-", response.Content.Headers.NonValidated["Content-Disposition"].ToString());
        var pages = PdfText.Pages(await response.Content.ReadAsByteArrayAsync());
        Assert.Single(pages);
        Assert.Contains("03/01/2026 - 03/07/2026", pages[0]);
        Assert.Contains("671", pages[0]);
        Assert.Contains("Share of readings with a finding", pages[0]);
        Assert.Contains("What kind of defect", pages[0]);
        // The footer shows the page number over the page count, and here that is one page.
        Assert.Contains("1 / 1", pages[0]);
    }

    /// <summary>
    /// One case for each phrasing. An EventId gives "Event #n". A PeriodLabel wins over the dates.
    /// A one-day span shows a single date. A start with no end shows "From".
    /// </summary>
    [Theory]
    [InlineData("""{ "EventId": 7312 }""", "Event #7312")]
    [InlineData("""{ "StartDate": "2026-03-01T00:00:00-05:00", "EndDate": "2026-03-08T00:00:00-05:00", "PeriodLabel": "Week 10" }""", "Week 10")]
    [InlineData("""{ "StartDate": "2026-03-02T00:00:00-05:00", "EndDate": "2026-03-03T00:00:00-05:00" }""", "03/02/2026")]
    [InlineData("""{ "StartDate": "2026-03-02T00:00:00-05:00" }""", "From 03/02/2026")]
    public async Task Pdf_PhrasesThePeriod(string body, string period)
    {
        // The raw JSON string is sent so that absent properties are truly missing from the body.
        var response = await factory.CreateClient().PostAsync("api/inspection-dashboards/pdf",
            new StringContent(body, System.Text.Encoding.UTF8, "application/json"));

        Assert.Contains(period, PdfText.All(await response.Content.ReadAsByteArrayAsync()));
    }

    [Fact]
    public async Task Pdf_ErrorAnswers()
    {
        // The dashboard procedure answers with four empty result sets, one short of the five the
        // endpoint requires.
        string fourSets = StandInDatabase.Folder(("M1.GetInspectionDashboard", new object[] { new object[0], new object[0], new object[0], new object[0] }));
        // The folder has no procedure files, so the call fails and the 500 body names the
        // procedure.
        string unknownProcedure = StandInDatabase.Folder();

        // On builds a separate host through WithWebHostBuilder, so the shared fixture keeps its
        // own data folder.
        var tooFew = await factory.On(fourSets).CreateClient().PostAsJsonAsync("api/inspection-dashboards/pdf", new { EventId = 1 });
        var failed = await factory.On(unknownProcedure).CreateClient().PostAsJsonAsync("api/inspection-dashboards/pdf", new { EventId = 1 });
        // A JSON null body is rejected as a bad request before any data is read.
        var noBody = await factory.CreateClient().PostAsync("api/inspection-dashboards/pdf", JsonContent.Create<object?>(null));

        Assert.Equal(HttpStatusCode.InternalServerError, tooFew.StatusCode);
        Assert.Contains("returned 4 result sets, expected 5", await tooFew.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
        Assert.Contains("M1.GetInspectionDashboard", await failed.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, noBody.StatusCode);
    }
}
