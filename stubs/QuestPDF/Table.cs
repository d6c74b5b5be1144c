// Stands in for the QuestPDF library: the table. Cells are placed left to right, top to bottom,
// around spans (or where Row/Column put them); the cells of a row share its height; the table
// breaks between rows and draws its header again at the top of every page it runs onto.
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements
{
    internal sealed class TableCell : Slot, ITableCellContainer
    {
        public uint? Row, Column;
        public uint RowSpan = 1, ColumnSpan = 1;

        // Where the cell landed (0-based) and whether it was drawn whole on an earlier page.
        public int Top, Left;
        public bool Done;
    }

    internal sealed class Table : Element
    {
        public readonly List<(bool Constant, float Size)> Columns = [];
        /// <summary>
        /// Only header cells are kept here, while QuestPDF tables also take footer cells, which are
        /// drawn again at the bottom of every page the table runs onto.
        /// </summary>
        public readonly List<TableCell> HeaderCells = [];
        public readonly List<TableCell> Cells = [];
        private bool _placed;
        private int _headerRows, _rows, _currentRow;

        /// <summary>Places cells on the grid once; returns the number of rows used.</summary>
        private int Place(List<TableCell> cells)
        {
            var taken = new HashSet<(int, int)>();
            int rows = 0, row = 0, column = 0;
            var count = Math.Max(1, Columns.Count);

            bool Free(int top, int left, TableCell cell)
            {
                for (var r = top; r < top + cell.RowSpan; r++)
                    for (var c = left; c < left + cell.ColumnSpan; c++)
                        if (taken.Contains((r, c)))
                            return false;
                return true;
            }

            foreach (var cell in cells)
            {
                if (cell.Row is { } r && cell.Column is { } c)
                    (cell.Top, cell.Left) = ((int)r - 1, (int)c - 1);
                else
                {
                    if (cell.Row is { } onlyRow && (int)onlyRow - 1 > row)
                        (row, column) = ((int)onlyRow - 1, 0);
                    if (cell.Column is { } onlyColumn)
                        column = (int)onlyColumn - 1;
                    while (column + cell.ColumnSpan > count && column > 0 || !Free(row, column, cell))
                    {
                        column++;
                        if (column + cell.ColumnSpan > count && column > 0)
                            (row, column) = (row + 1, 0);
                    }
                    (cell.Top, cell.Left) = (row, column);
                    column += (int)cell.ColumnSpan;
                }

                for (var rr = cell.Top; rr < cell.Top + cell.RowSpan; rr++)
                    for (var cc = cell.Left; cc < cell.Left + cell.ColumnSpan; cc++)
                        taken.Add((rr, cc));
                rows = Math.Max(rows, cell.Top + (int)cell.RowSpan);
            }
            return rows;
        }

        private void EnsurePlaced()
        {
            if (_placed)
                return;
            _headerRows = Place(HeaderCells);
            _rows = Place(Cells);
            _placed = true;
        }

        private float[] ColumnWidths(float width)
        {
            var left = width - Columns.Where(column => column.Constant).Sum(column => column.Size);
            var weights = Columns.Where(column => !column.Constant).Sum(column => column.Size);
            return [.. Columns.Select(column => column.Constant ? column.Size : weights > 0 ? Math.Max(0, left) * column.Size / weights : 0)];
        }

        private static float Span(float[] sizes, int start, uint count) =>
            sizes.Skip(start).Take((int)count).Sum();

        /// <summary>
        /// Rows [first, last) tied together by row spans, with the height each row needs when the
        /// group is drawn whole.
        /// </summary>
        private (int Last, float[] Heights) Group(List<TableCell> cells, int first, int rows, float[] widths)
        {
            var last = first + 1;
            for (var grown = true; grown;)
            {
                grown = false;
                foreach (var cell in cells)
                    if (cell.Top >= first && cell.Top < last && cell.Top + cell.RowSpan > last)
                        (last, grown) = (cell.Top + (int)cell.RowSpan, true);
            }
            last = Math.Min(last, Math.Max(rows, first + 1));

            var heights = new float[last - first];
            foreach (var cell in cells.Where(cell => cell.Top >= first && cell.Top < last && !cell.Done).OrderBy(cell => cell.RowSpan))
            {
                var plan = Layout.Measure(cell, new Size(Span(widths, cell.Left, cell.ColumnSpan), Layout.Unbounded), true);
                var top = cell.Top - first;
                var end = Math.Min(heights.Length, top + (int)cell.RowSpan);
                var have = heights[top..end].Sum();
                if (plan.Height > have)
                    heights[end - 1] += plan.Height - have;
            }
            return (last, heights);
        }

        public override Plan Measure(Size space) => Walk(space, null);

        public override void Draw(Size box) => Walk(box, box);

        /// <summary>Lays the page out, and draws it too when a box is given.</summary>
        private Plan Walk(Size space, Size? draw)
        {
            EnsurePlaced();
            var widths = ColumnWidths(space.Width);
            var forced = draw is not null || Layout.Forced;
            float y = 0;

            for (var row = 0; row < _headerRows;)
            {
                var (last, heights) = Group(HeaderCells, row, _headerRows, widths);
                if (draw is not null)
                    DrawGroup(HeaderCells, row, heights, widths, y);
                y += heights.Sum();
                row = last;
            }
            if (y > space.Height + Layout.Epsilon && !forced)
                return Plan.Wrap;

            var current = _currentRow;
            while (current < _rows)
            {
                var (last, heights) = Group(Cells, current, _rows, widths);
                var height = heights.Sum();
                var first = current == _currentRow;
                if (y + height <= space.Height + Layout.Epsilon)
                {
                    if (draw is not null)
                        DrawGroup(Cells, current, heights, widths, y);
                    y += height;
                    current = last;
                    continue;
                }

                if (!first)
                    break;
                if (!forced)
                    return Plan.Wrap;

                // Nothing of the group fits on an empty page: its cells go as far as they can and
                // carry on on the next page.
                var room = Math.Max(0, space.Height - y);
                if (draw is not null)
                {
                    foreach (var cell in Cells.Where(cell => cell.Top >= current && cell.Top < last && !cell.Done))
                    {
                        var cellTop = heights[..(cell.Top - current)].Sum();
                        var box = new Size(Span(widths, cell.Left, cell.ColumnSpan), Math.Max(0, room - cellTop));
                        cell.Done = Layout.Measure(cell, box, true).Fit == Fit.Full;
                        Layout.DrawAt(cell, Span(widths, 0, (uint)cell.Left), y + cellTop, box);
                    }
                    if (Cells.Where(cell => cell.Top >= current && cell.Top < last).All(cell => cell.Done))
                        _currentRow = last;
                }
                return new Plan(Fit.Partial, space.Width, space.Height);
            }

            if (draw is not null)
                _currentRow = current >= _rows ? 0 : current;
            if (draw is not null && _currentRow == 0)
                Cells.ForEach(cell => cell.Done = false);
            return new Plan(current >= _rows ? Fit.Full : Fit.Partial, space.Width, y);
        }

        private static void DrawGroup(List<TableCell> cells, int first, float[] heights, float[] widths, float y)
        {
            foreach (var cell in cells.Where(cell => cell.Top >= first && cell.Top < first + heights.Length))
            {
                var top = cell.Top - first;
                var box = new Size(Span(widths, cell.Left, cell.ColumnSpan), Span(heights, top, cell.RowSpan));
                // A cell finished on an earlier page leaves its place empty.
                if (!cell.Done)
                    Layout.DrawAt(cell, Span(widths, 0, (uint)cell.Left), y + Span(heights, 0, (uint)top), box);
                cell.Done = false;
            }
        }
    }
}
