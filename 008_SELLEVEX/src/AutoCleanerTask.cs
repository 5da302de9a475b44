/*
 * One-shot background cleanup that runs only when automatic deletion is enabled. After a 5-second
 * delay, it asks a Cleaner in Auto mode for packages to delete. It then deletes them with the
 * task's token and writes a completion entry to the data-cleaning log.
 */
using SelleVex.Loggers;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SELLEVEX
{
    internal sealed class AutoCleanerTask
        : BaseWorkThread
    {
        #region /// С Т А Т И Ч Е С К И Е ///
        private static readonly Lazy<AutoCleanerTask> lazy =
            new Lazy<AutoCleanerTask>(() => new AutoCleanerTask());

        public static AutoCleanerTask Instance
        {
            get { return lazy.Value; }
        }
        #endregion



        public override void Initialize()
        {
            // The setting is checked before IsInitialized, so a disabled run leaves the task
            // uninitialized, and a later call made after the setting is enabled can still start
            // it.
            if (SharedSettings.Current.AutoDelete_Enabled == false)
                return;

            if (IsInitialized)
                return;

            TokenSource = new CancellationTokenSource();
            Task.Run(async () => await DoWorkAsync(TokenSource.Token));
            IsInitialized = true;
        }

        private async Task DoWorkAsync(CancellationToken token)
        {
            try
            {
                // A cancellation during the delay is swallowed, so the search still runs. Only
                // ClearDataByTaskAsync receives the token.
                await Task.Delay(5000, token);
            }
            catch (TaskCanceledException)
            {
            }

            Cleaner cc = new Cleaner(ClearMode.Auto);
            List<PackageToDeleteVM> delPacks = await cc.FindPacketsForTaskAsync();

            // With nothing found, the task ends without writing a log entry.
            if (delPacks.Count == 0)
                return;

            await cc.ClearDataByTaskAsync(delPacks, token);

            DataCleaningLogger.Instance.Write($"{ClearMode.Auto}: Удаление завершено.");
        }
    }
}
