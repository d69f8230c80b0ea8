/*
 * Stand-in for the Sentry.Serilog package, which the package registry here does not serve. It holds
 * only what ServiceLocator calls: the options with their two level thresholds, and WriteTo.Sentry,
 * which initialises the Sentry SDK and adds a sink. The Sentry package does the real work: an event
 * at or above MinimumEventLevel is captured, one at or above MinimumBreadcrumbLevel becomes a
 * breadcrumb.
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog;

public class SentrySerilogOptions : SentryOptions
{
    public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;
    public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
}

public static class SentrySinkExtensions
{
    public static LoggerConfiguration Sentry(
        this LoggerSinkConfiguration loggerConfiguration,
        Action<SentrySerilogOptions> configureOptions)
    {
        var options = new SentrySerilogOptions();
        configureOptions(options);
        SentrySdk.Init(options);
        return loggerConfiguration.Sink(new SentrySink(options));
    }
}

internal class SentrySink(SentrySerilogOptions options) : ILogEventSink
{
    public void Emit(LogEvent logEvent)
    {
        var message = logEvent.RenderMessage();
        if (logEvent.Level >= options.MinimumEventLevel)
        {
            SentrySdk.CaptureEvent(new SentryEvent(logEvent.Exception)
            {
                Message = new SentryMessage { Message = logEvent.MessageTemplate.Text, Formatted = message },
                Level = ToSentryLevel(logEvent.Level)
            });
        }
        else if (logEvent.Level >= options.MinimumBreadcrumbLevel)
        {
            SentrySdk.AddBreadcrumb(message, level: ToBreadcrumbLevel(logEvent.Level));
        }
    }

    private static SentryLevel ToSentryLevel(LogEventLevel level) => level switch
    {
        LogEventLevel.Verbose or LogEventLevel.Debug => SentryLevel.Debug,
        LogEventLevel.Information => SentryLevel.Info,
        LogEventLevel.Warning => SentryLevel.Warning,
        LogEventLevel.Error => SentryLevel.Error,
        _ => SentryLevel.Fatal
    };

    private static BreadcrumbLevel ToBreadcrumbLevel(LogEventLevel level) => level switch
    {
        LogEventLevel.Verbose or LogEventLevel.Debug => BreadcrumbLevel.Debug,
        LogEventLevel.Information => BreadcrumbLevel.Info,
        LogEventLevel.Warning => BreadcrumbLevel.Warning,
        LogEventLevel.Error => BreadcrumbLevel.Error,
        _ => BreadcrumbLevel.Fatal
    };
}
