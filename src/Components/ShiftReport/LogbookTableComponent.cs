/*
 * Renders the shift report's logbook section as a PDF table: Compose writes a title, then either
 * an empty-state line or one row per entry. Each entry's UTC timestamp is shifted into the Eastern
 * time zone held in a shared static field. Its content goes through RenderMarkdownContent, which
 * flattens newlines and then calls ParseMarkdown to split the text into styled segments. Each
 * segment then becomes one span in the cell.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using System.Text.RegularExpressions;

namespace MES.Framework.API.Components.ShiftReport;

/// <summary>
/// Component for rendering the logbook entries section of the shift report.
/// Shows logbook entries with content wrapping.
/// </summary>
public class LogbookTableComponent : IComponent
{
    private readonly List<LogbookRow> _entries;
    /// <summary>
    /// Resolved once when the type is first used; if the host cannot find this zone ID, the
    /// exception surfaces on that first use rather than per call.
    /// </summary>
    private static readonly TimeZoneInfo EstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

    public LogbookTableComponent(List<LogbookRow> entries)
    {
        // A null list becomes empty, so Compose takes the "no entries" branch instead of throwing
        // on Any().
        _entries = entries ?? new List<LogbookRow>();
    }

    public void Compose(IContainer container)
    {
        // EnsureSpace(90) starts a new page when less than 90 points remain, so the title is not
        // left alone at a page bottom.
        container
            .EnsureSpace(90)
            .Column(column =>
            {
                // Section title
                column.Item().Text("Logbook").Bold().FontSize(14);
                column.Item().Height(8);

                if (!_entries.Any())
                {
                    column.Item().Text("No logbook entries for this shift").Italic().FontSize(10);
                    // Returns from the column lambda only, so no table is built for an empty list.
                    return;
                }

                // Table with columns: Created, Title, Created By, Content, Attachments
                column.Item().Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // Constant columns are fixed widths in points; the three relative columns
                        // split the remaining width 2:1:5.
                        columns.ConstantColumn(80);  // Created date
                        columns.RelativeColumn(2);   // Title
                        columns.RelativeColumn(1);   // Created By
                        columns.RelativeColumn(5);   // Content (wider for wrapping)
                        columns.ConstantColumn(30);  // Attachments
                    });

                    // Header row
                    table.Header(header =>
                    {
                        // Table header cells repeat at the top of each page the table spans.
                        header.Cell().Background("#bbdefb").Padding(4).Text("Created").Bold().FontSize(9);
                        header.Cell().Background("#bbdefb").Padding(4).Text("Title").Bold().FontSize(9);
                        header.Cell().Background("#bbdefb").Padding(4).Text("Created By").Bold().FontSize(9);
                        header.Cell().Background("#bbdefb").Padding(4).Text("Content").Bold().FontSize(9);
                        header.Cell().Background("#bbdefb").Padding(4).AlignCenter().Text("Att.").Bold().FontSize(9);
                    });

                    // Data rows
                    foreach (var entry in _entries)
                    {
                        // Uses ConvertTimeFromUtc, which treats an Unspecified Kind as UTC and
                        // throws for a value whose Kind is Local.
                        var estTime = ConvertToLocalTime(entry.CreateTimestamp);
                        // Two-digit month, day and year, then 24-hour time; in custom formats "/"
                        // is the current culture's date separator.
                        var createdDate = estTime.ToString("MM/dd/yy HH:mm");

                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4).Text(createdDate).FontSize(8);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4).Text(entry.Title ?? "").FontSize(8);
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4).Text(entry.Author ?? "").FontSize(8);
                        
                        // Parse and render content with markdown formatting
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4).Text(text =>
                        {
                            RenderMarkdownContent(text, entry.Content);
                        });
                        
                        // Zero or negative counts leave the cell blank rather than showing "0".
                        table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(4).AlignCenter()
                            .Text(entry.AttachmentCount > 0 ? entry.AttachmentCount.ToString() : "").FontSize(8);
                    }
                });
            });
    }

    private static DateTime ConvertToLocalTime(DateTime utcTime)
    {
        return TimeZoneInfo.ConvertTimeFromUtc(utcTime, EstTimeZone);
    }

    /// <summary>
    /// Renders markdown content with formatting
    /// </summary>
    private static void RenderMarkdownContent(QuestPDF.Fluent.TextDescriptor text, string? content)
    {
        // Null or empty content leaves the cell's text descriptor with no spans.
        if (string.IsNullOrEmpty(content)) return;

        // Replace paragraph breaks with a pilcrow marker (¶) before processing
        // This ensures paragraph breaks are preserved in the span output
        // Convert newlines to spaces only to prevent QuestPDF from creating excessive whitespace
        var processedContent = content
            .Replace("\r\n", "\n")
            .Replace("\n\n", " ¶ ")
            .Replace("\n", " ");
        
        // Segments come back in source order, so spans are appended left to right.
        var segments = ParseMarkdown(processedContent);
        
        foreach (var segment in segments)
        {
            switch (segment.Type)
            {
                case MarkdownSegmentType.Bold:
                    text.Span(segment.Text).Bold().FontSize(8);
                    break;
                case MarkdownSegmentType.Italic:
                    text.Span(segment.Text).Italic().FontSize(8);
                    break;
                case MarkdownSegmentType.BoldItalic:
                    text.Span(segment.Text).Bold().Italic().FontSize(8);
                    break;
                case MarkdownSegmentType.Code:
                    // Code spans use a smaller font and a grey background so they stand out from
                    // the 8-point text.
                    text.Span(segment.Text).FontColor("#616161").BackgroundColor("#f5f5f5").FontSize(7);
                    break;
                case MarkdownSegmentType.LineBreak:
                    // Add a line break to preserve paragraph separation
                    text.Span("\n").FontSize(8);
                    break;
                default:
                    text.Span(segment.Text).FontSize(8);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Parses markdown text into segments with formatting information
    /// </summary>
    private static List<MarkdownSegment> ParseMarkdown(string content)
    {
        var segments = new List<MarkdownSegment>();
        // Alternatives are tried left to right, so "***x***" is bold-italic rather than bold
        // wrapped in stray asterisks; lazy .+? takes the shortest body, and an unpaired "*" stays
        // in plain text.
        var pattern = @"(\*\*\*(.+?)\*\*\*|\*\*(.+?)\*\*|\*(.+?)\*|`(.+?)`|¶)";
        // Group 1 wraps the whole alternation; groups 2 to 5 hold the inner text of each style,
        // and the ¶ alternative fills no inner group.
        var matches = Regex.Matches(content, pattern);
        
        int lastPos = 0;
        foreach (Match match in matches)
        {
            // Add plain text before this match
            if (match.Index > lastPos)
            {
                var plainText = content.Substring(lastPos, match.Index - lastPos);
                if (!string.IsNullOrEmpty(plainText))
                {
                    segments.Add(new MarkdownSegment { Text = plainText, Type = MarkdownSegmentType.Plain });
                }
            }
            
            // Check for paragraph break marker
            if (match.Value == "¶")
            {
                segments.Add(new MarkdownSegment { Text = "", Type = MarkdownSegmentType.LineBreak });
            }
            // Add formatted text
            else if (match.Groups[2].Success) // ***bold italic***
            {
                segments.Add(new MarkdownSegment { Text = match.Groups[2].Value, Type = MarkdownSegmentType.BoldItalic });
            }
            else if (match.Groups[3].Success) // **bold**
            {
                segments.Add(new MarkdownSegment { Text = match.Groups[3].Value, Type = MarkdownSegmentType.Bold });
            }
            else if (match.Groups[4].Success) // *italic*
            {
                segments.Add(new MarkdownSegment { Text = match.Groups[4].Value, Type = MarkdownSegmentType.Italic });
            }
            else if (match.Groups[5].Success) // `code`
            {
                segments.Add(new MarkdownSegment { Text = match.Groups[5].Value, Type = MarkdownSegmentType.Code });
            }
            
            // Advances past the delimiters, so they never appear in any segment.
            lastPos = match.Index + match.Length;
        }
        
        // Add remaining plain text
        if (lastPos < content.Length)
        {
            var remainingText = content.Substring(lastPos);
            if (!string.IsNullOrEmpty(remainingText))
            {
                segments.Add(new MarkdownSegment { Text = remainingText, Type = MarkdownSegmentType.Plain });
            }
        }
        
        // If no segments were created, add the entire content as plain text
        if (segments.Count == 0 && !string.IsNullOrEmpty(content))
        {
            segments.Add(new MarkdownSegment { Text = content, Type = MarkdownSegmentType.Plain });
        }
        
        return segments;
    }
    
    /// <summary>
    /// LineBreak segments carry empty Text; the renderer emits its own newline for them.
    /// </summary>
    private class MarkdownSegment
    {
        public string Text { get; set; } = "";
        public MarkdownSegmentType Type { get; set; }
    }
    
    private enum MarkdownSegmentType
    {
        Plain,
        Bold,
        Italic,
        BoldItalic,
        Code,
        LineBreak
    }
}
