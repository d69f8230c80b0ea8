using System.Collections.ObjectModel;
using JsonLogViewer.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonLogViewer;

/// <summary>
/// Turns a JToken into tree items for the selected-entry view; every level is built eagerly, so the
/// whole token is walked once per call.
/// </summary>
public class JTokenParser
{
    public List<SelectedEntryTreeItem> Parse(JToken value)
    {
        // Objects flatten into one item per property, arrays into one item per element labelled by
        // index, and any other token becomes a leaf.
        return value.Type switch
        {
            JTokenType.Object => (value as JObject)!.Children<JProperty>()
                .SelectMany(Parse)
                .ToList(),
            JTokenType.Array => (value as JArray)!.Select(
                    (token, index) => new SelectedEntryTreeItem
                    {
                        Value = index.ToString(),
                        Items = new ObservableCollection<SelectedEntryTreeItem>(Parse(token))
                    })
                .ToList(),
            JTokenType.Property => new List<SelectedEntryTreeItem>
            {
                new()
                {
                    Value = (value as JProperty)!.Name,
                    Items = new ObservableCollection<SelectedEntryTreeItem>(Parse((value as JProperty)!.Value))
                }
            },
            _ => new List<SelectedEntryTreeItem>
            {
                new()
                {
                    // Leaves hold the token's value as text; a JSON null gives a null Value rather
                    // than the text "null".
                    Value = value.Value<object>()?.ToString()
                }
            }
        };
    }

    /// <summary>
    /// Builds the same shape as the array branch of Parse, which does not call it.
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
