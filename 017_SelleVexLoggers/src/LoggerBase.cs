/*
 * Gives each derived logger class a lazily created singleton and an NLog logger named after that
 * class. Every message is written at Trace level, prefixed with the calling member's name. Static
 * fields belong to each closed generic type, so every subclass keeps its own instance and lock.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using GarbeVio;
using NLog;

namespace SelleVex.Loggers
{
    public abstract class LoggerBase<T> : IEdLogger where T : new()
    {
        private static readonly object _locker = new object();
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        // Checked again under the lock so that two threads passing the first check
                        // create only one instance.
                        if (_instance == null)
                        {
                            _instance = new T();
                        }
                    }
                }
                return _instance;
            }
        }

        private readonly Logger _loggerInstance;
        protected Logger LoggerInstance => _loggerInstance;

        internal LoggerBase()
        {
            _loggerInstance = NLog.LogManager.GetLogger(typeof(T).Name);
        }

        public void Write(string message, [CallerMemberName] string callerMemberName = "")
        {
            // CallerMemberName supplies the caller's name, so a call from Save with "done" logs
            // "Save: done".
            LoggerInstance.Trace(callerMemberName + ": " + message);
        }

        public void Write(Exception exception, [CallerMemberName] string callerMemberName = "")
        {
            LoggerInstance.Trace(callerMemberName + ": " + exception.GetRootMessage());
        }

        public void Write(string message, Exception exception, [CallerMemberName] string callerMemberName = "")
        {
            LoggerInstance.Trace(callerMemberName + ": " + exception.GetRootMessage() + " (" + message + ")");
        }
    }
}
