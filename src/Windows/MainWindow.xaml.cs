/*
 * Code-behind for the main log viewer window. It drives a LogStreamer resolved from the service
 * locator and keeps three collections in step: LogStreamSource holds every entry read,
 * FilteredLogStreamSource is the level- and search-filtered subset the list shows, and
 * CurrentEntrySource holds the selected entry's tree. The streamer raises its events off the UI
 * thread, so every handler goes through Dispatcher.Invoke. Opening a file, from the dialog or the
 * recent-files menu, disposes the old streamer, resets the views and the level filter, then starts
 * an asynchronous initial read. Live following is toggled afterwards, and taskbar flashes share
 * one tracked task.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JasperFx.Core;
using JsonLogViewer.Data;
using JsonLogViewer.Infrastructure;
using JsonLogViewer.Models;
using JsonLogViewer.ViewModels;
using Microsoft.Win32;
using Serilog;
using System.Windows.Shell;

namespace JsonLogViewer.Windows;

public partial class MainWindow
{
    private readonly ILogger _log;
    /// <summary>
    /// Null until the first file is opened. A fresh instance is resolved for every open, after the
    /// previous one has been disposed.
    /// </summary>
    private LogStreamer? _logStreamer;
    private readonly MainWindowViewModel _viewModel;
    private readonly FileHistoryService _fileHistoryService;
    /// <summary>
    /// True while following the file. It sets the start button caption and the " - Streaming" title
    /// suffix.
    /// </summary>
    private bool _isStreaming;
    /// <summary>
    /// Title as it was at construction. UpdateTitle always builds on it, so suffixes never pile up.
    /// </summary>
    private readonly string? _originalTitle;
    /// <summary>
    /// Counts live entries only to throttle status updates. It is not reset when another file is
    /// opened.
    /// </summary>
    private int _loadedLines;
    /// <summary>
    /// The running flash loop, or null when idle. It is only read and written inside
    /// Dispatcher.Invoke, so all access happens on the UI thread.
    /// </summary>
    private Task? _taskBarFlashingTask;
    public ObservableCollection<SelectedEntryTreeItem> CurrentEntrySource { get; set; } = [];
    public ObservableCollection<LogStreamListItem> LogStreamSource { get; set; } = [];
    /// <summary>
    /// The list view is bound here, not to LogStreamSource, so it only changes when the filter is
    /// reapplied.
    /// </summary>
    public ObservableCollection<LogStreamListItem> FilteredLogStreamSource { get; set; } = [];
    /// <summary>
    /// "All" is always the first item and means no level filtering. Other levels are appended as
    /// they are found in the data.
    /// </summary>
    public ObservableCollection<LevelFilterItem> LevelFilterSource { get; set; } = [
        new LevelFilterItem {Level = "All"}
    ];
    /// <summary>
    /// Empty means no file is open, and the title then has no path.
    /// </summary>
    private string _currentFilepath = string.Empty;

    public MainWindow(
        ILogger log,
        MainWindowViewModel mainWindowViewModel,
        FileHistoryService fileHistoryService
    )
    {
        InitializeComponent();
        _log = log.ForContext<MainWindow>();
        _viewModel = mainWindowViewModel;
        _fileHistoryService = fileHistoryService;
        DataContext = _viewModel;
        _originalTitle = Title;
        CurrentEntry.ItemsSource = CurrentEntrySource;
        LogstreamView.ItemsSource = FilteredLogStreamSource;
        LevelFilter.ItemsSource = LevelFilterSource;
        LevelFilter.SelectedItem = LevelFilterSource.FirstOrDefault();
        // With the defaults this is one flash in the Normal state.
        FlashTaskBarItem();
        _viewModel.PopulateRecentFiles();
    }

    /// <summary>
    /// Builds the visible subset lazily from LogStreamSource. A selection that is not a
    /// LevelFilterItem (e.g. null) counts as "All". The level must match exactly. Example: level
    /// "Error" with search "timeout" keeps items whose Level is "Error" and whose
    /// IsMatch("timeout") returns true.
    /// </summary>
    private IEnumerable<LogStreamListItem> GetFilteredLogStream()
    {
        var searchTermValue = SearchTerm.Text;
        if (LevelFilter.SelectedItem is not LevelFilterItem levelFilter || levelFilter.Level == "All")
        {
            return string.IsNullOrEmpty(searchTermValue)
                ? LogStreamSource
                : LogStreamSource.Where(item => item.IsMatch(searchTermValue));
        }

        return string.IsNullOrEmpty(searchTermValue)
            ? LogStreamSource.Where(item => item.Level == levelFilter.Level)
            : LogStreamSource
                .Where(item => item.Level == levelFilter.Level && item.IsMatch(searchTermValue));
    }

    private LogStreamListItem? GetSelectedEntry()
    {
        if (LogstreamView.SelectedItem is LogStreamListItem selectedItem)
        {
            return selectedItem;
        }

        return null;
    }

    /// <summary>
    /// Following stops and the current streamer is disposed before the dialog is shown. Cancelling
    /// therefore leaves no file open, with the views and title cleared. The open button stays
    /// disabled until the load completes or the dialog is cancelled, and the start button until
    /// the initial read of a new file is ready.
    /// </summary>
    private void OnOpen(object sender, RoutedEventArgs e)
    {
        _log.Information("Event: {eventName}", nameof(OnOpen));
        OpenDialogBtn.IsEnabled = false;
        StartBtn.IsEnabled = false;
        if (_isStreaming)
        {
            // Only the flag and the caption are reset here. The streamer itself is stopped by
            // disposing it below.
            _isStreaming = false;
            StartBtn.Content = "Start streaming";
        }

        // Dispose of current logstreamer
        _logStreamer?.Dispose();

        var openFileDialog = new OpenFileDialog();
        // ShowDialog returns bool?, so a cancel or a closed dialog both count as no selection.
        if (openFileDialog.ShowDialog() != true)
        {
            _currentFilepath = string.Empty;
            FilepathInput.Text = string.Empty;
            ClearViews();
            UpdateTitle();
            OpenDialogBtn.IsEnabled = true;
            return;
        }

        // Clear views
        ClearViews();

        // Set level filter to first item (All)
        LevelFilterSource.Clear();
        // Rebuilt so that levels from the previous file don't stay in the list.
        LevelFilterSource.Add(new LevelFilterItem {Level = "All"});
        LevelFilter.SelectedItem = LevelFilterSource.FirstOrDefault();

        // Read and display existing logs
        OnOpen(openFileDialog.FileName);
    }

    /// <summary>
    /// Shared by the dialog path and the recent-files path. Both callers dispose the old streamer
    /// and reset the views before calling it. The handlers are attached before Init runs so that no
    /// early event is missed.
    /// </summary>
    private void OnOpen(string filepath)
    {
        _currentFilepath = filepath;
        FilepathInput.Text = Path.GetFileName(filepath);
        _logStreamer = ServiceLocator.Current.Get<LogStreamer>();
        _logStreamer.NewLogEntry += (_, entry) => Dispatcher.Invoke(() => OnNewLogEntry(entry));
        _logStreamer.InitialReadReady += (_, entries) => Dispatcher.Invoke(() => OnInitialReadReady(entries));
        _logStreamer.InitialLineCountChanged += (_, lineCount) =>
            Dispatcher.Invoke(() => SetStatus($"Loading initial log entries... {lineCount} entries loaded"));
        _logStreamer.EndReached += (_, _) => Dispatcher.Invoke(OnEndReached);
        ProgressBar.IsIndeterminate = true;
        SetStatus("Loading initial log entries...");
        if (_logStreamer != null)
        {
            // The initial read runs on the thread pool. Dispatcher.Invoke with an async lambda
            // returns that lambda's Task, and awaiting it keeps the view model update and the UI
            // re-enable inside this task.
            Task.Run(async () =>
            {
                try
                {
                    await _logStreamer.Init(_currentFilepath);
                    await Dispatcher.Invoke(async () =>
                    {
                        await _viewModel.OnOpen(filepath);
                        UpdateTitle();
                        OpenDialogBtn.IsEnabled = true;
                        // Runs after loading, so the sizing uses the column widths for the new
                        // content.
                        ResizeLogStreamToContent();
                    });
                }
                catch (Exception ex)
                {
                    // A file that can't be read, e.g. one that is locked, ends the load with the
                    // error shown, and another file can be opened.
                    _log.Error(ex, "Could not open {filepath}", filepath);
                    Dispatcher.Invoke(() =>
                    {
                        ProgressBar.IsIndeterminate = false;
                        SetStatus($"Could not open the file: {ex.Message}");
                        OpenDialogBtn.IsEnabled = true;
                    });
                }
            });
        }
    }

    /// <summary>
    /// Adds any level seen in LogStreamSource that isn't in the filter list yet. Example: with All
    /// and Information listed and entries holding Warning, only Warning is added. The filter is
    /// then reapplied so that new entries reach the visible list.
    /// </summary>
    private void OnEndReached()
    {
        // Add additional level filters if added
        var newLevelFilterItems = LogStreamSource
            .Select(item => item.Level)
            .Distinct()
            .Where(level => LevelFilterSource.All(item => item.Level != level))
            .Select(level => new LevelFilterItem {Level = level});
        LevelFilterSource.AddRange(newLevelFilterItems);
        // The handler ignores its arguments, so nulls are fine here.
        OnFilterChanged(null, null);
        UpdateLoadedLines();
    }

    /// <summary>
    /// Example: original "Viewer", file app.json while streaming gives "Viewer - app.json -
    /// Streaming", with the full path in place of the file name.
    /// </summary>
    private void UpdateTitle()
    {
        var title = _originalTitle ?? "";
        if (!string.IsNullOrEmpty(_currentFilepath))
        {
            var streamInfo = _isStreaming ? " - Streaming" : "";
            title = $"{title} - {_currentFilepath}{streamInfo}";
        }

        Title = title;
    }

    private void UpdateLoadedLines()
    {
        // Reports the visible, filtered count, not the total loaded.
        SetStatus($"{FilteredLogStreamSource.Count} entries");
    }

    /// <summary>
    /// Replaces all entries with the initial batch. Streaming can only be started after this,
    /// because the start button is enabled here.
    /// </summary>
    private void OnInitialReadReady(IReadOnlyCollection<LogStreamListItem> entries)
    {
        LogStreamSource.Clear();
        LogStreamSource.AddRange(entries);
        ProgressBar.IsIndeterminate = false;
        StartBtn.IsEnabled = true;
        UpdateLoadedLines();
    }

    /// <summary>
    /// Toggles between pausing and starting the current streamer, then refreshes the title suffix.
    /// </summary>
    private void OnStart(object sender, RoutedEventArgs e)
    {
        _log.Information("Event: {eventName}", nameof(OnStart));
        if (_isStreaming)
        {
            _logStreamer?.Pause();
            _isStreaming = false;
            StartBtn.Content = "Start streaming";
        }
        else
        {
            _logStreamer?.Start();
            _isStreaming = true;
            StartBtn.Content = "Stop streaming";
        }

        UpdateTitle();
    }

    /// <summary>
    /// Runs on the UI thread. An error that arrives while the window is inactive flashes the
    /// taskbar five times in the Error state.
    /// </summary>
    private void OnNewLogEntry(LogStreamListItem listItem)
    {
        if (!IsActive && listItem.IsError)
        {
            FlashTaskBarItem(5, TaskbarItemProgressState.Error);
        }

        // Reverse read order so that new entries goes on top of the list
        if (LogStreamSource.Count == 0)
        {
            LogStreamSource.Add(listItem);
        }
        else
        {
            // New entries only reach LogStreamSource. The visible list picks them up when the
            // filter is reapplied, for example in OnEndReached.
            LogStreamSource.Insert(0, listItem);
        }

        // Count loaded entries, only update status bar every 5 entries, to not make the application CPU hot
        _loadedLines++;
        // Example: the status refreshes on the 5th, 10th, 15th entry, and so on.
        if (_loadedLines % 5 == 0)
        {
            UpdateLoadedLines();
        }
    }

    /// <summary>
    /// Flashes by setting ProgressValue to 1 and then 0, waiting delay ms after each step, so one
    /// flash takes 2 × delay (500 ms by default). It runs on the thread pool and touches UI objects
    /// only through the Dispatcher.
    /// </summary>
    private void FlashTaskBarItem(
        int numberOfFlashes = 1,
        TaskbarItemProgressState state = TaskbarItemProgressState.Normal,
        int delay = 250
        )
    {
        Task.Run(async () =>
        {
            // Reads the shared task on the UI thread, where it is written.
            var currentFlashingTask = Dispatcher.Invoke(() => _taskBarFlashingTask);
            if (currentFlashingTask != null)
            {
                // Only errors wait for an ongoing flash, anything else is skipped
                if (state != TaskbarItemProgressState.Error)
                {
                    return;
                }

                // An error request waits for the running flash to finish and then starts its own.
                await currentFlashingTask;
            }

            Dispatcher.Invoke(() => TaskBarItem.ProgressState = state);
            await Dispatcher.Invoke(() =>
            {
                // The task is assigned inside Dispatcher.Invoke so that other requests see it. It
                // is also returned, so the outer await lasts until the loop ends.
                return _taskBarFlashingTask = Task.Run(async () =>
                {
                    for (var i = 0; i < numberOfFlashes; i++)
                    {
                        Dispatcher.Invoke(() => TaskBarItem.ProgressValue = 1);
                        await Task.Delay(delay);
                        Dispatcher.Invoke(() => TaskBarItem.ProgressValue = 0);
                        await Task.Delay(delay);
                    }

                    // Resetting the state and clearing the task lets later non-error requests run
                    // again.
                    Dispatcher.Invoke(() =>
                    {
                        TaskBarItem.ProgressState = TaskbarItemProgressState.None;
                        TaskBarItem.ProgressValue = 0;
                        _taskBarFlashingTask = null;
                    });
                });
            });
        });
    }

    /// <summary>
    /// The selected entry's tree becomes the only root of the details view.
    /// </summary>
    private void SelectEntry(LogStreamListItem listItem)
    {
        CurrentEntrySource.Clear();
        CurrentEntrySource.Add(listItem.SelectionEntryTree);
    }

    /// <summary>
    /// Leaves the level filter and the streamer untouched, so live entries keep arriving
    /// afterwards.
    /// </summary>
    private void ClearViews()
    {
        CurrentEntrySource.Clear();
        LogStreamSource.Clear();
        FilteredLogStreamSource.Clear();
    }

    private void OnCopyPropertyValue(object sender, RoutedEventArgs e)
    {
        _log.Information("Event: {eventName}", nameof(OnCopyPropertyValue));
        // Acts only when the click came from a menu item bound to a details-tree node.
        if (e.Source is not MenuItem {DataContext: SelectedEntryTreeItem currentEntryItem})
        {
            return;
        }

        var value = currentEntryItem.Value ?? string.Empty;
        // A node whose value is "<root>" stands for the whole entry, so the selected list entry is
        // copied instead of the node.
        if ("<root>".Equals(value) && LogstreamView.SelectedItem is LogStreamListItem logStreamListItem)
        {
            _viewModel.AddToClipboard(logStreamListItem);
        }
        else
        {
            _viewModel.AddToClipboard(currentEntryItem);
        }

        _viewModel.OnCopy(e);
    }

    private void OnCopySelectedEntry(object sender, RoutedEventArgs e)
    {
        _log.Information("Event: {eventName}", nameof(OnCopySelectedEntry));
        var listItem = GetSelectedEntry();
        _viewModel.AddToClipboard(listItem);
        _viewModel.OnCopy(e);
    }

    private void OnClear(object sender, RoutedEventArgs e)
    {
        _log.Information("Event: {eventName}", nameof(OnClear));
        ClearViews();
    }

    private void SetStatus(string status) => CurrentStatus.Text = status;

    /// <summary>
    /// A click on an unselected row copies that row and leaves the event unhandled, so the normal
    /// selection still happens.
    /// </summary>
    private void OnLogStreamEntryClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not ListViewItem item)
        {
            return;
        }

        // A click on an unselected item only copies it
        if (!item.IsSelected)
        {
            if (item.DataContext is LogStreamListItem listItem)
            {
                _viewModel.AddToClipboard(listItem);
            }

            return;
        }

        // Only unselect item if it is already selected
        CurrentEntrySource.Clear();
        LogstreamView.SelectedItem = null;
        LogstreamView.UnselectAll();
        item.IsSelected = false;
        // Marking the event handled keeps the list from reselecting the row.
        e.Handled = true;
    }

    /// <summary>
    /// Only a non-null selection updates the details view. Clearing on deselect is done in the
    /// click handler.
    /// </summary>
    private void OnLogStreamSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        LogStreamListItem? listItem = GetSelectedEntry();
        if (listItem != null)
        {
            SelectEntry(listItem);
        }
    }

    /// <summary>
    /// Gives every cell presenter in the row a margin of 10 once the row has loaded.
    /// </summary>
    private void ListViewItem_Loaded(object? sender, RoutedEventArgs e)
    {
        var item = sender as ListViewItem;
        foreach (var contentPresenter in FindVisualChildren<ContentPresenter>(FindVisualChild<GridViewRowPresenter>(item)))
        {
            contentPresenter.Margin = new Thickness(10);
        }
    }

    /// <summary>
    /// The first descendant of type T in the order FindVisualChildren walks, or null.
    /// </summary>
    private static T? FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject =>
        FindVisualChildren<T>(depObj).FirstOrDefault();

    /// <summary>
    /// Depth-first recursive walk that yields each descendant of type T before that descendant's
    /// own children. The children of a match are searched too. A null input yields nothing.
    /// </summary>
    private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
    {
        if (depObj == null)
        {
            yield break;
        }

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
            var child = VisualTreeHelper.GetChild(depObj, i);
            if (child is T dependencyObject)
            {
                yield return dependencyObject;
            }

            foreach (var childOfChild in FindVisualChildren<T>(child))
            {
                yield return childOfChild;
            }
        }
    }

    /// <summary>
    /// Rebuilds the visible list from scratch. It is used for level changes and after the read
    /// reaches the end.
    /// </summary>
    private void OnFilterChanged(object? sender, SelectionChangedEventArgs? e)
    {
        FilteredLogStreamSource.Clear();
        FilteredLogStreamSource.AddRange(GetFilteredLogStream());
        UpdateLoadedLines();
    }

    private void OnClose(object sender, ExecutedRoutedEventArgs e)
    {
        Application.Current.Shutdown();
        if (e.Command is not RoutedUICommand command) return;
        switch (command.Name)
        {
            case var name when name == ApplicationCommands.Open.Name:
                OnOpen(null!, null!);
                break;
        }
    }

    private void Control_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) =>
        ResizeLogStreamToContent();

    /// <summary>
    /// Sums the column widths plus 30 and caps the result at 650. Example: 40 + 150 + 80 + 300 + 30
    /// = 600 is kept, while a sum of 700 becomes 650.
    /// </summary>
    private void ResizeLogStreamToContent()
    {
        var contentColumnsWidth = LineColumn.ActualWidth + TimestampColumn.ActualWidth +
                                  LevelColumn.ActualWidth +
                                  MessageColumn.ActualWidth + 30;
        var maxWidth = contentColumnsWidth > 650 ? 650 : contentColumnsWidth;
        LogStreamColumnDefinition.Width = new GridLength(maxWidth);
    }

    /// <summary>
    /// Selecting a tree node also copies it to the clipboard through the view model.
    /// </summary>
    private void CurrentEntry_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (e.NewValue is SelectedEntryTreeItem treeItem)
        {
            _viewModel.AddToClipboard(treeItem);
        }
    }

    private void CommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        _viewModel.OnCopy(e);
    }

    /// <summary>
    /// Only Enter runs the search. Other keys just edit the text.
    /// </summary>
    private void OnSearchTermPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            DoSearch(sender, e);
        }
    }

    /// <summary>
    /// The same rebuild as OnFilterChanged, so search and level filter always apply together.
    /// </summary>
    private void DoSearch(object sender, RoutedEventArgs e)
    {
        FilteredLogStreamSource.Clear();
        FilteredLogStreamSource.AddRange(GetFilteredLogStream());
        UpdateLoadedLines();
    }

    /// <summary>
    /// When the box becomes empty, the search is rerun without a term, which leaves only the level
    /// filter. The clear button is enabled only while there is text.
    /// </summary>
    private void OnSearchTermChanged(object sender, TextChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(SearchTerm.Text))
        {
            ClearSearchBtn.IsEnabled = false;
            OnClearSearch(sender, e);
        }
        else
        {
            if (!ClearSearchBtn.IsEnabled)
            {
                ClearSearchBtn.IsEnabled = true;
            }
        }
    }

    private void OnClearSearch(object sender, RoutedEventArgs e)
    {
        SearchTerm.Text = string.Empty;
        DoSearch(sender, e);
    }

    /// <summary>
    /// Reopens a file from the recent-files menu. A missing file is removed from the history and
    /// the menu is refilled, with the current view left untouched. Otherwise it does the same reset
    /// as the dialog path.
    /// </summary>
    private void MenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        if (e.Source is not MenuItem {DataContext: FileHistoryEntry fileHistoryEntry})
        {
            return;
        }

        _log.Information("Event: {eventName}", nameof(MenuItem_OnClick));
        // Check if the file exists before opening it
        if (!File.Exists(fileHistoryEntry.Path))
        {
            // Delete not found file from the repository
            Task.Run(async () =>
            {
                // Removal runs on the pool, and the menu is refilled back on the UI thread after
                // removal has finished.
                await _fileHistoryService.Remove(fileHistoryEntry.Id);
                await Dispatcher.Invoke(async () => await _viewModel.PopulateRecentFiles());
            });
            return;
        }

        OpenDialogBtn.IsEnabled = false;
        StartBtn.IsEnabled = false;
        if (_isStreaming)
        {
            _isStreaming = false;
            StartBtn.Content = "Start streaming";
        }

        // Dispose of current logstreamer
        _logStreamer?.Dispose();

        // Clear views
        ClearViews();

        // Set level filter to first item (All)
        LevelFilterSource.Clear();
        LevelFilterSource.Add(new LevelFilterItem {Level = "All"});
        LevelFilter.SelectedItem = LevelFilterSource.FirstOrDefault();

        // Read and display existing logs
        OnOpen(fileHistoryEntry.Path);
    }
}
