/*
 * One parsed log line as the list shows it, with its property tree and indented JSON for the
 * details view. The level decides the row's colours and whether the entry counts as an error.
 */
namespace JsonLogViewer.Models;

public class LogStreamListItem
{
    public long Line { get; set; }
    public string Timestamp { get; set; } = string.Empty;
    public string Level { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public SelectedEntryTreeItem SelectionEntryTree { get; set; } = new();
    public string RawJson { get; set; } = string.Empty;

    public bool IsError => LogStreamConstants.ToLogLevel(Level) is
        LogStreamConstants.LogLevel.Error or LogStreamConstants.LogLevel.Critical;

    public string BackgroundColor => LogStreamConstants.ToLogLevel(Level).ToBackgroundColor();

    public string ForegroundColor => LogStreamConstants.ToLogLevel(Level).ToForegroundColor();

    /// <summary>
    /// True when the term occurs anywhere in the entry's JSON, ignoring case.
    /// </summary>
    public bool IsMatch(string searchTerm) => RawJson.Contains(searchTerm, StringComparison.OrdinalIgnoreCase);
}
