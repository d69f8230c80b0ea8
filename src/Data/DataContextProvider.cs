/*
 * Hands out DataContexts from the pooled factory; each caller disposes the one it gets.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace JsonLogViewer.Data;

public class DataContextProvider
{
    private readonly PooledDbContextFactory<DataContext> _factory;

    public DataContextProvider(PooledDbContextFactory<DataContext> factory)
    {
        _factory = factory;
    }

    public DataContext Get() => _factory.CreateDbContext();
}
