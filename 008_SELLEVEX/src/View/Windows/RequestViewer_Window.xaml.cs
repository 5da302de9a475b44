/*
 * Просмотр запроса к маршрутизатору и ответа на него: адрес и тело запроса, тело ответа из БД ИПО
 * (UserRequest с данными запроса), а также строка запроса из таблицы окна, откуда он открыт.
 */
using System.Windows;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для RequestViewer_Window.xaml
    /// </summary>
    public partial class RequestViewer_Window : Window
    {
        /// <param name="sourceFolder">Папка, из которой открыт запрос</param>
        /// <param name="request">Запрос из БД ИПО вместе с данными запроса и ответа</param>
        /// <param name="row">Строка запроса в таблице</param>
        /// <param name="title">Заголовок окна</param>
        /// <param name="header">Документ, к которому относится запрос</param>
        /// <param name="owner">Чей запрос: документа или квитанции</param>
        /// <param name="tableTitle">Заголовок таблицы запросов (может быть null)</param>
        public RequestViewer_Window(SourceFolder sourceFolder, UserRequest request, RequestOutSending row,
            string title, string header, RequestOwner owner, string tableTitle)
        {
            InitializeComponent();

            Title = title;
            headerTB.Text = $"{owner}: {header}";
            tableTitleTB.Text = tableTitle;
            if (string.IsNullOrEmpty(tableTitle))
                tableTitleTB.Visibility = Visibility.Collapsed;

            requestTB.Text = $"{row.RequestTypeStr} от {row.RequestDate}, статус: {row.Status}, код ответа: {request.ErrorCode} {row.ErrorText}";
            urlTB.Text = request.Request?.Url;
            requestDataTB.Text = request.Request?.Data;
            responseDataTB.Text = request.Response?.Data;
        }
    }
}
