/*
 * Runs LogStreamer against a temporary file that the test appends to while the streamer reads it.
 * Init reads the lines already there and raises InitialReadReady, Start follows appended lines
 * through NewLogEntry, Pause stops delivery and Dispose ends the streamer. Entries go into a
 * BlockingCollection so the test can wait, with a timeout, for events raised on another thread.
 * Line numbers are zero-based and count every line of the file.
 */
using System.Collections.Concurrent;
using JsonLogViewer.Models;
using Serilog;
using Xunit;

namespace JsonLogViewer.Tests;

public class LogStreamerTests : IDisposable
{
    private readonly string _path = Path.GetTempFileName();

    public void Dispose() => File.Delete(_path);

    private void Append(string line) => Write(line + "\n");

    private void Write(string text)
    {
        // FileShare.ReadWrite lets the test append while the streamer has the file open, and
        // disposing the writer flushes the text at once.
        using var stream = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        using var writer = new StreamWriter(stream);
        writer.Write(text);
    }

    private static LogStreamer CreateStreamer(BlockingCollection<LogStreamListItem> arrived)
    {
        // A logger with no sinks, so the streamer's own logging goes nowhere.
        var logger = new LoggerConfiguration().CreateLogger();
        var streamer = new LogStreamer(new JsonLogLineParser(new JTokenParser(), logger), logger);
        streamer.NewLogEntry += (_, entry) => arrived.Add(entry);
        return streamer;
    }

    [Fact]
    public async Task InitReadsNewestFirstThenStartFollowsAndPauseStops()
    {
        Append("""{"message":"first","level":"info"}""");
        Append("this line is not json");
        Append("""{"message":"third","level":"error"}""");

        var arrived = new BlockingCollection<LogStreamListItem>();
        var streamer = CreateStreamer(arrived);
        List<LogStreamListItem>? initial = null;
        streamer.InitialReadReady += (_, entries) => initial = entries;

        await streamer.Init(_path);

        Assert.NotNull(initial);
        Assert.Equal(["third", "first"], initial.Select(entry => entry.Message));
        Assert.Equal([2L, 0L], initial.Select(entry => entry.Line));

        streamer.Start();
        Append("""{"message":"fourth","level":"warn"}""");
        Assert.True(arrived.TryTake(out var fourth, TimeSpan.FromSeconds(5)));
        Assert.Equal("fourth", fourth.Message);
        Assert.Equal(3, fourth.Line);

        streamer.Pause();
        // Gives the streamer time to act on the pause before fifth is written; then 600 ms with
        // nothing arriving shows no entry was delivered.
        await Task.Delay(300);
        Append("""{"message":"fifth","level":"info"}""");
        Assert.False(arrived.TryTake(out _, TimeSpan.FromMilliseconds(600)));

        // Dispose runs on a pool thread under a five-second WaitAsync, so a Dispose that blocks
        // fails the test with a timeout instead of hanging it.
        await Task.Run(streamer.Dispose).WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task BlankLinesAreCountedAndALineFlushedInTwoPartsArrivesWhole()
    {
        Append("""{"message":"first","level":"info"}""");
        Append("");
        Append("""{"message":"third","level":"info"}""");

        var arrived = new BlockingCollection<LogStreamListItem>();
        var streamer = CreateStreamer(arrived);

        await streamer.Init(_path);
        streamer.Start();
        Assert.True(arrived.TryTake(out var third, TimeSpan.FromSeconds(5)));
        Assert.Equal(2, third.Line);

        Append("");
        Write("""{"message":"fif""");
        // The loop polls every 100 ms, so it reads the first part before the rest is written.
        await Task.Delay(500);
        Append("""th","level":"info"}""");
        Assert.True(arrived.TryTake(out var fifth, TimeSpan.FromSeconds(5)));
        Assert.Equal("fifth", fifth.Message);
        Assert.Equal(4, fifth.Line);

        await Task.Run(streamer.Dispose).WaitAsync(TimeSpan.FromSeconds(5));
    }
}
