// Stands in for the QuestPDF library: the document, its pages, and writing the PDF through
// SkiaSharp. The document is laid out once to count its pages (so TotalPages is known), then
// composed again and drawn into the PDF.
using QuestPDF.Drawing;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent
{
    public sealed class Document : IDocument
    {
        // A document that keeps making pages without finishing is cut off here.
        private const int MaxPages = 2000;

        private readonly Action<DocumentContainer> _compose;
        private DocumentMetadata _metadata = new();

        private Document(Action<DocumentContainer> compose) => _compose = compose;

        public static Document Create(Action<DocumentContainer> handler) => new(handler);

        public Document WithMetadata(DocumentMetadata metadata)
        {
            _metadata = metadata;
            return this;
        }

        internal void GeneratePdf(Stream stream)
        {
            var pages = Render(null, 0);

            var metadata = SKDocumentPdfMetadata.Default;
            metadata.Title = _metadata.Title;
            metadata.Author = _metadata.Author;
            metadata.Creator = _metadata.Creator;
            using (var pdf = SKDocument.CreatePdf(stream, metadata))
            {
                Render(pdf, pages);
                pdf.Close();
            }
        }

        /// <summary>Lays out and draws every page; without a PDF, only counts them.</summary>
        private int Render(SKDocument? pdf, int totalPages)
        {
            var container = new DocumentContainer();
            _compose(container);

            var (canvas, number, total, forced) = (Layout.Canvas, Layout.PageNumber, Layout.TotalPages, Layout.Forced);
            Layout.PageNumber = 0;
            Layout.TotalPages = totalPages;
            try
            {
                foreach (var page in container.Pages)
                    RenderPages(pdf, page);
                return Layout.PageNumber;
            }
            finally
            {
                (Layout.Canvas, Layout.PageNumber, Layout.TotalPages, Layout.Forced) = (canvas, number, total, forced);
            }
        }

        private static void RenderPages(SKDocument? pdf, PageDescriptor page)
        {
            var width = page.PageSize.Width - 2 * page.MarginSize;
            var height = page.PageSize.Height - 2 * page.MarginSize;
            var space = new Size(width, height);

            while (Layout.PageNumber < MaxPages)
            {
                Layout.PageNumber++;
                var header = Layout.Measure(page.HeaderSlot, space, true);
                var footer = Layout.Measure(page.FooterSlot, space, true);
                var content = new Size(width, Math.Max(0, height - header.Height - footer.Height));

                // Nothing fits on this empty page: the first thing goes as far as it can.
                var plan = Layout.Measure(page.ContentSlot, content, false);
                if (!plan.Fits)
                    plan = Layout.Measure(page.ContentSlot, content, true);

                using var counting = pdf is null ? new SKNoDrawCanvas((int)page.PageSize.Width, (int)page.PageSize.Height) : null;
                var canvas = pdf?.BeginPage(page.PageSize.Width, page.PageSize.Height) ?? counting!;
                Layout.Canvas = canvas;
                Layout.Forced = true;
                canvas.Translate(page.MarginSize, page.MarginSize);
                Layout.DrawAt(page.HeaderSlot, 0, 0, new Size(width, header.Height));
                if (plan.Fits)
                    Layout.DrawAt(page.ContentSlot, 0, header.Height, content);
                Layout.DrawAt(page.FooterSlot, 0, height - footer.Height, new Size(width, footer.Height));
                pdf?.EndPage();

                if (plan.Fit != Fit.Partial)
                    return;
            }
        }
    }

    public static class GenerateExtensions
    {
        public static void GeneratePdf(this IDocument document, Stream stream) => ((Document)document).GeneratePdf(stream);
    }

    public sealed class DocumentContainer
    {
        internal readonly List<PageDescriptor> Pages = [];

        internal DocumentContainer() { }

        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            Pages.Add(page);
        }
    }

    public sealed class PageDescriptor
    {
        internal PageSize PageSize = PageSizes.A4;
        internal float MarginSize;
        internal readonly Slot HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

        internal PageDescriptor() { }

        public void Size(PageSize pageSize) => PageSize = pageSize;

        public void Margin(float value, Unit unit) => MarginSize = unit switch
        {
            Unit.Centimetre => value * 72 / 2.54f,
            _ => value
        };

        /// <summary>Drawn at the top of every page.</summary>
        public IContainer Header() => HeaderSlot;

        /// <summary>Flows over as many pages as it needs.</summary>
        public IContainer Content() => ContentSlot;

        /// <summary>Drawn at the bottom of every page.</summary>
        public IContainer Footer() => FooterSlot;
    }
}
