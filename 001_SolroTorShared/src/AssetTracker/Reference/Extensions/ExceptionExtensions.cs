/*
 * Builds a text dump of an exception's type, message and stack trace, and recurses into every
 * inner exception of an AggregateException under a numbered header.
 */
using System;
using System.Text;

namespace AssetTracker.Reference.Extensions
{
    public static class ExceptionExtensions
    {
        public static string ToStringVerbose(this Exception e)
        {
            var sb = new StringBuilder();
            ToStringVerbose(e, sb);
            return sb.ToString();
        }

        private static void ToStringVerbose(Exception e, StringBuilder sb)
        {
            sb.Append($"{e.GetType()} {e.Message}\n{e.StackTrace}\n");
            var aggregateException = e as AggregateException;
            if (aggregateException != null)
            {
                for (var i = 0; i < aggregateException.InnerExceptions.Count; i++)
                {
                    sb.Append($"Inner exception #{i}:\n");
                    // Recursion writes into the same builder, so nested aggregates come out
                    // depth-first; the InnerException of a non-aggregate exception is not walked.
                    ToStringVerbose(aggregateException.InnerExceptions[i], sb);
                }
            }
        }
    }
}
