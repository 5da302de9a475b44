/*
 * Reloads the logical document folders from the database while the main window shows its update
 * state. StartAsync does the work only when UiMessage.DoSomething() returns true. It switches the
 * window into update mode, awaits UpdateFromDbAsync, switches back, redraws the chosen folder and
 * logs memory state. UpdateFromDbAsync refreshes the lists selected by the LogicFolderKind through
 * one shared database context and reports failures itself instead of rethrowing.
 */
using SelleVex.Controller;
using SelleVex.Extensions;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Threading.Tasks;
using SELLEVEX.View.Windows;
using SelleVex.GeneralViewModels;
using GarbeVio;

namespace SELLEVEX
{
    internal sealed class Updater
    {
        public static async Task StartAsync(LogicFolderKind fldKind = LogicFolderKind.All)
        {
            if (UiMessage.DoSomething())
            {
                MainWindow.Instance.ChangeUiForUpdateData(true);

                // UpdateFromDbAsync handles its own exceptions, so the window leaves update mode
                // and the folder is redrawn even when a refresh fails.
                await UpdateFromDbAsync(fldKind);

                MainWindow.Instance.ChangeUiForUpdateData(false);
                MainWindow.Instance.RefreshFolderContent(fldKind, true);
                MemoriLog.LogMemState("Обновлён список документов", true);
            }
        }

        private static async Task UpdateFromDbAsync(LogicFolderKind fldKind)
        {
            try
            {
                // One context is opened for the whole pass and shared by every list refresh, then
                // disposed when the block ends.
                using (var db = new MelviliaDatabaseContext(120))
                {
                    db.Faster();

                    // The to-send list is refreshed with null rather than the shared context.
                    if (fldKind == LogicFolderKind.All || fldKind == LogicFolderKind.Out_ToSend) await ListOutToSend.Instance.RefreshAsync(null);
                    if (fldKind == LogicFolderKind.All || fldKind == LogicFolderKind.Out_Sending) await ListOutSending.Instance.RefreshAsync(db);
                    if (fldKind == LogicFolderKind.All) await ListOutAllSent.Instance.RefreshAsync(db);

                    // The label is set on every pass. When the kind is not All, ListOutAllSent is
                    // not refreshed, so the label shows the count left from its last refresh.
                    MainWindow.Instance.SetSendedAisDocs(string.Format("Сегодня отправлено документов ОАИС: {0}", ListOutAllSent.SendedOaisDocsCount));

                    if (fldKind == LogicFolderKind.All || fldKind == LogicFolderKind.In_ToRegister) await ListInNotRegistered.Instance.RefreshAsync(db);
                    if (fldKind == LogicFolderKind.All)
                    {
                        await ListInRegistered.Instance.RefreshAsync(db);
                        await ListInErrorDocuments.Instance.RefreshAsync(db);
                        await ListInErrorReceipts.Instance.RefreshAsync(db);
                    }

                    // Error receipts are refreshed either as part of All or on their own. For
                    // example, kind Out_Sending refreshes only ListOutSending and the label.
                    if (fldKind == LogicFolderKind.In_ErrorReceipts)
                    {
                        await ListInErrorReceipts.Instance.RefreshAsync(db);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled refresh only resets the tray icon to its normal state and shows no
                // message.
                MainWindow.Instance.MyNotifyIcon.Icon = TempStatic.GetStateIcon(AppIconKind.Normal_1);
            }
            catch (Exception ex)
            {
                // Any other failure shows an error dialog with the root message and stack trace,
                // and the tray icon is switched to its error state.
                DialogFactory.ShowMessage("Ошибка при обновлении информации в логических папках из БД.",
                    MelviliaMsgBoxFlags.Error,
                    ex.GetRootMessage() + "\r\n" + ex.StackTrace, null);

                MainWindow.Instance.MyNotifyIcon.Icon = TempStatic.GetStateIcon(AppIconKind.Error_3);
            }
        }
    }
}
