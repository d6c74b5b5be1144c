// Stands in for the QuestPDF library: the fluent API src/ composes its reports with. Each call
// puts an element into the container it is called on and, where the chain goes on, returns the
// container inside that element.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent
{
    public interface ITableCellContainer : IContainer { }

    public static class ContainerExtensions
    {
        private static T Put<T>(this IContainer container, T element) where T : Element
        {
            ((Slot)container).Child = element;
            return element;
        }

        private static IContainer Pad(IContainer container, float left, float top, float right, float bottom) =>
            container.Put(new Elements.Padding(left, top, right, bottom));

        public static IContainer Padding(this IContainer container, float value) => Pad(container, value, value, value, value);
        public static IContainer PaddingHorizontal(this IContainer container, float value) => Pad(container, value, 0, value, 0);
        public static IContainer PaddingVertical(this IContainer container, float value) => Pad(container, 0, value, 0, value);
        public static IContainer PaddingTop(this IContainer container, float value) => Pad(container, 0, value, 0, 0);
        public static IContainer PaddingBottom(this IContainer container, float value) => Pad(container, 0, 0, 0, value);
        public static IContainer PaddingLeft(this IContainer container, float value) => Pad(container, value, 0, 0, 0);

        /// <summary>Border calls in a row on one container make one border.</summary>
        private static Elements.Border Border(IContainer container) =>
            container is Elements.Border { Child: null } border ? border : container.Put(new Elements.Border());

        public static IContainer Border(this IContainer container, float value)
        {
            var border = Border(container);
            border.Left = border.Top = border.Right = border.Bottom = value;
            return border;
        }

        public static IContainer BorderTop(this IContainer container, float value) { var border = Border(container); border.Top = value; return border; }
        public static IContainer BorderBottom(this IContainer container, float value) { var border = Border(container); border.Bottom = value; return border; }
        public static IContainer BorderLeft(this IContainer container, float value) { var border = Border(container); border.Left = value; return border; }
        public static IContainer BorderRight(this IContainer container, float value) { var border = Border(container); border.Right = value; return border; }

        /// <summary>The colour of every side of the border it follows.</summary>
        public static IContainer BorderColor(this IContainer container, string color)
        {
            var border = Border(container);
            border.Color = color;
            return border;
        }

        public static IContainer Background(this IContainer container, string color) => container.Put(new Background(color));

        private static IContainer Align(IContainer container, Horizontal horizontal, Vertical vertical) =>
            container.Put(new Alignment(horizontal, vertical));

        public static IContainer AlignLeft(this IContainer container) => Align(container, Horizontal.Left, Vertical.None);
        public static IContainer AlignCenter(this IContainer container) => Align(container, Horizontal.Center, Vertical.None);
        public static IContainer AlignRight(this IContainer container) => Align(container, Horizontal.Right, Vertical.None);
        public static IContainer AlignTop(this IContainer container) => Align(container, Horizontal.None, Vertical.Top);
        public static IContainer AlignMiddle(this IContainer container) => Align(container, Horizontal.None, Vertical.Middle);
        public static IContainer AlignBottom(this IContainer container) => Align(container, Horizontal.None, Vertical.Bottom);

        public static IContainer Width(this IContainer container, float value) =>
            container.Put(new Constrained { MinWidth = value, MaxWidth = value });

        public static IContainer Height(this IContainer container, float value) =>
            container.Put(new Constrained { MinHeight = value, MaxHeight = value });

        public static IContainer MinHeight(this IContainer container, float value) =>
            container.Put(new Constrained { MinHeight = value });

        public static IContainer ShowEntire(this IContainer container) => container.Put(new ShowEntire());

        public static IContainer EnsureSpace(this IContainer container, float minHeight) => container.Put(new EnsureSpace(minHeight));

        public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

        public static void Component(this IContainer container, IComponent component) => component.Compose(container);

        public static void Dynamic<TState>(this IContainer container, IDynamicComponent<TState> component) where TState : struct =>
            container.Put(new Dynamic<TState>(component));

        public static LineDescriptor LineHorizontal(this IContainer container, float thickness) =>
            new(container.Put(new Line(thickness)));

        public static void Canvas(this IContainer container, Action<SKCanvas, Size> handler) =>
            container.Put(new Elements.Canvas(handler));

        public static void Image(this IContainer container, byte[] imageData, ImageScaling scaling = ImageScaling.FitWidth) =>
            container.Put(new Elements.Image(imageData, scaling));

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler) =>
            handler(new ColumnDescriptor(container.Put(new Elements.Column())));

        public static void Row(this IContainer container, Action<RowDescriptor> handler) =>
            handler(new RowDescriptor(container.Put(new Elements.Row())));

        public static void Table(this IContainer container, Action<TableDescriptor> handler) =>
            handler(new TableDescriptor(container.Put(new Elements.Table())));

        public static void Layers(this IContainer container, Action<LayersDescriptor> handler) =>
            handler(new LayersDescriptor(container.Put(new Elements.Layers())));

        public static void Inlined(this IContainer container, Action<InlinedDescriptor> handler) =>
            handler(new InlinedDescriptor(container.Put(new Elements.Inlined())));

        public static TextSpanDescriptor Text(this IContainer container, string? text) =>
            new TextDescriptor(container.Put(new Text())).Span(text);

        public static void Text(this IContainer container, Action<TextDescriptor> content) =>
            content(new TextDescriptor(container.Put(new Text())));

        // Table cell placement (1-based, as the callers count).
        private static ITableCellContainer Cell(ITableCellContainer cell, Action<TableCell> set)
        {
            set((TableCell)cell);
            return cell;
        }

        public static ITableCellContainer Row(this ITableCellContainer cell, uint value) => Cell(cell, c => c.Row = value);
        public static ITableCellContainer Column(this ITableCellContainer cell, uint value) => Cell(cell, c => c.Column = value);
        public static ITableCellContainer RowSpan(this ITableCellContainer cell, uint value) => Cell(cell, c => c.RowSpan = Math.Max(1, value));
        public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint value) => Cell(cell, c => c.ColumnSpan = Math.Max(1, value));
    }

    public sealed class LineDescriptor
    {
        private readonly Line _line;
        internal LineDescriptor(Line line) => _line = line;

        public LineDescriptor LineColor(string color)
        {
            _line.Color = color;
            return this;
        }
    }

    public sealed class ColumnDescriptor
    {
        private readonly Elements.Column _column;
        internal ColumnDescriptor(Elements.Column column) => _column = column;

        public IContainer Item()
        {
            var item = new Slot();
            _column.Items.Add(item);
            return item;
        }
    }

    public sealed class RowDescriptor
    {
        private readonly Elements.Row _row;
        internal RowDescriptor(Elements.Row row) => _row = row;

        private IContainer Add(RowItemKind kind, float size)
        {
            var item = new RowItem(kind, size);
            _row.Items.Add(item);
            return item;
        }

        public IContainer RelativeItem(float size = 1) => Add(RowItemKind.Relative, size);
        public IContainer ConstantItem(float size) => Add(RowItemKind.Constant, size);
        public IContainer AutoItem() => Add(RowItemKind.Auto, 0);
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        private readonly Elements.Table _table;
        internal TableColumnsDefinitionDescriptor(Elements.Table table) => _table = table;

        public void RelativeColumn(float size = 1) => _table.Columns.Add((false, size));
        public void ConstantColumn(float size) => _table.Columns.Add((true, size));
    }

    public class TableCellDescriptor
    {
        private readonly List<TableCell> _cells;
        internal TableCellDescriptor(List<TableCell> cells) => _cells = cells;

        public ITableCellContainer Cell()
        {
            var cell = new TableCell();
            _cells.Add(cell);
            return cell;
        }
    }

    public sealed class TableDescriptor : TableCellDescriptor
    {
        private readonly Elements.Table _table;
        internal TableDescriptor(Elements.Table table) : base(table.Cells) => _table = table;

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(_table));

        /// <summary>Cells drawn again at the top of every page the table runs onto.</summary>
        public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(_table.HeaderCells));
    }

    public sealed class LayersDescriptor
    {
        private readonly Elements.Layers _layers;
        internal LayersDescriptor(Elements.Layers layers) => _layers = layers;

        public IContainer Layer()
        {
            var layer = new Slot();
            _layers.Items.Add(layer);
            return layer;
        }

        /// <summary>
        /// Calling this twice keeps both slots as layers but makes only the last one primary;
        /// QuestPDF instead throws when more than one primary layer is declared.
        /// </summary>
        public IContainer PrimaryLayer()
        {
            var layer = new Slot();
            _layers.Items.Add(layer);
            _layers.Primary = layer;
            return layer;
        }
    }

    public sealed class InlinedDescriptor
    {
        private readonly Elements.Inlined _inlined;
        internal InlinedDescriptor(Elements.Inlined inlined) => _inlined = inlined;

        public IContainer Item()
        {
            var item = new Slot();
            _inlined.Items.Add(item);
            return item;
        }

        public void Spacing(float value) => _inlined.HorizontalSpacing = _inlined.VerticalSpacing = value;
        public void HorizontalSpacing(float value) => _inlined.HorizontalSpacing = value;
        public void VerticalSpacing(float value) => _inlined.VerticalSpacing = value;
        public void AlignLeft() => _inlined.Center = false;
        public void AlignCenter() => _inlined.Center = true;
        public void BaselineMiddle() => _inlined.BaselineMiddle = true;
    }

    public sealed class TextDescriptor
    {
        private readonly Elements.Text _text;
        internal TextDescriptor(Elements.Text text) => _text = text;

        private TextSpanDescriptor Add(Func<string> content)
        {
            var span = new TextSpan(content);
            _text.Spans.Add(span);
            return new TextSpanDescriptor(span);
        }

        public TextSpanDescriptor Span(string? text)
        {
            var value = text ?? "";
            return Add(() => value);
        }

        public TextSpanDescriptor CurrentPageNumber()
        {
            _text.PageDependent = true;
            return Add(() => Layout.PageNumber.ToString());
        }

        /// <summary>The document's page count (known because the document is laid out once before it is drawn).</summary>
        public TextSpanDescriptor TotalPages()
        {
            _text.PageDependent = true;
            return Add(() => Layout.TotalPages.ToString());
        }
    }

    public sealed class TextSpanDescriptor
    {
        private readonly TextSpan _span;
        internal TextSpanDescriptor(TextSpan span) => _span = span;

        private TextSpanDescriptor Style(Action<Elements.TextStyle> set)
        {
            set(_span.Style);
            return this;
        }

        public TextSpanDescriptor FontSize(float value) => Style(style => style.Size = value);
        public TextSpanDescriptor FontColor(string color) => Style(style => style.Color = color);
        public TextSpanDescriptor BackgroundColor(string color) => Style(style => style.Background = color);
        public TextSpanDescriptor Bold() => Style(style => style.Weight = SKFontStyleWeight.Bold);
        public TextSpanDescriptor SemiBold() => Style(style => style.Weight = SKFontStyleWeight.SemiBold);
        public TextSpanDescriptor Italic() => Style(style => style.Italic = true);
    }
}
