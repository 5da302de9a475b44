/*
 * Runs the startup checks against a WPF owner window: it reads saved settings, and if there are
 * none it makes the user fill in a settings dialog. It then loops until both databases answer, and
 * it can also probe a remote endpoint for an authentication token. TryConnectToDatabases calls
 * TryReadSettings again after the user saves settings, so the next pass of its loop runs after a
 * fresh read. Failures are shown in dialogs rather than thrown, except AppKillRequestException,
 * which always propagates.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using SelleVex.Parameters;
using SELLEVEX.View.Windows;
using SelleVex.UI.MessageBox;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using GarbeVio;
using SelleVex.jalneLio;

namespace SELLEVEX
{
    /// <summary>
    /// Класс для различных проверок при запуске программы и не только.
    /// </summary>
    static class OnStartChecker
    {
        #region Методы ##################################################################################################

        /// <summary>
        /// Попытаться прочитать настройки. А если таковых нет, то предложить их создать.
        /// </summary>
        public static void TryReadSettings(Window owner)
        {
            try
            {
                LoggerBase<TraceLogger>.Instance.Write("Чтение настроек...", $"{nameof(TryReadSettings)}");
                // The returned flag tells whether saved settings exist; false sends execution into
                // the first-run branch below.
                bool settsExist = SharedSettings.ReadFromFile(true);
                LoggerBase<TraceLogger>.Instance.Write($"ОК", $"{nameof(TryReadSettings)}");

                // Если настроек нет, предложить их создать
                if (settsExist == false)
                {
                    MessageBox.Show("В ИПО отсутствуют настройки. Выполните настройку ИПО.",
                                    "Настройки",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                    SharedSettings.ApplyNew();
                    SharedSettings.AskToGraf(false, false);
                    // Any SedIsGrafApi value other than graf initialises Hatiko with the EAPI
                    // kind.
                    if (SharedSettings.Current.SedIsGrafApi == SylaVia.DbApi.graf)
                        SelleVex.Delo.Hatiko.Init(SylaVia.DeloApiKind.Graf);
                    else
                        SelleVex.Delo.Hatiko.Init(SylaVia.DeloApiKind.EAPI);

                    SettingsWindow st = new SettingsWindow(owner, 0);
                    // The dialog returns null or false when it is closed without confirming, and
                    // either one sets ForceExit.
                    if (st.ShowDialog() != true) TempStatic.ForceExit = true; // настройки не заданы - App завершает запуск
                }

                // Trace logging is switched on only when everything above finished without
                // throwing.
                SelleVex.Loggers.LogManager.SetEnableTraceLog(true);
            }
            catch (AppKillRequestException) { throw; }
            catch (Exception ex)
            {
                // Other exceptions are reported and swallowed, so the caller carries on with
                // whatever settings were loaded.
                DialogFactory.ShowMessage("Ошибка при подготовке настроек: " + ex.GetRootMessage(),
                                          MelviliaMsgBoxFlags.Error);
            }
        }

        /// <summary>
        /// Попытка доступиться до ИПО и СЭД.
        /// </summary>
        /// <param name="forceExit">Вернёт true, если вышли через нажатие кнопки крестика.</param>
        public static bool TryConnectToDatabases(Window owner, out bool forceExit)
        {
            forceExit = false;
            bool allIsOk = false;
            // Each pass either succeeds, or shows settings and retries, or exits when the user
            // cancels.
            while (allIsOk == false)
            {
                // The parameter objects are created anew on every pass rather than reused.
                MelviliaConnectionParams melviliaSqlConnParams = new MelviliaConnectionParams();
                SedConnectionParams sedSqlConnParams = new SedConnectionParams();
                WaitWindow ww = new WaitWindow(melviliaSqlConnParams, sedSqlConnParams, "запуск", true);
                // WaitWindow runs modally, and its online flags and Errors are read only after it
                // closes.
                ww.ShowDialog();

                if (ww.IsMelviliaOnline && ww.IsSedOnline)
                {
                    allIsOk = true;
                    MelviliaDatabaseMaster.GetMelviliaSqlVersion();
                }
                else
                {
                    DialogFactory.ShowMessage(ww.Errors,
                                              MelviliaMsgBoxFlags.Error);

                    int code = 0;
                    // The code stays 0 when both are online, is 1 for the first database only, and
                    // is 2 when the second is offline; if both are offline the second assignment
                    // wins, so the code is 2.
                    if (ww.IsMelviliaOnline == false) code = 1;
                    if (ww.IsSedOnline == false) code = 2;
                    bool? showSetings = new SettingsWindow(owner, code).ShowDialog();
                    // A null result (window closed) is treated like a cancel.
                    if (showSetings == null || showSetings == false)
                    {
                        forceExit = true;
                        return false;
                    }
                    else
                    {
                        // Saved settings are reread before the loop tries to connect again.
                        if (showSetings == true) TryReadSettings(owner);
                    }
                }
            }
            // Reached only after both checks passed, so this is always true.
            return allIsOk;
        }

        /// <summary>
        /// Проверка доступа к АПК "МАИС" мСМДО
        /// </summary>
        /// <param name="apkUrl">Конечная точка определенного адаптера для получения токена аутентификации</param>
        /// <param name="authPair">Идентификатор и код доступа</param>
        /// <param name="showSuccessMessage">Выводить ли сообшение об успешном завершении, если все прошло успешно</param>
        public static async Task<bool> IsApkOnlineAsync(string apkUrl, string authPair,
                                                        bool showSuccessMessage)
        {
            // The loading window is modeless, and it is closed on both paths before any message
            // box is shown.
            LoadingWindow lw = new LoadingWindow(true, "Подключение к мОАИС...");
            lw.Show();
            bool result = false;

            try
            {
                // Any exception from the token request, whatever its cause, yields false with the
                // root message shown.
                await HttpContext.IsApkOnlineHCAsync(apkUrl, authPair);
                result = true;
                lw.Close();
                
                if (showSuccessMessage)
                    DialogFactory.ShowMessage(
                        "Получение токена прошло успешно. Проверка остальных сервисов маршрутизатора мСМДО не выполнялась.",
                        MelviliaMsgBoxFlags.Information);
            }
            catch (Exception ex)
            {
                result = false;
                lw.Close();
                DialogFactory.ShowMessage("Не удалось получить токен. Причина: " + ex.GetRootMessage(),
                                          MelviliaMsgBoxFlags.Error);
            }
            return result;
        }

        #endregion ####################################################################################################
    }
}
