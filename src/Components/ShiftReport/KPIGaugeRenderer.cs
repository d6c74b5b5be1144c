using SkiaSharp;
using System;
using System.Collections.Generic;
using MES.Framework.API.Models.ShiftReport;

namespace MES.Framework.API.Components.ShiftReport
{
    /// <summary>
    /// Renders a semicircular KPI gauge with colored arc, needle, value, and optional details table.
    /// </summary>
    public static class KPIGaugeRenderer
    {
        private static readonly string ColorRed = "#F44336";
        private static readonly string ColorOrange = "#FF9800";
        private static readonly string ColorYellow = "#FFC107";
        private static readonly string ColorGreenSoft = "#8BC34A";
        private static readonly string ColorGreenNormal = "#4CAF50";
        private static readonly string ColorGreenHard = "#2E7D32";
        private static readonly string ColorWeird = "#FF9800";

        /// <summary>
        /// Draws a KPI gauge card.
        /// </summary>
        /// <param name="canvas">Target canvas</param>
        /// <param name="x">Left position</param>
        /// <param name="y">Top position</param>
        /// <param name="width">Card width</param>
        /// <param name="height">Card height</param>
        /// <param name="title">Card title text</param>
        /// <param name="value">Main KPI value (used for needle position)</param>
        /// <param name="unit">Unit string (e.g. "%", "per day")</param>
        /// <param name="thresholds">Color threshold values</param>
        /// <param name="subtitle">Optional secondary text below value</param>
        /// <param name="details">Optional details rows: (prefix, value) pairs. If empty/null, no details section.</param>
        /// <param name="displayValue">Optional value to show in gauge footer. If null, uses value.</param>
        /// <param name="displayThresholds">Optional thresholds for displayValue. If null, uses thresholds.</param>
        public static void Draw(SKCanvas canvas, float x, float y, float width, float height,
            string title, decimal value, string unit, KPIThresholds thresholds,
            string? subtitle = null, List<(string, string)>? details = null,
            decimal? displayValue = null, KPIThresholds? displayThresholds = null)
        {
            details ??= new List<(string, string)>();
            decimal actualValue = displayValue ?? value;
            KPIThresholds actualThresholds = displayThresholds ?? thresholds;

            // Use displayThresholds for weird check to match displayValue
            bool isWeird = actualThresholds.Weird > 0 && actualValue >= actualThresholds.Weird;

            // Color comes from the shown value, tested against the display thresholds. The needle
            // uses the raw value with the raw thresholds, and the text uses the display value.
            string valueColorHex = GetValueColor(actualValue, actualThresholds);

            // Calculate dynamic heights
            float headerHeight = 44f;
            float gaugeHeight = 175f;
            float footerHeight = 30f;
            float subtitleHeight = !string.IsNullOrEmpty(subtitle) ? 18f : 0f;
            // Rows with both parts empty are dropped here, so they take no height and no blank
            // line is drawn.
            var visibleDetails = details.FindAll(d => !string.IsNullOrEmpty(d.Item1) || !string.IsNullOrEmpty(d.Item2));
            // 32 for the separator and padding, plus 24 per row. For example, 3 rows give 104.
            float detailsHeight = visibleDetails.Count > 0 ? 32f + visibleDetails.Count * 24f : 0f;
            // The 10 adds bottom padding; any positive height passed in replaces this whole sum.
            float totalHeight = headerHeight + gaugeHeight + footerHeight + subtitleHeight + detailsHeight + 10;

            // Use provided height if given
            if (height > 0)
                totalHeight = height;

            // Card background
            using (var bgPaint = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Fill })
            {
                canvas.DrawRect(x, y, width, totalHeight, bgPaint);
            }

            // Card border
            using (var borderPaint = new SKPaint { Color = new SKColor(224, 224, 224), Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f, IsAntialias = true })
            {
                canvas.DrawRect(x, y, width, totalHeight, borderPaint);
            }

            // Header separator line (full card width, not offset)
            using (var sepPaint = new SKPaint { Color = new SKColor(224, 224, 224), StrokeWidth = 1.5f, Style = SKPaintStyle.Stroke })
            {
                canvas.DrawLine(x, y + headerHeight, x + width, y + headerHeight, sepPaint);
            }

            // Title
            using (var titlePaint = new SKPaint { Color = SKColors.Black, TextSize = 24f, IsAntialias = true, Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold) })
            {
                canvas.DrawText(title, x + 8, y + 31f, titlePaint);
            }

            // Weird icon (only when displayValue >= displayThresholds.Weird)
            if (isWeird)
            {
                DrawWarningIcon(canvas, x + width - 28, y + 22, 24f);
            }

            // Gauge arc centered in middle card
            float gaugeCenterX = x + width / 2;
            // The gauge center sits 110 below the header, so the top of the arc and the needle tip
            // fit inside the 175 set aside for the gauge.
            float gaugeCenterY = y + headerHeight + 110f;
            // The radius is capped at 80 so wide cards keep the gauge at a fixed size; narrow
            // cards use 30% of the width.
            float gaugeRadius = Math.Min(width * 0.3f, 80f);
            float gaugeStrokeW = 12f;

