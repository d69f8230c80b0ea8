/*
 * The application's view model; the container registers it and nothing reads from it yet.
 */
namespace JsonLogViewer.ViewModels;

public class AppViewModel
{
}
