/*
 * Holds one logbook entry with its id, creation time, optional title, author and content, and a
 * count of attachments rather than the attachments themselves.
 */
using System;

namespace MES.Framework.API.Models.ShiftReport;

public class LogbookRow
{
    public int EntryId { get; set; }
    public DateTime CreateTimestamp { get; set; }
    public string? Title { get; set; }
    public string? Author { get; set; }
    public string? Content { get; set; }
    public int AttachmentCount { get; set; }
}
