using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

using MES.Framework.API.Models.InspectionReport;

namespace MES.Framework.API.Components.InspectionReport;

/// <summary>
/// Body of the report: one dynamic component lays the sheets' readings out page by page
/// as the document is composed. Sheets are grouped by section and template, and a page
/// holds sheets of one group only.
///
///  - A sheet goes onto the page whole if it fits. Otherwise as many of its readings as
///    fit are placed, and the rest carry on on the next page.
///  - A page on which a sheet starts carries the section header, unless the page picks
///    up a sheet part-way through. The header summarises every sheet and reading that
///    runs on from that page.
///  - A page that placed nothing hands over to the next one. That page must place at
///    least one reading and drops its header if it has to.
/// </summary>
public class InspectionSheetDetailsComponent : IDynamicComponent<InspectionSheetDetailsState>
{
    private readonly InspectionReportData _data;
    private readonly InspectionPageMetrics _metrics;

    /// <summary>
    /// Where the next page picks up.
    /// </summary>
    public InspectionSheetDetailsState State { get; set; }

    /// <summary>
    /// The fewest readings a sheet must place to start on a page.
    /// </summary>
    private const int MinReadingsToStart = 1;

    /// <summary>
    /// Slack allowed on the measured height.
    /// </summary>
    private const float Tolerance = 0.001f;

    private const float SheetGap = 12f;
    private const float HeaderGap = 10f;

    private const int MaxSummaryAttempts = 3;

    /// <summary>
    /// The (section, template) groups, each with its sheets in order.
    /// </summary>
    private readonly List<InspectionSectionGroup> _groups;

    /// <summary>
    /// Every sheet in group order, and the index of the group each one belongs to.
    /// </summary>
    private readonly List<InspectionSheetRow> _sheets;
    private readonly List<int> _groupOfSheet;

    public InspectionSheetDetailsComponent(
        InspectionReportData data,
        InspectionPageMetrics metrics
    )
    {
        _data = data;
        _metrics = metrics;

        _groups = [.. data.Sheets
            .GroupBy(sheet => (sheet.SectionId, sheet.TemplateId))
            .Select(group => new InspectionSectionGroup
            {
                SectionId = group.First().SectionId,
                SectionName = group.First().SectionName,
                Rev = group.First().Rev,
                UploadFileId = group.First().UploadFileId,
                Sheets = [.. group]
            })];

        _sheets = [.. _groups.SelectMany(group => group.Sheets)];
        _groupOfSheet = [..
            _groups.SelectMany((group, index) => group.Sheets.Select(_ => index))];
    }

    /// <summary>
    /// A page worth of layout work, returned by <see cref="LayoutPage"/>
    /// </summary>
    private sealed class PageLayout
    {
        public int GroupIndex { get; init; }
        public List<Part> Parts { get; init; } = [];
        public bool WithHeader { get; init; }
        public int SheetIndex { get; init; }
        public int ReadingIndex { get; init; }
    }

    /// <summary>
    /// The readings of one sheet slice, rendered as one table.
    /// Start and Count index the sheet's readings.
    /// </summary>
    private sealed class Part
    {
        public InspectionSheetRow Sheet { get; init; }
        public int Start { get; init; }
        public int Count { get; init; }
    }

    public DynamicComponentComposeResult Compose(DynamicContext context)
    {
        // The tolerance absorbs float rounding in measured heights, so content that exactly fills
        // the page is not rejected as too tall.
        float availableHeight = context.AvailableSize.Height + Tolerance;
        float availableWidth = context.AvailableSize.Width;

        // The previous page placed nothing, so this one must place something.
        bool mustPlace = State.DeferredOnPage is not 0 && State.DeferredOnPage == context.PageNumber - 1;

        // The sheets the header summarises; unknown before the first layout.
        List<InspectionSheetSlice> summary = null;

        // The first layout has no summary, so the header is measured from this page's own parts;
        // the loop then measures it against the real summary, whose height can change what fits.
        PageLayout layout = LayoutPage(context, State.SheetIndex, State.ReadingIndex, availableHeight, mustPlace, summary);

        // Lay the page out again with the summary until the summary stops changing.
        for (int attempt = 0; attempt < MaxSummaryAttempts && layout.WithHeader; attempt++)
        {
            List<InspectionSheetSlice> spanned = SpanUnder(context, layout);

            // Summaries are compared by sheet and reading count only, which is all that changes
            // the header's size.
            if (summary is not null && SameSlices(summary, spanned))
            {
                break;
            }

            summary = spanned;
            layout = LayoutPage(context, State.SheetIndex, State.ReadingIndex, availableHeight, mustPlace, summary);
        }

        // The header is marked as continuing only when the next page resumes in the same group; a
        // handoff to another group does not count.
        bool sectionContinues = layout.SheetIndex < _sheets.Count
            && _groupOfSheet[layout.SheetIndex] == layout.GroupIndex;
        State = new InspectionSheetDetailsState
        {
            SheetIndex = layout.SheetIndex,
            ReadingIndex = layout.ReadingIndex,
            DeferredOnPage = layout.Parts.Count is 0 && layout.SheetIndex < _sheets.Count
                ? context.PageNumber
                : 0
        };

        IElement content = context.CreateElement(container => RenderPage(
            container,
            layout.GroupIndex,
            layout.Parts,
            layout.WithHeader,
            availableWidth,
            layout.WithHeader && sectionContinues,
            summary
        ));

        return new DynamicComponentComposeResult
        {
            Content = content,
            HasMoreContent = layout.SheetIndex < _sheets.Count
        };
    }