            DrawGaugeArc(canvas, gaugeCenterX, gaugeCenterY, gaugeRadius, gaugeStrokeW, value, thresholds);

            // Value display (below gauge center)
            float valueY = gaugeCenterY + 65f;
            using (var valuePaint = new SKPaint
            {
                Color = SKColor.Parse(valueColorHex),
                TextSize = 28f,
                IsAntialias = true,
                Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold),
                TextAlign = SKTextAlign.Center
            })
            {
                // One decimal place is always shown, e.g. 87.25 prints as 87.3.
                string valueStr = $"{actualValue:F1}";
                float numWidth = valuePaint.MeasureText(valueStr);
                // Shift number right so number+unit block is centered
                canvas.DrawText(valueStr, gaugeCenterX + 10, valueY, valuePaint);
                using (var unitPaint = new SKPaint { Color = SKColor.Parse(valueColorHex), TextSize = 17f, IsAntialias = true, TextAlign = SKTextAlign.Left })
                {
                    // The number is center-aligned at +10, so its right edge is at +10 + width/2;
                    // the unit starts 4 past that edge.
                    canvas.DrawText(unit, gaugeCenterX + 10 + numWidth / 2 + 4, valueY, unitPaint);
                }
            }

            // Subtitle (if any)
            float currentY = valueY + 18f;
            if (!string.IsNullOrEmpty(subtitle))
            {
                using (var subtitlePaint = new SKPaint { Color = new SKColor(158, 158, 158), TextSize = 13f, IsAntialias = true, TextAlign = SKTextAlign.Center })
                {
                    canvas.DrawText(subtitle, gaugeCenterX, currentY, subtitlePaint);
                    // The extra space is added only when a subtitle is drawn, so the details move
                    // up when there is none.
                    currentY += 16f;
                }
            }

            // Details table
            if (visibleDetails.Count > 0)
            {
                float detailsStartY = currentY + 4;
                // Separator (full card width)
                using (var detailSep = new SKPaint { Color = new SKColor(224, 224, 224), StrokeWidth = 1.5f, Style = SKPaintStyle.Stroke })
                {
                    canvas.DrawLine(x, detailsStartY, x + width, detailsStartY, detailSep);
                }

                // The first row's baseline is one row height below the separator.
                float rowY = detailsStartY + 24;

                foreach (var (prefix, val) in visibleDetails)
                {
                    // Prefix (left)
                    using (var prefixPaint = new SKPaint { Color = new SKColor(100, 100, 100), TextSize = 17f, IsAntialias = true })
                    {
                        canvas.DrawText(prefix, x + 8, rowY, prefixPaint);
                    }

                    // Value (right, bold)
                    if (!string.IsNullOrEmpty(val))
                    {
                        // An empty value leaves the row as a prefix-only label.
                        using (var valPaint = new SKPaint { Color = SKColors.Black, TextSize = 17f, IsAntialias = true, Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold), TextAlign = SKTextAlign.Right })
                        {
                            canvas.DrawText(val, x + width - 8, rowY, valPaint);
                        }
                    }

                    rowY += 24;
                }
            }
        }

        /// <summary>
        /// Zones and needle both map a value onto one scale, GreenHard * 1.2 (or 100 when GreenHard
        /// is not positive), so they always line up.
        /// </summary>
        private static void DrawGaugeArc(SKCanvas canvas, float centerX, float centerY, float radius, float strokeWidth, decimal value, KPIThresholds thresholds)
        {
            // Gauge arc: starts at 135° and sweeps 210° clockwise through the top
            float startAngle = 135f;  // bottom-left
            float sweepTotal = 210f;

            // Calculate zone boundaries as ratios
            decimal scale = thresholds.GreenHard > 0 ? thresholds.GreenHard * 1.2m : 100m;

            // Red: 0 to Orange
            // Orange: Orange to Yellow
            // Yellow: Yellow to GreenSoft
            // GreenSoft: GreenSoft to GreenNormal
            // GreenNormal: GreenNormal to GreenHard
            // GreenHard: GreenHard to scale

            // Each t is a threshold as a fraction of the scale; with GreenHard = 80 the scale is
            // 96 and Orange = 48 gives t0 = 0.5. The fixed fallbacks apply only when the scale is
            // not positive.
            float t0 = scale > 0 ? (float)(thresholds.Orange / scale) : 0.17f;
            float t1 = scale > 0 ? (float)(thresholds.Yellow / scale) : 0.33f;
            float t2 = scale > 0 ? (float)(thresholds.GreenSoft / scale) : 0.50f;
            float t3 = scale > 0 ? (float)(thresholds.GreenNormal / scale) : 0.67f;
            float t4 = scale > 0 ? (float)(thresholds.GreenHard / scale) : 0.83f;

            var arcRect = new SKRect(centerX - radius, centerY - radius, centerX + radius, centerY + radius);

            // Red zone: 0 to t0
            DrawArc(canvas, arcRect, startAngle, sweepTotal * t0, strokeWidth, ColorRed);

            // Orange zone: t0 to t1
            DrawArc(canvas, arcRect, startAngle + sweepTotal * t0, sweepTotal * (t1 - t0), strokeWidth, ColorOrange);

            // Yellow zone: t1 to t2
            DrawArc(canvas, arcRect, startAngle + sweepTotal * t1, sweepTotal * (t2 - t1), strokeWidth, ColorYellow);

            // Green soft: t2 to t3
            DrawArc(canvas, arcRect, startAngle + sweepTotal * t2, sweepTotal * (t3 - t2), strokeWidth, ColorGreenSoft);

            // Green normal: t3 to t4
            DrawArc(canvas, arcRect, startAngle + sweepTotal * t3, sweepTotal * (t4 - t3), strokeWidth, ColorGreenNormal);

            // Green hard: t4 to 1
            DrawArc(canvas, arcRect, startAngle + sweepTotal * t4, sweepTotal * (1 - t4), strokeWidth, ColorGreenHard);

            // Draw needle
            decimal clampedValue = Math.Max(0, Math.Min(value, scale));
            // The value is clamped to 0..scale, so the needle stops at either end of the arc and
            // never wraps past it.
            float valueRatio = scale > 0 ? (float)(clampedValue / scale) : 0;
            valueRatio = Math.Max(0, Math.Min(1, valueRatio));

            // A ratio of 0.5 puts the needle at 135 + 105 = 240 degrees, the top of the arc.
            float needleAngle = startAngle + sweepTotal * valueRatio;
            float needleAngleRad = needleAngle * (float)Math.PI / 180f;
            float needleLength = radius * 1.15f;  // slightly beyond arc radius

            // Triangle needle: tip and two base corners
            float baseHalfW = 4f;
            // Perpendicular to the needle, so the two base corners sit 4 units either side of the
            // center.
            float perpAngle = needleAngleRad + (float)(Math.PI / 2.0);

            // Tip
            float tipX = centerX + (float)Math.Cos(needleAngleRad) * needleLength;
            float tipY = centerY + (float)Math.Sin(needleAngleRad) * needleLength;
            // Base corners
            float baseLX = centerX + (float)Math.Cos(perpAngle) * baseHalfW;
            float baseLY = centerY + (float)Math.Sin(perpAngle) * baseHalfW;
            float baseRX = centerX - (float)Math.Cos(perpAngle) * baseHalfW;
            float baseRY = centerY - (float)Math.Sin(perpAngle) * baseHalfW;

            // Needle
            using (var needlePaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColor.Parse("#333333"), IsAntialias = true })
            using (var path = new SKPath())
            {
                path.MoveTo(tipX, tipY);
                path.LineTo(baseLX, baseLY);
                path.LineTo(baseRX, baseRY);
                path.Close();
                canvas.DrawPath(path, needlePaint);
            }

            // Center pivot (dark circle) - drawn on top
            using (var hubPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColor.Parse("#333333"), IsAntialias = true })
            {
                // The hub is drawn after the needle so it covers the needle's base.
                canvas.DrawCircle(centerX, centerY, 5f, hubPaint);
            }
            using (var innerHubPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColors.White, IsAntialias = true })
            {
                canvas.DrawCircle(centerX, centerY, 2f, innerHubPaint);
            }
        }

        private static void DrawArc(SKCanvas canvas, SKRect rect, float start, float sweep, float strokeW, string color)
        {
            // Zones whose thresholds are out of order give zero or negative sweeps and are left
            // out rather than drawn backwards.
            if (sweep <= 0) return;
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                StrokeWidth = strokeW,
                Color = SKColor.Parse(color),
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Butt
            })
            using (var path = new SKPath())
            {
                path.AddArc(rect, start, sweep);
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// An upward triangle centered on (cx, cy); the top is half a size above the center and the
        /// base is a third of a size below it.
        /// </summary>
        private static void DrawWarningIcon(SKCanvas canvas, float cx, float cy, float size)
        {
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColor.Parse(ColorWeird),
                IsAntialias = true
            })
            using (var path = new SKPath())
            {
                path.MoveTo(cx, cy - size / 2);
                path.LineTo(cx - size / 2, cy + size / 3);
                path.LineTo(cx + size / 2, cy + size / 3);
                path.Close();
                canvas.DrawPath(path, paint);

                // "!" text
                using var bangPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.White,
                    TextSize = size * 0.5f,
                    IsAntialias = true,
                    TextAlign = SKTextAlign.Center,
                    Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)
                };
                // The mark is nudged down into the wider lower part of the triangle.
                canvas.DrawText("!", cx, cy + size * 0.15f, bangPaint);
            }
        }

        /// <summary>
        /// Checked from the highest threshold down, so the first match is the best zone. This
        /// assumes the thresholds rise from Orange to GreenHard.
        /// </summary>
        private static string GetValueColor(decimal value, KPIThresholds thresholds)
        {
            if (value >= thresholds.GreenHard) return ColorGreenHard;
            if (value >= thresholds.GreenNormal) return ColorGreenNormal;
            if (value >= thresholds.GreenSoft) return ColorGreenSoft;
            if (value >= thresholds.Yellow) return ColorYellow;
            if (value >= thresholds.Orange) return ColorOrange;
            return ColorRed;
        }
    }
}
