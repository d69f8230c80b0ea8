/*
 * The program's SQLite database: the history of opened files.
 */
using JsonLogViewer.Models;
using Microsoft.EntityFrameworkCore;

namespace JsonLogViewer.Data;

public class DataContext : DbContext
{
    public DataContext(DbContextOptions<DataContext> options) : base(options)
    {
    }

    public DbSet<FileHistoryEntry> FileHistory { get; set; }
}
