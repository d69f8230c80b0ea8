using System.Windows;
using JsonLogViewer.ViewModels;

namespace JsonLogViewer.Windows;

public partial class AboutWindow
{
    /// <summary>
    /// The view model arrives from the container and becomes the binding source.
    /// </summary>
    public AboutWindow(AboutWindowViewModel aboutWindowViewModel)
    {
        InitializeComponent();
        DataContext = aboutWindowViewModel;
    }
}
