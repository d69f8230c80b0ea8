/*
 * Checks the parsing rules: JsonLogLineParser on a real Serilog JSON line, on plain lines with
 * lowercase keys and on text that is not JSON; JTokenParser's labelling of arrays and objects; and
 * the level, colour and search rules of LogStreamListItem. The parser is built with a logger that
 * has no sinks.
 */
using JsonLogViewer.Models;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Formatting.Json;
using Xunit;

namespace JsonLogViewer.Tests;

public class ParsingTests
{
    private readonly JsonLogLineParser _parser = new(new JTokenParser(), new LoggerConfiguration().CreateLogger());

    [Fact]
    public void SerilogLineGivesFilledMessageLevelTreeAndIndentedJson()
    {
        var path = Path.GetTempFileName();
        // Disposing the logger at the end of the block flushes and closes the file sink, so
        // ReadAllLines sees the complete single line.
        using (var logger = new LoggerConfiguration().WriteTo.File(new JsonFormatter(), path).CreateLogger())
        {
            logger.Warning("User {Id} on {Host}", 42, "db1");
        }

        // The 7 is passed through unchanged as the entry's Line.
        var item = _parser.Parse(7, File.ReadAllLines(path).Single());
        File.Delete(path);

        Assert.Equal(7, item.Line);
        // The message is the template with the values from Properties put in, and the level is
        // read from Serilog's "Level" key.
        Assert.Equal("User 42 on db1", item.Message);
        Assert.Equal("Warning", item.Level);
        Assert.False(string.IsNullOrEmpty(item.Timestamp));
        // The tree's root is labelled "<root>" and expanded; each property becomes a named node
        // whose value sits below it, so Id's only child is "42".
        Assert.Equal("<root>", item.SelectionEntryTree.Value);
        Assert.True(item.SelectionEntryTree.IsExpanded);
        var properties = item.SelectionEntryTree.Items.Single(node => node.Value == "Properties");
        Assert.Equal("42", properties.Items.Single(node => node.Value == "Id").Items.Single().Value);
        // The file holds one line, yet RawJson has newlines and "key": value spacing, so it is
        // re-indented.
        Assert.Contains("\n", item.RawJson);
        Assert.Contains("\"MessageTemplate\": \"User {Id} on {Host}\"", item.RawJson);
    }

    [Fact]
    public void TemplateWithoutPropertiesIsKeptAsWritten()
    {
        // With no Properties object, the placeholders stay as written.
        var item = _parser.Parse(0, """{"Level":"Information","MessageTemplate":"Started {Name}"}""");

        Assert.Equal("Started {Name}", item.Message);
    }

    [Fact]
    public void PlainLineTakesMessageLevelAndTimestampInOrder()
    {
        // Lowercase "message" and "level" win over "Level"; for the timestamp, server_time beats
        // utc_time, which beats timestamp, which beats Timestamp.
        var item = _parser.Parse(0, """{"message":"hello","level":"info","Level":"Error","server_time":"s","utc_time":"u"}""");
        Assert.Equal("hello", item.Message);
        Assert.Equal("info", item.Level);
        Assert.Equal("s", item.Timestamp);

        Assert.Equal("u", _parser.Parse(0, """{"utc_time":"u","timestamp":"t"}""").Timestamp);
        Assert.Equal("t", _parser.Parse(0, """{"timestamp":"t","Timestamp":"T"}""").Timestamp);
        // Without lowercase keys, "Timestamp" and "Level" are used, and a missing message becomes
        // an empty string.
        var fallback = _parser.Parse(0, """{"Timestamp":"T","Level":"Error"}""");
        Assert.Equal("T", fallback.Timestamp);
        Assert.Equal("Error", fallback.Level);
        Assert.Equal(string.Empty, fallback.Message);
    }

    [Fact]
    public void LineThatIsNotJsonGivesNull()
    {
        Assert.Null(_parser.Parse(0, "not json at all"));
    }

    [Fact]
    public void TokenParserLabelsArrayElementsAndNestsObjects()
    {
        // Array elements are labelled by index; the string "x" becomes index "0" with one leaf,
        // and the object's property "b" nests below index "1".
        var nodes = new JTokenParser().Parse(JToken.Parse("""{"a":["x",{"b":1}]}"""));

        var a = Assert.Single(nodes);
        Assert.Equal("a", a.Value);
        Assert.Equal(["0", "1"], a.Items.Select(node => node.Value));
        Assert.Equal("x", a.Items[0].Items.Single().Value);
        var b = a.Items[1].Items.Single();
        Assert.Equal("b", b.Value);
        Assert.Equal("1", b.Items.Single().Value);
    }

    [Fact]
    public void LevelRulesDecideSeverityErrorsColoursAndSearch()
    {
        // Level names match in any case and in short forms: "WARN" gives Warning, "fatal" gives
        // Critical, and an unrecognised name gives Unknown.
        Assert.Equal(LogStreamConstants.LogLevel.Warning, LogStreamConstants.ToLogLevel("WARN"));
        Assert.Equal(LogStreamConstants.LogLevel.Critical, LogStreamConstants.ToLogLevel("fatal"));
        Assert.Equal(LogStreamConstants.LogLevel.Information, LogStreamConstants.ToLogLevel("Information"));
        Assert.Equal(LogStreamConstants.LogLevel.Unknown, LogStreamConstants.ToLogLevel("chatty"));

        Assert.True(new LogStreamListItem { Level = "Error" }.IsError);
        // IsError counts Critical as well as Error, here reached through "fatal".
        Assert.True(new LogStreamListItem { Level = "fatal" }.IsError);
        Assert.False(new LogStreamListItem { Level = "Warning" }.IsError);

        var error = new LogStreamListItem { Level = "error" };
        Assert.Equal(LogStreamConstants.Background.Error, error.BackgroundColor);
        Assert.Equal(LogStreamConstants.Foreground.Error, error.ForegroundColor);
        var unknown = new LogStreamListItem { Level = "chatty" };
        // An Unknown level falls back to the default background.
        Assert.Equal(LogStreamConstants.Background.Default, unknown.BackgroundColor);

        var item = new LogStreamListItem { RawJson = """{ "message": "Connection Timeout" }""" };
        // IsMatch ignores case, so "timeout" finds "Timeout" in RawJson.
        Assert.True(item.IsMatch("timeout"));
        Assert.False(item.IsMatch("refused"));
    }
}
