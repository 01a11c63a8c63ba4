/*
 * Logging contract at Debug, Verbose, Info and Error levels, one Error overload taking an
 * exception; CallerMemberName fills memberName with the calling member, so callers pass only the
 * message.
 */
using System;
using System.Runtime.CompilerServices;

namespace ValtaVik.Services.Logging
{
    public interface ILog
    {
        void Debug(string message, [CallerMemberName] string memberName = "");
        void Verbose(string message, [CallerMemberName] string memberName = "");
        void Info(string message, [CallerMemberName] string memberName = "");
        void Error(string message, [CallerMemberName] string memberName = "");
        void Error(string message, Exception e, [CallerMemberName] string memberName = "");
    }
}
