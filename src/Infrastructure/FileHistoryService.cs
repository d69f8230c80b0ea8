/*
 * The recent-files history: opening a file records it, or moves it to the top when it is listed
 * already, and a file that no longer exists is removed.
 */
using JsonLogViewer.Data;
using JsonLogViewer.Models;
using Microsoft.EntityFrameworkCore;

namespace JsonLogViewer.Infrastructure;

public class FileHistoryService
{
    private readonly DataContextProvider _dataContextProvider;

    public FileHistoryService(DataContextProvider dataContextProvider)
    {
        _dataContextProvider = dataContextProvider;
    }

    public async Task Add(string path)
    {
        await using var context = _dataContextProvider.Get();
        var entry = await context.FileHistory.FirstOrDefaultAsync(item => item.Path == path);
        if (entry is null)
        {
            entry = new FileHistoryEntry { Path = path };
            context.FileHistory.Add(entry);
        }

        entry.LastOpened = DateTime.UtcNow;
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// The most recently opened first.
    /// </summary>
    public async Task<List<FileHistoryEntry>> GetAll()
    {
        await using var context = _dataContextProvider.Get();
        return await context.FileHistory.OrderByDescending(item => item.LastOpened).ToListAsync();
    }

    public async Task Remove(int id)
    {
        await using var context = _dataContextProvider.Get();
        await context.FileHistory.Where(item => item.Id == id).ExecuteDeleteAsync();
    }
}
