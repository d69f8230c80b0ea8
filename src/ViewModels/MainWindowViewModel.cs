/*
 * The main window's view model: the recent-files menu, the About command and the staging of what
 * the copy actions put on the clipboard.
 */
using System.Collections.ObjectModel;
using System.Windows;
using JasperFx.Core;
using JsonLogViewer.Commands;
using JsonLogViewer.Infrastructure;
using JsonLogViewer.Models;

namespace JsonLogViewer.ViewModels;

public class MainWindowViewModel
{
    private readonly FileHistoryService _fileHistoryService;
    private readonly ClipboardManager _clipboardManager;

    public MainWindowViewModel(
        FileHistoryService fileHistoryService,
        ClipboardManager clipboardManager,
        OpenAboutWindowCommand openAboutWindowCommand
    )
    {
        _fileHistoryService = fileHistoryService;
        _clipboardManager = clipboardManager;
        OpenAboutWindowCommand = openAboutWindowCommand;
    }

    public ObservableCollection<FileHistoryEntry> RecentFiles { get; } = [];

    public OpenAboutWindowCommand OpenAboutWindowCommand { get; }

    public async Task PopulateRecentFiles()
    {
        var entries = await _fileHistoryService.GetAll();
        RecentFiles.Clear();
        RecentFiles.AddRange(entries);
    }

    /// <summary>
    /// Records the opened file in the history and refreshes the menu.
    /// </summary>
    public async Task OnOpen(string filepath)
    {
        await _fileHistoryService.Add(filepath);
        await PopulateRecentFiles();
    }

    /// <summary>
    /// Stages the entry's JSON; null clears what is staged.
    /// </summary>
    public void AddToClipboard(LogStreamListItem? listItem) => _clipboardManager.Stage(listItem?.RawJson);

    public void AddToClipboard(SelectedEntryTreeItem treeItem) => _clipboardManager.Stage(treeItem.Value);

    public void OnCopy(RoutedEventArgs e) => _clipboardManager.Copy();
}
