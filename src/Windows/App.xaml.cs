/*
 * Starts the WPF app. It resolves a logger and the database initializer from ServiceLocator, hooks
 * process-wide exception handlers, and runs database initialization before it creates and shows
 * the main window. Unhandled exceptions are logged and end the app.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using JsonLogViewer.Data;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace JsonLogViewer.Windows;

public partial class App
{
    private readonly ILogger _logger = ServiceLocator.Current.Get<ILogger>().ForContext<App>();
    private readonly DataInitializer _dataInitializer = ServiceLocator.Current.Get<DataInitializer>();

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        SetupExceptionHandlers();
        
        // Let's give the database initializer a chance to run before showing the main window.
        await AsyncStartup();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // DataContext is registered as transient, so Get returns a new context here.
        ServiceLocator.Current.Get<DataContext>()?.Database?.CloseConnection();
        base.OnExit(e);
    }

    private async Task AsyncStartup()
    {
        // The main window is created only after this completes, so nothing it resolves is built
        // before Initialize finishes.
        await _dataInitializer.Initialize();
        MainWindow = ServiceLocator.Current.Get<MainWindow>();
        MainWindow.Show();
        ShutdownMode = ShutdownMode.OnMainWindowClose;
    }

    private void SetupExceptionHandlers()
    {
        AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
    }

    /// <summary>
    /// Raised when a faulted task is finalized and its exception was never observed.
    /// </summary>
    private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        _logger.Error(e.Exception, "Unhandled exception while executing task: {event}", e);
        // Raised on the finalizer thread, and Shutdown must run on the UI thread.
        Dispatcher.Invoke(() => Shutdown());
    }

    private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        if (e.ExceptionObject is Exception ex)
        {
            _logger.Error(ex, "Unhandled exception in current app domain: {event}", e);
        }

        // The exception may come from any thread, and Shutdown must run on the UI thread.
        Dispatcher.Invoke(() => Shutdown());
    }
}
