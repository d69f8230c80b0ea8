/*
 * Opens a new About window beside the main window, without blocking it.
 */
using System.Windows.Input;
using JsonLogViewer.Windows;

namespace JsonLogViewer.Commands;

public class OpenAboutWindowCommand : ICommand
{
    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => ServiceLocator.Current.Get<AboutWindow>().Show();
}
