namespace JsonLogViewer;

/// <summary>
/// Holds one level name for the level filter list.
/// </summary>
public class LevelFilterItem
{
    public string Level { get; set; }
}
