/*
 * Exercises the inspections report PDF endpoint through the running program and reads the pages
 * back as text. The tests cover the filter line, the sheet sections, per-page numbering, and a
 * long sheet split across pages. They also cover the empty-table page and which drawing files the
 * report service loads. The long-sheet and drawing tests write their own result sets with
 * StandInDatabase.Folder and start the program on them with On. The drawing test calls
 * IInspectionReportService from a DI scope instead of going through HTTP.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using MES.Framework.API.Models.InspectionReport;
using MES.Framework.API.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace MES.Framework.API.Tests;

/// <summary>The inspections report job, through the program's own start.</summary>
public class InspectionReportTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// A shared one-week body, used where the filters themselves are not under test.
    /// </summary>
    private static readonly object Period = new { StartDate = "2026-03-01T00:00:00-05:00", EndDate = "2026-03-08T00:00:00-05:00" };

    [Fact]
    public async Task Pdf_ShowsFiltersSheetsAndDetailsOverNumberedPages()
    {
        var response = await factory.CreateClient().PostAsJsonAsync("api/inspection-reports/pdf",
            new { StartDate = "2026-03-01T00:00:00-05:00", EndDate = "2026-03-08T00:00:00-05:00", SurfaceDefectNames = new[] { "Scale", "Seam" } });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The name ends in a date and a four-digit stamp that change from run to run, so a pattern
        // is matched instead of an exact string.
        Assert.Matches(@"^inline; filename=""Inspections Report - \d\d-\d\d-\d{4} \d{4}\.pdf""$", response.Content.Headers.NonValidated["Content-Disposition"].ToString());
        var pages = PdfText.Pages(await response.Content.ReadAsByteArrayAsync());
        Assert.True(pages.Count >= 3);
        Assert.Contains("Surface defects: Scale, Seam", pages[0]);
        Assert.Contains("Head gauge tight on heat 241188", pages[0]);
        Assert.Contains("Section 136RE Rail", pages[0]);
        Assert.Contains(pages, page => page.Contains("Section L4x4x3/8 Angle"));
        Assert.Contains(pages, page => page.Contains("79' 11\"") && page.Contains("NO GO"));
        // Each page must carry its 1-based number over the total count, for example "2 / 3" on the
        // second of three pages.
        Assert.All(pages.Select((page, index) => (page, index)), p => Assert.Contains($"{p.index + 1} / {pages.Count}", p.page));
    }

    [Fact]
    public async Task Pdf_LongSheetRunsOverPagesWithoutLosingOrRepeatingAReading()
    {
        // One inspection with 120 readings in a single text column, where reading i holds "mark-i"
        // zero-padded to three digits. Result sets are given in order: sheets, columns, rows,
        // values, and an empty fifth set.
        const int readings = 120;
        string data = StandInDatabase.Folder(("M1.GetInspectionReport", new object[]
        {
            new[] { new { InspectionId = 1, TemplateId = 1, Rev = 1, SectionId = 1, SectionName = "Rail", ProductionDate = "2026-03-02T00:00:00", Shift = "1st", Crew = "A", ReadingCount = readings, SheetReadingCount = readings, Heats = "1001" } },
            new[] { new { ColumnId = 1, TemplateId = 1, ColumnLabel = "Note", ValueTypeCode = "T", SortOrder = 1 } },
            Enumerable.Range(1, readings).Select(i => new { RowId = i, InspectionId = 1, RowTimestamp = "2026-03-02T12:00:00", HeatName = "1001" }).ToArray(),
            Enumerable.Range(1, readings).Select(i => new { RowId = i, ColumnId = 1, TextValue = $"mark-{i:000}" }).ToArray(),
            new object[0]
        }));

        var response = await factory.On(data).CreateClient().PostAsJsonAsync("api/inspection-reports/pdf", Period);

        var pages = PdfText.Pages(await response.Content.ReadAsByteArrayAsync());
        Assert.True(pages.Count >= 3);
        // The marks are gathered in page order, so any header repeated on a continuation page does
        // not count.
        var marks = pages.SelectMany(page => Regex.Matches(page, @"mark-\d{3}").Select(m => m.Value)).ToList();
        // Comparing the sequence to 1..120 shows that no reading is dropped or duplicated at a
        // page break and that the order is kept.
        Assert.Equal(Enumerable.Range(1, readings).Select(i => $"mark-{i:000}"), marks);
    }

    [Fact]
    public async Task Pdf_WithNoSheets_ShowsOnlyTheFiltersAndTheEmptyTable()
    {
        // The body has no dates, and the section filter matches no sheet, so the report shrinks to
        // one page.
        var response = await factory.CreateClient().PostAsJsonAsync("api/inspection-reports/pdf", new { SectionId = 9, SectionName = "W10x22 Beam" });

        var pages = PdfText.Pages(await response.Content.ReadAsByteArrayAsync());
        Assert.Single(pages);
        Assert.Contains("Section: W10x22 Beam", pages[0]);
        Assert.Contains("No sheets matched these filters", pages[0]);
    }

    [Fact]
    public async Task Drawings_OnlyThoseInsideTheUploadsFolderAreLoaded()
    {
        // uploads-old sits beside uploads and shares its name prefix. Its file is therefore
        // reachable by a "../" path whose full path begins with the same characters as the uploads
        // folder.
        string root = Directory.CreateTempSubdirectory("mes-uploads-").FullName;
        using var bitmap = new SKBitmap(8, 8);
        // A blank 8x8 bitmap encoded to image bytes, written to both folders so that only the
        // location differs.
        byte[] png = SKImage.FromBitmap(bitmap).Encode().ToArray();
        Directory.CreateDirectory(Path.Combine(root, "uploads"));
        Directory.CreateDirectory(Path.Combine(root, "uploads-old"));
        File.WriteAllBytes(Path.Combine(root, "uploads", "inside.png"), png);
        File.WriteAllBytes(Path.Combine(root, "uploads-old", "sibling.png"), png);
        // Only the first result set is given: three inspections whose drawings are inside the
        // folder, reached through "../" into the sibling, and absent from disk.
        string data = StandInDatabase.Folder(("M1.GetInspectionReport", new object[]
        {
            new[] { (Id: 1, Path: "inside.png"), (Id: 2, Path: "../uploads-old/sibling.png"), (Id: 3, Path: "missing.png") }
                .Select(d => new { InspectionId = d.Id, TemplateId = 1, SectionId = d.Id, UploadFileId = d.Id, DrawingPath = d.Path }).ToArray()
        }));
        // The uploads folder is set as well, so the service resolves drawing paths against it.
        using var scope = factory.On(data, Path.Combine(root, "uploads")).Services.CreateScope();

        var report = await scope.ServiceProvider.GetRequiredService<IInspectionReportService>().GetAllReportData(new InspectionReportRequest());

        // Only id 1 gets a drawing. The sibling path is refused, and the missing file is skipped
        // without failing the report.
        Assert.Equal(new[] { 1 }, report.DrawingsByUploadFileId.Keys);
    }
}
