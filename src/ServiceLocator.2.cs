using JsonLogViewer.Commands;
using JsonLogViewer.ViewModels;
using JsonLogViewer.Windows;
using Lamar;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
using Sentry.Serilog;

namespace JsonLogViewer;

/// <summary>
/// Single application-wide container; every type except the logger is transient, so each Get
/// returns a new instance.
/// </summary>
public class ServiceLocator
{
    private readonly IContainer _container;

    private ServiceLocator()
    {
        _container = new Container(x =>
        {
            x.AddTransient<AppViewModel>();
            x.AddTransient<LogStreamer>();
            x.AddTransient<JsonLogLineParser>();
            x.AddTransient<OpenAboutWindowCommand>();
            x.AddTransient<MainWindow>();
            x.AddTransient<MainWindowViewModel>();
            x.AddTransient<AboutWindow>();
            x.AddTransient<AboutWindowViewModel>();

            // One logger for the process, writing JSON to a file and sending to Sentry.
            x.AddSingleton<ILogger>(_ => new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.File(new Serilog.Formatting.Json.JsonFormatter(),
                    "jsonlogviewer.log", fileSizeLimitBytes: 31457280, rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 5)
                .WriteTo.Sentry(o =>
                {
                    o.Dsn = "https://public-key-placeholder@sentry.example/0";
                    o.Debug = true;
                    // Debug and above become breadcrumbs; only Warning and above are sent as
                    // Sentry events.
                    o.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Debug;
                    o.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                    // Traces only about one in ten transactions, such as the LogStreamer.Init one.
                    o.TracesSampleRate = 0.1;
                    o.IsGlobalModeEnabled = true;
                })
                .CreateLogger());
        });
    }


    public static readonly ServiceLocator Current = new();

    public T Get<T>()
    {
        return _container.GetInstance<T>();
    }
}
