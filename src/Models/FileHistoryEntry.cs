/*
 * A file opened before, for the recent-files menu; LastOpened orders the menu.
 */
namespace JsonLogViewer.Models;

public class FileHistoryEntry
{
    public int Id { get; set; }
    public string Path { get; set; } = string.Empty;
    public DateTime LastOpened { get; set; }
}
