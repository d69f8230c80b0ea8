/*
 * Shows the About window with its bindings resolved against the injected view model.
 */
using System.Windows;

using JsonLogViewer.ViewModels;

namespace JsonLogViewer.Windows;

public partial class AboutWindow : Window
{
    public AboutWindow(AboutWindowViewModel aboutWindowViewModel)
    {
        InitializeComponent();
        DataContext = aboutWindowViewModel;
    }
}
