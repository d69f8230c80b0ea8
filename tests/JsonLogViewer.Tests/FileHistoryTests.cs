/*
 * Checks the recent-files history against a real SQLite file in a temporary folder:
 * DataInitializer creates the schema, then a FileHistoryService built over a pooled context
 * factory adds, lists and removes entries. xUnit makes a new instance for each test, so each test
 * gets its own folder and database.
 */
using JsonLogViewer.Data;
using JsonLogViewer.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Xunit;

namespace JsonLogViewer.Tests;

public class FileHistoryTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly DbContextOptions<DataContext> _options;

    public FileHistoryTests()
    {
        _options = new DbContextOptionsBuilder<DataContext>()
            .UseSqlite($"Data Source={Path.Combine(_folder, "jsonlogviewer.db")}")
            .Options;
    }

    public void Dispose()
    {
        // Pooled SQLite connections can keep the database file open, and deleting the folder would
        // fail while they do.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    private FileHistoryService CreateService() =>
        new(new DataContextProvider(new PooledDbContextFactory<DataContext>(_options)));

    [Fact]
    public async Task InitializeCreatesTheDatabaseAtOnceAndASecondStartKeepsIt()
    {
        var initialize = new DataInitializer(new DataContext(_options)).Initialize();
        // The task is not awaited here, so this requires Initialize to have finished successfully
        // by the time it returns.
        Assert.True(initialize.IsCompletedSuccessfully);
        Assert.True(File.Exists(Path.Combine(_folder, "jsonlogviewer.db")));
        await CreateService().Add("/logs/app.json");

        // A second start on an existing database must keep the row already added; the single entry
        // below shows it was neither dropped nor duplicated.
        await new DataInitializer(new DataContext(_options)).Initialize();

        Assert.Equal("/logs/app.json", Assert.Single(await CreateService().GetAll()).Path);
    }

    [Fact]
    public async Task ReopenedFileMovesToTopAndRemoveDropsIt()
    {
        await new DataInitializer(new DataContext(_options)).Initialize();
        var service = CreateService();

        await service.Add("/logs/first.json");
        await service.Add("/logs/second.json");
        // Reopening first.json updates its LastOpened instead of adding a row, so GetAll still
        // holds two entries with first.json on top.
        await service.Add("/logs/first.json");

        var entries = await service.GetAll();
        Assert.Equal(["/logs/first.json", "/logs/second.json"], entries.Select(entry => entry.Path));

        // After the reorder entries[0] is first.json, so removing its Id leaves only second.json.
        await service.Remove(entries[0].Id);
        Assert.Equal("/logs/second.json", Assert.Single(await service.GetAll()).Path);
    }
}
