/*
 * Writes a randomly ordered mix of test log entries through the _logger field, exactly 100 at each
 * of six Serilog levels. Each level has a countdown, and a seeded Random picks the next level
 * until every count reaches zero.
 */
using Serilog;

namespace JsonLogViewer.Windows;

public partial class App
{
    private void GenerateDebugLogFile()
    {
        // Each counter holds the entries still to write at its level, so the six together make 600
        // logging calls.
        int numberOfDebug = 100;
        int numberOfVerbose = 100;
        int numberOfInfo = 100;
        int numberOfWarning = 100;
        int numberOfError = 100;
        int numberOfFatal = 100;

        // This is the remaining total across all levels, and the loop stops once it reaches zero.
        int Sum()
        {
            return numberOfDebug +
                   numberOfVerbose +
                   numberOfInfo +
                   numberOfWarning +
                   numberOfError +
                   numberOfFatal;
        }

        // The seed is the whole seconds since the Unix epoch, so runs started at the same rounded
        // second draw the same level sequence.
        var random = new Random(Convert.ToInt32(DateTimeOffset.UtcNow
            .Subtract(DateTimeOffset.UnixEpoch).TotalSeconds));
        while (Sum() > 0)
        {
            var index = random.Next(6);
            switch (index)
            {
                // When an exhausted level is drawn, continue restarts the while loop without
                // logging. For example, once only Fatal remains, draws 0 to 4 repeat until 5 comes
                // up.
                case 0 when numberOfDebug == 0:
                    continue;
                case 0:
                    _logger.Debug("Test Debug statement {variable}", "Debug");
                    numberOfDebug--;
                    break;
                case 1 when numberOfVerbose == 0:
                    continue;
                case 1:
                    _logger.Verbose("Test Verbose statement {variable}", "Verbose");
                    numberOfVerbose--;
                    break;
                case 2 when numberOfInfo == 0:
                    continue;
                case 2:
                    _logger.Information("Test Information statement {variable}", "Information");
                    numberOfInfo--;
                    break;
                case 3 when numberOfWarning == 0:
                    continue;
                case 3:
                    _logger.Warning("Test Warning statement {variable}", "Warning");
                    numberOfWarning--;
                    break;
                case 4 when numberOfError == 0:
                    continue;
                case 4:
                    _logger.Error("Test Error statement {variable}", "Error");
                    numberOfError--;
                    break;
                case 5 when numberOfFatal == 0:
                    continue;
                case 5:
                    _logger.Fatal("Test Fatal statement {variable}", "Fatal");
                    numberOfFatal--;
                    break;
            }
        }
    }
}
