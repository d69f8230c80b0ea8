using System.Collections.Concurrent;
using JsonLogViewer.Models;
using Serilog;
using Xunit;

namespace JsonLogViewer.Tests;

public class LogStreamerTests : IDisposable
{
    private readonly string _path = Path.GetTempFileName();

    public void Dispose() => File.Delete(_path);

    private void Append(string line)
    {
        using var stream = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        using var writer = new StreamWriter(stream);
        writer.WriteLine(line);
    }

    [Fact]
    public async Task InitReadsNewestFirstThenStartFollowsAndPauseStops()
    {
        Append("""{"message":"first","level":"info"}""");
        Append("this line is not json");
        Append("""{"message":"third","level":"error"}""");

        var logger = new LoggerConfiguration().CreateLogger();
        var streamer = new LogStreamer(new JsonLogLineParser(new JTokenParser(), logger), logger);
        List<LogStreamListItem>? initial = null;
        var arrived = new BlockingCollection<LogStreamListItem>();
        streamer.InitialReadReady += (_, entries) => initial = entries;
        streamer.NewLogEntry += (_, entry) => arrived.Add(entry);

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
        await Task.Delay(300);
        Append("""{"message":"fifth","level":"info"}""");
        Assert.False(arrived.TryTake(out _, TimeSpan.FromMilliseconds(600)));

        await Task.Run(streamer.Dispose).WaitAsync(TimeSpan.FromSeconds(5));
    }
}
