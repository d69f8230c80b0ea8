/*
 * Builds one process-wide Lamar container and resolves everything through Get. Most types are
 * transient, so each Get returns a new instance. ClipboardManager, the database options, the
 * context factory and the logger are shared. The SQLite options are built once from
 * ConnectionStringUtil and reused by both the pooled context factory and the plain DataContext
 * registration.
 */
using System;
using System.IO;
using Lamar;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

using JsonLogViewer.Commands;
using JsonLogViewer.Data;
using JsonLogViewer.Infrastructure;
using JsonLogViewer.ViewModels;
using JsonLogViewer.Windows;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Sentry;
using Sentry.Serilog;
using Serilog.Events;
using JsonLogViewer.Utils;
using ILogger = Serilog.ILogger;

namespace JsonLogViewer;

public class ServiceLocator
{
    /// <summary>
    /// A static readonly field, so the container is built before Current is first used.
    /// </summary>
    public static readonly ServiceLocator Current = new();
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
            x.AddSingleton<ClipboardManager>();
            
            // Database
            x.AddTransient<DataInitializer>();
            x.AddTransient<ConnectionStringUtil>();

            x.AddSingleton(provider =>
            {
                var connectionStringUtil = provider.GetService<ConnectionStringUtil>();
                // GetService returns null rather than throwing when a type cannot be resolved, so
                // these checks turn that into an explicit failure when the service is first built.
                if (connectionStringUtil is null)
                {
                    throw new Exception("unable to instantiate ConnectionStringUtil");
                }

                var optionsBuilder = new DbContextOptionsBuilder<DataContext>();
                optionsBuilder.UseApplicationServiceProvider(provider).UseSqlite(connectionStringUtil.Create());
                return optionsBuilder;
            });

            x.AddSingleton(provider =>
            {
                var builder = provider.GetService<DbContextOptionsBuilder<DataContext>>();
                if (builder is null)
                {
                    throw new Exception("unable to instantiate DbContextOptionsBuilder");
                }
                
                return new PooledDbContextFactory<DataContext>(builder.Options);
            });

            // Each DataContext resolved here is new and separate from the pooled factory's
            // instances, though both use the same options.
            x.AddTransient(provider =>
            {
                var builder = provider.GetService<DbContextOptionsBuilder<DataContext>>();
                if (builder is null)
                {
                    throw new Exception("unable to instantiate DbContextOptionsBuilder");
                }

                return new DataContext(builder.Options);
            });
            
            x.AddTransient<DataContextProvider>();
            x.AddTransient<FileHistoryService>();

            x.AddSingleton<ILogger>( _ =>
            {
                // Everything from Verbose up goes to a JSON file in the application data folder,
                // rolled over at 30 MB with five files kept.
                return new LoggerConfiguration()
                    .MinimumLevel.Verbose()
                    .WriteTo.File(new Serilog.Formatting.Json.JsonFormatter(),
                        Path.Combine(ApplicationPathUtils.GetApplicationDataPath(), "jsonlogviewer.log"),
                        LogEventLevel.Verbose,
                        fileSizeLimitBytes: 31_457_280 /* 30 MB */,
                        rollOnFileSizeLimit: true,
                        retainedFileCountLimit: 5)
                    .WriteTo.Sentry(o =>
                    {
                        // The DSN comes from the SENTRY_DSN setting; an empty one turns Sentry off.
                        o.Dsn = Environment.GetEnvironmentVariable("SENTRY_DSN") ?? string.Empty;
                        o.Debug = true;
                        // Debug and above become Sentry breadcrumbs and Warning and above are sent
                        // as events; about one in ten traces, such as the LogStreamer Init
                        // transaction, is sampled.
                        o.MinimumBreadcrumbLevel = LogEventLevel.Debug;
                        o.MinimumEventLevel = LogEventLevel.Warning;
                        o.TracesSampleRate = 0.1;
                        // Global mode shares one Sentry scope across all threads of the process.
                        o.IsGlobalModeEnabled = true;
                    }).CreateLogger();
            });
        });
    }

    public T Get<T>() => _container.GetInstance<T>();
}