    /// <summary>
    /// Lays out the page that starts at <paramref name="sheetIndex"/> and
    /// <paramref name="readingIndex"/>, placing as much of the current group as
    /// fits in <paramref name="room"/>.
    /// </summary>
    private PageLayout LayoutPage(
        DynamicContext context,
        int sheetIndex,
        int readingIndex,
        float room,
        bool mustPlace,
        List<InspectionSheetSlice> summary
    )
    {
        var parts = new List<Part>();
        float width = context.AvailableSize.Width;
        // -1 marks a page with no sheets left; the loop below then never runs.
        int groupIndex = sheetIndex < _sheets.Count ? _groupOfSheet[sheetIndex] : -1;

        // Set once the page must place readings and gives up its header to do so.
        bool headerGivesWay = false;

        // The page picks up a sheet part-way through, so it carries no header.
        bool startsWithContinuation = readingIndex > 0;

        // The header depends on the parts being measured, so it is worked out per candidate page
        // and not fixed up front.
        bool ShowsHeader(List<Part> page) =>
            !headerGivesWay && !startsWithContinuation
            && page.Any(part => part.Start == 0);

        bool Fits(List<Part> page)
        {
            var probe = context.CreateElement(container =>
                RenderPage(container, groupIndex, page, ShowsHeader(page), width, false, summary)
            );

            // Fits measures the whole page, header included, so every probe re-renders all parts
            // placed so far plus the candidate.
            return probe.Size.Height <= room;
        }

        bool CandidateFits(Part candidate) => Fits([.. parts, candidate]);

        while (sheetIndex < _sheets.Count && _groupOfSheet[sheetIndex] == groupIndex)
        {
            InspectionSheetRow sheet = _sheets[sheetIndex];
            // A sheet with no readings has remaining 0 and is placed whole as long as its empty
            // table fits.
            int remaining = Readings(sheet).Count - readingIndex;

            // taking the rest of the sheet fits?
            Part WholeSheet() => new()
            {
                Sheet = sheet,
                Start = readingIndex,
                Count = remaining
            };

            // The rest of the sheet fits: place it and go on with the next sheet.
            if (CandidateFits(WholeSheet()))
            {
                parts.Add(WholeSheet());
                sheetIndex++;
                readingIndex = 0;
                continue;
            }

            // A page that picked up a cut sheet does not start splitting another one.
            if (startsWithContinuation && readingIndex is 0)
            {
                break;
            }

            // Otherwise place as many of this sheet's readings as fit,
            // searching for the break point.
            Part SheetReadings(int count) => new()
            {
                Sheet = sheet,
                Start = readingIndex,
                Count = count
            };

            bool TryFit(int count) => Fits([.. parts, SheetReadings(count)]);

            int largestFit = LargestFitting(remaining, TryFit);
            // With MinReadingsToStart at 1 this requires only one reading, and Math.Min keeps a
            // sheet with fewer left than the minimum from being refused.
            bool startAllowed = (mustPlace && parts.Count == 0)
                || largestFit >= Math.Min(MinReadingsToStart, remaining);

            // Place the readings that fit, then carry on on the next page.
            if (largestFit > 0 && startAllowed)
            {
                parts.Add(SheetReadings(largestFit));
                readingIndex += largestFit;
                break;
            }

            // Only the first sheet of a page that must place anything goes on past this point;
            // otherwise the rest waits for the next page.
            if (!mustPlace || parts.Count > 0)
            {
                break;
            }

            // Nothing fits, yet this page must place something:
            // drop the header and place at least one reading.
            headerGivesWay = true;
            // Dropping the header frees room, so the search runs again; at least one reading is
            // placed even if it still overflows, which guarantees progress.
            int forced = Math.Max(1, LargestFitting(remaining, TryFit));
            parts.Add(SheetReadings(forced));
            readingIndex += forced;

            // The sheet carries on on the next page unless it was placed whole.
            if (readingIndex < Readings(sheet).Count)
            {
                break;
            }

            sheetIndex++;
            readingIndex = 0;
            break;
        }

        return new PageLayout
        {
            GroupIndex = groupIndex,
            Parts = parts,
            WithHeader = ShowsHeader(parts),
            SheetIndex = sheetIndex,
            ReadingIndex = readingIndex
        };
    }

