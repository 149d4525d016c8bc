/*
 * Severity of a log line, lowest first. LogWriter echoes DEBUG and INFO as plain console logs,
 * WARNING as a warning, and ERROR, EXCEPT and CRITICAL as errors that are also reported as bugs.
 */
namespace GameLoader
{
    public enum LoggerLevel
    {
        DEBUG,
        INFO,
        WARNING,
        ERROR,
        EXCEPT,
        CRITICAL,
    }
}
