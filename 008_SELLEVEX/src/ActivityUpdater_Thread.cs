/*
 * Background singleton that records the current user's activity roughly every 15 seconds. When the
 * logged-in user changes, it clears the previous user's activity record, unless CancelClear was
 * called. On cancellation it clears the current user's record and exits. On any failure it shows a
 * critical message, stops itself and asks the application to close through
 * SharedVariables.RequestSuicide.
 */
using GarbeVio;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace SELLEVEX
{
    internal sealed class ActivityUpdater_Thread
        : BaseWorkThread
    {
        /// <summary>
        /// Starts at 0, and ClearActivity ignores 0, so the first user seen causes no clear.
        /// </summary>
        private int _lastUserId;



        #region /// С Т А Т И Ч Е С К И Е ///
        private static readonly Lazy<ActivityUpdater_Thread> lazy =
            new Lazy<ActivityUpdater_Thread>(() => new ActivityUpdater_Thread());

        public static ActivityUpdater_Thread Instance
        {
            get { return lazy.Value; }
        }
        #endregion



        #region /// С В О Й С Т В А ///

        private bool _cancelClear
        {
            get;
            set;
        }

        #endregion



        /// <summary>
        /// A repeated call returns early, so only one loop runs. The loop runs on a thread-pool
        /// task and is stopped through TokenSource.
        /// </summary>
        public override void Initialize()
        {
            if (IsInitialized)
                return;

            TokenSource = new CancellationTokenSource();
            Task.Run(() => DoWork(TokenSource.Token));
            IsInitialized = true;
        }

        /// <summary>
        /// Activity is recorded right away, then after each wait of 15 one-second sleeps. The token
        /// is checked every second, so a cancellation is noticed within about a second.
        /// </summary>
        private void DoWork(CancellationToken token)
        {
            IsWorking = true;
            int secondsSinceUpdate = 0;

            while (true)
            {
                UpdateActivityInternal();

                // Set to false by UpdateActivityInternal after a failure; that failure path has
                // already cancelled the token and requested shutdown.
                if (IsWorking == false)
                    return;

                while (secondsSinceUpdate < 15)
                {
                    secondsSinceUpdate += 1;
                    System.Threading.Thread.Sleep(1000);

                    if (token.IsCancellationRequested)
                    {
                        // Errors while clearing on shutdown are swallowed, so the loop always
                        // ends. This clear runs even when CancelClear was called.
                        try
                        {
                            ClearActivity(SharedSettings.Current.UserId);
                        }
                        catch
                        {
                        }
                        IsWorking = false;
                        return;
                    }
                }
                secondsSinceUpdate = 0;
            }

        }

        private void UpdateActivityInternal()
        {
            // A UserId of 0 means no user is logged in, so nothing is recorded.
            if (SharedSettings.Current.UserId == 0)
                return;

            try
            {
                // When the user has switched, the old user's record is cleared before the new
                // user's activity is written.
                if(_lastUserId != SharedSettings.Current.UserId)
                {
                    if(_cancelClear == false)
                    {
                        ClearActivity(_lastUserId);
                    }
                    _lastUserId = SharedSettings.Current.UserId;
                }
                Melvilia_User_Activity_Repository.UpdateActivity(SharedSettings.Current.UserId);
            }
            catch (Exception ex)
            {
                // A SqlException wrapped as the inner exception is reported with its server name;
                // any other error is reported with its root message.
                if (ex.InnerException is SqlException se)
                    DialogFactory.ShowMessage($"Поток отслеживания действий пользователя остановлен. Причина: {se.Message} (сервер: {se.Server}). ИПО закрыто. Для дальнейшей работы нажмите ОК и запустите ИПО.", MelviliaMsgBoxFlags.Error);
                else
                    DialogFactory.ShowMessage($"Поток отслеживания действий пользователя остановлен. Причина: {ex.GetRootMessage()}. ИПО закрыто. Для дальнейшей работы нажмите ОК и запустите ИПО.", MelviliaMsgBoxFlags.Error);
                IsWorking = false;
                TokenSource.Cancel();
                SharedVariables.RequestSuicide();
            }
        }

        /// <summary>
        /// Only suppresses clearing on a user switch inside UpdateActivityInternal, and nothing
        /// here resets the flag.
        /// </summary>
        public void CancelClear()
        {
            _cancelClear = true;
            return;
        }
        private void ClearActivity(int userId)
        {
            if (userId != 0)
                Melvilia_User_Activity_Repository.ClearActivity(userId);
        }
    }
}
