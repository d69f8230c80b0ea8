/*
 * Builds the tree node for one JSON array element, labelled with the element's index and holding
 * the nodes that Parse returns for the element.
 */
using System.Collections.ObjectModel;
using JsonLogViewer.Models;
using Newtonsoft.Json.Linq;

namespace JsonLogViewer;

public partial class JTokenParser
{
    /// <summary>
    /// The index is the only label because array elements have no property name.
    /// </summary>
    private SelectedEntryTreeItem CreateArrayItem(JToken token, int index)
    {
        return new SelectedEntryTreeItem
        {
            Value = index.ToString(),
            Items = new ObservableCollection<SelectedEntryTreeItem>(Parse(token))
        };
    }
}
