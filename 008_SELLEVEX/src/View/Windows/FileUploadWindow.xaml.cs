/*
 * Ход отправки файла документа, который сейчас выгружает задача отправки (SenderThread.DocId):
 * номер документа и доля выполненных шагов отправки; окно закрывается, когда выгрузка файла закончена.
 */
using System;
using System.Linq;
using System.Windows;
using SelleVex.Controller;
using SelleVex.GeneralViewModels;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для FileUploadWindow.xaml
    /// </summary>
    public partial class FileUploadWindow : Window
    {
        public FileUploadWindow(Window owner)
        {
            InitializeComponent();
            if (owner != null && owner.IsVisible) Owner = owner;

            DocOutSending doc = ListOutSending.Instance.Data.FirstOrDefault(x => x.Id == SenderThread.DocId);
            if (doc != null)
                docTB.Text = $"Документ № {doc.Regnum} от {doc.Docdate.ToShortDateString()}";
            DataContext = doc;

            SenderThread.UploadFileEnded += OnUploadFileEnded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!SenderThread.IsSendingFileNow)
                Dispatcher.BeginInvoke(new Action(Close));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            SenderThread.UploadFileEnded -= OnUploadFileEnded;
        }

        private void OnUploadFileEnded()
        {
            Dispatcher.BeginInvoke(new Action(Close));
        }
    }
}
