using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sentry;
using Serilog;
using JsonLogViewer.Models;

namespace JsonLogViewer
{
    public class JsonLogLineParser
    {
        private readonly JTokenParser _tokenParser;
        private readonly ILogger _logger;

        public JsonLogLineParser(JTokenParser tokenParser, ILogger logger)
        {
            _tokenParser = tokenParser;
            _logger = logger;
        }

        /// <summary>
        /// Returns null, never throws, when the line is not valid JSON or any step fails; the error
        /// is logged and the caller gets no entry for that line.
        /// </summary>
        public LogStreamListItem? Parse(long lineCount, string json)
        {
            try
            {
                ITransaction transaction = SentrySdk.StartTransaction("JsonLogLineParser.Parse", "parse");
                dynamic? raw = JsonConvert.DeserializeObject<dynamic>(json);

                var template = raw?["MessageTemplate"] as JToken;
                string messageTemplate;
                if (template != null)
                {
                    var properties = raw?["Properties"] as JToken;
                    if (properties != null)
                    {
                        messageTemplate = FormatSerilogMessageTemplate(template.Value<string>() ?? string.Empty, properties);
                    } else
                    {
                        messageTemplate = template.Value<string>() ?? string.Empty;
                    }
                } else
                {
                    // Lines without a MessageTemplate fall back to a lowercase "message" field,
                    // and to an empty string when that is absent too.
                    messageTemplate = raw?["message"] ?? string.Empty;
                }

                var item = new LogStreamListItem
                {
                    Line = lineCount,
                    Timestamp = raw?["server_time"] ?? raw?["utc_time"] ?? raw?["timestamp"] ?? raw?["Timestamp"] ?? string.Empty,
                    Level = raw?["level"] ?? raw?["Level"] ?? string.Empty,
                    Message = messageTemplate,
                    SelectionEntryTree = new SelectedEntryTreeItem
                    {
                        Value = "<root>",
                        IsExpanded = true,
                        Items = new System.Collections.ObjectModel.ObservableCollection<SelectedEntryTreeItem>(_tokenParser.Parse(raw)),
                    },
                    RawJson = JsonConvert.SerializeObject(raw, Formatting.Indented),
                };

                // The transaction is only finished on success; a failed parse leaves it open.
                transaction.Finish();
                return item;
            } catch (Exception exception)
            {
                _logger.Error(exception, "Unhandled exception while parsing line");
                return default;
            }
        }

        private string FormatSerilogMessageTemplate(string template, JToken properties)
        {
            // Each property replaces its exact "{Name}" token, e.g. "User {Id} left" with Id=7
            // gives "User 7 left"; tokens with format suffixes like "{Id:x}" or unknown names stay
            // as written.
            return properties.Children<JProperty>().Aggregate(template, (current, child) => current.Replace("{" + child.Name + "}", child.Value?.ToString()));
        }
    }
}
