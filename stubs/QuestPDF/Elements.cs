// Stands in for the QuestPDF library: the layout elements and the one measuring rule they share.
//
// Offered a space, Measure says what an element needs and whether it fits whole (Full), fits in
// part and goes on on the next page (Partial), or must wait for the next page (Wrap). Measure
// never changes an element's state. Draw then places the element in the box its parent gives it,
// draws what fits and moves its state on; an element drawn whole starts over (so headers and
// footers can be drawn again on every page).
//
// Ctx.Forced is set when the element is the first thing on an empty page, or is being drawn
// anyway: then an element that would Wrap takes what it can instead, so nothing loops for ever.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Elements
{
    internal enum Fit { Wrap, Partial, Full }

    internal readonly record struct Plan(Fit Fit, float Width, float Height)
    {
        public static Plan Wrap => new(Fit.Wrap, 0, 0);
        public static Plan Full(float width, float height) => new(Fit.Full, width, height);
        public bool Fits => Fit != Fit.Wrap;
    }

    internal static class Layout
    {
        public const float Epsilon = 0.01f;
        public const float Unbounded = 1_000_000f;

        [ThreadStatic] public static SKCanvas? Canvas;
        [ThreadStatic] public static int PageNumber;
        [ThreadStatic] public static int TotalPages;
        [ThreadStatic] public static bool Forced;

        public static Plan Measure(Element element, Size space, bool forced)
        {
            var previous = Forced;
            Forced = forced;
            try { return element.Measure(space); }
            finally { Forced = previous; }
        }

        /// <summary>Draws at an offset from the current origin.</summary>
        public static void DrawAt(Element element, float x, float y, Size box)
        {
            var canvas = Canvas!;
            canvas.Save();
            canvas.Translate(x, y);
            try { element.Draw(box); }
            finally { canvas.Restore(); }
        }

        public static SKColor Color(string hex) => SKColor.Parse(hex);

        public static void Fill(float x, float y, float width, float height, string color)
        {
            using var paint = new SKPaint { Color = Color(color), Style = SKPaintStyle.Fill };
            Canvas!.DrawRect(x, y, width, height, paint);
        }
    }

    internal abstract class Element : IElement
    {
        public abstract Plan Measure(Size space);
        public abstract void Draw(Size box);
    }

    /// <summary>A container: holds at most one child; empty, it takes no room.</summary>
    internal class Slot : Element, IContainer
    {
        public Element? Child { get; set; }

        public override Plan Measure(Size space) => Child?.Measure(space) ?? Plan.Full(0, 0);

        public override void Draw(Size box) => Child?.Draw(box);
    }

    internal sealed class Padding(float left, float top, float right, float bottom) : Slot
    {
        public override Plan Measure(Size space)
        {
            var inner = new Size(space.Width - left - right, space.Height - top - bottom);
            if ((inner.Width < -Layout.Epsilon || inner.Height < -Layout.Epsilon) && !Layout.Forced)
                return Plan.Wrap;

            var plan = base.Measure(new Size(Math.Max(0, inner.Width), Math.Max(0, inner.Height)));
            return plan.Fits ? plan with { Width = plan.Width + left + right, Height = plan.Height + top + bottom } : plan;
        }

        public override void Draw(Size box)
        {
            if (Child is null)
                return;
            Layout.DrawAt(Child, left, top, new Size(Math.Max(0, box.Width - left - right), Math.Max(0, box.Height - top - bottom)));
        }
    }

    internal sealed class Background(string color) : Slot
    {
        public override void Draw(Size box)
        {
            Layout.Fill(0, 0, box.Width, box.Height, color);
            base.Draw(box);
        }
    }

    /// <summary>One border for all the sides set on it, drawn inside the box over the content.</summary>
    internal sealed class Border : Slot
    {
        public float Left, Top, Right, Bottom;
        public string Color = "#000000";

        public override void Draw(Size box)
        {
            base.Draw(box);
            if (Left > 0) Layout.Fill(0, 0, Left, box.Height, Color);
            if (Right > 0) Layout.Fill(box.Width - Right, 0, Right, box.Height, Color);
            if (Top > 0) Layout.Fill(0, 0, box.Width, Top, Color);
            if (Bottom > 0) Layout.Fill(0, box.Height - Bottom, box.Width, Bottom, Color);
        }
    }

    internal enum Horizontal { None, Left, Center, Right }
    internal enum Vertical { None, Top, Middle, Bottom }

    /// <summary>The child at its own size, placed in the box.</summary>
    internal sealed class Alignment(Horizontal horizontal, Vertical vertical) : Slot
    {
        public override void Draw(Size box)
        {
            if (Child is null)
                return;
            var plan = Layout.Measure(Child, box, true);
            var width = Math.Min(plan.Width, box.Width);
            var height = Math.Min(plan.Height, box.Height);
            var x = horizontal switch
            {
                Horizontal.Center => (box.Width - width) / 2,
                Horizontal.Right => box.Width - width,
                _ => 0
            };
            var y = vertical switch
            {
                Vertical.Middle => (box.Height - height) / 2,
                Vertical.Bottom => box.Height - height,
                _ => 0
            };
            // Only one axis aligned: the other keeps the box's extent.
            if (horizontal == Horizontal.None) width = box.Width;
            if (vertical == Vertical.None) height = box.Height;
            Layout.DrawAt(Child, x, y, new Size(width, height));
        }
    }

    /// <summary>Width, Height and MinHeight.</summary>
    internal sealed class Constrained : Slot
    {
        public float MinWidth, MaxWidth = float.PositiveInfinity, MinHeight, MaxHeight = float.PositiveInfinity;

        public override Plan Measure(Size space)
        {
            if ((MinWidth > space.Width + Layout.Epsilon || MinHeight > space.Height + Layout.Epsilon) && !Layout.Forced)
                return Plan.Wrap;

            var width = Math.Min(MaxWidth, space.Width);
            var height = Math.Min(MaxHeight, space.Height);
            var plan = base.Measure(new Size(width, height));
            if (!plan.Fits)
                return plan;
            return plan with
            {
                Width = Math.Min(Math.Max(plan.Width, MinWidth), width),
                Height = Math.Min(Math.Max(plan.Height, MinHeight), height)
            };
        }

        public override void Draw(Size box) => base.Draw(new Size(Math.Min(box.Width, MaxWidth), Math.Min(box.Height, MaxHeight)));
    }

    /// <summary>Moves its content whole to the next page when it doesn't fit where it is.</summary>
    internal sealed class ShowEntire : Slot
    {
        public override Plan Measure(Size space)
        {
            var plan = base.Measure(space);
            // When Forced, the child's plan is passed on even if it is only partial, so content
            // taller than a whole page is split over pages; QuestPDF's ShowEntire keeps wrapping
            // there and the document ends in a layout exception.
            return plan.Fit == Fit.Full || Layout.Forced ? plan : Plan.Wrap;
        }
    }

    /// <summary>Starts its content on the next page unless the given height is left or it fits whole.</summary>
    internal sealed class EnsureSpace(float height) : Slot
    {
        public override Plan Measure(Size space)
        {
            var plan = base.Measure(space);
            return plan.Fit == Fit.Full || space.Height >= height || Layout.Forced ? plan : Plan.Wrap;
        }
    }

    internal sealed class Line(float thickness) : Element
    {
        public string Color = "#000000";

        public override Plan Measure(Size space) =>
            thickness <= space.Height + Layout.Epsilon || Layout.Forced ? Plan.Full(0, Math.Min(thickness, space.Height)) : Plan.Wrap;

        public override void Draw(Size box) => Layout.Fill(0, 0, box.Width, Math.Min(thickness, box.Height), Color);
    }

    /// <summary>Takes the box it is given and lets the callback draw in its own coordinates.</summary>
    internal sealed class Canvas(Action<SKCanvas, Size> draw) : Element
    {
        public override Plan Measure(Size space) => Plan.Full(space.Width, space.Height);

        public override void Draw(Size box)
        {
            var canvas = Layout.Canvas!;
            canvas.Save();
            canvas.ClipRect(new SKRect(0, 0, box.Width, box.Height));
            try { draw(canvas, box); }
            finally { canvas.Restore(); }
        }
    }

    internal sealed class Image(byte[] data, ImageScaling scaling) : Element
    {
        private SKImage? _image;
        private SKImage Decoded => _image ??= SKImage.FromEncodedData(data) ?? throw new ArgumentException("The image could not be decoded.");

        private Size Scaled(Size space, bool fitArea)
        {
            var image = Decoded;
            var scale = space.Width / image.Width;
            if (fitArea)
                scale = Math.Min(scale, space.Height / image.Height);
            return new Size(image.Width * scale, image.Height * scale);
        }

        public override Plan Measure(Size space)
        {
            var size = Scaled(space, scaling == ImageScaling.FitArea);
            if (size.Height <= space.Height + Layout.Epsilon)
                return Plan.Full(size.Width, size.Height);
            if (!Layout.Forced)
                return Plan.Wrap;
            size = Scaled(space, true);
            return Plan.Full(size.Width, size.Height);
        }

        public override void Draw(Size box)
        {
            var size = Scaled(box, true);
            using var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true };
            Layout.Canvas!.DrawImage(Decoded, new SKRect(0, 0, size.Width, size.Height), paint);
        }
    }

    /// <summary>Items stacked; breaks between items and inside an item that breaks.</summary>
    internal sealed class Column : Element
    {
        public readonly List<Slot> Items = [];
        private int _current;

        public override Plan Measure(Size space)
        {
            float y = 0, width = 0;
            var forced = Layout.Forced;
            for (var i = _current; i < Items.Count; i++)
            {
                var plan = Layout.Measure(Items[i], new Size(space.Width, space.Height - y), forced && i == _current);
                if (!plan.Fits)
                    return i == _current ? Plan.Wrap : new Plan(Fit.Partial, width, y);
                width = Math.Max(width, plan.Width);
                y += plan.Height;
                if (plan.Fit == Fit.Partial)
                    return new Plan(Fit.Partial, width, y);
            }
            return Plan.Full(width, y);
        }

        public override void Draw(Size box)
        {
            float y = 0;
            var start = _current;
            for (var i = start; i < Items.Count; i++)
            {
                var first = i == start;
                var plan = Layout.Measure(Items[i], new Size(box.Width, box.Height - y), first);
                if (!plan.Fits)
                    return;
                _current = plan.Fit == Fit.Full ? i + 1 : i;
                var previous = Layout.Forced;
                Layout.Forced = first;
                Layout.DrawAt(Items[i], 0, y, new Size(box.Width, plan.Height));
                Layout.Forced = previous;
                y += plan.Height;
                if (plan.Fit == Fit.Partial)
                    return;
            }
            _current = 0;
        }
    }

    internal enum RowItemKind { Relative, Constant, Auto }

    internal sealed class RowItem(RowItemKind kind, float size) : Slot
    {
        public RowItemKind Kind { get; } = kind;
        public float Size { get; } = size;
        public bool Done;
    }

    /// <summary>Constant widths first, auto items at their own width, the rest shared by weight.</summary>
    internal sealed class Row : Element
    {
        public readonly List<RowItem> Items = [];

        private float[] Widths(Size space)
        {
            var widths = new float[Items.Count];
            var left = space.Width - Items.Where(item => item.Kind == RowItemKind.Constant).Sum(item => item.Size);
            for (var i = 0; i < Items.Count; i++)
            {
                if (Items[i].Kind == RowItemKind.Constant)
                    widths[i] = Items[i].Size;
                else if (Items[i].Kind == RowItemKind.Auto)
                {
                    var plan = Layout.Measure(Items[i], new Size(Math.Max(0, left), space.Height), true);
                    widths[i] = plan.Width;
                    left -= plan.Width;
                }
            }
            var weights = Items.Where(item => item.Kind == RowItemKind.Relative).Sum(item => item.Size);
            for (var i = 0; i < Items.Count; i++)
                if (Items[i].Kind == RowItemKind.Relative)
                    widths[i] = weights > 0 ? Math.Max(0, left) * Items[i].Size / weights : 0;
            return widths;
        }

        public override Plan Measure(Size space)
        {
            var widths = Widths(space);
            float height = 0;
            var partial = false;
            for (var i = 0; i < Items.Count; i++)
            {
                if (Items[i].Done)
                    continue;
                var plan = Items[i].Measure(new Size(widths[i], space.Height));
                if (!plan.Fits)
                    return Plan.Wrap;
                height = Math.Max(height, plan.Height);
                partial |= plan.Fit == Fit.Partial;
            }
            var width = Items.Any(item => item.Kind == RowItemKind.Relative) ? space.Width : widths.Sum();
            return new Plan(partial ? Fit.Partial : Fit.Full, width, height);
        }

        public override void Draw(Size box)
        {
            var widths = Widths(box);
            float x = 0;
            for (var i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                if (!item.Done)
                {
                    var plan = Layout.Measure(item, new Size(widths[i], box.Height), true);
                    item.Done = plan.Fit == Fit.Full;
                    Layout.DrawAt(item, x, 0, new Size(widths[i], box.Height));
                }
                x += widths[i];
            }
            if (Items.All(item => item.Done))
                Items.ForEach(item => item.Done = false);
        }
    }

    /// <summary>The primary layer sets the size; the others are drawn at that size, in order.</summary>
    internal sealed class Layers : Element
    {
        public readonly List<Slot> Items = [];
        public Slot? Primary;

        /// <summary>
        /// With no primary layer set, the layers measure as empty and are drawn in a zero box;
        /// QuestPDF rejects a Layers without exactly one primary layer when the document is
        /// composed.
        /// </summary>
        public override Plan Measure(Size space) => Primary?.Measure(space) ?? Plan.Full(0, 0);

        public override void Draw(Size box)
        {
            foreach (var layer in Items)
            {
                var previous = Layout.Forced;
                Layout.Forced = true;
                layer.Draw(box);
                Layout.Forced = previous;
            }
        }
    }

    /// <summary>Items at their own size, wrapped onto lines.</summary>
    internal sealed class Inlined : Element
    {
        public readonly List<Slot> Items = [];
        public float HorizontalSpacing, VerticalSpacing;
        public bool Center, BaselineMiddle;

        private List<(List<(Slot Item, Plan Plan)> Items, float Width, float Height)> Lines(Size space)
        {
            var lines = new List<(List<(Slot, Plan)> Items, float Width, float Height)>();
            var current = new List<(Slot, Plan)>();
            float x = 0, height = 0;
            foreach (var item in Items)
            {
                var plan = Layout.Measure(item, space, true);
                var start = current.Count == 0 ? 0 : x + HorizontalSpacing;
                if (current.Count > 0 && start + plan.Width > space.Width + Layout.Epsilon)
                {
                    lines.Add((current, x, height));
                    current = [];
                    (x, height, start) = (0, 0, 0);
                }
                current.Add((item, plan));
                x = start + plan.Width;
                height = Math.Max(height, plan.Height);
            }
            if (current.Count > 0)
                lines.Add((current, x, height));
            return lines;
        }

        public override Plan Measure(Size space)
        {
            var lines = Lines(space);
            var height = lines.Sum(line => line.Height) + VerticalSpacing * Math.Max(0, lines.Count - 1);
            if (height > space.Height + Layout.Epsilon && !Layout.Forced)
                return Plan.Wrap;
            return Plan.Full(lines.Count == 0 ? 0 : lines.Max(line => line.Width), Math.Min(height, space.Height));
        }

        public override void Draw(Size box)
        {
            float y = 0;
            foreach (var line in Lines(box))
            {
                var x = Center ? (box.Width - line.Width) / 2 : 0;
                foreach (var (item, plan) in line.Items)
                {
                    var dy = BaselineMiddle ? (line.Height - plan.Height) / 2 : 0;
                    Layout.DrawAt(item, x, y + dy, new Size(plan.Width, plan.Height));
                    x += plan.Width + HorizontalSpacing;
                }
                y += line.Height + VerticalSpacing;
            }
        }
    }

    /// <summary>
    /// Composes the component for the space left on the page. Measuring puts the State back; it
    /// moves on only when the page is drawn.
    /// </summary>
    internal sealed class Dynamic<TState>(IDynamicComponent<TState> component) : Element where TState : struct
    {
        private readonly record struct Composed(Size Space, Plan Plan, TState After, Element Content);

        // What was composed for this page since the State last moved on.
        private readonly List<Composed> _composed = [];
        private int _page;

        private Composed Compose(Size space)
        {
            if (_page != Layout.PageNumber)
            {
                _composed.Clear();
                _page = Layout.PageNumber;
            }

            var before = component.State;
            DynamicComponentComposeResult result;
            TState after;
            try
            {
                result = component.Compose(new DynamicContext(space, Layout.PageNumber));
                after = component.State;
            }
            finally
            {
                component.State = before;
            }

            Element content = (result.Content as DynamicElement)?.Element ?? new Slot();
            var plan = content.Measure(space);
            if (plan.Fits)
                plan = plan with { Fit = result.HasMoreContent ? Fit.Partial : Fit.Full };
            var composed = new Composed(space, plan, after, content);
            _composed.Add(composed);
            return composed;
        }

        public override Plan Measure(Size space) => Compose(space).Plan;

        public override void Draw(Size box)
        {
            if (_page != Layout.PageNumber)
                _composed.Clear();

            // The page was laid out with the largest space this content was composed for and fits in the box.
            var chosen = _composed
                .Where(composed => composed.Plan.Fits && composed.Plan.Height <= box.Height + Layout.Epsilon
                    && Math.Abs(composed.Space.Width - box.Width) <= Layout.Epsilon)
                .OrderByDescending(composed => composed.Space.Height)
                .Cast<Composed?>()
                .FirstOrDefault() ?? Compose(box);

            _composed.Clear();
            component.State = chosen.After;
            var previous = Layout.Forced;
            Layout.Forced = true;
            chosen.Content.Draw(box);
            Layout.Forced = previous;
        }
    }
}
