/*
 * The program's own folder under the user's application data, where its log file and database live.
 */
using System.IO;

namespace JsonLogViewer.Utils;

public static class ApplicationPathUtils
{
    public static string GetApplicationDataPath()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JsonLogViewer");
        Directory.CreateDirectory(path);
        return path;
    }
}
