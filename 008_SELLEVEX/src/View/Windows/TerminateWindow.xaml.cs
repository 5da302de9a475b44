/*
 * Ожидание остановки фоновой задачи при выходе из ИПО: окно раз в полсекунды смотрит на признак
 * работы задачи и закрывается, когда задача завершилась.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для TerminateWindow.xaml
    /// </summary>
    public partial class TerminateWindow : Window
    {
        private readonly TheadKind _kind;
        private readonly DispatcherTimer _timer;

        public TerminateWindow(TheadKind kind, string text)
        {
            InitializeComponent();
            _kind = kind;
            textTB.Text = text;
            // Polls every 500 ms. The timer starts only in Window_Loaded, so no tick can call
            // Close before the window is shown.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            _timer.Tick += Timer_Tick;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _timer.Start();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stopping the timer on close prevents further ticks from calling Close on a window
            // that is already closed.
            _timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            BaseWorkThread task = GetTask(_kind);
            // An unknown kind or a missing instance gives null, and the window then closes on the
            // first tick.
            if (task == null || !task.IsWorking)
                Close();
        }

        private static BaseWorkThread GetTask(TheadKind kind)
        {
            switch (kind)
            {
                case TheadKind.ActivityUpdaterTask:
                    return ActivityUpdater_Thread.Instance;
                case TheadKind.PackageReceiverTask:
                    return PackageReceiverTask.Instance;
                case TheadKind.PackageSenderTask:
                    return SenderThread.Instance;
                default:
                    // Any TheadKind not listed here has no task to wait for.
                    return null;
            }
        }
    }
}
