/*
 * Wraps Serilog's global logger for one type T, tagging each event with the name of T, the calling
 * member's name and the managed thread id. The member name comes from CallerMemberName, or from an
 * explicit argument when a caller passes one. Each logging method pushes a short-lived enricher
 * onto LogContext for just one write, so the member name is attached only to that event.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Reactive.Bindings;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;

namespace ValtaVik.Services.Logging
{
    public class Log<T> : ILog
    {
        /// <summary>
        /// Sets ThreadID only if no earlier enricher already set it, but overwrites MemberName, so
        /// the enricher pushed last decides the member name.
        /// </summary>
        private class LogEventEnricher : ILogEventEnricher
        {
            private readonly string _methodName;

            public LogEventEnricher(string methodName)
            {
                _methodName = methodName;
            }

            public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
            {
                logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ThreadID",
                    Thread.CurrentThread.ManagedThreadId, false));

                logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("MemberName",
                    _methodName, false));
            }
        }

        private readonly Serilog.ILogger _logger;

        public Log()
        {
            // Reads Serilog.Log.Logger when this instance is built, so a static Log field keeps
            // whichever global logger existed at that moment.
            _logger = Serilog.Log.Logger.ForContext("ClassName", typeof(T).Name, false);
        }

        public void Debug(string message, [CallerMemberName] string memberName = "")
        {
        }

        public void Verbose(string message, [CallerMemberName] string memberName = "")
        {
            // Disposing the pushed handle removes the enricher again, so this member name is not
            // attached to later events on the same thread or async flow.
            using (LogContext.Push(new LogEventEnricher(memberName)))
            {
                _logger.Verbose(message);
            }
        }

        public void Info(string message, [CallerMemberName] string memberName = "")
        {
            using (LogContext.Push(new LogEventEnricher(memberName)))
            {
                _logger.Information(message);
            }
        }

        public void Error(string message, [CallerMemberName] string memberName = "")
        {
            using (LogContext.Push(new LogEventEnricher(memberName)))
            {
                _logger.Error(message);
            }
        }

        public void Error(string message, Exception exception, [CallerMemberName] string memberName = "")
        {
            using (LogContext.Push(new LogEventEnricher(memberName)))
            {
                // Writes the exception's type name, message and stack trace into the text, and
                // also passes the exception object to Serilog. For example, a TimeoutException
                // adds a line "TimeoutException:" plus its message, then the stack.
                _logger.Error(
                    message + Environment.NewLine + exception.GetType().Name + ":" + exception.Message +
                    Environment.NewLine + exception.StackTrace, exception);
            }
        }
    }
}
