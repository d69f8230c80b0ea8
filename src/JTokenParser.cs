/*
 * Turns a parsed JSON token into a list of tree nodes by recursion. An object yields one node per
 * property, and a property becomes a node named after it with its value's nodes as children. An
 * array yields one node per element labelled with its index, and any other token becomes a leaf
 * holding its text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JsonLogViewer.Models;
using Newtonsoft.Json.Linq;

namespace JsonLogViewer;

public partial class JTokenParser
{
    public List<SelectedEntryTreeItem> Parse(JToken value)
    {
        switch (value.Type)
        {
            case JTokenType.Object:
            {
                return ((JObject)value).Children<JProperty>().SelectMany(Parse).ToList();
            }
            case JTokenType.Array:
                // For ["x","y"] this gives node "0" holding leaf "x" and node "1" holding leaf
                // "y"; an empty array or object gives an empty list.
                return ((JArray)value).Select((token, index) => new SelectedEntryTreeItem()
                {
                    Value = index.ToString(),
                    Items = new ObservableCollection<SelectedEntryTreeItem>(Parse(token))
                }).ToList();
            case JTokenType.Property:
                var property = (JProperty)value;
                return new List<SelectedEntryTreeItem>()
                {
                    new SelectedEntryTreeItem()
                    {
                        Value = property.Name,
                        Items = new ObservableCollection<SelectedEntryTreeItem>(Parse(property.Value)),
                    }
                };
            default:
                return new List<SelectedEntryTreeItem>()
                {
                    new SelectedEntryTreeItem()
                    {
                        Value = value.Value<object>()?.ToString()
                    }
                };
        }
    }
}
