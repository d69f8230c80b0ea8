/*
 * Holds the text staged for copying, shared by every window, and puts it on the system clipboard.
 */
using System.Windows;

namespace JsonLogViewer.Infrastructure;

public class ClipboardManager
{
    private string? _stagedText;

    /// <summary>
    /// Null clears what is staged.
    /// </summary>
    public void Stage(string? text) => _stagedText = text;

    /// <summary>
    /// Copies nothing when nothing is staged.
    /// </summary>
    public void Copy()
    {
        if (_stagedText != null)
        {
            Clipboard.SetText(_stagedText);
        }
    }
}
