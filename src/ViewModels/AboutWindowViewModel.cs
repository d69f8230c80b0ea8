/*
 * What the About window shows: the program's version, read from its assembly.
 */
using System.Reflection;

namespace JsonLogViewer.ViewModels;

public class AboutWindowViewModel
{
    public string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? string.Empty;
}
