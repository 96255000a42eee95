// Stand-in for the VALRELIO platform runtime: only the members this library calls.
using System;
using System.Diagnostics;

namespace VALRELIO.Runtime.Common.Logging
{
    public enum LogLevel
    {
        Verbose,
        Info,
        Warn,
        Warning,
        TraceWarning
    }

    public delegate string FormatMessageHandler(string format, params object[] args);

    public interface IGTPLog
    {
        void WriteTraceLog(LogLevel level, string message);
        void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessage);
        void WriteExceptionLog(Exception exception, string message);
        void WriteExceptionLog(Exception exception, Action<FormatMessageHandler> formatMessage);
    }

    /// <summary>
    /// 日志写入 System.Diagnostics.Trace：级别、日志名、格式化后的消息
    /// </summary>
    public static class VALRELIOLogManager
    {
        public static IGTPLog GetLogger(Type type)
        {
            return new TraceLog(type.FullName);
        }

        private class TraceLog : IGTPLog
        {
            private readonly string _name;

            public TraceLog(string name)
            {
                _name = name;
            }

            public void WriteTraceLog(LogLevel level, string message)
            {
                Trace.WriteLine(string.Format("{0} {1}: {2}", level, _name, message));
            }

            public void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessage)
            {
                WriteTraceLog(level, Format(formatMessage));
            }

            public void WriteExceptionLog(Exception exception, string message)
            {
                Trace.WriteLine(string.Format("Error {0}: {1}{2}{3}", _name, message, Environment.NewLine, exception));
            }

            public void WriteExceptionLog(Exception exception, Action<FormatMessageHandler> formatMessage)
            {
                WriteExceptionLog(exception, Format(formatMessage));
            }

            private static string Format(Action<FormatMessageHandler> formatMessage)
            {
                string message = null;
                formatMessage((format, args) => message = string.Format(format, args));
                return message;
            }
        }
    }
}
