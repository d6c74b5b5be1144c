// Stands in for the QuestPDF library: the public types src/ names (Infrastructure, Helpers, Drawing, Elements).
using QuestPDF.Elements;

namespace QuestPDF.Infrastructure
{
    /// <summary>A place in the layout that takes one child element.</summary>
    public interface IContainer { }

    public interface IComponent
    {
        void Compose(IContainer container);
    }

    public interface IElement { }

    public interface IDocument { }

    public readonly struct Size
    {
        internal Size(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }
        public float Height { get; }
    }

    public enum Unit
    {
        Centimetre
    }

    public enum ImageScaling
    {
        FitWidth,
        FitArea
    }
}

namespace QuestPDF.Helpers
{
    public sealed class PageSize
    {
        internal PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        internal float Width { get; }
        internal float Height { get; }

        public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
    }

    public static class PageSizes
    {
        // 210 x 297 mm in points.
        public static PageSize A4 => new(595.28f, 841.89f);
    }
}

namespace QuestPDF.Drawing
{
    public class DocumentMetadata
    {
        public string? Title { get; set; }
        public string? Author { get; set; }
        public string? Creator { get; set; }
    }
}

namespace QuestPDF.Elements
{
    using QuestPDF.Infrastructure;

    /// <summary>
    /// Content composed page by page. State is what carries from one page to the next.
    /// </summary>
    public interface IDynamicComponent<TState> where TState : struct
    {
        TState State { get; set; }
        DynamicComponentComposeResult Compose(DynamicContext context);
    }

    public class DynamicComponentComposeResult
    {
        public IElement? Content { get; set; }
        public bool HasMoreContent { get; set; }
    }

    public sealed class DynamicContext
    {
        internal DynamicContext(Size availableSize, int pageNumber)
        {
            AvailableSize = availableSize;
            PageNumber = pageNumber;
        }

        /// <summary>The room left for the component on this page.</summary>
        public Size AvailableSize { get; }

        public int PageNumber { get; }

        /// <summary>
        /// Builds content for this page; its Size is what it needs at the available width,
        /// with no limit on its height.
        /// </summary>
        public DynamicElement CreateElement(Action<IContainer> content)
        {
            var root = new Slot();
            content(root);
            var plan = Layout.Measure(root, new Size(AvailableSize.Width, Layout.Unbounded), false);
            return new DynamicElement(root, new Size(plan.Width, plan.Height));
        }
    }

    public sealed class DynamicElement : IElement
    {
        internal DynamicElement(Element element, Size size)
        {
            Element = element;
            Size = size;
        }

        internal Element Element { get; }

        public Size Size { get; }
    }
}
