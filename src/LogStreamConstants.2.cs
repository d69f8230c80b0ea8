namespace JsonLogViewer;

public static class LogStreamConstants
{
    public static class PropertyNames
    {
        /// <summary>
        /// Each array lists the lower-case spellings that map to one level; ToLogLevel lower-cases
        /// its input before comparing, so entries must stay lower case.
        /// </summary>
        public static readonly string[] Critical = { "critical", "fatal", "emergency" };
        public static readonly string[] Error = { "error" };
        public static readonly string[] Warning = { "warn", "warning" };
        public static readonly string[] Information = { "info", "information" };
        public static readonly string[] Verbose = { "verbose", "trace" };
        public static readonly string[] Debug = { "debug" };
    }

    public static class Background
    {
        public const string Critical = "#b02a37";
        public const string Error = "#f8d7da";
        public const string Warning = "#fff3cd";
        public const string Information = "#cff4fc";
        public const string Verbose = "#a3cfbb";
        public const string Debug = "#d1e7dd";
        /// <summary>
        /// Default colours apply to LogLevel.Unknown, so unrecognised levels show black on white.
        /// </summary>
        public const string Default = "White";
    }

    public static class Foreground
    {
        /// <summary>
        /// Critical is the only level with a dark background, so its text is white to stay
        /// readable.
        /// </summary>
        public const string Critical = "White";
        public const string Error = "#b02a37";
        public const string Warning = "#997404";
        public const string Information = "#087990";
        public const string Verbose = "#146c43";
        public const string Debug = "#146c43";
        public const string Default = "Black";
    }

    public enum LogLevel
    {
        /// <summary>
        /// Unknown comes first so that default(LogLevel) is Unknown.
        /// </summary>
        Unknown,
        Critical,
        Error,
        Warning,
        Information,
        Verbose,
        Debug
    }

    /// <summary>
    /// Case-insensitive: "WARN" and "Warning" both give Warning, while null, empty or unlisted text
    /// gives Unknown.
    /// </summary>
    public static LogLevel ToLogLevel(string? value)
    {
        var propertyValue = value?.ToLowerInvariant();

        return propertyValue switch
        {
            { } v when PropertyNames.Critical.Contains(v) => LogLevel.Critical,
            { } v when PropertyNames.Error.Contains(v) => LogLevel.Error,
            { } v when PropertyNames.Warning.Contains(v) => LogLevel.Warning,
            { } v when PropertyNames.Information.Contains(v) => LogLevel.Information,
            { } v when PropertyNames.Verbose.Contains(v) => LogLevel.Verbose,
            { } v when PropertyNames.Debug.Contains(v) => LogLevel.Debug,
            _ => LogLevel.Unknown
        };
    }

    public static string ToBackgroundColor(this LogLevel logLevel)
    {
        return logLevel switch
        {
            LogLevel.Critical => Background.Critical,
            LogLevel.Error => Background.Error,
            LogLevel.Warning => Background.Warning,
            LogLevel.Information => Background.Information,
            LogLevel.Verbose => Background.Verbose,
            LogLevel.Debug => Background.Debug,
            _ => Background.Default
        };
    }

    public static string ToForegroundColor(this LogLevel logLevel)
    {
        return logLevel switch
        {
            LogLevel.Critical => Foreground.Critical,
            LogLevel.Error => Foreground.Error,
            LogLevel.Warning => Foreground.Warning,
            LogLevel.Information => Foreground.Information,
            LogLevel.Verbose => Foreground.Verbose,
            LogLevel.Debug => Foreground.Debug,
            _ => Foreground.Default
        };
    }
}
