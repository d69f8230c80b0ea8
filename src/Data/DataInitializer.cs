/*
 * Creates the database and its tables where they are missing. App blocks the UI thread on the
 * returned Task, so the work is done synchronously and the Task is already complete.
 */
namespace JsonLogViewer.Data;

public class DataInitializer
{
    private readonly DataContext _dataContext;

    public DataInitializer(DataContext dataContext)
    {
        _dataContext = dataContext;
    }

    public Task Initialize()
    {
        _dataContext.Database.EnsureCreated();
        return Task.CompletedTask;
    }
}
