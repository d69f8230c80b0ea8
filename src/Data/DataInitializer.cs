/*
 * Creates the database and its tables where they are missing. App awaits it before it shows the
 * main window.
 */
namespace JsonLogViewer.Data;

public class DataInitializer
{
    private readonly DataContext _dataContext;

    public DataInitializer(DataContext dataContext)
    {
        _dataContext = dataContext;
    }

    public async Task Initialize()
    {
        await _dataContext.Database.EnsureCreatedAsync();
    }
}
