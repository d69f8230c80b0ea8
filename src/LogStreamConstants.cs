/*
 * Maps a log level string to a severity, and each severity to the background and foreground
 * colours its entries are drawn with. ToLogLevel matches the string against the name lists without
 * regard to case. The two extension methods then pick the colour strings, either hex values or
 * colour names, with a default pair for Unknown.
 */
using System.Linq;

namespace JsonLogViewer;

public static class LogStreamConstants
{
    public enum LogLevel
    {
        /// <summary>
        /// Unknown comes first, so it is the enum's default value as well as the result for any
        /// level name that matches nothing.
        /// </summary>
        Unknown,
        Critical,
        Error,
        Warning,
        Information,
        Verbose,
        Debug
    }

    public static class PropertyNames
    {
        /// <summary>
        /// Names are stored in lower case because ToLogLevel lowercases its input before matching,
        /// so a new alias written with capitals would never match.
        /// </summary>
        public static readonly string[] Critical = [
            "critical",
            "fatal",
            "emergency"
        ];

        public static readonly string[] Error = [
            "error",
        ];

        public static readonly string[] Warning = [
            "warn",
            "warning"
        ];

        public static readonly string[] Information = [
            "info",
            "information",
        ];

        public static readonly string[] Verbose = [
            "verbose",
            "trace"
        ];

        public static readonly string[] Debug = [
            "debug"
        ];
    }

    public static class Background
    {
        public const string Critical = "#b02a37";
        public const string Error = "#f8d7da";
        public const string Warning = "#fff3cd";
        public const string Information = "#cff4fc";
        public const string Verbose = "#a3cfbb";
        public const string Debug = "#d1e7dd";
        public const string Default = "White";
    }

    public static class Foreground
    {
        /// <summary>
        /// Critical reverses the Error pairing: its background is the colour Error uses for text,
        /// and its text is white.
        /// </summary>
        public const string Critical = "White";
        public const string Error = "#b02a37";
        public const string Warning = "#997404";
        public const string Information = "#087990";
        public const string Verbose = "#146c43";
        public const string Debug = "#146c43";
        public const string Default = "Black";
    }

    public static LogLevel ToLogLevel(string value)
    {
        // Lowercasing with the invariant culture maps both "WARN" and "Warning" to Warning; a null
        // input stays null, matches no list and returns Unknown.
        var lowerValue = value?.ToLowerInvariant();
        if (PropertyNames.Critical.Contains(lowerValue))
        {
            return LogLevel.Critical;
        }
        else if (PropertyNames.Error.Contains(lowerValue))
        {
            return LogLevel.Error;
        }
        else if (PropertyNames.Warning.Contains(lowerValue))
        {
            return LogLevel.Warning;
        }
        else if (PropertyNames.Information.Contains(lowerValue))
        {
            return LogLevel.Information;
        }
        else if (PropertyNames.Verbose.Contains(lowerValue))
        {
            return LogLevel.Verbose;
        }
        else if (PropertyNames.Debug.Contains(lowerValue))
        {
            return LogLevel.Debug;
        }
        else
        {
            return LogLevel.Unknown;
        }
    }

    /// <summary>
    /// Unknown has no case of its own and falls to the default arm, giving a white background here
    /// and black text in ToForegroundColor.
    /// </summary>
    public static string ToBackgroundColor(this LogLevel logLevel) => logLevel switch
    {
        LogLevel.Critical => Background.Critical,
        LogLevel.Error => Background.Error,
        LogLevel.Warning => Background.Warning,
        LogLevel.Information => Background.Information,
        LogLevel.Verbose => Background.Verbose,
        LogLevel.Debug => Background.Debug,
        _ => Background.Default
    };

    public static string ToForegroundColor(this LogLevel logLevel) => logLevel switch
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
