using MES.Framework.API.Models.InspectionReport;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components.InspectionReport;

/// <summary>
/// Cursor for one inspection while its reading rows are spread across pages.
/// </summary>
public struct InspectionSheetDetailsState
{
    /// <summary>Index of the inspection slice to compose.</summary>
    public int SheetIndex { get; set; }

    /// <summary>First reading row not yet placed for the current <see cref="SheetIndex"/>.</summary>
    public int ReadingIndex { get; set; }

    /// <summary>Reading rows deferred on the current page.</summary>
    public int DeferredOnPage { get; set; }
}

/// <summary>
/// Records the largest height available on a page.
/// </summary>
public sealed class InspectionPageMetrics
{
    public float FullHeight { get; set; }
}

/// <summary>
/// Invisible probe that records the height available where it is composed.
/// </summary>
public class InspectionPageHeightProbe : IDynamicComponent<int>
{
    private readonly InspectionPageMetrics _metrics;

    /// <summary>
    /// Required by the dynamic component interface; the probe never reads or changes it.
    /// </summary>
    public int State { get; set; }

    public InspectionPageHeightProbe(InspectionPageMetrics metrics)
    {
        _metrics = metrics;
    }

    public DynamicComponentComposeResult Compose(DynamicContext context)
    {
        // Keeps the maximum so that a probe composed below other content on a page cannot shrink
        // the recorded height.
        _metrics.FullHeight = Math.Max(_metrics.FullHeight, context.AvailableSize.Height);

        // The element is empty and the probe finishes in one pass, so it only measures and takes
        // no visible space.
        return new DynamicComponentComposeResult
        {
            Content = context.CreateElement(_ => { }),
            HasMoreContent = false
        };
    }
}
