/*
 * Builds the connection string of the SQLite database in the application data folder.
 */
using System.IO;

namespace JsonLogViewer.Utils;

public class ConnectionStringUtil
{
    public string Create() =>
        $"Data Source={Path.Combine(ApplicationPathUtils.GetApplicationDataPath(), "jsonlogviewer.db")}";
}
