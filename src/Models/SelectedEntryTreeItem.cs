/*
 * One node of the selected entry's property tree: a property name, array index or leaf value, with
 * its child nodes.
 */
using System.Collections.ObjectModel;

namespace JsonLogViewer.Models;

public class SelectedEntryTreeItem
{
    public string? Value { get; set; }
    public bool IsExpanded { get; set; }
    public ObservableCollection<SelectedEntryTreeItem> Items { get; set; } = [];
}
