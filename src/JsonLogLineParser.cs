/*
 * Turns one JSON log line into a list entry. The line is deserialized once, and a display message
 * is built from a Serilog message template or taken from a plain message field. The same parsed
 * object feeds the injected token parser for the property tree and is re-serialized with
 * indentation for the raw view. Any exception is logged and the line yields null, so callers must
 * skip null entries.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using JsonLogViewer.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sentry;
using Serilog;

namespace JsonLogViewer
{
    /// <summary>
    /// Parse the string of a json log line into a <see cref="LogStreamListItem"/>
    /// </summary>
    public class JsonLogLineParser
    {
        private readonly JTokenParser _tokenParser;
        private readonly ILogger      _logger;

        public JsonLogLineParser(JTokenParser tokenParser, ILogger logger)
        {
            _tokenParser    = tokenParser;
            _logger         = logger;
        }

        /// <summary>
        /// Parse the line into a <see cref="LogStreamListItem"/>
        /// </summary>
        public LogStreamListItem Parse(long lineCount, string json)
        {
            try
            {
                var transaction = SentrySdk.StartTransaction("JsonLogLineParser.Parse", "parse");

                var parsedJson      = JsonConvert.DeserializeObject<dynamic>(json);
                string message;

                // Check if the log is an serilog formatted message template log
                if (parsedJson?["MessageTemplate"] is JToken messageTemplateToken)
                {
                    // Without a Properties object the template is shown unfilled, braces included.
                    if (parsedJson?["Properties"] is JToken propertyTokens)
                    {
                        message = FormatSerilogMessageTemplate(messageTemplateToken.Value<string>() ?? string.Empty, propertyTokens);
                    }
                    else
                    {
                        message = messageTemplateToken.Value<string>() ?? string.Empty;
                    }
                }
                else
                {
                    // A missing key makes the indexer return null, so the empty-string fallback
                    // applies; the key chains below rely on the same rule.
                    message = parsedJson?["message"] ?? string.Empty;
                }

                // Timestamp tries server_time, utc_time, timestamp and Timestamp in that order and
                // keeps the first one present; Level checks level before Level.
                var listItem        = new LogStreamListItem
                {
                    Line            = lineCount,
                    Timestamp       = parsedJson?["server_time"] ?? parsedJson?["utc_time"] ?? parsedJson?["timestamp"] ?? parsedJson?["Timestamp"] ?? string.Empty,
                    Level           = parsedJson?["level"] ?? parsedJson?["Level"] ?? string.Empty,
                    Message         = message,
                    SelectionEntryTree = new SelectedEntryTreeItem {
                        Value = "<root>",
                        IsExpanded = true,
                        Items = new ObservableCollection<SelectedEntryTreeItem>(_tokenParser.Parse(parsedJson))
                    },
                    RawJson         = JsonConvert.SerializeObject(parsedJson, Formatting.Indented)
                };

                transaction.Finish();
                return listItem;
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Unhandled exception while parsing line");
                return null;
            }
        }

        private string FormatSerilogMessageTemplate(string template, JToken properties)
        {
            // Each property replaces every exact {Name} token. For example, "User {Id} on {Host}"
            // with Id 42 and Host "db1" becomes "User 42 on db1". Placeholders with no matching
            // property stay as written.
            return properties.Children<JProperty>().Aggregate(template, (current, child) =>
                    current.Replace($"{{{child.Name}}}", child.Value?.ToString()));
        }
    }
}
