/*
 * Lays out a shift statistics block for a QuestPDF document. It has two parts: a pair of summary
 * cards with production and performance figures, and a row of KPI cards whose charts are painted
 * with SkiaSharp on canvases. Compose uses the render mode to emit the summary, the charts, or
 * both stacked. The summary builds its label/value rows from the stats and the chosen mill layout.
 * The chart section builds four gauge configurations from the KPI data, then adds incentive,
 * roll-change and crew push-rate cards only for the inputs that are present.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using QuestPDF.Elements;
using SkiaSharp;

namespace MES.Framework.API.Components.ShiftReport;

/// <summary>
/// Native QuestPDF component for Shift Stats with KPI Charts.
///   Shift Summary: Production and Performance cards
///   KPI Charts row 1: Gauge cards (TPH, Uptime, Push Rate, Productivity) - drawn via SkiaSharp canvas
///   KPI Charts row 2: Incentive (circular arc) + Next Roll Change (circular arc) + Crew Avg. Push Rate (bar chart)
/// Streaming-safe: no ShowEntire, no cross-page rendering.
/// </summary>
public class ShiftStatsNativeComponent : IComponent
{
    /// <summary>
    /// Selects what Compose emits: both sections, or just one of them. With KpiChartsOnly the
    /// summary rows are never built, so no summary layout is needed.
    /// </summary>
    public enum RenderMode
    {
        All,
        SummaryOnly,
        KpiChartsOnly
    }

    /// <summary>
    /// Selects which row set BuildSummaryRows produces. The summary cannot be drawn without one of
    /// these values.
    /// </summary>
    public enum SummaryLayout
    {
        Mill1Pdf,
        Mill2Pdf
    }

    private readonly ShiftStatsData _stats;
    private readonly KPIData _kpi;
    private readonly RollingTimeRow? _rollingTime;
    private readonly IncentiveData? _incentive;
    /// <summary>
    /// Crew bars for the push-rate chart, in drawing order. An empty list suppresses the push-rate
    /// card entirely.
    /// </summary>
    private readonly List<PushRateCrewRow> _pushRateData;
    /// <summary>
    /// Row labels whose values print as "-". The check is an exact match against the label text
    /// used in BuildSummaryRows.
    /// </summary>
    private readonly HashSet<string> _hiddenFields;
    private readonly RenderMode _renderMode;
    /// <summary>
    /// Nullable on purpose. A null value is accepted here and only fails once the summary section
    /// is composed.
    /// </summary>
    private readonly SummaryLayout? _summaryLayout;

    // ---------------------------------------------------------------
    // Layout constants
    // ---------------------------------------------------------------
    private const float CARD_GAP = 6f;
    /// <summary>
    /// Minimum card heights. The bottom-card value also sets how much space the gauge section asks
    /// EnsureSpace to find before it starts.
    /// </summary>
    private const float GAUGE_CARD_MINH = 146f;
    private const float BOTTOM_CARD_MINH = 150f;
    /// <summary>
    /// Fixed canvas heights. The SkiaSharp drawings scale their radii and text sizes from the
    /// canvas size they receive, so changing these resizes the charts.
    /// </summary>
    private const float GAUGE_CANVAS_H = 78f;
    private const float CIRCLE_CANVAS_H = 92f;
    private const string BorderHex = "#E0E0E0";
    private const string LabelHex = "#646464";

    public ShiftStatsNativeComponent(
        ShiftStatsData stats,
        KPIData kpi,
        RollingTimeRow? rollingTime = null,
        HashSet<string>? hiddenFields = null,
        IncentiveData? incentive = null,
        List<PushRateCrewRow>? pushRateData = null,
        RenderMode renderMode = RenderMode.All,
        SummaryLayout? summaryLayout = null)
    {
        // Null stats or KPI objects are replaced with empty instances, so later code reads their
        // members without null checks. The optional inputs stay null and each card checks them
        // itself.
        _stats = stats ?? new ShiftStatsData();
        _kpi = kpi ?? new KPIData();
        _rollingTime = rollingTime;
        _incentive = incentive;
        _pushRateData = pushRateData ?? [];
        _hiddenFields = hiddenFields ?? [];
        _renderMode = renderMode;
        _summaryLayout = summaryLayout;
    }

    public void Compose(IContainer container)
    {
        if (_renderMode == RenderMode.SummaryOnly)
        {
            ComposeShiftSummary(container);
            return;
        }

        if (_renderMode == RenderMode.KpiChartsOnly)
        {
            ComposeKpiCharts(container);
            return;
        }

        // In All mode, the summary goes first, then a 6 pt spacer, then the charts, all in one
        // column.
        container.Column(col =>
        {
            col.Item().Element(ComposeShiftSummary);
            col.Item().Height(6);
            col.Item().Element(ComposeKpiCharts);
        });
    }

    private void ComposeShiftSummary(IContainer container)
    {
        container.Column(col =>
        {
            col.Item().Text("Shift Summary").Bold().FontSize(14);
            col.Item().Height(4);

            // ── Left (Production) and Right (Performance) cards ──
            var (prodRows, perfRows) = BuildSummaryRows();
            // Two equal-width columns separated by a fixed gap. Each card grows to fit its own
            // rows, so the two cards may end at different heights.
            col.Item().Row(row =>
            {
                row.RelativeItem(1).Element(x => SummaryCard(x, prodRows));
                row.ConstantItem(CARD_GAP);
                row.RelativeItem(1).Element(x => SummaryCard(x, perfRows));
            });
        });
    }

    private void ComposeKpiCharts(IContainer container)
    {
        // ── 4 Gauge Cards + bottom cards, all in one Column so page breaks allow splitting ──
        var gauges = GetGaugeConfigs();
        // These three flags decide which bottom cards exist and whether the bottom row is added at
        // all.
        var hasRollingTime = _rollingTime != null;
        var hasIncentive = _incentive != null;
        var hasPushRate = _pushRateData.Count > 0;

        container.Column(col =>
        {
            // EnsureSpace moves the gauge section to the next page when less than this height
            // remains. This keeps the heading from being left behind without its gauges.
            col.Item().EnsureSpace(BOTTOM_CARD_MINH).Column(gaugeSection =>
            {
                gaugeSection.Item().Text("KPI Charts").Bold().FontSize(14);
                gaugeSection.Item().Height(4);
                gaugeSection.Item().Row(gr =>
                {
                    // A gap goes before every gauge except the first, so four gauges produce three
                    // gaps, each in a fixed-width item.
                    for (int i = 0; i < gauges.Count; i++)
                    {
                        if (i > 0) gr.ConstantItem(CARD_GAP);
                        var g = gauges[i];
                        gr.RelativeItem(1).Element(c => GaugeCard(c, g));
                    }
                });
            });

            if (hasIncentive || hasRollingTime || hasPushRate)
            {
                col.Item().Height(CARD_GAP);
                // Bottom row - force minimum space so this row is never stranded alone
                col.Item().EnsureSpace(160).Row(br =>
                {
                    // The first flag places a gap only between cards that are actually drawn. With
                    // incentive and push rate but no roll-change data, the row holds exactly two
                    // cards and one gap.
                    bool first = true;
                    if (hasIncentive)
                    {
                        br.RelativeItem(1).Element(IncentiveCard);
                        first = false;
                    }
                    if (hasRollingTime)
                    {
                        if (!first) br.ConstantItem(CARD_GAP);
                        br.RelativeItem(1).Element(RollingTimeCard);
                        first = false;
                    }
                    if (hasPushRate)
                    {
                        if (!first) br.ConstantItem(CARD_GAP);
                        br.RelativeItem(1).Element(PushRateCard);
                    }
                });
            }
        });
    }

    // ===============================================================
    // Shift Summary card
    // ===============================================================
    private (List<(string label, string value, string? dot)>, List<(string label, string value, string? dot)>) BuildSummaryRows()
    {
        // Substitutes "-" for any value whose label is listed in the hidden set. Only rows wrapped
        // in this call can be hidden; rows built without it always show their value.
        string ValueOrHidden(string label, string value) => _hiddenFields.Contains(label) ? "-" : value;

        // The yield rows print a percentage only when billet tons are positive, so a shift with no
        // billets does not show a misleading yield.
        var prodRows = new List<(string, string, string?)>
            {
                ("Billet Tons", ValueOrHidden("Billet Tons", ShiftReportNumberFormatter.Fixed(_stats.BilletTons, 2)), null),
                ("Billet Qty", ValueOrHidden("Billet Qty", FormatInt(_stats.BilletPcs)), null),
                ("Rolled Tons", ValueOrHidden("Rolled Tons", ShiftReportNumberFormatter.Fixed(_stats.RolledTons, 2)), null),
                ("Finished Tons", ValueOrHidden("Finished Tons", ShiftReportNumberFormatter.Fixed(_stats.FinishedTons, 2)), null),
                ("Mill Yield", ValueOrHidden("Mill Yield", ShiftReportNumberFormatter.PercentFixedWhen(_stats.BilletTons > 0, _stats.MillYield, 2)), null),
                ("Fin. Yield", ValueOrHidden("Fin. Yield", ShiftReportNumberFormatter.PercentFixedWhen(_stats.BilletTons > 0, _stats.FinishedYield, 2)), null),
        };

        List<(string, string, string?)> perfRows;
        // Mill1 appends the minimum push time to the production card. The performance card carries
        // gap time and the maximum push time.
        if (_summaryLayout == SummaryLayout.Mill1Pdf)
        {
            prodRows.Add(("Min Push Time", FormatSecondsDuration(_stats.MinPushTimeSeconds), null));
            perfRows =
            [
                ("Production", ShiftReportNumberFormatter.PercentFixedWhen(_stats.HoursActual > 0, _stats.Production, 2), "#4CAF50"),
                ("Delays", ShiftReportNumberFormatter.PercentFixedWhen(_stats.HoursActual > 0, _stats.Delays, 2), "#F44336"),
                ("Gap Time", ShiftReportNumberFormatter.PercentFixedWhen(_stats.HoursActual > 0, _stats.GapTime, 2), "#9E9E9E"),
                ("Hrs Actual", ShiftReportNumberFormatter.Fixed(_stats.HoursActual, 2), null),
                ("TPH Actual", ShiftReportNumberFormatter.FixedWhen(_stats.HoursActual > 0, _stats.TPH, 2), null),
                ("TPH Target", ShiftReportNumberFormatter.Fixed(_stats.TargetTPH, 2), null),
                ("Max Push Time", FormatSecondsDuration(_stats.MaxPushTimeSeconds), null),
            ];
        }
        else if (_summaryLayout == SummaryLayout.Mill2Pdf)
        {
            // Index 4 falls after Finished Tons and before Mill Yield, because the first four rows
            // are billet tons, billet qty, rolled tons and finished tons.
            prodRows.Insert(4, ("Fin. Bundles", ValueOrHidden("Fin. Bundles", FormatInt(_stats.FinishedBundles)), null));
            // For Mill2, adjustments and cobbles are counts printed with ToString, so zero shows
            // as "0" rather than the "-" that FormatInt would give.
            prodRows.Add(("Adjustments", ValueOrHidden("Adjustments", _stats.TotalAdjustments.ToString()), null));
            perfRows =
            [
                ("Production", ShiftReportNumberFormatter.PercentFixedWhen(_stats.HoursActual > 0, _stats.Production, 2), "#4CAF50"),
                ("Delays", ShiftReportNumberFormatter.PercentFixedWhen(_stats.HoursActual > 0, _stats.Delays, 2), "#F44336"),
                ("Cobbles", ValueOrHidden("Cobbles", _stats.TotalCobbles.ToString()), null),
                ("Hrs Actual", ShiftReportNumberFormatter.Fixed(_stats.HoursActual, 2), null),
                ("TPH Actual", ShiftReportNumberFormatter.FixedWhen(_stats.HoursActual > 0, _stats.TPH, 2), null),
                ("TPH Target", ShiftReportNumberFormatter.Fixed(_stats.TargetTPH, 2), null),
                ("Min Push Time", FormatSecondsDuration(_stats.MinPushTimeSeconds), null),
                ("Max Push Time", FormatSecondsDuration(_stats.MaxPushTimeSeconds), null),
            ];
        }
        else
        {
            // Reached when no layout was passed. This surfaces during document composition, not in
            // the constructor.
            throw new InvalidOperationException("Shift Summary requires an explicit summary layout.");
        }

        return (prodRows, perfRows);
    }

    private void SummaryCard(
        IContainer container,
        List<(string label, string value, string? dot)> rows)
    {
        container
            .Border(1).BorderColor(BorderHex)
            .PaddingVertical(2.5f).PaddingHorizontal(8)
            .Column(c =>
            {
                foreach (var r in rows)
                {
                    c.Item().PaddingVertical(1).Row(row =>
                    {
                        // Rows that carry a colour get a 10 pt cell with a filled dot and a 4 pt
                        // spacer. Rows without one start their label at the card edge.
                        if (r.dot != null)
                        {
                            row.ConstantItem(10).AlignMiddle().Height(8).Canvas(
                                (canvas, size) =>
                                {
                                    using var paint = new SKPaint
                                    {
                                        Color = SKColor.Parse(r.dot),
                                        Style = SKPaintStyle.Fill,
                                        IsAntialias = true
                                    };
                                    // A radius of 4 fills the 8 pt cell height, and the circle is
                                    // centred in the 10 pt width.
                                    canvas.DrawCircle(size.Width / 2, size.Height / 2, 4, paint);
                                });
                            row.ConstantItem(4);
                        }

                        row.RelativeItem(1).AlignMiddle()
                            .Text(r.label).FontSize(9).FontColor(LabelHex);

                        // AutoItem sizes the value to its text, and the label takes the remaining
                        // width. Long values therefore squeeze the label, not the other way round.
                        row.AutoItem().AlignMiddle()
                            .Text(r.value).FontSize(9).Bold();
                    });
                }
            });
    }

    // ===============================================================
    // Individual gauge card
    // ===============================================================
    /// <summary>
    /// Half-circle gauge with threshold zone arcs and needle.
    /// </summary>
    private class GaugeConfig
    {
        /// <summary>
        /// Value is what drives the needle and is compared with Thresholds. DisplayValue is the
        /// figure printed under the needle; when it is null the text reads "-".
        /// </summary>
        public decimal Value { get; set; }
        public decimal? DisplayValue { get; set; }
        /// <summary>
        /// Optional thresholds in the same units as DisplayValue. They only affect the text colour.
        /// </summary>
        public KPIThresholds? DisplayThresholds { get; set; }
        public KPIThresholds Thresholds { get; set; } = new();
        public List<(string, string)> Details { get; set; } = new();
        public string? Subtitle { get; set; }
        public string Title { get; set; } = "";
        public string Unit { get; set; } = "";
    }

    private void GaugeCard(IContainer container, GaugeConfig g)
    {
        // The zone colour of the value text is the shown value checked against DisplayThresholds
        // when they are set, otherwise against Thresholds. The arcs and needle always use Thresholds.
        var t = g.DisplayThresholds ?? g.Thresholds;
        var zoneHex = GetValueColor(g.DisplayValue ?? g.Value, t);
        // Drops detail pairs where both label and value are empty. If nothing remains, the
        // separator and detail block are omitted too.
        var details = g.Details.FindAll(d => !string.IsNullOrEmpty(d.Item1) || !string.IsNullOrEmpty(d.Item2));

        container
            .Border(1).BorderColor(BorderHex)
            .MinHeight(GAUGE_CARD_MINH)
            .Column(inner =>
            {
                CardTitle(inner, g.Title);

                // The canvas is fixed at GAUGE_CANVAS_H tall and spans the card width. DrawGauge
                // fits its radius to whichever dimension is tighter.
                inner.Item().PaddingTop(4)
                 .Height(GAUGE_CANVAS_H)
                 .Canvas((canvas, size) =>
                     DrawGauge(canvas, size.Width, size.Height,
                         value: g.Value,
                         thr: g.Thresholds,
                         displayVal: g.DisplayValue,
                         unit: g.Unit,
                         subtitle: g.Subtitle!,
                         zoneHex: zoneHex));

                if (details.Count > 0)
                {
                    inner.Item().Element(Separator);

                    inner.Item()
                     .PaddingTop(2)
                     .PaddingBottom(5)
                     .PaddingHorizontal(8)
                     .Column(dc =>
                     {
                         foreach (var (label, value) in details)
                             DetailRow(dc, label, value);
                     });
                }
            });
    }

    // ===============================================================
    // Incentive card
    // ===============================================================
    private void IncentiveCard(IContainer container)
    {
        // With no incentive data, the slot only reserves the minimum card height and draws no
        // border or content.
        if (_incentive == null)
        {
            container.MinHeight(BOTTOM_CARD_MINH);
            return;
        }

        // A missing percentage is treated as 0 for colour and arc length, while the centre text
        // shows "-" instead of 0.0%.
        var incPct = _incentive.IncPercent ?? 0;
        var thr = new KPIThresholds
        {
            Red = _incentive.IncRed,
            Orange = _incentive.IncOrange,
            Yellow = _incentive.IncYellow,
            GreenSoft = _incentive.IncGreenSoft,
            GreenNormal = _incentive.IncGreenNormal,
            GreenHard = _incentive.IncGreenHard
        };

        // The colour follows the same six-step threshold ladder as the gauge values. For example,
        // with Orange 50 and Yellow 60, a value of 55 gives orange.
        var color = GetIncentiveColor(incPct, thr);
        var centerText = _incentive.IncPercent.HasValue ? $"{incPct:F1}%" : "-";

        container
            .Border(1).BorderColor(BorderHex)
            .MinHeight(BOTTOM_CARD_MINH)
            .Column(c =>
            {
                CardTitle(c, "Incentive");

                // The arc percentage is clamped to 0–100, so 130 draws a full ring and a negative
                // value draws no progress arc. The centre text still shows the unclamped figure.
                c.Item().Height(CIRCLE_CANVAS_H)
                 .Canvas((canvas, size) =>
                     DrawCircular(canvas, size.Width, size.Height,
                         pct: Math.Max(0, Math.Min((double)incPct, 100)),
                         colorHex: color,
                         centerText: centerText,
                         label: "Inc%"));

                c.Item().PaddingTop(5).Element(Separator);

                c.Item()
                 .PaddingHorizontal(8)
                 .PaddingTop(2)
                 .Column(dc =>
                 {
                     DetailRow(dc, "Target Tons", _incentive.TargetTons.HasValue ? ShiftReportNumberFormatter.Fixed(_incentive.TargetTons.Value, 0) : "-");
                     DetailRow(dc, "Finished Tons", _incentive.FinishedTons.HasValue ? ShiftReportNumberFormatter.Fixed(_incentive.FinishedTons.Value, 0) : "-");
                 });
            });
    }

    // ===============================================================
    // Next Roll Change card
    // ===============================================================
    private void RollingTimeCard(IContainer container)
    {
        if (_rollingTime == null)
        {
            container.MinHeight(BOTTOM_CARD_MINH);
            return;
        }

        var timeLeftSecs = _rollingTime.TimeLeftTillRollChangeSecs;
        var targetedSecs = _rollingTime.TargetedRollingTimeSecs ?? 0;
        // Time left is expressed as a share of the targeted duration. For example, 1800 s left of
        // a 7200 s target gives 25. With no usable target, any positive time left counts as 100
        // and anything else as 0.
        double timeLeftPct = targetedSecs > 0 && timeLeftSecs.HasValue
            ? (double)timeLeftSecs.Value / targetedSecs * 100
            : (timeLeftSecs.HasValue && timeLeftSecs.Value > 0 ? 100 : 0);
        // Clamped so an overrun or an early reading never draws beyond a full ring or a negative
        // arc.
        timeLeftPct = Math.Max(0, Math.Min(timeLeftPct, 100));

        // The arc colour comes from the colour key in the roll-change data, not from comparing the
        // percentage with any thresholds.
        var color = GetTimerColor(_rollingTime.TimeLeftColor);
        var centerText = timeLeftSecs.HasValue ? FormatSpan(timeLeftSecs.Value) : "-";
        // Produces text like "A > B", with "-" for whichever side is missing. When both names are
        // missing the text is empty, and CardTitle then omits the right-hand label.
        var sectionText = !string.IsNullOrEmpty(_rollingTime.CurrentSectionName) || !string.IsNullOrEmpty(_rollingTime.NextSectionName)
            ? $"{_rollingTime.CurrentSectionName ?? "-"} > {_rollingTime.NextSectionName ?? "-"}"
            : "";

        container
            .Border(1).BorderColor(BorderHex)
            .MinHeight(BOTTOM_CARD_MINH)
            .Column(c =>
            {
                CardTitle(c, "Next Roll Change", rightText: sectionText);

                c.Item().Height(CIRCLE_CANVAS_H)
                 .Canvas((canvas, size) =>
                     DrawCircular(canvas, size.Width, size.Height,
                         pct: timeLeftPct,
                         colorHex: color,
                         centerText: centerText,
                         label: "Time Left"));

                c.Item().PaddingTop(5).Element(Separator);

                c.Item()
                 .PaddingHorizontal(8)
                 .PaddingTop(2)
                 .Column(dc =>
                 {
                     // Stored times are treated as UTC and converted to the Eastern zone before
                     // formatting as month/day and 24-hour time.
                     DetailRow(dc, "Projected Roll Out",
                         _rollingTime.ExpectedRollOutTime.HasValue
                             ? ConvertToLocalTime(_rollingTime.ExpectedRollOutTime.Value).ToString("MM/dd HH:mm")
                             : "-");

                     DetailRow(dc, "Scheduled Roll Out",
                         _rollingTime.ScheduledRollOutTime.HasValue
                             ? ConvertToLocalTime(_rollingTime.ScheduledRollOutTime.Value).ToString("MM/dd HH:mm")
                             : "-");

                     // A missing or non-positive targeted duration prints "-" through
                     // FormatDuration.
                     DetailRow(dc, "Targeted Duration",
                         FormatDuration(_rollingTime.TargetedRollingTimeSecs ?? 0));

                     // Hours are converted to whole seconds, truncating any fraction of a second.
                     // For example, 1.5 h becomes 5400 s and prints "1h 30m".
                     DetailRow(dc, "Scheduled Roll Change",
                         _rollingTime.ScheduledRollChangeHours.HasValue
                             ? FormatDuration((int)(_rollingTime.ScheduledRollChangeHours.Value * 3600))
                             : "-");
                 });
            });
    }

    // ===============================================================
    // Push Rate Crew Avg chart
    // ===============================================================
    private void PushRateCard(IContainer container)
    {
        // The section shown in the title is the first non-blank section name in list order. Later
        // crews' sections are not checked against it.
        var referenceSection = _pushRateData.FirstOrDefault(row => !string.IsNullOrWhiteSpace(row.SectionName))?.SectionName;

        container
            .Border(1).BorderColor(BorderHex)
            .MinHeight(BOTTOM_CARD_MINH)
            .Column(c =>
            {
                CardTitle(c, "Crew Avg. Push Rate", string.IsNullOrWhiteSpace(referenceSection) ? null : $"Section: {referenceSection}");
                // The chart canvas is 110 pt tall with 2 pt side padding. DrawPushRateBars derives
                // all bar positions from the size it receives.
                c.Item().PaddingHorizontal(2)
                 .Height(110)
                 .Canvas((canvas, size) =>
                     DrawPushRateBars(canvas, size.Width, size.Height));
            });
    }

    // ===============================================================
    // Card chrome
    // ===============================================================
    private static void CardTitle(ColumnDescriptor c, string title, string? rightText = null)
    {
        // Draws the bold title on the left and optional smaller grey text on the right, then a 1
        // pt rule across the card.
        c.Item()
         .PaddingHorizontal(8)
         .PaddingTop(5)
         .PaddingBottom(4)
         .Row(row =>
         {
             row.RelativeItem(1).AlignMiddle().Text(title).Bold().FontSize(9.5f);
             if (!string.IsNullOrEmpty(rightText))
                 row.AutoItem().AlignMiddle().Text(rightText).FontSize(8).FontColor(LabelHex);
         });
        c.Item().Element(Separator);
    }

    private static void Separator(IContainer container)
        => container.Height(1).Background(BorderHex);

    /// <summary>
    /// Label on the left in grey, value bold on the right. The value gets a colour only when
    /// valueHex is given.
    /// </summary>
    private static void DetailRow(ColumnDescriptor c, string label, string value, string? valueHex = null)
    {
        c.Item()
         .PaddingVertical(0.5f)
         .Row(row =>
         {
             row.RelativeItem(1)
                .Text(label).FontSize(7).FontColor(LabelHex);
             var t = row.AutoItem().Text(value).FontSize(7).Bold();
             if (!string.IsNullOrEmpty(valueHex))
                 t.FontColor(valueHex);
         });
    }

    // ===============================================================
    // Gauge drawing (SkiaSharp)
    // ===============================================================
    /// <summary>
    /// Draws a gauge with threshold-zone arcs and a needle.
    /// Starts at 135 deg (bottom-left) and sweeps 210 deg clockwise.
    /// Arc stops map linearly from 0 to 1.2 x GreenHard (or 0 to 100 when GreenHard is not set).
    /// </summary>
    private static void DrawGauge(
        SKCanvas canvas,
        float w, float h,
        decimal value,
        KPIThresholds thr,
        decimal? displayVal,
        string unit,
        string subtitle,
        string zoneHex)
    {
        // Chart radius and center
        float radius = Math.Min(w * 0.44f, h * 0.46f);
        // The radius uses the smaller of 44% of the width and 46% of the height. With the 78 pt
        // canvas, height caps it at about 35.9 pt on any card wider than about 81 pt.
        float cx = w / 2f;
        // The centre sits one radius plus 5 pt from the top. The arc therefore starts near the top
        // edge and its lowest point stays inside the canvas.
        float cy = radius + 5f;
        float strokeW = Math.Max(radius * 0.18f, 4f);

        // Arc stop mapping (threshold values -> 0-1 stop):
        decimal maxValue = thr.GreenHard > 0 ? thr.GreenHard * 1.2m : 100m;

        // Maps a threshold to a fraction of the sweep, with the scale running to 1.2 × GreenHard.
        // For example, with GreenHard 100 the scale ends at 120, so Orange 50 maps to about 0.417,
        // or 87.5° of the 210° arc.
        float Stop(decimal v) => maxValue > 0 ? (float)(v / maxValue) : 0;

        var rect = new SKRect(cx - radius, cy - radius, cx + radius, cy + radius);
        // Each zone ends where the next threshold begins. Red therefore runs from 0 to Orange, and
        // the Red threshold itself does not affect the arcs.
        float redStop = Stop(thr.Orange);
        float orangeStop = Stop(thr.Yellow);
        float yellowStop = Stop(thr.GreenSoft);
        float greenSoftStop = Stop(thr.GreenNormal);
        float greenNormalStop = Stop(thr.GreenHard);

        // Angles follow Skia's convention: 0° points right and positive sweeps run clockwise.
        // Starting at 135° and sweeping 210° ends at 345°, just above the right horizontal. Zones
        // with zero or negative width are skipped by DrawArc.
        DrawArc(canvas, rect, 135f, 210f * redStop, strokeW, "#F44336"); // red
        DrawArc(canvas, rect, 135f + 210f * redStop, 210f * (orangeStop - redStop), strokeW, "#FF9800"); // orange
        DrawArc(canvas, rect, 135f + 210f * orangeStop, 210f * (yellowStop - orangeStop), strokeW, "#FFC107"); // yellow
        DrawArc(canvas, rect, 135f + 210f * yellowStop, 210f * (greenSoftStop - yellowStop), strokeW, "#8BC34A"); // green soft
        DrawArc(canvas, rect, 135f + 210f * greenSoftStop, 210f * (greenNormalStop - greenSoftStop), strokeW, "#4CAF50"); // green normal
        DrawArc(canvas, rect, 135f + 210f * greenNormalStop, 210f * (1 - greenNormalStop), strokeW, "#2E7D32"); // green hard

        // Needle
        decimal needleValue = Math.Max(0m, Math.Min(value, maxValue));
        // The needle value is clamped into the scale before converting it to a fraction. For
        // example, 60 on a 120 scale gives 0.5, an angle of 135 + 105 = 240°, which points up and
        // to the left.
        float needlePct = maxValue > 0 ? (float)(needleValue / maxValue) : 0;
        needlePct = Math.Max(0f, Math.Min(1f, needlePct));
        float angleRad = (135f + 210f * needlePct) * (float)Math.PI / 180f;
        float needleLen = radius * 0.9f;
        float nx = cx + (float)Math.Cos(angleRad) * needleLen;
        float ny = cy + (float)Math.Sin(angleRad) * needleLen;
        float needleR = Math.Max(radius * 0.045f, 2.2f);
        // The direction at right angles to the needle, used to place the two base corners of the
        // needle triangle on either side of the centre.
        float perp = angleRad + (float)Math.PI / 2;

        using (var needlePaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColor.Parse("#333333"),
            IsAntialias = true,
        })
        {
            // The needle is a filled triangle from the tip to two points needleR either side of
            // the hub. It is drawn before the hub circle, which then covers its base.
            using var path = new SKPath();
            path.MoveTo(nx, ny);
            path.LineTo(cx + (float)Math.Cos(perp) * needleR, cy + (float)Math.Sin(perp) * needleR);
            path.LineTo(cx - (float)Math.Cos(perp) * needleR, cy - (float)Math.Sin(perp) * needleR);
            path.Close();
            canvas.DrawPath(path, needlePaint);

            canvas.DrawCircle(cx, cy, needleR * 1.5f, needlePaint);

            using var innerCircle = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColors.White,
                IsAntialias = true,
            };
            canvas.DrawCircle(cx, cy, needleR * 0.6f, innerCircle);

            using var valPaint = new SKPaint
            {
                Color = SKColor.Parse(zoneHex),
                TextSize = radius * 0.31f,
                IsAntialias = true,
                Typeface = ShiftReportSkiaFonts.Bold,
                TextAlign = SKTextAlign.Left,
            };

            using var unitPaint = new SKPaint
            {
                Color = SKColor.Parse(zoneHex),
                TextSize = radius * 0.18f,
                IsAntialias = true,
                Typeface = ShiftReportSkiaFonts.Bold,
                TextAlign = SKTextAlign.Left,
            };

            // The value text is centred on a point right of the hub and below it. Value and unit
            // are measured separately so the pair can be centred as one.
            float valueCenterX = cx + radius * 0.32f;
            // When no display value exists the text is "-" and the unit is suppressed, so the
            // gauge never shows a bare unit.
            var valText = displayVal.HasValue ? ShiftReportNumberFormatter.Trimmed(displayVal.Value, 2) : "-";
            var unitText = valText == "-" || string.IsNullOrEmpty(unit) ? "" : $" {unit}";
            float valW = valPaint.MeasureText(valText);
            float unitW = unitText.Length > 0 ? unitPaint.MeasureText(unitText) : 0;
            // The left edge is chosen so the combined width is centred. For example, with
            // valueCenterX 100, a value 30 wide and a unit 20 wide, the value starts at 75 and the
            // unit at 105.
            float valX = valueCenterX - (valW + unitW) / 2;
            float valY = cy + radius * 0.56f;
            canvas.DrawText(valText, valX, valY, valPaint);
            if (unitText.Length > 0)
                canvas.DrawText(unitText, valX + valW, valY, unitPaint);

            if (!string.IsNullOrEmpty(subtitle))
            {
                using var subPaint = new SKPaint
                {
                    Color = new SKColor(158, 158, 158),
                    TextSize = radius * 0.14f,
                    IsAntialias = true,
                    TextAlign = SKTextAlign.Center,
                };
                // The subtitle is centred under the value line, 0.13 × radius plus 2 pt lower, in
                // a smaller grey font.
                canvas.DrawText(subtitle, valueCenterX, valY + radius * 0.13f + 2, subPaint);
            }
        }
    }

    private static void DrawArc(SKCanvas canvas, SKRect rect, float start, float sweep, float strokeW, string color)
    {
        // Returning on non-positive sweeps lets zones collapse when adjacent thresholds are equal
        // or out of order. Butt caps make neighbouring zones meet without overlapping.
        if (sweep <= 0) return;
        using var paint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = strokeW,
            Color = SKColor.Parse(color),
            IsAntialias = true,
            StrokeCap = SKStrokeCap.Butt,
        };
        using var path = new SKPath();
        path.AddArc(rect, start, sweep);
        canvas.DrawPath(path, paint);
    }

    // ===============================================================
    // Circular (full-circle) gauge drawing for Incentive and Next Roll Change
    // ===============================================================
    private static void DrawCircular(SKCanvas canvas, float w, float h, double pct, string colorHex, string centerText, string label)
    {
        float cx = w / 2;
        // The ring sits slightly above the vertical middle, leaving room below the centre for the
        // sub-label. The radius is limited by 32% of the width or 40% of the height.
        float cy = h * 0.48f;
        float r = Math.Min(w * 0.32f, h * 0.4f);
        float strokeW = Math.Max(r * 0.18f, 5f);

        // Background circle (light gray)
        using (var bgPaint = new SKPaint
        {
            Color = new SKColor(230, 230, 230),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = strokeW,
            IsAntialias = true
        })
        {
            // A full light-grey ring is drawn first, so the unfilled remainder of the progress arc
            // is still visible.
            canvas.DrawCircle(cx, cy, r, bgPaint);
        }

        // Progress arc
        if (pct > 0)
        {
            using var arcPaint = new SKPaint
            {
                Color = SKColor.Parse(colorHex),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = strokeW,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round
            };
            var arcRect = new SKRect(cx - r, cy - r, cx + r, cy + r);
            // The arc starts at 12 o'clock (−90°) and sweeps 3.6° per percent. For example, 25
            // gives 90° and ends at 3 o'clock. Round caps make the ends extend slightly beyond the
            // exact angle.
            canvas.DrawArc(arcRect, startAngle: -90, sweepAngle: (float)(Math.Min(pct, 100) * 3.6), useCenter: false, arcPaint);
        }

        // Center text
        using var valPaint = new SKPaint
        {
            Color = SKColor.Parse(colorHex),
            TextSize = r * 0.40f,
            IsAntialias = true,
            TextAlign = SKTextAlign.Center,
            Typeface = ShiftReportSkiaFonts.Bold
        };
        // The text baseline sits just above the centre, and the sub-label is placed 0.28 × radius
        // below it.
        canvas.DrawText(centerText, cx, cy - r * 0.05f, valPaint);

        // Sub-label below the center text
        if (!string.IsNullOrEmpty(label))
        {
            using var labelPaint = new SKPaint
            {
                Color = new SKColor(120, 120, 120),
                TextSize = r * 0.22f,
                IsAntialias = true,
                TextAlign = SKTextAlign.Center,
            };
            canvas.DrawText(label, cx, cy + r * 0.28f, labelPaint);
        }
    }

    // ===============================================================
    // Push Rate bar chart drawing (SkiaSharp)
    // ===============================================================
    private void DrawPushRateBars(SKCanvas canvas, float w, float h)
    {
        // This guard matters because crewCount is used as a divisor further down.
        if (_pushRateData.Count == 0) return;

        float barTopPad = 14f;
        float barBottomPad = 22f;
        float barAreaTop = barTopPad;
        float barAreaBottom = h - barBottomPad;
        float barAreaH = barAreaBottom - barAreaTop;
        float valueLabelRoom = 12f;

        // Y scale: use max pushRate * 1.2
        decimal maxPush = 1m;
        foreach (var crew in _pushRateData)
            if (crew.PushRate.HasValue && crew.PushRate.Value > maxPush) maxPush = crew.PushRate.Value;
        // maxPush starts at 1, so when all rates are 1 or below the scale still ends at 1.2. For
        // example, rates of 40 and 50 give a scale top of 60.
        float yMax = (float)maxPush * 1.2f;

        int crewCount = _pushRateData.Count;
        float totalPadX = 8f;
        float chartW = w - totalPadX;
        // Each crew gets an equal slot across the width less 8 pt of padding. Bars use 55% of the
        // slot, capped at 20 pt. For example, 200 pt and three crews give 64 pt slots and 20 pt
        // bars.
        float crewWidth = chartW / crewCount;
        float barW = Math.Min(crewWidth * 0.55f, 20f);

        for (int i = 0; i < crewCount; i++)
        {
            var crew = _pushRateData[i];
            // The bar centre is the middle of its slot, offset by the 4 pt left padding. In the
            // three-crew example, crew 0 centres at 36 and crew 1 at 100.
            float xBase = 4f + crewWidth * i + crewWidth / 2;
            float xLeft = xBase - barW / 2;

            // Bar height
            float barH;
            string barColor;

            // Crews without a positive rate get a short grey stub at 15% of the bar area, so their
            // slot is not blank.
            if (!crew.PushRate.HasValue || crew.PushRate.Value <= 0)
            {
                barH = barAreaH * 0.15f;
                barColor = "#BDBDBD";
            }
            else
            {
                // Worked case: canvas height 110 gives a bar area of 74 pt, and 62 pt after label
                // room. A rate of 50 against a scale of 60 gives a ratio of 0.833 and a bar about
                // 51.7 pt tall.
                float ratio = (float)crew.PushRate.Value / yMax;
                // valueLabelRoom is subtracted from the usable height to leave room for the value
                // label above even the tallest bar. The 3 pt minimum keeps tiny rates visible.
                barH = Math.Max((barAreaH - valueLabelRoom) * Math.Min(ratio, 1f), 3f);
                // Bar colour follows the crew's push rate, checked against the push-rate
                // thresholds. A missing or negative percentage gives grey.
                barColor = crew.PushRatePct.HasValue && crew.PushRatePct.Value >= 0
                    ? GetPushRateColor(crew.PushRate.Value, _kpi)
                    : "#BDBDBD";
            }

            // Bars grow upward from a shared baseline at barAreaBottom, so barY is the top edge of
            // the bar.
            float barY = barAreaBottom - barH;

            // Bar
            using (var barPaint = new SKPaint
            {
                Color = SKColor.Parse(barColor),
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            })
            {
                canvas.DrawRoundRect(new SKRect(xLeft, barY, xLeft + barW, barAreaBottom), 3f, 3f, barPaint);
            }

            // Value label on top of bar
            if (crew.PushRate.HasValue)
            {
                // The rate label sits 3 pt above the bar top. The current crew is drawn in
                // near-black and the others in grey. A crew with no rate gets no label.
                using var valLabelPaint = new SKPaint
                {
                    Color = crew.IsCurrentCrew ? new SKColor(33, 33, 33) : new SKColor(158, 158, 158),
                    TextSize = 9f,
                    IsAntialias = true,
                    TextAlign = SKTextAlign.Center,
                    Typeface = ShiftReportSkiaFonts.Bold
                };
                canvas.DrawText(ShiftReportNumberFormatter.Fixed(crew.PushRate.Value, 1, false), xBase, barY - 3f, valLabelPaint);
            }

            // Crew label at bottom
            var crewLabelColor = crew.IsCurrentCrew ? new SKColor(33, 33, 33) : new SKColor(100, 100, 100);
            using var crewLabelPaint = new SKPaint
            {
                Color = crewLabelColor,
                TextSize = 8.5f,
                IsAntialias = true,
                TextAlign = SKTextAlign.Center,
                Typeface = crew.IsCurrentCrew ? ShiftReportSkiaFonts.Bold : ShiftReportSkiaFonts.Regular
            };
            // Crew names sit 9 pt below the baseline. The shift date goes 10 pt further down with
            // the same paint and is left empty when the rate or the date is missing.
            canvas.DrawText(crew.Crew, xBase, barAreaBottom + 9f, crewLabelPaint);

            // Shift end date under the crew label
            canvas.DrawText(crew.PushRate.HasValue && crew.ShiftEnd.HasValue ? crew.ShiftEnd.Value.ToString("MM/dd") : string.Empty, xBase, barAreaBottom + 19f, crewLabelPaint);
        }
    }

    // ===============================================================
    // Gauge config builder
    // ===============================================================
    private static KPIThresholds PctThresholds(KPIThresholds abs)
    {
        // Thresholds come as absolute values. Gauge compares percentages (0-100).
        // Convert thresholds by scaling against GreenHard.
        // If GreenHard <= 0, return a safe default.
        if (abs.GreenHard <= 0)
        {
            // Without a positive GreenHard, the scale cannot be computed, so the steps are spaced
            // evenly up to 100.
            return new KPIThresholds
            {
                Red = 17,
                Orange = 33,
                Yellow = 50,
                GreenSoft = 67,
                GreenNormal = 83,
                GreenHard = 100,
                Weird = 0
            };
        }

        // Every threshold is divided by GreenHard so GreenHard becomes 100. For example, GreenHard
        // 200 and Orange 100 give a scale of 0.5 and an Orange of 50. DrawGauge then runs this
        // gauge's arc scale to 120.
        decimal scale = 100m / abs.GreenHard;
        return new KPIThresholds
        {
            Red = abs.Red * scale,
            Orange = abs.Orange * scale,
            Yellow = abs.Yellow * scale,
            GreenSoft = abs.GreenSoft * scale,
            GreenNormal = abs.GreenNormal * scale,
            GreenHard = abs.GreenHard * scale,
            Weird = abs.Weird > 0 ? abs.Weird * scale : 0,
        };
    }

    /// <summary>
    /// Builds the four gauges in display order: TPH, Uptime, Push Rate and Productivity. The first
    /// three drive the needle with a percentage against percentage-scaled thresholds, and colour
    /// the printed absolute figure against the absolute thresholds.
    /// </summary>
    private List<GaugeConfig> GetGaugeConfigs()
    {
        var tphThr = new KPIThresholds
        {
            Red = _kpi.TPHRed,
            Orange = _kpi.TPHOrange,
            Yellow = _kpi.TPHYellow,
            GreenSoft = _kpi.TPHGreenSoft,
            GreenNormal = _kpi.TPHGreenNormal,
            GreenHard = _kpi.TPHGreenHard,
            Weird = _kpi.TPHWeird
        };
        var uptimeThr = new KPIThresholds
        {
            Red = _kpi.UptimeRed,
            Orange = _kpi.UptimeOrange,
            Yellow = _kpi.UptimeYellow,
            GreenSoft = _kpi.UptimeGreenSoft,
            GreenNormal = _kpi.UptimeGreenNormal,
            GreenHard = _kpi.UptimeGreenHard,
            Weird = _kpi.UptimeWeird
        };
        var pushThr = new KPIThresholds
        {
            Red = _kpi.PushRateRed,
            Orange = _kpi.PushRateOrange,
            Yellow = _kpi.PushRateYellow,
            GreenSoft = _kpi.PushRateGreenSoft,
            GreenNormal = _kpi.PushRateGreenNormal,
            GreenHard = _kpi.PushRateGreenHard,
            Weird = _kpi.PushRateWeird
        };

        // Productivity differs from the others: its raw value drives both needle and text, and its
        // unscaled thresholds serve for both arcs and colour, because DisplayThresholds is left
        // null.
        var gauges = new List<GaugeConfig>();

        // TPH
        gauges.Add(new GaugeConfig
        {
            Title = "TPH",
            Value = _kpi.TPHPct,
            DisplayValue = _kpi.TPH > 0 ? _kpi.TPH : null,
            Unit = "TPH",
            Subtitle = "Actual Avg",
            Thresholds = PctThresholds(tphThr),
            DisplayThresholds = tphThr,
            Details = new()
                {
                    ("Target", ShiftReportNumberFormatter.PositiveTrimmed(_kpi.TPHTarget)),
                    ("TPH Avg. Last Hour", _kpi.TPHAvgLastHour > 0 ? ShiftReportNumberFormatter.Trimmed(_kpi.TPHAvgLastHour, maxDecimals: 2, forceThreeDigits: false) : "-")
                }
        });

        // Uptime
        gauges.Add(new GaugeConfig
        {
            Title = "Uptime",
            Value = _kpi.UptimePct,
            DisplayValue = _kpi.HoursAvailable > 0 ? _kpi.Uptime : null,
            Unit = "Hrs",
            Subtitle = "Uptime - Mills On",
            Thresholds = PctThresholds(uptimeThr),
            DisplayThresholds = uptimeThr,
            Details = new()
                {
                    ("Hours Available", ShiftReportNumberFormatter.UnitTrimmed(_kpi.HoursAvailable, 2, "h")),
                    ("Uptime %", _kpi.HoursAvailable > 0 ? ShiftReportNumberFormatter.PercentTrimmed(_kpi.UptimePercentage, forceThreeDigits: false) : "-"),
                    ("Avg. TPH during Uptime", _kpi.UptimeMillsOn > 0 ? ShiftReportNumberFormatter.Trimmed(_kpi.AvgTPHDuringUptime, 1, false) : "-")
                }
        });

        // Push Rate
        gauges.Add(new GaugeConfig
        {
            Title = "Push Rate",
            Value = _kpi.PushRatePct,
            DisplayValue = _kpi.PushRateActualAvg > 0 ? _kpi.PushRateActualAvg : null,
            Unit = "Billets",
            Subtitle = "Avg. Per Hour",
            Thresholds = PctThresholds(pushThr),
            DisplayThresholds = pushThr,
            Details = new()
                {
                    ("Avg. Billets/h during Uptime", _kpi.PushRateActual > 0 ? ShiftReportNumberFormatter.Trimmed(_kpi.PushRateActual, 1, false) : "-"),
                    ("Scheduled Push Rate", _kpi.PushRateScheduled > 0 ? ShiftReportNumberFormatter.Trimmed(_kpi.PushRateScheduled, 1, false) : "-")
                }
        });

        // Productivity
        gauges.Add(new GaugeConfig
        {
            Title = "Productivity",
            Value = _kpi.ProductivityTPH,
            DisplayValue = _kpi.ProductivityTPH > 0 ? _kpi.ProductivityTPH : null,
            Unit = "%",
            Subtitle = "Overall Productivity",
            Thresholds = new KPIThresholds
            {
                Red = _kpi.ProductivityRed,
                Orange = _kpi.ProductivityOrange,
                Yellow = _kpi.ProductivityYellow,
                GreenSoft = _kpi.ProductivityGreenSoft,
                GreenNormal = _kpi.ProductivityGreenNormal,
                GreenHard = _kpi.ProductivityGreenHard,
                Weird = _kpi.ProductivityWeird
            },
            Details = new()
                {
                    ("Actual Tons", TonsDetail(_kpi.TPH)),
                    ("Target Tons", _kpi.TPHTarget > 0 ? TonsDetail(_kpi.TPHTarget) : "-"),
                    ("Productivity during Uptime", ProductivityDuringUptimeDetail())
                }
        });

        return gauges;
    }

    /// <summary>
    /// Estimates tons as a rate multiplied by available hours, shown as a whole number with group
    /// separators. For example, 100 TPH over 8 h gives 800.
    /// </summary>
    private string TonsDetail(decimal tph)
    {
        if (_kpi.HoursAvailable <= 0) return "-";
        var tons = tph * _kpi.HoursAvailable;
        return tons.ToString("#,##0");
    }

    private string ProductivityDuringUptimeDetail()
    {
        // The guard checks uptime and target but not the average rate itself. A zero average with
        // positive uptime therefore prints a zero percentage.
        if (_kpi.Uptime <= 0 || _kpi.TPHTarget <= 0)
            return "-";

        // For example, an average of 90 during uptime against a target of 100 gives 90.
        var pct = (_kpi.AvgTPHDuringUptime / _kpi.TPHTarget) * 100m;
        return ShiftReportNumberFormatter.PercentTrimmed(pct, forceThreeDigits: false);
    }

    // ===============================================================
    // Color helpers
    // ===============================================================
    private static string GetValueColor(decimal value, KPIThresholds t) => value switch
    {
        _ when value >= t.GreenHard => "#2E7D32",
        _ when value >= t.GreenNormal => "#4CAF50",
        _ when value >= t.GreenSoft => "#8BC34A",
        _ when value >= t.Yellow => "#FFC107",
        _ when value >= t.Orange => "#FF9800",
        _ => "#F44336",
    };

    /// <summary>
    /// The value is checked from the highest step down, and the first threshold it reaches wins.
    /// Anything below Orange is red, so the Red threshold is not used here either.
    /// </summary>
    private static string GetIncentiveColor(decimal value, KPIThresholds t) => value switch
    {
        _ when value >= t.GreenHard => "#2E7D32",
        _ when value >= t.GreenNormal => "#4CAF50",
        _ when value >= t.GreenSoft => "#8BC34A",
        _ when value >= t.Yellow => "#FFC107",
        _ when value >= t.Orange => "#FF9800",
        _ => "#F44336",
    };

    /// <summary>
    /// Compares a crew's absolute push rate with the absolute push-rate thresholds from the KPI
    /// data, not the percentage-scaled ones used by the gauge.
    /// </summary>
    private static string GetPushRateColor(decimal value, KPIData kpi)
    {
        // When neither the top nor the bottom threshold is positive, thresholds are treated as
        // unset and the bar is grey.
        if (kpi.PushRateGreenHard <= 0 && kpi.PushRateRed <= 0) return "#9E9E9E";
        return value switch
        {
            _ when value >= kpi.PushRateGreenHard => "#2E7D32",
            _ when value >= kpi.PushRateGreenNormal => "#4CAF50",
            _ when value >= kpi.PushRateGreenSoft => "#8BC34A",
            _ when value >= kpi.PushRateYellow => "#FFC107",
            _ when value >= kpi.PushRateOrange => "#FF9800",
            _ => "#F44336",
        };
    }

    /// <summary>
    /// The keys are matched exactly, case included. A null or unrecognised key falls through to
    /// red.
    /// </summary>
    private static string GetTimerColor(string? colorKey) => colorKey switch
    {
        "greenHard" => "#2E7D32",
        "greenNormal" => "#4CAF50",
        "greenSoft" => "#8BC34A",
        "yellow" => "#FFC107",
        "orange" => "#FF9800",
        _ => "#F44336",
    };

    // ===============================================================
    // Formatting
    // ===============================================================
    private static string FormatInt(int value) => value == 0 ? "-" : value.ToString();

    /// <summary>
    /// Seconds are rounded before splitting, and hours come from TotalHours so they are not capped
    /// at 24. For example, 3725.4 gives "1h 2m 5s", and 90000 gives "25h 0m 0s".
    /// </summary>
    private static string FormatSecondsDuration(decimal totalSeconds)
    {
        if (totalSeconds <= 0) return "-";
        // Math.Round on decimal rounds halves to even, so 0.5 s becomes 0 and prints "0s" even
        // though it passed the positive check.
        var ts = TimeSpan.FromSeconds((double)Math.Round(totalSeconds));
        var hours = (int)ts.TotalHours;
        var minutes = ts.Minutes;
        var seconds = ts.Seconds;

        if (hours > 0) return $"{hours}h {minutes}m {seconds}s";
        if (minutes > 0) return $"{minutes}m {seconds}s";
        return $"{seconds}s";
    }

    /// <summary>
    /// Same as FormatSpan but maps zero and negative durations to "-".
    /// </summary>
    private static string FormatDuration(int totalSeconds)
    {
        if (totalSeconds <= 0) return "-";
        return FormatSpan(totalSeconds);
    }

    private static string FormatSpan(int totalSeconds)
    {
        // Widening to long before Math.Abs keeps int.MinValue from overflowing. Negative spans
        // lose their sign, so −600 prints "10m".
        var ts = TimeSpan.FromSeconds(Math.Abs((long)totalSeconds));
        var hours = (int)ts.TotalHours;
        var minutes = ts.Minutes;
        // Seconds are dropped rather than rounded. For example, 3725 s prints "1h 2m" and 59 s
        // prints "0m".
        if (hours <= 0) return $"{minutes}m";
        return $"{hours}h {minutes}m";
    }

    /// <summary>
    /// The lookup runs once, when the class is first used. FindSystemTimeZoneById throws
    /// TimeZoneNotFoundException if the host has no zone with this id.
    /// </summary>
    private static readonly TimeZoneInfo EstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

    /// <summary>
    /// Treats the input as UTC and converts it to the Eastern zone, which follows that zone's
    /// daylight-saving rules.
    /// </summary>
    private static DateTime ConvertToLocalTime(DateTime utcTime)
        => TimeZoneInfo.ConvertTimeFromUtc(utcTime, EstTimeZone);
}
