/*
 * Shared shape for the background workers: an Initialize entry point plus the cancellation source
 * and state flags. Only subclasses can change these, because the setters are protected.
 */
using System.Threading;

namespace SELLEVEX
{
    internal abstract class BaseWorkThread
    {
        public abstract void Initialize();



        #region /// С В О Й С Т В А ///

        public CancellationTokenSource TokenSource
        {
            get;
            protected set;
        }

        public bool IsInitialized
        {
            get;
            protected set;
        }

        public bool IsWorking
        {
            get;
            protected set;
        }
        #endregion
    }
}
