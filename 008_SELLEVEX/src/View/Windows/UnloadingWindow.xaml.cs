/*
 * Lets the user pick logical folders, an outgoing date range and an incoming date range, then
 * exports the matching data to Excel on a background task while the window stays disabled. The
 * busy flag and status text live in SharedVariables, not in the window, so a window built while an
 * export from an earlier instance is still running picks them up and opens disabled.
 * Button_Unload_Click gathers every parameter on the UI thread and hands them to StartUnloading on
 * a thread-pool thread. StartUnloading's finally block resets the shared state, re-enables the
 * window through the Dispatcher and clears the unload lists.
 */
using GarbeVio;
using DravoLio;
using SelleVex.Controller;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для UnloadingWindow.xaml
    /// </summary>
    public partial class UnloadingWindow : Window
    {
        #region Конструкторы
        public UnloadingWindow()
        {
            InitializeComponent();
            // The admin procedures checkbox is made visible only with an OAIS license; otherwise
            // it keeps the visibility set in the markup.
            if (LicenseChecker.Contains_OAIS_ANY) CheckBox_AdminProc.Visibility = Visibility.Visible;
            // Restores the state of a running export: the shared status text is shown and the
            // whole window is disabled, so a second export cannot be started from here.
            if (SharedVariables.UnloadingIsBusy)
            {
                TextBlock_StatusBar.Text = SharedVariables.UnloadingStatusBarText;
                this.IsEnabled = false;
            }
        }
        #endregion

        #region Обработчики событий
        /// <summary>
        /// Обработчик сохранения файла в Excel
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Аргументы события</param>
        private void Button_Unload_Click(Object sender, RoutedEventArgs e)
        {
            // Составляем список отмеченных для выгрузки папок
            HashSet<LogicFolderKind> folderList = new HashSet<LogicFolderKind>();
            // Each checked box adds its folder kind; the set holds each kind once.
            if (CheckBox_Out_AllSent.IsChecked.Value) folderList.Add(LogicFolderKind.Out_AllSent);
            if (CheckBox_Out_AllSentNotDelivered.IsChecked.Value) folderList.Add(LogicFolderKind.Out_AllSentNotDelivered);
            if (CheckBox_Out_AllSentDeliveredDispatcher.IsChecked.Value) folderList.Add(LogicFolderKind.Out_AllSentDeliveredDispatcher);
            if (CheckBox_Out_AllSentDeliveredDispatcherError.IsChecked.Value) folderList.Add(LogicFolderKind.Out_AllSentDeliveredDispatcherError);
            if (CheckBox_Out_AllSentDeliveredAddressee.IsChecked.Value) folderList.Add(LogicFolderKind.Out_AllSentDeliveredAddressee);
            if (CheckBox_Out_AllSentDeliveredAddresseeError.IsChecked.Value) folderList.Add(LogicFolderKind.Out_AllSentDeliveredAddresseeError);
            if (CheckBox_Out_AllSentRegistered.IsChecked.Value) folderList.Add(LogicFolderKind.Out_AllSentRegistered);
            if (CheckBox_Out_AllSentRefused.IsChecked.Value) folderList.Add(LogicFolderKind.Out_AllSentRefused);
            if (CheckBox_In_ToRegister.IsChecked.Value) folderList.Add(LogicFolderKind.In_ToRegister);
            if (CheckBox_In_Registered.IsChecked.Value) folderList.Add(LogicFolderKind.In_Registered);
            if (CheckBox_In_RefusedDelivery.IsChecked.Value) folderList.Add(LogicFolderKind.In_RefusedDelivery);
            if (CheckBox_In_RefusedRegistration.IsChecked.Value) folderList.Add(LogicFolderKind.In_RefusedRegistration);
            if (CheckBox_In_ErrorDocuments.IsChecked.Value) folderList.Add(LogicFolderKind.In_ErrorDocuments);
            if (CheckBox_In_ErrorReceipts.IsChecked.Value) folderList.Add(LogicFolderKind.In_ErrorReceipts);

            // With no folder checked, the handler warns and returns before touching the busy
            // state, so the window stays enabled.
            if (folderList.Count == 0)
            {
                DialogFactory.ShowMessage("В параметрах не выбрана ни одна логическая папка. Выберите логическую папку для выгрузки данных.", MelviliaMsgBoxFlags.Warning);
                return;
            }
            // Параметры вывода данных из БД
            Boolean oneFile, adminProc;
            DateTime dateOutFrom, dateOutTo, dateInFrom, dateInTo;
            oneFile = CheckBox_OneFile.IsChecked.Value;
            adminProc = CheckBox_AdminProc.IsChecked.Value;
            // An empty "from" date becomes DateTime.MinValue, the earliest date DateTime can hold.
            DateTime dtOutFrom = DatePicker_Out_From.SelectedDate ?? new DateTime();
            // An empty "to" date, or one equal to DateTime.MinValue, falls back to DateTime.Now.
            DateTime dtOutTo = !DatePicker_Out_To.SelectedDate.HasValue || DatePicker_Out_To.SelectedDate.Value == new DateTime() ? DateTime.Now : DatePicker_Out_To.SelectedDate.Value;
            DateTime dtInFrom = DatePicker_In_From.SelectedDate ?? new DateTime();
            DateTime dtInTo = !DatePicker_In_To.SelectedDate.HasValue || DatePicker_In_To.SelectedDate.Value == new DateTime() ? DateTime.Now : DatePicker_In_To.SelectedDate.Value;
            // Приводим дату "по" к виду 10.05.2018 23:59:59 для включения полных суток.
            dateOutFrom = dtOutFrom;
            // The time of day is dropped whether it came from the picker or from DateTime.Now;
            // e.g. a fallback of 14:30 today becomes 23:59:59 today, so records from later today
            // still fall inside the range.
            dateOutTo = new DateTime(dtOutTo.Year, dtOutTo.Month, dtOutTo.Day, 23, 59, 59);
            dateInFrom = dtInFrom;
            dateInTo = new DateTime(dtInTo.Year, dtInTo.Month, dtInTo.Day, 23, 59, 59);
            // Выводим данные
            SharedVariables.UnloadingIsBusy = true;
            SharedVariables.UnloadingStatusBarText = "Пожалуйста, подождите. Идёт выгрузка данных.";
            // The flag is set before the task starts, and IsEnabled is derived from it, so this
            // window and any window opened in the meantime show the export as running.
            this.IsEnabled = !SharedVariables.UnloadingIsBusy;
            TextBlock_StatusBar.Text = SharedVariables.UnloadingStatusBarText;
            // The task is not awaited, so the handler returns at once. Every value is passed in as
            // an argument, so the background thread never reads the controls, and all exceptions
            // are caught inside StartUnloading.
            Task.Run(() => StartUnloading(folderList, oneFile, adminProc, dateOutFrom, dateOutTo, dateInFrom, dateInTo));
        }

        private void StartUnloading(HashSet<LogicFolderKind> folderList, Boolean oneFile, Boolean adminProc,
            DateTime dateOutFrom, DateTime dateOutTo, DateTime dateInFrom, DateTime dateInTo)
        {
            try
            {
                // Runs on a thread-pool thread, so any access to this window's controls has to go
                // through the Dispatcher, as the finally block does.
                MelviliaFolderUtils.Restore_Dictionaries_Folders();
                DataUnloader.UnloadData(folderList, oneFile, adminProc, dateOutFrom, dateOutTo, dateInFrom, dateInTo);
                Toaster.Show("Выгрузка данных в Excel завершена.", false, NotificationType.Info);
            }
            catch (Exception e)
            {
                DialogFactory.ShowMessage("Ошибка при выгрузке данных в Excel: " + e.GetRootMessage(), MelviliaMsgBoxFlags.Error);
            }
            finally
            {
                // Runs after both success and failure, so the busy flag is cleared and later
                // windows open enabled.
                SharedVariables.UnloadingIsBusy = false;
                SharedVariables.UnloadingStatusBarText = string.Empty;
                // Invoke blocks until the UI thread has applied the changes; setting IsEnabled or
                // the status text from the background thread directly would throw.
                this.Dispatcher.Invoke(() =>
                {
                    this.IsEnabled = !SharedVariables.UnloadingIsBusy;
                    TextBlock_StatusBar.Text = SharedVariables.UnloadingStatusBarText;
                });
                // Чистим данные
                UnloadListInErrorDocuments.Instance.Data.Clear();
                UnloadListInErrorReceipts.Instance.Data.Clear();
                UnloadListInNotRegistered.Instance.Data.Clear();
                UnloadListInRegistered.Instance.Data.Clear();
                UnloadListOutAllSent.Instance.Data.Clear();
            }
        }
        /// <summary>
        /// Обработчик закрытия окна сохранения в Excel
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Аргументы события</param>
        private void Button_Cancel_Click(Object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Открывает проводник на папке с выгрузками
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Open_Click(Object sender, RoutedEventArgs e)
        {
            // The folder is the UnloadExcel subfolder of the logs folder. Process.Start on a
            // directory path opens it in the shell.
            string outFile = Path.Combine(SharedSettings.FolderLogs, "UnloadExcel");
            try
            {
                Process.Start(outFile);
            }
            catch
            {
                // Any failure of Process.Start is reported as a missing directory.
                DialogFactory.ShowMessage($"Отсутствует каталог \"{outFile}\"", MelviliaMsgBoxFlags.Warning);
                return;
            }
        }
        #endregion
    }
}
