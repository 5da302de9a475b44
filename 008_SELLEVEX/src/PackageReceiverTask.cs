/*
 * Runs one background loop, started once through a lazily created singleton, that takes the
 * package-processing turn through StreamOwnerRepo and processes incoming packages while the
 * licence stays valid. Each cycle waits for all four database settings, claims the turn, re-checks
 * the licence and calls DoProcessIncomingMessagesAndSendOaisAsync, which processes packages,
 * records the "Semaphore" item, then sends OAIS messages, registers incoming OAIS documents (when
 * OAIS manual registration is off) and sends awaiting receipts. Between cycles it
 * waits the configured interval in one-second steps, re-claiming the turn and watching the
 * cancellation token. A licence failure, out-of-memory, or any other exception escaping the cycle
 * ends the loop, and the first two also close the main window.
 */
using GarbeVio;

using SelleVex.Controller;
using SelleVex.Delo;
using SelleVex.Extensions;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using SELLEVEX.View.Windows;

using System;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SELLEVEX
{
    sealed class PackageReceiverTask : BaseWorkThread
    {
        /// <summary>
        /// Lazy with its default thread-safe mode builds the instance once, even if Instance is
        /// first read from several threads.
        /// </summary>
        static readonly Lazy<PackageReceiverTask> lazy = new Lazy<PackageReceiverTask>(() => new PackageReceiverTask());

        public static PackageReceiverTask Instance => lazy.Value;

        /// <summary>
        /// Starts the loop only when the licence check returns an empty message; on failure
        /// IsInitialized stays false, so a later call tries again. A missing licence passes null
        /// key and expiry to the checker.
        /// </summary>
        public override void Initialize()
        {
            if (IsInitialized) return;

            Melvilia_Licence_VM lic = Melvilia_Licence_Repository.ReadLicence();
            string errorMessage = LicenseChecker.CheckLicense(lic?.Key, lic?.ExpiredTs,
                SharedSettings.Current.CurrentOrganizationId);

            if (string.IsNullOrEmpty(errorMessage))
            {
                TokenSource = new CancellationTokenSource();
                // Task.Run keeps the long-running loop off the calling thread, and the loop ends
                // only through its own break statements.
                Task.Run(() => DoDownloadAsync(TokenSource.Token));
                IsInitialized = true;
            }
        }

        async Task DoDownloadAsync(CancellationToken ct)
        {
            IsWorking = true;
            // The handler stays subscribed only while the loop runs and is removed once any break
            // leaves it.
            PackageProcessor.ErrorFounded += PackageProcessor_ErrorFounded;

            while (true)
            {
                // Until every connection setting is filled in, the loop only sleeps five seconds
                // per pass and never touches the database.
                if (string.IsNullOrEmpty(SharedSettings.Current.MelviliaDatabaseServer)
                    || string.IsNullOrEmpty(SharedSettings.Current.MelviliaDatabaseName)
                    || string.IsNullOrEmpty(SharedSettings.Current.MelviliaDatabaseLogin)
                    || string.IsNullOrEmpty(SharedSettings.Current.GetMelviliaDatabasePassword()))
                {
                    if (ct.IsCancellationRequested)
                    {
                        IsWorking = false;
                        break;
                    }
                    Thread.Sleep(5000);
                }
                else
                {
                    try
                    {
                        // Processing runs only when this instance is next in line and
                        // MarkMeAsActual succeeds; otherwise the cycle goes straight to the wait.
                        bool isMeNext = StreamOwnerRepo.IsMeNextOwner();
                        if (isMeNext)
                        {
                            if (StreamOwnerRepo.MarkMeAsActual())
                            {
                                StreamOwnerRepo.NotifyActualSafe();

                                // The licence is read again on every cycle, so one that expires
                                // while the application runs stops the loop at the next turn.
                                Melvilia_Licence_VM lic = Melvilia_Licence_Repository.ReadLicence();
                                string errorMessage =
                                    LicenseChecker.CheckLicense(lic?.Key, lic?.ExpiredTs,
                                        SharedSettings.Current.CurrentOrganizationId);

                                if (string.IsNullOrEmpty(errorMessage))
                                {
                                    await DoProcessIncomingMessagesAndSendOaisAsync(ct);
                                }
                                else
                                {
                                    DialogFactory.ShowMessage(
                                        errorMessage,
                                        MelviliaMsgBoxFlags.Error);

                                    // ProcessExit works with the WPF main window, so it is
                                    // marshalled to the UI thread with Dispatcher.Invoke.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        if (Application.Current.MainWindow is MainWindow wnd)
                                        {
                                            IsWorking = false;
                                            wnd.ProcessExit(false, "Приложение будет закрыто");
                                        }
                                    });

                                    IsWorking = false;
                                    break;
                                }
                            }
                        }

                        // Gives up the actual-owner record after processing if this instance is no
                        // longer next in line.
                        if (!StreamOwnerRepo.IsMeNextOwner()) StreamOwnerRepo.DeleteMyActualStreamOwnerSafe();

                        int i = 0;
                        // With an interval of 60 the loop sleeps sixty one-second steps, so
                        // cancellation or a change of turn is noticed within about a second; an
                        // interval of zero or less skips the wait entirely.
                        int packIntervalSec = OpsInDb.Main.GetPackagesIntervalSec();

                        while (i < packIntervalSec)
                        {
                            i++;
                            Thread.Sleep(1000);

                            isMeNext = StreamOwnerRepo.IsMeNextOwner();
                            if (isMeNext)
                            {
                                // Re-claiming each second keeps this instance marked as actual
                                // while it remains next owner.
                                if (StreamOwnerRepo.MarkMeAsActual()) StreamOwnerRepo.NotifyActualSafe();
                            }

                            if (ct.IsCancellationRequested)
                            {
                                StreamOwnerRepo.DeleteMyActualStreamOwnerSafe();
                                IsWorking = false;
                                break;
                            }
                        }

                        // The break inside the wait loop only leaves the wait; this one leaves the
                        // outer loop.
                        if (ct.IsCancellationRequested) break;
                    }
                    catch (OutOfMemoryException)
                    {
                        // Out-of-memory also arrives here when rethrown from
                        // DoProcessIncomingMessagesAndSendOaisAsync, and it closes the application
                        // the same way as a licence failure.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (Application.Current.MainWindow is MainWindow wnd)
                            {
                                IsWorking = false;
                                wnd.ProcessExit(false, "Приложение будет закрыто");
                            }
                        });

                        IsWorking = false;
                        break;
                    }
                    catch (SqlException sEx)
                    {
                        // A database error raised directly in the cycle is logged, shown with its
                        // server name, and ends the loop after releasing the owner record.
                        IsWorking = false;

                        string msg = Exts_General.GetRootMessage(sEx);
                        ReceiverLogger.Instance.Write("DownloadAndParsePackages: " + msg, nameof(DoDownloadAsync));
                        Toaster.Show("Ошибка связи с сервером " + sEx.Server + ": " + sEx.Message, true);

                        StreamOwnerRepo.DeleteMyActualStreamOwnerSafe();

                        break;
                    }
                    catch (Exception cm)
                    {
                        // For any other exception the inner exception is examined: a wrapped
                        // SqlException is reported with its server, anything else with its root
                        // message, and both raise the stream-down event and stop the loop.
                        Exception ex = cm;

                        IsWorking = false;
                        StreamOwnerRepo.NotifyActualSafe();

                        cm = ex.InnerException;
                        if (cm is SqlException se)
                        {
                            string exm = Exts_General.GetRootMessage(se);
                            ReceiverLogger.Instance.Write("DownloadAndParsePackages: " + exm,
                                nameof(DoDownloadAsync));
                            Toaster.Show("Получение пакетов:\r\n" +
                                         "Поток скачивания пакетов остановлен. Для корректной работы модуля перезапустите ИПО.\r\n\r\n" +
                                         se.Message + ". Сервер: " + se.Server, true);

                            TempStatic.RaiseOnReceiveStreamDown(exm);
                        }
                        else
                        {
                            string exm = Exts_General.GetRootMessage(ex);
                            ReceiverLogger.Instance.Write("DownloadAndParsePackages: " + exm,
                                nameof(DoDownloadAsync));
                            Toaster.Show("Получение пакетов:\r\n" +
                                         "Поток скачивания пакетов остановлен. Для корректной работы модуля перезапустите ИПО.\r\n\r\n" +
                                         exm, true);

                            TempStatic.RaiseOnReceiveStreamDown(exm);
                        }

                        StreamOwnerRepo.DeleteMyActualStreamOwnerSafe();

                        break;
                    }
                }
            }

            PackageProcessor.ErrorFounded -= PackageProcessor_ErrorFounded;
        }

        /// <summary>
        /// Forwards the processor's error text to a toast notification.
        /// </summary>
        void PackageProcessor_ErrorFounded(object sender, string e)
        {
            Toaster.Show(e, true);
        }


        /// <summary>
        /// Records "Semaphore" as 0 on success and 1 on failure. Out-of-memory is rethrown to the
        /// caller's loop; cancellation is only logged. OAIS messages and receipts are sent after
        /// success, after cancellation, and after the 30-second pause that follows other errors.
        /// </summary>
        public async Task DoProcessIncomingMessagesAndSendOaisAsync(CancellationToken ct)
        {
            try
            {
                SharedVariables.ReceiverPackagesCount = 0;

                await PackageProcessor.GetAndProcessAsync(ct);

                // The tray icon is reset to the normal state only after a successful pass;
                // failures switch it to the error icon below.
                MainWindow.Instance.MyNotifyIcon.Icon = TempStatic.GetStateIcon(AppIconKind.Normal_1);

                SharedVariables.RaiseOnNewPackagesReceived();
                System_Item_Repository.SetItem("Semaphore", 0);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (TaskCanceledException tce)
            {
                System_Item_Repository.SetItem("Semaphore", 1);
                ReceiverLogger.Instance.Write("DoProcessIncomingMessagesAndSendOaisAsync: " + Exts_General.GetRootMessage(tce), nameof(DoProcessIncomingMessagesAndSendOaisAsync));
            }
            catch (Exception ex)
            {
                System_Item_Repository.SetItem("Semaphore", 1);

                Exception re = ex.GetRootException();

                MainWindow.Instance.MyNotifyIcon.Icon = TempStatic.GetStateIcon(AppIconKind.Error_3);

                // A root SocketException gets a message about the lost connection; every other
                // error gets its root message.
                if (re is SocketException se)
                {
                    string msg = @"Получение пакетов: Отсутствует связь с мОАИС. Поток скачивания пакетов приостановлен. " +
                        se.Message;

                    Toaster.Show(msg, false);
                    ReceiverLogger.Instance.Write(msg, nameof(DoProcessIncomingMessagesAndSendOaisAsync));
                }
                else
                {
                    string exm = Exts_General.GetRootMessage(ex);
                    string msg = @"Получение пакетов: Поток скачивания пакетов приостановлен. " + exm;

                    Toaster.Show(msg, false, NotificationType.Error, true);
                    ReceiverLogger.Instance.Write(msg, nameof(DoProcessIncomingMessagesAndSendOaisAsync));
                }

                try
                {
                    // Pausing 30 seconds delays the next attempt; if the token is cancelled during
                    // the pause, the method returns without sending OAIS messages or receipts.
                    await Task.Delay(30000, ct);
                    ReceiverLogger.Instance.Write("Работа потока продолжена",
                        nameof(DoProcessIncomingMessagesAndSendOaisAsync));
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }

            await SendOaisAsync();
            await RegisterOaisAsync();
            SendAwaitingReceipts();
        }

        /// <summary>
        /// Авторегистрация входящих ОАИС (TheadKind.AutoSendAndRegister): при лицензии ОАИС, если ручная регистрация
        /// ОАИС не включена, все документы ListInToRegisterOais регистрируются по картотеке и группе из настроек ОАИС.
        /// Ошибка пишется в журнал и не останавливает получение.
        /// </summary>
        static async Task RegisterOaisAsync()
        {
            try
            {
                if (!LicenseChecker.Contains_OAIS_ANY || OpsInDb.Main.OaisEnableManualRegistration) return;

                using (var db = new MelviliaDatabaseContext(null))
                {
                    db.Faster();
                    await ListInToRegisterOais.Instance.RefreshAsync(db);
                }
                await DocumentRegistrator.Instance.RegisterOaisAsync(null);
            }
            catch (Exception ex)
            {
                InOaisLogger.Instance.Write($"Авторегистрация ОАИС: {ex.GetRootMessage()}", nameof(RegisterOaisAsync));
            }
        }

        /// <summary>
        /// Sends only when the licence flag Contains_OAIS_ANY is set. A failure is shown in a
        /// dialog and logged but not rethrown, so receipts are still sent afterwards.
        /// </summary>
        static async Task SendOaisAsync()
        {
            try
            {
                if (LicenseChecker.Contains_OAIS_ANY) await RCSender.SendOaisAsync();
            }
            catch (Exception ex)
            {
                string message = $"Возникла критическая ошибка при отправке ОАИС:\r\n{ex}";
                DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Error);
                OutOaisLogger.Instance.Write(message, nameof(SendOaisAsync));
            }
        }

        static void SendAwaitingReceipts()
        {
            try
            {
                // All exceptions from sending receipts are swallowed, so a receipt failure never
                // stops the download loop.
                var rw = new BaseReceiptSender();
                rw.SendNotSendedReciepts();
            }
            catch { }
        }
    }
}
