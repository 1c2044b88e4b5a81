// Stand-in for the SmartFox 2X client (Sfs2X): the log levels of SmartFox.AddLogListener.
namespace Sfs2X.Logging
{
    public enum LogLevel
    {
        DEBUG = 100,
        INFO = 200,
        WARN = 300,
        ERROR = 400
    }
}
