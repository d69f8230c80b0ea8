using System.Diagnostics;
using JsonLogViewer.Models;
using Sentry;

namespace JsonLogViewer;

/// <summary>
/// Reads a log file once in Init, then tails it on a background task that Start launches and Pause
/// suspends.
/// </summary>
public class LogStreamer : IDisposable
{
    public delegate void NewLogEntryEventHandler(object sender, LogStreamListItem listItem);

    public delegate void InitialReadReadyEventHandler(object sender, List<LogStreamListItem> entries);

    public delegate void LineCountChangedEventHandler(object sender, long lineCount);

    /// <summary>
    /// Raised during Init for each parsed line so progress can be shown before InitialReadReady.
    /// </summary>
    public delegate void InitialInitialLineCountChangedEventHandler(object sender, long lineCount);

    private readonly JsonLogLineParser _jsonLogLineParser;
    private readonly Serilog.ILogger _log;

    private FileStream _fs = null!;
    private StreamReader _reader = null!;
    private bool _wasStarted;
    private bool _paused;
    private long _lineCount;

    private Task? _readerTask;
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    /// <summary>
    /// Starts true so the first end of file seen by ReadLines raises EndReached, even though Init
    /// has already raised it once.
    /// </summary>
    private bool _shouldFireEndReached = true;

    public LogStreamer(JsonLogLineParser jsonLogLineParser, Serilog.ILogger log)
    {
        _jsonLogLineParser = jsonLogLineParser;
        _log = log.ForContext<LogStreamer>();
    }

    public event NewLogEntryEventHandler? NewLogEntry;
    public event InitialReadReadyEventHandler? InitialReadReady;

    public event InitialInitialLineCountChangedEventHandler? InitialLineCountChanged;

    public event LineCountChangedEventHandler? LineCountChanged;
    public event EventHandler? EndReached;

    public void Start()
    {
        _log.Information("Start");
        // The reader task is started only once; later calls just clear the pause flag.
        if (!_wasStarted)
        {
            _wasStarted = true;
            _readerTask = Task.Run(ReadLines);
        }

        _paused = false;
    }

    public void Pause()
    {
        _log.Information("Pause");
        _paused = true;
    }

    public void Dispose()
    {
        _log.Information("Dispose");
        _paused = true;
        _cancellationTokenSource.Cancel();

        // Waits for the tailing loop to see the cancellation before the reader it uses is closed;
        // the loop checks the token at most every 100 ms.
        if (_readerTask?.IsCompleted == false)
        {
            _readerTask.Wait();
        }

        _reader?.Close();
        _reader?.Dispose();
        _fs?.Close();
        _fs?.Dispose();
    }

    public async Task Init(string filepath)
    {
        var t = SentrySdk.StartTransaction("LogStreamer.Init", "init");
        _log.Information("Init");
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        // FileShare.ReadWrite lets another process keep appending to the file while it is open
        // here.
        _fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        _reader = new StreamReader(_fs);
        var buffer = new Stack<LogStreamListItem>();
        while (true)
        {
            var line = await _reader.ReadLineAsync();
            // Init stops at the first empty line as well as at end of file; the remaining lines
            // are left for ReadLines to pick up.
            if (string.IsNullOrEmpty(line))
            {
                break;
            }

            // The parser gets the zero-based line number before it is incremented, so the first
            // line is 0.
            var lineInfo = _jsonLogLineParser.Parse(_lineCount, line);
            var lineCount = Interlocked.Increment(ref _lineCount);

            // Lines the parser rejects still advance the line counter, so numbers keep matching
            // file positions.
            if (lineInfo is not null)
            {
                buffer.Push(lineInfo);
                InitialLineCountChanged?.Invoke(this, lineCount);
            }
        }

        // The entries were pushed onto a stack, so this list is newest first: a three-line file
        // yields lines 2, 1, 0.
        var allEntries = buffer.ToList();
        stopwatch.Start();
        _log.Information("Init elapsed {elapsed}ms and loaded {numberOfInitialEntries} entries",
            stopwatch.Elapsed.TotalMilliseconds, allEntries.Count);
        InitialReadReady?.Invoke(this, allEntries);

        EndReached?.Invoke(this, EventArgs.Empty);

        t.Finish();
    }

    private async Task ReadLines()
    {
        while (!_cancellationTokenSource.IsCancellationRequested)
        {
            if (_paused)
            {
                await Task.Delay(100);
                continue;
            }

            // An empty line is treated like end of file: it is skipped and the loop waits 100 ms
            // before reading again.
            var line = _reader is null ? string.Empty : await _reader.ReadLineAsync();
            if (string.IsNullOrEmpty(line))
            {
                // EndReached fires once per run of idle polls; the flag is re-armed when a new
                // line arrives.
                if (_shouldFireEndReached)
                {
                    EndReached?.Invoke(this, EventArgs.Empty);
                    _shouldFireEndReached = false;
                }

                await Task.Delay(100);
                continue;
            }

            _shouldFireEndReached = true;

            var lineInfo = _jsonLogLineParser.Parse(_lineCount, line);
            var lineCount = Interlocked.Increment(ref _lineCount);

            if (lineInfo is not null)
            {
                // Handlers run on the reader task's thread, not the UI thread.
                LineCountChanged?.Invoke(this, lineCount);
                NewLogEntry?.Invoke(this, lineInfo);
            }
        }
    }
}
