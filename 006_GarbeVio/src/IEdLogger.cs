/*
 * Logs a message, an exception or both. CallerMemberName makes the compiler supply the calling
 * member's name when the caller omits it.
 */
using System;
using System.Runtime.CompilerServices;

namespace GarbeVio
{
    public interface IEdLogger
    {
        void Write(string message, [CallerMemberName] string callerMemberName = "");
        void Write(Exception exception, [CallerMemberName] string callerMemberName = "");
        void Write(string message, Exception exception, [CallerMemberName] string callerMemberName = "");
    }
}
