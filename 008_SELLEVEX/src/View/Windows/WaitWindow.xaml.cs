/*
 * Tests the connections to the ИПО and SED databases as soon as the window loads, lists each step
 * in the list box and the trace log, and then closes itself. Callers read IsMelviliaOnline,
 * IsSedOnline and Errors after the window has closed. A null parameter set skips that check and
 * counts as online. One failed check does not stop the other.
 */
using SelleVex.Controller;
using SelleVex.Loggers;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для WaitWindow.xaml
    /// </summary>
    public partial class WaitWindow : Window
    {
        private MelviliaConnectionParams _melviliaData;
        private SedConnectionParams _sedData;
        private string _source;
        private bool _fullCheck;

        /// <summary>
        /// Признак доступности БД ИПО
        /// </summary>
        public bool IsMelviliaOnline { get; private set; }
        /// <summary>
        /// Признак доступности БД СЭД
        /// </summary>
        public bool IsSedOnline { get; private set; }
        /// <summary>
        /// Текст сообщений об ошибках при проверке БД
        /// </summary>
        public String Errors { get; private set; }

        /// <summary>
        /// The window only stores its arguments here; the checks start in Window_Loaded, after the
        /// list box can display progress.
        /// </summary>
        public WaitWindow(MelviliaConnectionParams melviliaData, SedConnectionParams sedData, string source, bool fullCheck)
        {
            InitializeComponent();
            _melviliaData = melviliaData;
            _sedData = sedData;
            _source = source;
            _fullCheck = fullCheck;
        }

        /// <summary>
        /// The method is async void because it is an event handler; RunCheckInternalAsync catches
        /// the exception of each check itself.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await RunCheckInternalAsync();
        }

        /// <summary>
        /// Функция проверки возможности подключения к БД ИПО и БД СЭД.
        /// По завершении заполняет текст ошибок и закрывает окно.
        /// </summary>
        private async Task RunCheckInternalAsync()
        {
            // Collects the exception message of each failed check for Errors.
            List<string> msgs = new List<string>();
            if (_melviliaData != null)
            {
                string msg = $"Проверка подключения к БД ИПО ({_source})...";
                mainLB.Items.Add(msg);
                TraceLogger.Instance.Write(msg, "RunCheckInternalAsync");
                try
                {
                    NewMelviliaDbChecker nidc = new NewMelviliaDbChecker();
                    await nidc.TestConnectionAsync(_melviliaData);
                    nidc = null;
                    mainLB.Items.Add("OK");
                    IsMelviliaOnline = true;
                }
                catch (Exception e)
                {
                    msgs.Add(e.Message);
                    TraceLogger.Instance.Write(e.Message, "RunCheckInternalAsync");
                }
            }
            else
                IsMelviliaOnline = true;

            if (_sedData != null)
            {
                string msg = $"Проверка подключения к БД СЭД ({_source})...";
                mainLB.Items.Add(msg);
                TraceLogger.Instance.Write(msg, "RunCheckInternalAsync");
                try
                {
                    // Only the SED check receives _fullCheck.
                    await NewSedDbChecker.TestConnectionAsync(_sedData, _fullCheck);
                    mainLB.Items.Add("OK");
                    IsSedOnline = true;
                }
                catch (Exception e)
                {
                    msgs.Add(e.Message);
                    TraceLogger.Instance.Write(e.Message, "RunCheckInternalAsync");
                }
            }
            else
                IsSedOnline = true;

            // Pauses for one second so the final list box lines stay readable before the window
            // closes.
            await Task.Delay(1000);
            // For example, two failures give "msgA\r\nmsgB", and no failures give an empty string.
            Errors = String.Join("\r\n", msgs);
            Close();
        }
    }
}
