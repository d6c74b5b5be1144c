using UglyToad.PdfPig;

namespace MES.Framework.API.Tests;

/// <summary>Reads a PDF's words back, page by page, for the report tests.</summary>
internal static class PdfText
{
    public static List<string> Pages(byte[] pdf)
    {
        using var document = PdfDocument.Open(pdf);
        return document.GetPages().Select(page => string.Join(" ", page.GetWords().Select(word => word.Text))).ToList();
    }

    public static string All(byte[] pdf) => string.Join(" ", Pages(pdf));
}
