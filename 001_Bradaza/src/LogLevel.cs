/*
 * Log severities with None at zero; the values rise from Fatal to Trace in steps of 100.
 */
namespace Bradaza
{
    public enum LogLevel
    {
        None = 0,
        Fatal = 100,
        Error = 200,
        Warn = 300,
        Info = 400,
        Debug = 500,
        Trace = 600
    }
}