    /// <summary>
    /// The sheets and readings the header on <paramref name="headerPage"/> covers: the
    /// page's own parts, then those of every following page a cut sheet of the same
    /// group carries on onto. Those pages are laid out from scratch the same way
    /// <see cref="Compose"/> lays a page out, with a full page of room.
    /// </summary>
    private List<InspectionSheetSlice> SpanUnder(DynamicContext context, PageLayout headerPage)
    {
        var parts = new List<Part>(headerPage.Parts);

        // Following pages get at least a full page of room.
        float room = Math.Max(_metrics.FullHeight, context.AvailableSize.Height) + Tolerance;
        int sheetIndex = headerPage.SheetIndex;
        int readingIndex = headerPage.ReadingIndex;

        // Only while the page on top was cut - not a mere handoff to a used-up group.
        while (readingIndex > 0 && sheetIndex < _sheets.Count
            && _groupOfSheet[sheetIndex] == headerPage.GroupIndex)
        {
            // Pages are laid out without a summary or forced placement, so they can differ a
            // little from how they are actually composed.
            PageLayout next = LayoutPage(context, sheetIndex, readingIndex, room, false, null);

            // Stops if a following page cannot place anything, which would otherwise loop forever.
            if (next.Parts.Count is 0)
            {
                break;
            }

            parts.AddRange(next.Parts);
            sheetIndex = next.SheetIndex;
            readingIndex = next.ReadingIndex;
        }

        // Parts of the same sheet spread over several pages are merged into one slice, in order of
        // appearance.
        return [.. parts
            .GroupBy(part => part.Sheet.InspectionId)
            .Select(sheet => new InspectionSheetSlice(
                sheet.First().Sheet,
                [.. sheet.SelectMany(Printed)]
            ))
        ];
    }

    /// <summary>
    /// Compares two summaries on their sheets and the reading count of each.
    /// </summary>
    private static bool SameSlices(List<InspectionSheetSlice> a, List<InspectionSheetSlice> b) =>
        a.Count == b.Count && a.Zip(b).All(pair =>
            pair.First.Sheet.InspectionId == pair.Second.Sheet.InspectionId
            && pair.First.Readings.Count == pair.Second.Readings.Count
        );

    /// <summary>
    /// Renders a page: section header first (only if called for), then each sheet slice.
    /// </summary>
    private void RenderPage(
        IContainer container,
        int groupIndex,
        List<Part> parts,
        bool withHeader,
        float width,
        bool continuesOnNextPage,
        List<InspectionSheetSlice> summary
    )
    {
        container
            .Width(width)
            .Column(
            column =>
            {
                if (withHeader)
                {
                    InspectionSectionGroup group = _groups[groupIndex];
                    List<InspectionSheetSlice> slices =
                        summary ?? [.. parts.Select(part => new InspectionSheetSlice(part.Sheet, Printed(part)))];

                    column
                        .Item()
                        .Component(new InspectionSectionHeaderComponent(
                            group,
                            Drawing(group),
                            slices,
                            continuesOnNextPage));

                    column.Item().Height(HeaderGap);
                }

                // Sheets after the first are spaced apart.
                for (int index = 0; index < parts.Count; index++)
                {
                    Part rendered = parts[index];

                    column
                        .Item()
                        .PaddingTop(index is 0 ? 0 : SheetGap)
                        .Component(new InspectionReadingsTableComponent(
                            rendered.Sheet,
                            Columns(rendered.Sheet),
                            Printed(rendered),
                            rendered.Start + 1,
                            rendered.Start > 0,
                            withHeader || rendered.Start is 0)
                        );
                }
            }
        );
    }

    /// <summary> The readings a slice actually renders - see <see cref="LayoutPage"/>. </summary>
    private List<InspectionReadingRow> Printed(Part part) =>
        [.. Readings(part.Sheet).Skip(part.Start).Take(part.Count)];

    private List<InspectionReadingRow> Readings(InspectionSheetRow sheet) =>
        _data.ReadingsByInspection.TryGetValue(sheet.InspectionId, out var rows) ? rows : [];

    private List<InspectionTemplateColumnRow> Columns(InspectionSheetRow sheet) =>
        _data.ColumnsByTemplate.TryGetValue(sheet.TemplateId, out var columns) ? columns : null;

    /// <summary> The section's drawing, if it has one and it was loaded, else null. </summary>
    private byte[] Drawing(InspectionSectionGroup group) =>
        group.UploadFileId is { } id && _data.DrawingsByUploadFileId.TryGetValue(id, out var file) ? file : null;

    /// <summary>
    /// The largest count in <c>[0, remaining]</c> that is true for
    /// <paramref name="fits"/>, assuming it holds for a prefix and not after. This is the
    /// binary search on where the page breaks - "fits" meaning the page still fits the
    /// available height. <c>-1</c> when there is nothing left and even that does not fit.
    /// </summary>
    private static int LargestFitting(int remaining, Func<int, bool> fits)
    {
        if (remaining <= 0)
        {
            return fits(0) ? 0 : -1;
        }

        int lo = 0, hi = remaining;

        while (lo < hi)
        {
            // Rounding up makes lo = mid always move on.
            int mid = (lo + hi + 1) / 2;

            if (fits(mid)) lo = mid;
            else hi = mid - 1;
        }

        return lo;
    }
}
