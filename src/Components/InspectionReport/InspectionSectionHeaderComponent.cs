/*
 * Renders the header block for one inspection section of a QuestPDF report. A title row shows the
 * section dot, the section name with its revision and an optional continuation notice. Below it is
 * a row with an optional drawing preview beside a bordered summary box. Compose lays out this
 * frame and passes the summary box to ComposeSummary, which flattens the readings of every slice
 * into counts, a heat list and defect tags. Stat draws each labelled figure, and all inputs are
 * fixed at construction.
 */
using MES.Framework.API.Models.InspectionReport;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components.InspectionReport;

/// <summary>Persistent per-section header: drawing preview, stats, heats, and defect tags.</summary>
public class InspectionSectionHeaderComponent : IComponent
{
    private const float DrawingBoxWidth = 196f;
    private const float DrawingHeight = 110f;

    private readonly InspectionSectionGroup _group;
    private readonly byte[]? _drawing;
    private readonly List<InspectionSheetSlice> _slices;
    private readonly bool _continuesOnNextPage;

    public InspectionSectionHeaderComponent(InspectionSectionGroup group, byte[]? drawing,
        List<InspectionSheetSlice> slices, bool continuesOnNextPage)
    {
        _group = group;
        _drawing = drawing;
        _slices = slices;
        _continuesOnNextPage = continuesOnNextPage;
    }

    public void Compose(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                InspectionDot.Section(row.ConstantItem(14f).AlignMiddle(), _group.SectionId, 9f);
                row.RelativeItem().Text($"Section {_group.SectionName} · Rev {_group.Rev}").FontSize(13f).Bold();
                // When the section does not continue, a single space is written instead, so the
                // auto-sized item still holds a line of text.
                row.AutoItem().AlignBottom().Text(_continuesOnNextPage ? "Section continues on the next page" : " ")
                    .FontSize(8f).FontColor("#C62828");
            });

            column.Item().Height(6f);

            column.Item().Row(row =>
            {
                // With no drawing, both the image box and its 10-point spacer are left out, and
                // the summary item takes the whole row width.
                if (_drawing != null)
                {
                    row.ConstantItem(DrawingBoxWidth).Border(1f).BorderColor("#e0e0e0")
                        .Padding(6f).Height(DrawingHeight).AlignCenter().AlignMiddle()
                        .Image(_drawing, ImageScaling.FitArea);
                    row.ConstantItem(10f);
                }

                row.RelativeItem().Border(1f).BorderColor("#e0e0e0").Padding(10f).Element(ComposeSummary);
            });
        });
    }

    private void ComposeSummary(IContainer container)
    {
        // Readings from all slices are pooled, so every figure below covers the whole section
        // rather than a single inspection.
        var readings = _slices.SelectMany(slice => slice.Readings).ToList();

        // A heat is failing if any value in any of its readings has PassFail equal to false, while
        // a null PassFail does not count. Failing heats sort first and then by name, so heats A
        // (passing), B and C (failing) are listed as B, C, A.
        var heats = readings
            .Where(reading => !string.IsNullOrWhiteSpace(reading.HeatName))
            .GroupBy(reading => reading.HeatName!)
            .Select(group => (Heat: group.Key, Failing: group.Any(reading =>
                reading.ValueByColumnId.Values.Any(value => value.PassFail == false))))
            .OrderByDescending(heat => heat.Failing)
            .ThenBy(heat => heat.Heat)
            .ToList();

        // Defects are grouped by name, with the most frequent first and ties kept in order of
        // first appearance. Each tag reads like "Scratch (3)" and takes the colour of the first
        // defect in its group.
        var defects = readings
            .SelectMany(reading => reading.Defects)
            .GroupBy(defect => defect.Name)
            .OrderByDescending(group => group.Count())
            .Select(group => (Label: $"{group.Key} ({group.Count()})", group.First().Color))
            .ToList();

        // Individual values are counted, not readings: one reading with two false values adds 2
        // here.
        var noGo = readings.Sum(reading => reading.ValueByColumnId.Values.Count(value => value.PassFail == false));
        var defectCount = readings.Sum(reading => reading.Defects.Count);

        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                // The singular label is used only when there is exactly one slice.
                Stat(row.RelativeItem(), _slices.Count == 1 ? "Inspection" : "Inspections", _slices.Count.ToString());
                Stat(row.RelativeItem(), "Readings", readings.Count.ToString());
                // The count turns red only when at least one check failed; otherwise the default
                // colour is kept.
                Stat(row.RelativeItem(), "No-go checks", noGo.ToString(), noGo > 0 ? "#C62828" : null);
                Stat(row.RelativeItem(), "Surface defects", defectCount.ToString());
            });

            column.Item().PaddingTop(8f).LineHorizontal(0.5f).LineColor("#e0e0e0");

            column.Item().PaddingTop(6f).Text(text =>
            {
                text.Span("Heats: ").FontSize(8f).SemiBold().FontColor("#616161");

                // A dash stands in for the list when no reading carries a non-blank heat name.
                if (!heats.Any())
                {
                    text.Span("-").FontSize(8f);
                }
                else
                {
                    for (var index = 0; index < heats.Count; index++)
                    {
                        // The separator goes before every heat except the first, so the list never
                        // ends with a trailing comma.
                        if (index > 0)
                        {
                            text.Span(", ").FontSize(8f);
                        }

                        var span = text.Span(heats[index].Heat).FontSize(8f);
                        if (heats[index].Failing)
                        {
                            span.SemiBold().FontColor("#C62828");
                        }
                    }
                }
            });

            column.Item().PaddingTop(4f).Inlined(inlined =>
            {
                inlined.Spacing(3f);
                inlined.AlignLeft();
                inlined.BaselineMiddle();

                inlined.Item().Text("Defects found:").FontSize(8f).SemiBold().FontColor("#616161");

                // Only the "None" tag is drawn when the list is empty, because the loop below then
                // adds no chips.
                if (!defects.Any())
                {
                    inlined.Item().Text("None").FontSize(8f);
                }

                foreach (var defect in defects)
                {
                    InspectionDefectChip.Compose(inlined.Item(), defect.Label, defect.Color);
                }
            });
        });
    }

    /// <summary>
    /// Draws a small uppercased grey label above a large bold value, and applies the colour only
    /// when one is given.
    /// </summary>
    private static void Stat(IContainer container, string label, string value, string? color = null)
    {
        container.Column(column =>
        {
            column.Item().Text(label.ToUpperInvariant()).FontSize(6.75f).SemiBold().FontColor("#757575");
            var span = column.Item().Text(value).FontSize(15f).Bold();
            if (color != null)
            {
                span.FontColor(color);
            }
        });
    }
}
