/*
 * Reads a JSON log file line by line, parses each line into a list item and reports progress and
 * items through events. Init must run first: it opens the file, reads what is already there and
 * hands that batch over newest first. Start then launches a background loop on the same reader
 * that polls for appended lines. Pause and Start only toggle a flag the loop checks, and Dispose
 * stops the loop and closes the file.
 */
using Sentry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JsonLogViewer.Models;
using Serilog;

namespace JsonLogViewer;

public class LogStreamer : IDisposable
{
    public delegate void NewLogEntryEventHandler(object sender, LogStreamListItem listItem);
    public event NewLogEntryEventHandler NewLogEntry;
    public delegate void InitialReadReadyEventHandler(object sender, List<LogStreamListItem> entries);
    public event InitialReadReadyEventHandler InitialReadReady;
    public delegate void InitialLineCountChangedEventHandler(object sender, long lineCount);
    public event InitialLineCountChangedEventHandler InitialLineCountChanged;
    public delegate void LineCountChangedEventHandler(object sender, long lineCount);
    public event LineCountChangedEventHandler LineCountChanged;
    public event EventHandler EndReached;

    private readonly JsonLogLineParser _jsonLogLineParser;
    private readonly ILogger _log;
    private FileStream _fs;
    private StreamReader _reader;
    private readonly CancellationTokenSource _cancellationTokenSource = new ();
    private bool _wasStarted;
    private bool _paused;
    /// <summary>
    /// Counts every line read, including ones the parser rejects; Init and the loop share it.
    /// </summary>
    private long _lineCount;
    private Task _readerTask;
    /// <summary>
    /// Lets the loop raise EndReached once each time it arrives at end of file, not on every 100 ms
    /// poll.
    /// </summary>
    private bool _shouldFireEndReached = true;
    /// <summary>
    /// The start of a line the loop has read without its newline yet.
    /// </summary>
    private string _partialLine = string.Empty;

    public LogStreamer(JsonLogLineParser jsonLogLineParser, ILogger log)
    {
        _jsonLogLineParser = jsonLogLineParser;
        _log = log.ForContext<LogStreamer>();
    }

    public void Start()
    {
        _log.Information(nameof(Start));
        if (!_wasStarted)
        {
            _wasStarted = true;
            // The loop runs on a thread-pool thread, so its event handlers are not called on the
            // UI thread.
            _readerTask = Task.Run(ReadLines);
        }

        _paused = false;
    }

    public void Pause()
    {
        _log.Information(nameof(Pause));
        _paused = true;
    }

    public void Dispose()
    {
        _log.Information(nameof(Dispose));
        _paused = true;
        _cancellationTokenSource.Cancel();
        // Waiting first keeps the loop from reading a closed stream; it exits at its next check,
        // after any pending delay or read.
        if (_readerTask?.IsCompleted == false)
        {
            _readerTask.Wait();
        }
        _reader?.Close();
        _reader?.Dispose();
        _fs?.Close();
        _fs?.Dispose();
    }

    /// <summary>
    /// Initialize the log stream by reading all existing entries, newest first.
    /// </summary>
    /// <param name="filepath"></param>
    /// <returns></returns>
    public async Task Init(string filepath)
    {
        var transaction = SentrySdk.StartTransaction(nameof(LogStreamer) + "." + nameof(Init), "init");
        _log.Information(nameof(Init));
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        // FileShare.ReadWrite lets another process keep writing to the file while it is open here.
        _fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        _reader = new StreamReader(_fs);

        var buffer = new Stack<LogStreamListItem>();
        while (true)
        {
            var line = await _reader.ReadLineAsync();
            // Null at end of file or a blank line ends the initial read; anything after it is left
            // to the loop, which continues from the same position. A blank line still counts.
            if (string.IsNullOrEmpty(line))
            {
                if (line != null)
                {
                    Interlocked.Increment(ref _lineCount);
                }

                break;
            }

            // Parsing gets the zero-based index, while the increment returns the one-based count,
            // so the first line is parsed as 0 and reports 1.
            var item = _jsonLogLineParser.Parse(_lineCount, line);
            var currentLineNumber = Interlocked.Increment(ref _lineCount);
            
            if (item != null)
            {
                buffer.Push(item);
                InitialLineCountChanged?.Invoke(this, currentLineNumber);
            }
        }
        
        // A stack enumerates the last item pushed first, so lines A, B, C become the list C, B, A.
        var bufferList = buffer.ToList();
        stopwatch.Start();
        _log.Information(
            "Init elapsed {elapsed}ms and loaded {numberOfInitialEntries} entries", 
            stopwatch.Elapsed.TotalMilliseconds,
            bufferList.Count);
        
        InitialReadReady?.Invoke(this, bufferList);
        EndReached?.Invoke(this, EventArgs.Empty);
        transaction.Finish();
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

            // If Start runs before Init, there is no reader and the loop idles as if at end of
            // file.
            var line = _reader != null ? await _reader.ReadLineAsync() : null;
            if (line != null)
            {
                // Text the writer flushed before its newline is held back and joined to the rest
                // of the line. A blank line is skipped but still counts.
                line = _partialLine + line;
                if (IsLineCutOff())
                {
                    _partialLine = line;
                    line = null;
                }
                else
                {
                    _partialLine = string.Empty;
                    if (line.Length == 0)
                    {
                        Interlocked.Increment(ref _lineCount);
                    }
                }
            }

            if (string.IsNullOrEmpty(line))
            {
                if (_shouldFireEndReached)
                {
                    EndReached?.Invoke(this, EventArgs.Empty);
                    _shouldFireEndReached = false;
                }

                await Task.Delay(100);
                continue;
            }

            _shouldFireEndReached = true;
            var item = _jsonLogLineParser.Parse(_lineCount, line);
            var lineCount = Interlocked.Increment(ref _lineCount);
            if (item != null)
            {
                LineCountChanged?.Invoke(this, lineCount);
                NewLogEntry?.Invoke(this, item);
            }
        }
    }

    /// <summary>
    /// True when the line just read ends at the end of the data written so far and not at a
    /// newline, that is when the writer has flushed only part of it.
    /// </summary>
    private bool IsLineCutOff()
    {
        var position = _fs.Position;
        // Data still buffered after the line means the reader stopped at a newline.
        if (!_reader.EndOfStream && _fs.Position == position)
        {
            return false;
        }

        var current = _fs.Position;
        _fs.Seek(position - 1, SeekOrigin.Begin);
        var lastByte = _fs.ReadByte();
        _fs.Seek(current, SeekOrigin.Begin);
        return lastByte != '\n' && lastByte != '\r';
    }
}
