// Stand-in for WinRT's Windows.Foundation.Diagnostics logging API, which neither a package for
// net48 nor this platform provides. It holds only the members that Quavilor and the logon window
// call, and each logging call writes one line to standard error instead of an ETW event.
using System;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Diagnostics
{
    public enum LoggingLevel
    {
        Verbose,
        Information,
        Warning,
        Error,
        Critical,
    }

    public interface ILoggingChannel
    {
    }

    public class LoggingFields
    {
    }

    public class LoggingOptions
    {
    }

    public class LoggingChannel : ILoggingChannel, IDisposable
    {
        private readonly string _name;

        public LoggingChannel(string name)
        {
            _name = name;
        }

        /// <summary>
        /// No session listens to this channel, so the event is never raised.
        /// </summary>
        public event TypedEventHandler<ILoggingChannel, object> LoggingEnabled;

        public void LogEvent(string eventName)
        {
            Write(LoggingLevel.Verbose, eventName);
        }

        public void LogEvent(string eventName, LoggingFields fields)
        {
            Write(LoggingLevel.Verbose, eventName);
        }

        public void LogEvent(string eventName, LoggingFields fields, LoggingLevel level)
        {
            Write(level, eventName);
        }

        public void LogEvent(string eventName, LoggingFields fields, LoggingLevel level, LoggingOptions options)
        {
            Write(level, eventName);
        }

        public void LogMessage(string eventString)
        {
            Write(LoggingLevel.Verbose, eventString);
        }

        public void LogMessage(string eventString, LoggingLevel level)
        {
            Write(level, eventString);
        }

        public void LogValuePair(string value1, int value2)
        {
            Write(LoggingLevel.Verbose, value1 + " = " + value2);
        }

        public void LogValuePair(string value1, int value2, LoggingLevel level)
        {
            Write(level, value1 + " = " + value2);
        }

        public void Dispose()
        {
        }

        private void Write(LoggingLevel level, string text)
        {
            Console.Error.WriteLine(_name + " " + level + ": " + text);
        }
    }
}
