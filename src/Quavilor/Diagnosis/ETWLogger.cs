/*
 * Writes diagnostic events, text messages, value pairs and exception details to one Windows
 * LoggingChannel, shared through a lazily created singleton. Callers reach it through Instance:
 * the private constructor opens the channel, every logging method forwards to it, and Dispose
 * releases it. Text messages are prefixed with the current ModuleName and with the calling
 * member's name. The CallerMemberName parameters fill in that name when the caller omits it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Windows.Foundation.Diagnostics;


namespace Quavilor.Diagnosis
{
    /// <summary>
    /// Wrapper class of the Windows.Foundation.Diagnostics..::..LoggingChannel class.
    /// This class writes all events and exceptions using the Windows.Foundation.Diagnostics..::..LoggingChannel class.
    /// </summary>
    public class ETWLogger
    {
        private const string Prefix = "PatternLockLogon";
        private string _moduleName = "PatternLockLogon";
        private const string DEFAULT_CHANNEL_NAME = "PatternLockLogon_Channel";

        /// <summary>
        /// Changing ModuleName changes the prefix of every later message, because all callers share
        /// the same object.
        /// </summary>
        public string ModuleName
        {
            set { _moduleName = value; }
            get { return _moduleName; }
        }

        private LoggingChannel channel;
        private static ETWLogger _instance = null;

        public static ETWLogger Instance
        {
            get
            {
                // The first read of Instance creates the logger and its channel; later reads
                // return that same object.
                if (_instance == null)
                {
                    _instance = new ETWLogger();
                }

                return _instance;
            }
        }

        private ETWLogger()
        {
            channel = new LoggingChannel(DEFAULT_CHANNEL_NAME);
            channel.LoggingEnabled += Channel_LoggingEnabled;
        }

        private void Channel_LoggingEnabled(ILoggingChannel sender, object args)
        {

        }

        // 1.LogEvent
        public void LogEvent(string eventName)
        {
            channel.LogEvent(eventName);
        }

        public void LogEvent(string eventName, LoggingFields fields)
        {
           channel.LogEvent(eventName, fields);
        }

        public void LogEvent(string eventName, LoggingFields fields, LoggingLevel level)
        {
            channel.LogEvent(eventName, fields, level);
        }

        public void LogEvent(string eventName, LoggingFields fields, LoggingLevel level, LoggingOptions options)
        {
            channel.LogEvent(eventName, fields, level, options);
        }


        // 2.LogMessage
        public void LogMessage(string eventString, [CallerMemberName] string memberName = "")
        {
            string strEventName = "";
            if (!String.IsNullOrEmpty(_moduleName))
            {
                // Builds the prefix. With ModuleName "PatternLockLogon", caller "Load" and text
                // "start", the message is "[PatternLockLogon][Load] start". Without a member name
                // there is no space, giving "[PatternLockLogon]start".
                strEventName = strEventName + "[" + _moduleName + "]";
            }
            if (!String.IsNullOrEmpty(memberName))
            {
                strEventName = strEventName + "[" + memberName + "] ";
            }
            strEventName += eventString;

            channel.LogMessage(strEventName);
        }

        /// <summary>
        /// Follows the same prefix rules as the overload above, but logs at the given level instead
        /// of the channel's default.
        /// </summary>
        public void LogMessage(string eventString, LoggingLevel level, [CallerMemberName] string memberName = "")
        {
            string strEventName = "";
            if (!String.IsNullOrEmpty(_moduleName))
            {
                strEventName = strEventName + "[" + _moduleName + "]";
            }
            if (!String.IsNullOrEmpty(memberName))
            {
                strEventName = strEventName + "[" + memberName + "] ";
            }
            strEventName += eventString;
            channel.LogMessage(strEventName, level);
        }


        // 3.LogValuePair
        // 3.1 contains values string
        public void LogValuePair(string value1, int value2)
        {
             // Logs a name and an integer value as one entry, with no module or member prefix.
             channel.LogValuePair(value1, value2);
        }

        public void LogValuePair(string value1, int value2, LoggingLevel level)
        {
            channel.LogValuePair(value1, value2, level);
        }


        // 4.WriteException
        public void WriteException(Exception ex, [CallerMemberName] String memberName = "")
        {
            // Exception writing
            string strEventName = "";
            if (!String.IsNullOrEmpty(_moduleName))
            {
                strEventName = strEventName + "[" + _moduleName + "]";
            }
            if (!String.IsNullOrEmpty(memberName))
            {
                strEventName = strEventName + "[" + memberName + "] ";
            }
            strEventName += "Exception is catched!!!!";

            // Only this header line carries the Critical level; the separator, stack trace and
            // exception lines that follow are logged at the default level.
            channel.LogMessage(strEventName, LoggingLevel.Critical);
            channel.LogMessage("-----------------------Exception Call Stack ----------------------");
            // The stack trace comes from the outermost exception only; inner exceptions appear
            // through their ToString text in the loop below.
            channel.LogMessage(ex.StackTrace);
            channel.LogMessage("-----------------------Exception Object ----------------------");
            Exception inner = ex;
            // Walks the InnerException chain and logs each exception's full text, so a wrapper and
            // its cause both appear; the loop ends after the innermost one.
            while (inner != null)
            {
                channel.LogMessage(inner.ToString());
                inner = inner.InnerException;
            }
        }

        public void Dispose()
        {
            // Releases the channel used by every caller of Instance.
            channel.Dispose();
        }

    }
}
