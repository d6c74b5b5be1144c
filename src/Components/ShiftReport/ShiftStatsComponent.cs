/*
 * Draws the shift summary block of a PDF report as a single PNG and places it under a "Shift
 * Summary" heading in a QuestPDF container. Compose is the only entry point. It sizes a SkiaSharp
 * bitmap by whether incentive, roll-change or crew push-rate data exists, then draws two stacked
 * stat cards on the left and four KPI gauges across the right. Each optional card goes into the
 * next free slot of a bottom row under the gauges. The draw helpers only read the fields set once
 * in the constructor, and the fill colours come from threshold ladders in the small static helpers
 * at the end.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace MES.Framework.API.Components.ShiftReport;

/// <summary>
/// Shift stats component with data on the left and Kpi on the right.
/// </summary>
public class ShiftStatsComponent : IComponent
{
  /// <summary>
  /// The constructor replaces null stats and KPI data with empty instances, so the null-forgiving
  /// uses further down rely on that substitution.
  /// </summary>
  private readonly ShiftStatsData? _stats;
  private readonly KPIData? _kpi;
  private readonly RollingTimeRow? _rollingTime;
  /// <summary>
  /// Rolling time and incentive stay null when absent, and Compose treats null as "do not draw this
  /// card".
  /// </summary>
  private readonly IncentiveData? _incentive;
  /// <summary>
  /// An empty list, not null, means no push-rate chart; the chart's scaling also assumes at least
  /// one row.
  /// </summary>
  private readonly List<PushRateCrewRow> _pushRateData;
  /// <summary>
  /// Row labels in the summary cards are looked up here using the set's own comparer, and a match
  /// replaces the value with "-".
  /// </summary>
  private readonly HashSet<string> _hiddenFields;

  /// <summary>
  /// This is resolved once when the type initialises; if the host cannot find this zone id, type
  /// initialisation fails and the class becomes unusable.
  /// </summary>
  private static readonly TimeZoneInfo EstTimeZone =
      TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

  // Layout constants
  private const float TOTAL_WIDTH = 1500f;
  /// <summary>
  /// The gauge row is drawn from y = 42 with height 360, ending at 402, so 408 leaves a small
  /// margin before the bottom row starts at 418.
  /// </summary>
  private const float BASE_HEIGHT = 408f;
  private const float BOTTOM_ROW_HEIGHT = 360f;
  // The two stacked summary cards: a 5 px margin, 7 rows (240), a 10 px gap and 9 rows (304).
  private const float SUMMARY_HEIGHT = 5f + 240f + 10f + 304f;
  private const float SUMMARY_WIDTH = 380f;
  private const float SUMMARY_PADDING = 10f;
  private const float KPI_LEFT = 400f;
  private const float KPI_GAP = 10f;
  private const float KPI_TOP = 0f;

  /// <summary>
  /// Only stats and kpi are required positionally; every other argument is optional and changes the
  /// layout by its presence.
  /// </summary>
  public ShiftStatsComponent(
    ShiftStatsData? stats,
    KPIData? kpi,
    RollingTimeRow? rollingTime = null,
    HashSet<string>? hiddenFields = null,
    IncentiveData? incentive = null,
    List<PushRateCrewRow>? pushRateData = null)
  {
    // Substituting defaults here lets GetGaugeConfigs and DrawShiftSummary dereference without
    // null checks.
    _stats = stats ?? new ShiftStatsData();
    _kpi = kpi ?? new KPIData();
    _rollingTime = rollingTime;
    _incentive = incentive;
    _pushRateData = pushRateData ?? [];
    _hiddenFields = hiddenFields ?? [];
  }

  /// <summary>
  /// Builds the whole picture in memory, then hands QuestPDF only the encoded bytes, so nothing is
  /// drawn directly with QuestPDF layout apart from the heading.
  /// </summary>
  public void Compose(IContainer container)
  {
    var hasRollingTime = _rollingTime is not null;
    var hasIncentive = _incentive is not null;
    var hasPushRateData = _pushRateData.Count > 0;
    // Each bottom panel is independent: for example, with only push-rate rows present, the chart
    // takes the first slot at x = 400.
    var hasBottomRow = hasRollingTime || hasIncentive || hasPushRateData;
    // The canvas is 778 px tall when any bottom panel is present (408 + 10 + 360) and otherwise
    // just tall enough for the 559 px of summary cards, so the bottom row only takes space when it
    // has something to draw.
    var height = hasBottomRow ? BASE_HEIGHT + 10 + BOTTOM_ROW_HEIGHT : Math.Max(BASE_HEIGHT, SUMMARY_HEIGHT);

    // The float sizes truncate to whole pixels, giving 1500 by 778 or 1500 by 559; the bitmap and
    // canvas are disposed at method end, after the PNG bytes are copied out.
    using var bitmap = new SKBitmap((int)TOTAL_WIDTH, (int)height);
    using var canvas = new SKCanvas(bitmap);

    // Background
    canvas.Clear(SKColors.White);

    // ----- Draw shift summary cards (two stacked) -----
    DrawShiftSummary(canvas);

    // ----- Draw 4 gauges in remaining horizontal space -----
    var totalGap = 10 * 3;
    var gaugesWidth = TOTAL_WIDTH - KPI_LEFT;
    // With 1100 px to the right of the cards and three 10 px gaps, each gauge is (1100 - 30) / 4 =
    // 267.5 px wide, and the fourth gauge ends exactly at 1500.
    var gaugeWidth = (gaugesWidth - totalGap) / 4;
    var gaugeHeight = BOTTOM_ROW_HEIGHT;

    var gauges = GetGaugeConfigs();
    for (var i = 0; i < gauges.Count; i++)
    {
      // Gauge i starts at 400 + i × 277.5, giving x = 400, 677.5, 955 and 1232.5.
      var gx = KPI_LEFT + i * (gaugeWidth + KPI_GAP);
      var cfg = gauges[i];
      // Value and Thresholds are on a percentage scale for three of the gauges, while DisplayValue
      // and DisplayThresholds carry the raw figures; both pairs are handed to KPIGaugeRenderer
      // together.
      KPIGaugeRenderer.Draw(canvas, gx, 42, gaugeWidth, gaugeHeight,
        cfg.Title, cfg.Value, cfg.Unit, cfg.Thresholds, cfg.Subtitle, cfg.Details, cfg.DisplayValue, cfg.DisplayThresholds);
    }

    // ----- Bottom row: Next Roll Change + Incentive + Crew Avg. Push Rate -----
    if (hasBottomRow)
    {
      // Bottom cards reuse the gauge width so they line up under the first columns of gauges.
      var bottomY = BASE_HEIGHT + 10;
      var bottomWidth = gaugeWidth;
      var bottomIdx = 0;

      // Slots are filled in a fixed order (incentive, then roll change, then push rate), and
      // bottomIdx advances only when a card is drawn, so missing panels leave no hole.
      if (hasIncentive)
      {
        var incX = KPI_LEFT + bottomIdx * (bottomWidth + KPI_GAP);
        DrawIncentive(canvas, incX, bottomY, bottomWidth);
        bottomIdx++;
      }

      if (hasRollingTime)
      {
        var bx = KPI_LEFT + bottomIdx * (bottomWidth + KPI_GAP);
        DrawRollingTime(canvas, bx, bottomY, bottomWidth, BOTTOM_ROW_HEIGHT);
        bottomIdx++;
      }

      if (hasPushRateData)
      {
        var pushRateX = KPI_LEFT + bottomIdx * (bottomWidth + KPI_GAP);
        DrawPushRateCrewChart(canvas, pushRateX, bottomY, bottomWidth, BOTTOM_ROW_HEIGHT);
      }
    }

    // Transfer to PDF
    using var image = SKImage.FromBitmap(bitmap);
    // PNG is lossless, so the quality argument does not reduce fidelity; the bytes are copied to a
    // managed array before the SKData is disposed.
    using var data = image.Encode(SKEncodedImageFormat.Png, 100);
    var imageBytes = data.ToArray();

    // The heading, a 4-unit spacer and the image are stacked in one column so they stay together
    // as a single item.
    container.Column(col =>
    {
      col.Item().Text("Shift Summary").FontSize(14).Bold();
      col.Item().Height(4);
      col.Item().Image(imageBytes);
    });
  }

  // ---------- Shift Summary (stacked cards on left) ----------

  private void DrawShiftSummary(SKCanvas canvas)
  {
    // The first card starts 5 px down, which is the 5 in SUMMARY_HEIGHT.
    const float cardMargin = 5f;

    // ----- Card 1: Production Stats -----
    var card1Y = cardMargin;
    // The card width reuses the 360 bottom-row height constant, so both cards are 360 px wide
    // starting at x = 10 and end 30 px before the gauges at 400.
    var card1Width = BOTTOM_ROW_HEIGHT;
    var innerX = SUMMARY_PADDING;
    var gap = 10f;

    // Hidden lookup is by the exact label text shown in the card, so renaming a label here also
    // changes which hidden-field entry affects it.
    string ValueOrHidden(string label, string value) =>
      _hiddenFields.Contains(label) ? "-" : value;

    // Zero values already render as "-" through FormatDecimal and FormatInt; for a yield of 0 the
    // appended sign yields "-%".
    var prodRows = new List<(string Label, string Value, string? Color)>
    {
        ("Billet Tons", ValueOrHidden("Billet Tons", FormatDecimal(_stats!.BilletTons, 1)), null),
        ("Billet Qty", ValueOrHidden("Billet Qty", FormatInt(_stats.BilletPcs)), null),
        ("Rolled Tons", ValueOrHidden("Rolled Tons", FormatDecimal(_stats.RolledTons, 1)), null),
        ("Finished Tons", ValueOrHidden("Finished Tons", FormatDecimal(_stats.FinishedTons, 1)), null),
        ("Fin. Bundles", ValueOrHidden("Fin. Bundles", FormatInt(_stats.FinishedBundles)), null),
        ("Mill Yield", ValueOrHidden("Mill Yield", $"{FormatDecimal(_stats.MillYield, 1)}%"), null),
        ("Fin. Yield", ValueOrHidden("Fin. Yield", $"{FormatDecimal(_stats.FinishedYield, 1)}%"), null),
    };
    // The card height returned here (7 rows give 240) positions the second card 10 px below it at
    // y = 255.
    var prodHeight = DrawCard(canvas, innerX, card1Y, card1Width, prodRows);

    // ----- Card 2: Misc Stats -----
    var card2Y = card1Y + prodHeight + gap;
    var card2Width = BOTTOM_ROW_HEIGHT;

    // Only Adjustments and Cobbles in this card honour the hidden set; the coloured time-share
    // rows and the hour and TPH rows are always shown.
    var miscRows = new List<(string Label, string Value, string? Color)>
    {
      ("Adjustments", ValueOrHidden("Adjustments", FormatInt(_stats!.TotalAdjustments)), null),
      ("Cobbles", ValueOrHidden("Cobbles", FormatInt(_stats.TotalCobbles)), null),
      ("Production", $"{FormatDecimal(_stats.Production, 1)}%", "#4CAF50"),
      ("Delays", $"{FormatDecimal(_stats.Delays, 1)}%", "#F44336"),
      ("Gap Time", $"{FormatDecimal(_stats.GapTime, 1)}%", "#9E9E9E"),
      ("Hrs Actual", FormatDecimal(_stats.HoursActual, 2), null),
      ("TPH Actual", FormatDecimal(_stats.TPH, 1), null),
      ("TPH Target", FormatDecimal(_stats.TargetTPH, 1), null),
      ("TPH Budget", FormatDecimal(_stats.BudgetTPH, 1), null),
    };
    // The nine-row card is 304 px tall, so it ends at 559, the SUMMARY_HEIGHT used when there is
    // no bottom row.
    DrawCard(canvas, innerX, card2Y, card2Width, miscRows);
  }

  // ---------- Card drawing ---------- 

  private static float DrawCard(SKCanvas canvas, float x, float y, float width,
    List<(string Label, string Value, string? Color)> rows)
  {
    // Each row takes 32 px plus 16 px of padding, so for example 9 rows give 9 × 32 + 16 = 304.
    var totalHeight = rows.Count * 32f + 16f;

    // White background with border
    var cardRect = new SKRect(x, y, x + width, y + totalHeight);
    using (var bgPaint = new SKPaint { Color = new SKColor(224, 224, 224), Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f, IsAntialias = true })
      canvas.DrawRoundRect(cardRect, 3f, 3f, bgPaint);

    // Text is drawn at its baseline, so the first row sits 24 px below the card top and each
    // following row 32 px lower.
    var rowY = y + 24f;
    foreach (var row in rows)
    {
      var labelX = x + 10f;

      // Color dot for highlighted rows
      if (row.Color is not null)
      {
        // The hex colour is parsed per row; the 5 px dot is centred 4 px above the baseline, and
        // the label is pushed right by 18 px to clear it.
        using var dotPaint = new SKPaint { Color = SKColor.Parse(row.Color), Style = SKPaintStyle.Fill, IsAntialias = true };
        canvas.DrawCircle(labelX + 5f, rowY - 4f, 5f, dotPaint);
        labelX += 18f;
      }

      // Label
      using var labelPaint = new SKPaint
      {
        Color = new SKColor(100, 100, 100),
        TextSize = 18f,
        IsAntialias = true
      };
      canvas.DrawText(row.Label, labelX, rowY, labelPaint);

      // Value (right-aligned)
      using var valuePaint = new SKPaint
      {
        Color = SKColors.Black,
        TextSize = 18f,
        IsAntialias = true,
        TextAlign = SKTextAlign.Right,
      };
      // Right-aligned text anchors at its right end, so values line up 10 px inside the card edge
      // whatever their length.
      canvas.DrawText(row.Value, x + width - 10f, rowY, valuePaint);

      rowY += 32f;
    }

    return totalHeight;
  }

  // ---------- Next Roll Change Timer ----------

  private void DrawRollingTime(SKCanvas canvas, float x, float y, float width, float height)
  {
    // Compose already checks for null, so this guard only matters for other callers.
    if (_rollingTime is null) return;

    var timeLeft = _rollingTime.TimeLeftTillRollChangeSecs ?? 0;
    var targetSecs = _rollingTime.TargetedRollingTimeSecs ?? 0;
    // The arc share is time left over target: 1800 s left of a 3600 s target gives 50%. With no
    // target, any positive time left shows a full ring, and zero or negative shows none.
    var timeLeftPct = targetSecs > 0 ? (timeLeft / (double)targetSecs) * 100.0 : timeLeft > 0 ? 100.0 : 0.0;
    // The colour comes from the key supplied with the data, not from timeLeftPct, so the ring's
    // length and colour are set independently.
    var timerColor = GetTimerColor(_rollingTime.TimeLeftColor);

    // ----- Card background and border -----
    using (var bgPaint = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Fill })
      canvas.DrawRect(x, y, width, BOTTOM_ROW_HEIGHT, bgPaint);
    using (var borderPaint = new SKPaint { Color = new SKColor(224, 224, 224), Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f, IsAntialias = true })
      canvas.DrawRect(x, y, width, BOTTOM_ROW_HEIGHT, borderPaint);

    // ----- Draw horizontal divider at 44 render pixels -----
    const float headerHeight = 44f;
    using (var linePaint = new SKPaint
    { Color = new SKColor(224, 224, 224), StrokeWidth = 1.5f, Style = SKPaintStyle.Stroke })
      canvas.DrawLine(x, y + headerHeight, x + width, y + headerHeight, linePaint);

    // ----- Card title: 24px, black, at (8, 44 - 13 = 31), left-aligned -----
    using (var titlePaint = new SKPaint
    {
      Color = SKColors.Black,
      TextSize = 24f,
      IsAntialias = true,
      Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold),
    })
      canvas.DrawText("Next Roll Change", x + 8, y + 31f, titlePaint);

    // ----- Circle, 55px radius, ring with 10px thickness -----
    var cx = x + width / 2;
    // The ring centre is 85 px below the header line; with a 55 px radius, the ring spans from 30
    // to 140 px under it.
    var cy = y + headerHeight + 85;
    float ringRadius = 55, ringWidth = 10;

    // ring background
    using (var ringPaint = new SKPaint
    {
      Color = new SKColor(230, 230, 230),
      Style = SKPaintStyle.Stroke,
      StrokeWidth = ringWidth,
      IsAntialias = true
    })
      canvas.DrawCircle(cx, cy, ringRadius, ringPaint);

    // ring progress
    if (timeLeftPct > 0)
    {
      using var arcPaint = new SKPaint
      {
        Color = SKColor.Parse(timerColor),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = ringWidth,
        IsAntialias = true,
        StrokeCap = SKStrokeCap.Round
      };
      var arcRect = new SKRect(cx - ringRadius, cy - ringRadius, cx + ringRadius, cy + ringRadius);
      // Capping at 100% keeps the sweep at or below 360 degrees; the arc starts at -90 degrees
      // (the top) and runs clockwise, so 50% gives a 180-degree half ring.
      var sweepAngle = (float)(Math.Min(timeLeftPct, 100) * 3.6);
      canvas.DrawArc(arcRect, -90, sweepAngle, false, arcPaint);
    }

    // ----- Timer text: 18px Arial Bold, center=cy+4 -----
    using (var timerPaint = new SKPaint
    {
      Color = SKColor.Parse(timerColor),
      TextSize = 18f,
      IsAntialias = true,
      Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold),
      TextAlign = SKTextAlign.Center,
    })
      canvas.DrawText(FormatDuration(timeLeft), cx, cy + 4, timerPaint);

    // "Time Left" label: 10px at center+18
    using (var labelPaint = new SKPaint
    {
      Color = new SKColor(120, 120, 120),
      TextSize = 10f,
      IsAntialias = true,
      TextAlign = SKTextAlign.Center
    })
      canvas.DrawText("Time Left", cx, cy + 18, labelPaint);

    // ----- Section name: 14px, at table top (cy + ringRadius + 25) -----
    var tableY = cy + ringRadius + 25;
    // The section line appears if either name is present. A null name shows as "-", but an empty
    // string stays empty.
    if (!string.IsNullOrEmpty(_rollingTime.CurrentSectionName) ||
        !string.IsNullOrEmpty(_rollingTime.NextSectionName))
    {
      // Like every text line here, this sits 80 px below the ring centre, at y + 209, above the
      // table divider.
      var curName = _rollingTime.CurrentSectionName ?? "-";
      var nextName = _rollingTime.NextSectionName ?? "-";
      using var sectionPaint = new SKPaint
      {
        Color = new SKColor(100, 100, 100),
        TextSize = 14f,
        IsAntialias = true,
        TextAlign = SKTextAlign.Center
      };
      canvas.DrawText($"{curName} > {nextName}", cx, tableY, sectionPaint);
    }

    // ----- Divider above table -----
    var tableTop = y + headerHeight + 110 + 65 + 18 + 4; // headerHeight + ring area + text height + margin
    // The table divider is at y + 44 + 197 = y + 241, below the ring, timer text and section line.
    using (var tableLinePaint = new SKPaint { Color = new SKColor(224, 224, 224), StrokeWidth = 1.5f, Style = SKPaintStyle.Stroke })
      canvas.DrawLine(x, tableTop, x + width, tableTop, tableLinePaint);

    // ----- Table rows: 14px, padding 8, label left + value right -----
    var rows = new[]
    {
        ("Expected Roll Out",
          _rollingTime.ExpectedRollOutTime.HasValue
             ? ConvertToLocalTime(_rollingTime.ExpectedRollOutTime.Value).ToString("MM/dd HH:mm")
             : "-"),
        ("Targeted Duration",
          FormatDuration(_rollingTime.TargetedRollingTimeSecs ?? 0)),
    };

    // Two 20 px rows fill from y + 261 to y + 281. Expected roll-out is converted from UTC to
    // Eastern time before formatting, and ConvertTimeFromUtc rejects a DateTime whose Kind is
    // Local.
    var rowY = tableTop + 20;
    foreach (var (label, value) in rows)
    {
      using (var labelPaint = new SKPaint { Color = new SKColor(100, 100, 100), TextSize = 14f, IsAntialias = true })
        canvas.DrawText(label, x + 8, rowY, labelPaint);

      using (var valPaint = new SKPaint
      {
        Color = SKColors.Black,
        TextSize = 14f,
        IsAntialias = true,
        TextAlign = SKTextAlign.Right,
        Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold)
      })
        canvas.DrawText(value, x + width - 8, rowY, valPaint);

      rowY += 20;
    }
  }

  // ---------- Incentive (among bottom row gauges) ----------

  private void DrawIncentive(SKCanvas canvas, float x, float y, float width)
  {
    if (_incentive is null) return;

    // A missing percentage is treated as 0 for colour and arc, but the centre text below still
    // distinguishes it by showing "-".
    var incPct = _incentive.IncPercent ?? 0;
    var incThresholds = new KPIThresholds
    {
      Red = _incentive.IncRed,
      Orange = _incentive.IncOrange,
      Yellow = _incentive.IncYellow,
      GreenSoft = _incentive.IncGreenSoft,
      GreenNormal = _incentive.IncGreenNormal,
      GreenHard = _incentive.IncGreenHard,
    };
    // Colour is chosen on the unclamped percentage, so a value above 100 still compares against
    // the top thresholds.
    var incColor = GetIncentiveColor(incPct, incThresholds);
    // ----- Card background and border -----
    const float headerHeight = 44f;
    using (var bgPaint = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Fill })
      canvas.DrawRect(x, y, width, BOTTOM_ROW_HEIGHT, bgPaint);
    using (var borderPaint = new SKPaint { Color = new SKColor(224, 224, 224), Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f, IsAntialias = true })
      canvas.DrawRect(x, y, width, BOTTOM_ROW_HEIGHT, borderPaint);
    using (var linePaint = new SKPaint
    { Color = new SKColor(224, 224, 224), StrokeWidth = 1.5f, Style = SKPaintStyle.Stroke })
      canvas.DrawLine(x, y + headerHeight, x + width, y + headerHeight, linePaint);
    using (var titlePaint = new SKPaint
    {
      Color = SKColors.Black,
      TextSize = 24f,
      IsAntialias = true,
      Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold),
    })
      canvas.DrawText("Incentive", x + 8, y + 31f, titlePaint);

    // ----- Ring gauge -----
    var cx = x + width / 2;
    var cy = y + headerHeight + 85;
    float ringRadius = 55, ringWidth = 10;

    using (var ringPaint = new SKPaint
    {
      Color = new SKColor(230, 230, 230),
      Style = SKPaintStyle.Stroke,
      StrokeWidth = ringWidth,
      IsAntialias = true
    })
      canvas.DrawCircle(cx, cy, ringRadius, ringPaint);

    // Clamping to 0–100 keeps the sweep between 0 and 360 degrees; 75% gives a 270-degree arc from
    // the top.
    var pct = Math.Max(0, Math.Min((double)incPct, 100));
    if (pct > 0)
    {
      using var arcPaint = new SKPaint
      {
        Color = SKColor.Parse(incColor),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = ringWidth,
        IsAntialias = true,
        StrokeCap = SKStrokeCap.Round
      };
      var arcRect = new SKRect(cx - ringRadius, cy - ringRadius, cx + ringRadius, cy + ringRadius);
      var sweepAngle = (float)(pct * 3.6);
      canvas.DrawArc(arcRect, -90, sweepAngle, false, arcPaint);
    }

    // ----- Gauge text -----
    using (var timerPaint = new SKPaint
    {
      Color = SKColor.Parse(incColor),
      TextSize = 18f,
      IsAntialias = true,
      Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold),
      TextAlign = SKTextAlign.Center,
    })
      canvas.DrawText(_incentive.IncPercent is null ? "-" : $"{_incentive.IncPercent:F1}%", cx, cy + 4, timerPaint);

    using (var labelPaint = new SKPaint
    {
      Color = new SKColor(120, 120, 120),
      TextSize = 10f,
      IsAntialias = true,
      TextAlign = SKTextAlign.Center
    })
      canvas.DrawText("Inc%", cx, cy + 18, labelPaint);

    // ----- Target info -----
    var tableTop = y + headerHeight + 110 + 65 + 18 + 4;
    // The card layout (header, ring, divider and rows) uses the same offsets as the roll-change
    // card, so the two look alike side by side.
    using (var tableLinePaint = new SKPaint { Color = new SKColor(224, 224, 224), StrokeWidth = 1.5f, Style = SKPaintStyle.Stroke })
      canvas.DrawLine(x, tableTop, x + width, tableTop, tableLinePaint);

    // F0 rounds tons to whole numbers, so 1234.6 shows as 1235; null shows "-".
    var rows = new[]
    {
      ("Target Tons", _incentive.TargetTons is null ? "-" : $"{_incentive.TargetTons:F0}"),
      ("Finished Tons", _incentive.FinishedTons is null ? "-" : $"{_incentive.FinishedTons:F0}"),
    };

    var rowY = tableTop + 20;
    foreach (var (label, value) in rows)
    {
      using (var labelPaint = new SKPaint { Color = new SKColor(100, 100, 100), TextSize = 14f, IsAntialias = true })
        canvas.DrawText(label, x + 8, rowY, labelPaint);
      using (var valPaint = new SKPaint
      {
        Color = SKColors.Black,
        TextSize = 14f,
        IsAntialias = true,
        TextAlign = SKTextAlign.Right,
        Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold)
      })
        canvas.DrawText(value, x + width - 8, rowY, valPaint);
      rowY += 20;
    }
  }

  // ---------- Crew Avg. Push Rate (among bottom row gauges) ----------

  private void DrawPushRateCrewChart(SKCanvas canvas, float x, float y, float width, float height)
  {
    // Compose also checks the count; this guard keeps Max below from running on an empty list.
    if (_pushRateData.Count == 0) return;
    const float headerHeight = 44f;
    var totalHeight = height;
    // Card background and border
    using (var bgPaint = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Fill })
      canvas.DrawRect(x, y, width, totalHeight, bgPaint);
    using (var borderPaint = new SKPaint { Color = new SKColor(224, 224, 224), Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f, IsAntialias = true })
      canvas.DrawRect(x, y, width, totalHeight, borderPaint);
    // Title
    using (var lp = new SKPaint { Color = new SKColor(224, 224, 224), StrokeWidth = 1.5f, Style = SKPaintStyle.Stroke })
      canvas.DrawLine(x, y + headerHeight, x + width, y + headerHeight, lp);

    using (var titlePaint = new SKPaint
    {
      Color = SKColors.Black,
      TextSize = 24f,
      IsAntialias = true,
      Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold),
    })
      canvas.DrawText("Crew Avg. Push Rate", x + 8, y + 31f, titlePaint);
    // Chart area starts below header
    var chartTop = y + headerHeight + 20;
    // With the 360 px card height, the plot runs from y + 64 to y + 310, giving 246 px, with 50 px
    // left below for the crew and date labels.
    var chartBottom = y + totalHeight - 50; // leave room for labels
    var chartHeight = chartBottom - chartTop;

    var valueLabelRoom = 22f;
    // The floor of 1 keeps the divisor above zero when every rate is null or non-positive.
    var maxVal = Math.Max(1m, _pushRateData.Max(r => r.PushRate ?? 0));
    // Scaling to 120% of the largest rate leaves space above the tallest bar: a maximum of 50
    // gives a scale of 60.
    var scaleFactor = (float)maxVal * 1.2f; // 20% headroom for the tallest bar

    var count = _pushRateData.Count;
    var chartWidth = width - 20f;
    // Slots split the plot width evenly: a 267.5 px card with 5 crews gives (267.5 - 20) / 5 =
    // 49.5 px slots and 27.2 px bars.
    var barSlot = chartWidth / count;
    var barWidth = barSlot * 0.55f;

    for (var i = 0; i < count; i++)
    {
      var row = _pushRateData[i];
      var centerX = x + 10 + barSlot * i + barSlot / 2;
      var left = centerX - barWidth / 2;

      // A missing or non-positive rate draws a stub at 15% of the plot height (about 37 px);
      // otherwise the height is 224 × rate / scale, at least 4 px. With scale 60, a rate of 25
      // gives about 93 px.
      var barHeight = row.PushRate is null || row.PushRate <= 0
        ? chartHeight * 0.15f
        : Math.Max((chartHeight - valueLabelRoom) * Math.Min((float)row.PushRate.Value / scaleFactor, 1.0f), 4f);

      // Gray marks bars with no usable data: a missing or non-positive rate, or a missing or
      // negative PushRatePct. Otherwise the colour ladder compares the raw rate, not the
      // percentage.
      var barColor = row.PushRate is null || row.PushRate <= 0 || row.PushRatePct is null || row.PushRatePct < 0
        ? "#BDBDBD"
        : GetPushRateColor(row.PushRate.Value, _kpi!);

      var barY = chartBottom - barHeight;
      var barRect = new SKRect(left, barY, left + barWidth, chartBottom);

      using (var barPaint = new SKPaint { Color = SKColor.Parse(barColor), Style = SKPaintStyle.Fill, IsAntialias = true })
        canvas.DrawRoundRect(barRect, 4, 4, barPaint);
      // Value on top
      if (row.PushRate is not null)
      {
        // The current crew's value is dark; other crews are light gray, so the current shift
        // stands out.
        var valueColor = (row.IsCurrentCrew)
          ? new SKColor(33, 33, 33)
          : new SKColor(158, 158, 158);
        using var valuePaint = new SKPaint
        {
          Color = valueColor,
          TextSize = 13f,
          IsAntialias = true,
          TextAlign = SKTextAlign.Center,
          Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold)
        };
        canvas.DrawText(FormatPushRate(row.PushRate.Value), centerX, barY - 4, valuePaint);
      }

      // Crew label below bar
      var crewFontStyle = row.IsCurrentCrew ? SKFontStyle.Bold : SKFontStyle.Normal;
      var crewLabelColor = row.IsCurrentCrew
        ? new SKColor(33, 33, 33)
        : new SKColor(100, 100, 100);

      // Rows without a shift end get an empty date line, but the crew name above it is still
      // drawn.
      var dateLabel = row.ShiftEnd?.ToString("MM/dd") ?? "";
      using (var labelPaint = new SKPaint
      {
        Color = crewLabelColor,
        TextSize = 13f,
        IsAntialias = true,
        TextAlign = SKTextAlign.Center,
        Typeface = SKTypeface.FromFamilyName("Arial", crewFontStyle)
      })
      {
        canvas.DrawText(row.Crew, centerX, chartBottom + 16, labelPaint);
        canvas.DrawText(dateLabel, centerX, chartBottom + 30, labelPaint);
      }
    }
  }

  /// <summary>
  /// Compares absolute push rates against the KPI's raw thresholds, checking from the highest band
  /// down, so the first threshold met wins. When neither GreenHard nor Red is set above zero, every
  /// bar is neutral gray.
  /// </summary>
  private static string GetPushRateColor(decimal value, KPIData kpi)
  {
    // Check if any threshold is set
    if (kpi.PushRateGreenHard <= 0 && kpi.PushRateRed <= 0) return "#9E9E9E"; // Configure

    // Compare directly against actual value
    if (value >= kpi.PushRateGreenHard) return "#2E7D32";
    if (value >= kpi.PushRateGreenNormal) return "#4CAF50";
    if (value >= kpi.PushRateGreenSoft) return "#8BC34A";
    if (value >= kpi.PushRateYellow) return "#FFC107";
    if (value >= kpi.PushRateOrange) return "#FF9800";
    return "#F44336";
  }

  /// <summary>
  /// One decimal place, formatted with the current culture.
  /// </summary>
  private static string FormatPushRate(decimal value)
  {
    return value.ToString("F1");
  }

  /// <summary>
  /// Walks down the incentive bands from GreenHard; for example, with Yellow = 60 and GreenSoft =
  /// 80, a value of 70 returns the yellow colour.
  /// </summary>
  private static string GetIncentiveColor(decimal value, KPIThresholds thresholds)
  {
    // Zero or negative returns the same light gray as the empty ring, so no coloured text appears
    // for a missing value.
    if (value <= 0) return "#e0e0e0";
    if (value >= thresholds.GreenHard) return "#2E7D32";
    if (value >= thresholds.GreenNormal) return "#4CAF50";
    if (value >= thresholds.GreenSoft) return "#8BC34A";
    if (value >= thresholds.Yellow) return "#FFC107";
    if (value >= thresholds.Orange) return "#FF9800";
    return "#F44336";
  }

  /// <summary>
  /// Any key not listed, including null or a different casing, falls through to red.
  /// </summary>
  private static string GetTimerColor(string colorKey) => colorKey switch
  {
    "greenHard" => "#2E7D32",
    "greenNormal" => "#4CAF50",
    "greenSoft" => "#8BC34A",
    "yellow" => "#FFC107",
    "orange" => "#FF9800",
    _ => "#F44336",
  };

  /// <summary>
  /// Seconds are dropped and hours are not wrapped into days: 5400 gives "1h 30m", 1500 gives
  /// "25m", and 90000 gives "25h 0m".
  /// </summary>
  private static string FormatDuration(int totalSeconds)
  {
    if (totalSeconds <= 0) return "-";
    var ts = TimeSpan.FromSeconds(totalSeconds);
    // TotalHours is truncated toward zero, so 3599 s gives 0 hours and shows as "59m".
    var hours = (int)ts.TotalHours;
    var mins = ts.Minutes;
    return hours > 0 ? $"{hours}h {mins}m" : $"{mins}m";
  }

  // ---------- Gauge Configuration ----------

  /// <summary>
  /// Rescales absolute KPIThresholds onto a 0-100 scale where GreenHard maps to 100.
  /// </summary>
  private static KPIThresholds PctThresholds(KPIThresholds abs)
  {
    // Without a positive GreenHard, the scale falls back to evenly spaced bands at about every
    // sixth of 100.
    if (abs.GreenHard <= 0)
      return new KPIThresholds { Red = 17, Orange = 33, Yellow = 50, GreenSoft = 67, GreenNormal = 83, GreenHard = 100, Weird = 0m };
    // Every band is multiplied by 100 / GreenHard: with GreenHard = 200, a Yellow of 150 becomes
    // 75. Weird is scaled only when positive and is otherwise 0.
    var f = 100m / abs.GreenHard;
    return new KPIThresholds
    {
      Red = abs.Red * f, Orange = abs.Orange * f, Yellow = abs.Yellow * f,
      GreenSoft = abs.GreenSoft * f, GreenNormal = abs.GreenNormal * f, GreenHard = abs.GreenHard * f,
      Weird = abs.Weird > 0 ? abs.Weird * f : 0m,
    };
  }

  /// <summary>
  /// One gauge's inputs: Value is compared with Thresholds, and the optional Display pair carries
  /// the unscaled figures for the same gauge.
  /// </summary>
  private class GaugeConfig
  {
    public string Title { get; set; } = "";
    public decimal Value { get; set; }
    public decimal? DisplayValue { get; set; }
    public string Unit { get; set; } = "";
    public KPIThresholds Thresholds { get; set; } = new();
    public KPIThresholds? DisplayThresholds { get; set; }
    public string? Subtitle { get; set; }
    public List<(string Label, string Value)> Details { get; set; } = [];
  }

  /// <summary>
  /// Builds the four gauges in drawing order; Compose places them left to right by list index.
  /// </summary>
  private List<GaugeConfig> GetGaugeConfigs()
  {
    var tphThresholds = new KPIThresholds
    {
      Red = _kpi!.TPHRed, Orange = _kpi.TPHOrange, Yellow = _kpi.TPHYellow,
      GreenSoft = _kpi.TPHGreenSoft, GreenNormal = _kpi.TPHGreenNormal, GreenHard = _kpi.TPHGreenHard,
      Weird = _kpi.TPHWeird,
    };

    var uptimeThresholds = new KPIThresholds
    {
      Red = _kpi.UptimeRed, Orange = _kpi.UptimeOrange, Yellow = _kpi.UptimeYellow,
      GreenSoft = _kpi.UptimeGreenSoft, GreenNormal = _kpi.UptimeGreenNormal, GreenHard = _kpi.UptimeGreenHard,
      Weird = _kpi.UptimeWeird,
    };

    var pushRateThresholds = new KPIThresholds
    {
      Red = _kpi.PushRateRed, Orange = _kpi.PushRateOrange, Yellow = _kpi.PushRateYellow,
      GreenSoft = _kpi.PushRateGreenSoft, GreenNormal = _kpi.PushRateGreenNormal, GreenHard = _kpi.PushRateGreenHard,
      Weird = _kpi.PushRateWeird,
    };

    // TPH, Uptime and Push Rate send a percentage value with thresholds rescaled by PctThresholds,
    // plus the raw value and raw thresholds. Productivity sends its raw thresholds and no display
    // value.
    return
    [
      new GaugeConfig
      {
        Title = "TPH",
        Value = _kpi.TPHPct,
        DisplayValue = _kpi.TPH,
        Unit = "TPH",
        Subtitle = "Actual Avg",
        Thresholds = PctThresholds(tphThresholds),
        DisplayThresholds = tphThresholds,
        Details =
        [
          ("Budget", _kpi.TPHBudget > 0 ? $"{_kpi.TPHBudget:F1}" : "-"),
          ("Target", _kpi.TPHTarget > 0 ? $"{_kpi.TPHTarget:F1}" : "-"),
          ("Avg 1h", $"{_kpi.TPHAvgLastHour:F1}"),
        ]
      },
      new GaugeConfig
      {
        Title = "Uptime",
        Value = _kpi.UptimePct,
        DisplayValue = _kpi.Uptime,
        Unit = "Hrs",
        Subtitle = "Uptime - Mills On",
        Thresholds = PctThresholds(uptimeThresholds),
        DisplayThresholds = uptimeThresholds,
        Details =
        [
          ("Avail", $"{_kpi.HoursAvailable:F1}h"),
          ("Pct", $"{_kpi.UptimePercentage:F0}%"),
          ("Avg TPH", $"{_kpi.AvgTPHDuringUptime:F1}"),
        ]
      },
      new GaugeConfig
      {
        Title = "Push Rate",
        Value = _kpi.PushRatePct,
        DisplayValue = _kpi.PushRateActualAvg,
        Unit = "Billets",
        Subtitle = "Avg. Per Hour",
        Thresholds = PctThresholds(pushRateThresholds),
        DisplayThresholds = pushRateThresholds,
        Details =
        [
          ("Avg", $"{_kpi.PushRateActual:F1}"),
          ("Schd", $"{_kpi.PushRateScheduled:F1}"),
        ]
      },
      new GaugeConfig
      {
        Title = "Productivity",
        Value = _kpi.ProductivityTPH,
        Unit = "%",
        Subtitle = "Overall Productivity",
        Thresholds = new KPIThresholds
        {
          Red = _kpi.ProductivityRed, Orange = _kpi.ProductivityOrange, Yellow = _kpi.ProductivityYellow,
          GreenSoft = _kpi.ProductivityGreenSoft, GreenNormal = _kpi.ProductivityGreenNormal, GreenHard = _kpi.ProductivityGreenHard,
          Weird = _kpi.ProductivityWeird,
        },
        Details =
        [
          ("Over Budget", _kpi.Productivity > 0 ? $"{_kpi.Productivity:F1}%" : "-"),
        ]
      },
    ];
  }

  /// <summary>
  /// Both null and zero print "-", so a true zero cannot be told apart from missing data. A
  /// decimals value of 0 or less uses "F0".
  /// </summary>
  private static string FormatDecimal(decimal? value, int decimals)
  {
    if (value is null or 0) return "-";
    return decimals > 0 ? value.Value.ToString($"F{decimals}") : value.Value.ToString("F0");
  }

  /// <summary>
  /// Zero prints "-", the same convention as FormatDecimal.
  /// </summary>
  private static string FormatInt(int value) => value == 0 ? "-" : value.ToString();

  /// <summary>
  /// The value is treated as UTC and shifted into the Eastern zone, including daylight-saving
  /// changes.
  /// </summary>
  private static DateTime ConvertToLocalTime(DateTime utcTime) =>
      TimeZoneInfo.ConvertTimeFromUtc(utcTime, EstTimeZone);
}
