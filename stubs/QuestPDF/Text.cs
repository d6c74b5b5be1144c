// Stands in for the QuestPDF library: text made of styled spans, wrapped at word boundaries and
// continued on the next page line by line. Typefaces are the system's, found by SkiaSharp.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Elements
{
    internal sealed class TextStyle
    {
        public float Size = 12;
        public string Color = "#000000";
        public string? Background;
        public SKFontStyleWeight Weight = SKFontStyleWeight.Normal;
        public bool Italic;

        // A system family, in its narrower cut where the system has one (narrow table columns
        // then wrap less); without the family, the system's default typeface is used.
        private const string Family = "DejaVu Sans";
        private static readonly ConcurrentDictionary<(SKFontStyleWeight, bool), SKTypeface> Typefaces = new();

        public SKPaint Paint()
        {
            // The family and the semi-condensed width are fixed in this stub, and only weight and
            // slant come from the style, while QuestPDF takes the font family from the text style.
            var typeface = Typefaces.GetOrAdd((Weight, Italic), key => SKTypeface.FromFamilyName(
                Family,
                new SKFontStyle(key.Item1, SKFontStyleWidth.SemiCondensed, key.Item2 ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright)));
            return new SKPaint { Typeface = typeface, TextSize = Size, Color = Layout.Color(Color), IsAntialias = true };
        }
    }

    internal sealed class TextSpan(Func<string> text)
    {
        public readonly TextStyle Style = new();
        public Func<string> Content { get; } = text;
    }

    internal sealed partial class Text : Element
    {
        private sealed record Fragment(string Text, TextSpan Span, float X, float Width);

        private sealed class TextLine
        {
            public readonly List<Fragment> Fragments = [];
            public float Width, Ascent, Descent;
            public float Height => Ascent + Descent;
        }

        public readonly List<TextSpan> Spans = [];
        public bool PageDependent;
        private int _firstLine;
        private (float Width, List<TextLine> Lines)? _cached;

        [GeneratedRegex(@"\n|[ \t]+|[^ \t\n]+")]
        private static partial Regex Tokens();

        private List<TextLine> Lines(float width)
        {
            if (!PageDependent && _cached is { } cached && Math.Abs(cached.Width - width) < 0.001f)
                return cached.Lines;

            var lines = new List<TextLine>();
            var line = new TextLine();
            float x = 0;

            void Touch(TextLine target, SKPaint paint)
            {
                var metrics = paint.FontMetrics;
                target.Ascent = Math.Max(target.Ascent, -metrics.Ascent);
                target.Descent = Math.Max(target.Descent, metrics.Descent + metrics.Leading);
            }

            void Break()
            {
                // Spaces at the end of a line take no room.
                while (line.Fragments.Count > 0 && string.IsNullOrWhiteSpace(line.Fragments[^1].Text))
                    line.Fragments.RemoveAt(line.Fragments.Count - 1);
                line.Width = line.Fragments.Count == 0 ? 0 : line.Fragments[^1].X + line.Fragments[^1].Width;
                lines.Add(line);
                line = new TextLine();
                x = 0;
            }

            foreach (var span in Spans)
            {
                using var paint = span.Style.Paint();
                Touch(line, paint);
                foreach (Match token in Tokens().Matches(span.Content()))
                {
                    var word = token.Value;
                    if (word == "\n")
                    {
                        Break();
                        Touch(line, paint);
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(word))
                    {
                        // A line that wrapped does not start with the space it wrapped at.
                        if (line.Fragments.Count > 0 || lines.Count == 0 || x > 0)
                        {
                            var spaceWidth = paint.MeasureText(word);
                            line.Fragments.Add(new Fragment(word, span, x, spaceWidth));
                            x += spaceWidth;
                        }
                        continue;
                    }

                    var wordWidth = paint.MeasureText(word);
                    if (x + wordWidth > width + Layout.Epsilon && line.Fragments.Any(fragment => !string.IsNullOrWhiteSpace(fragment.Text)))
                    {
                        Break();
                        Touch(line, paint);
                    }

                    // A word longer than the whole line is cut where it runs out of room.
                    while (x + wordWidth > width + Layout.Epsilon && word.Length > 1)
                    {
                        var count = (int)paint.BreakText(word, Math.Max(0, width - x));
                        if (count == 0 && x > 0)
                        {
                            Break();
                            Touch(line, paint);
                            continue;
                        }
                        count = Math.Clamp(count, 1, word.Length - 1);
                        var head = word[..count];
                        line.Fragments.Add(new Fragment(head, span, x, paint.MeasureText(head)));
                        Break();
                        Touch(line, paint);
                        word = word[count..];
                        wordWidth = paint.MeasureText(word);
                    }

                    line.Fragments.Add(new Fragment(word, span, x, wordWidth));
                    x += wordWidth;
                }
            }
            Break();

            _cached = (width, lines);
            return lines;
        }

        /// <summary>How many lines from the first one not yet drawn fit in the height.</summary>
        private (int Count, float Width, float Height) Fitting(List<TextLine> lines, float height, bool forced)
        {
            int count = 0;
            float used = 0, width = 0;
            for (var i = _firstLine; i < lines.Count; i++)
            {
                if (used + lines[i].Height > height + Layout.Epsilon && !(forced && count == 0))
                    break;
                used += lines[i].Height;
                width = Math.Max(width, lines[i].Width);
                count++;
            }
            return (count, width, used);
        }

        public override Plan Measure(Size space)
        {
            var lines = Lines(space.Width);
            var (count, width, height) = Fitting(lines, space.Height, Layout.Forced);
            if (count == 0)
                return Plan.Wrap;
            return new Plan(_firstLine + count == lines.Count ? Fit.Full : Fit.Partial, width, height);
        }

        public override void Draw(Size box)
        {
            var lines = Lines(box.Width);
            var (count, _, _) = Fitting(lines, box.Height, true);
            var canvas = Layout.Canvas!;
            float y = 0;
            for (var i = _firstLine; i < _firstLine + count; i++)
            {
                var line = lines[i];
                foreach (var fragment in line.Fragments)
                {
                    var style = fragment.Span.Style;
                    if (style.Background is not null)
                        Layout.Fill(fragment.X, y, fragment.Width, line.Height, style.Background);
                    using var paint = style.Paint();
                    canvas.DrawText(fragment.Text, fragment.X, y + line.Ascent, paint);
                }
                y += line.Height;
            }
            _firstLine += count;
            if (_firstLine >= lines.Count)
                _firstLine = 0;
        }
    }
}
