/*
 * Holds a single log level name as a settable string.
 */
namespace JsonLogViewer;

public class LevelFilterItem
{
    public string Level { get; set; }
}
