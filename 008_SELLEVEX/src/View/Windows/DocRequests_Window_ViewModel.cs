/*
 * Loads the requests of one document (outgoing: the requests of the package up to its sending,
 * incoming: receiving, attachments and confirmation) into an observable list and lets the user open
 * the checked one or export the checked ones, like the receipt requests window. The window creates
 * this view model in XAML and calls InitFirstAsync once it is loaded.
 */
using DravoLio;
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Window view model listing the requests stored for one document. Its rows carry an IsSelected
    /// check mark that drives the Show and Unload commands.
    /// </summary>
    public class DocRequests_Window_ViewModel : BaseWindowViewModel
    {
        private SourceFolder _sourceFolder;
        private string _regNum;
        private string _docDate;
        private string _tableTitle = string.Empty;
        private RequestOutSending _selectedRequest;

        public DocRequests_Window_ViewModel()
        {
            Requests = new ObservableCollection<RequestOutSending>();

            // Строки не уведомляют об отметке, поэтому счётчик обновляется при опросе доступности команды
            ShowRequestCommand = new EdRelayCommand(x => ShowRequest(), x =>
            {
                OnPropertyChanged(nameof(SelectedItemsCountStr));
                // Show is enabled only when exactly one row is checked, so ShowRequest can take
                // the first checked row.
                return Requests.Count(y => y.IsSelected) == 1;
            });
            UnloadRequestsCommand = new EdRelayCommand(x => UnloadRequests(), x => Requests.Count(y => y.IsSelected) > 0);
            // The window is found through its DataContext. If no open window uses this view model,
            // nothing is closed.
            CloseCommand = new EdRelayCommand(x => Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == this)?.Close());
        }

        public ICommand ShowRequestCommand { get; }
        public ICommand UnloadRequestsCommand { get; }
        public ICommand CloseCommand { get; }

        public ObservableCollection<RequestOutSending> Requests { get; }

        public RequestOutSending SelectedRequest
        {
            get => _selectedRequest;
            set => SetPropertyCustom(ref _selectedRequest, value);
        }

        public string TableTitle
        {
            get => _tableTitle;
            set => SetPropertyCustom(ref _tableTitle, value);
        }

        /// <summary>
        /// Количество отмеченных запросов
        /// </summary>
        public string SelectedItemsCountStr => Requests.Count(x => x.IsSelected).ToString();

        /// <summary>
        /// Загрузка запросов документа (Id документа в БД ИПО)
        /// </summary>
        public async Task InitFirstAsync(SourceFolder sourceFolder, int messageId, string pid, string regNum, string docDate)
        {
            _sourceFolder = sourceFolder;
            // Outside the outgoing folder the registration number belongs to the sender, so it
            // gets a prefix. For example, an incoming "15" becomes "(исх.) 15" in the title, the
            // viewer header and the export folder name.
            _regNum = sourceFolder == SourceFolder.Исходящие ? regNum : "(исх.) " + regNum;
            _docDate = docDate;
            TableTitle = "Документ № " + _regNum + " от " + _docDate + ", пакет: " + pid;

            Requests.Clear();
            try
            {
                // The database read runs on a pool thread, and ToList materializes the result
                // there, so only the row building below runs on the UI thread.
                List<UserRequest_ViewModel> requests = await Task.Run(() => UserRequestRepository.GetByMessageId(sourceFolder, messageId).ToList());
                foreach (UserRequest_ViewModel r in requests.OrderBy(x => x.RequestDate))
                {
                    // The attachment id is shown when it is set; otherwise the row shows the
                    // package id.
                    var row = new RequestOutSending(r.Id, r.IsError, r.RequestType, r.RequestDate, r.ResponseCode, r.ErrorText,
                        string.IsNullOrEmpty(r.AttachmentId) ? r.PackageId : r.AttachmentId, r.ConfirmId, r.UserIdMelvilia, null, r.SenderId);

                    // File ids point to different tables for outgoing and incoming documents. A
                    // file that is not found leaves FileAttachName null.
                    if (r.MelviliaFileId.HasValue)
                        row.FileAttachName = sourceFolder == SourceFolder.Исходящие
                            ? Out_File_Repository.SelectFileById(r.MelviliaFileId.Value)?.AttachName
                            : In_File_Repository.TryGetById(r.MelviliaFileId)?.AttachName;

                    Requests.Add(row);
                }
            }
            catch (Exception exc)
            {
                // After an error the rows added before the failure stay in the list, and the
                // counter below is still refreshed.
                DialogFactory.ShowMessage(exc.GetRootMessage(), MelviliaMsgBoxFlags.Error);
            }

            OnPropertyChanged(nameof(SelectedItemsCountStr));
        }

        private void ShowRequest()
        {
            RequestOutSending request = Requests.First(x => x.IsSelected);

            // Строка списка хранит только поля для показа, данные запроса читаются из БД
            var userRequest = UserRequestRepository.GetByIdIncludeRequestData(request.Id);
            // The request may have been deleted since the list was loaded, for example by a
            // database cleanup.
            if (userRequest == null)
            {
                DialogFactory.ShowMessage("Данный запрос не найден в БД", MelviliaMsgBoxFlags.Warning);
                return;
            }

            var header = "№ " + _regNum + " от " + _docDate;
            new RequestViewer_Window(_sourceFolder, userRequest, request, "Запрос к документу " + header, header, RequestOwner.Документ, TableTitle).ShowDialog();
        }

        private void UnloadRequests()
        {
            try
            {
                // The checked rows are copied before the folder dialog opens, so the export uses
                // the selection made at the moment of the click.
                var selRequests = Requests.Where(x => x.IsSelected).ToList();

                // The export folder is created if it is missing, so that it can serve as the
                // dialog's starting path.
                if (!Directory.Exists(SharedSettings.FolderExport))
                    Directory.CreateDirectory(SharedSettings.FolderExport);

                var dialog = new VistaFolderBrowserDialog();
                dialog.SelectedPath = SharedSettings.FolderExport + "\\";
                if (dialog.ShowDialog() == true)
                {
                    // '/' is replaced because it cannot appear in a folder name.
                    string folder = RequestUnloader.PrepareDirectory(dialog.SelectedPath, ("Документ № " + _regNum + " от " + _docDate).Replace('/', '_'));
                    // The loop index is passed to UnloadRequest together with each request.
                    for (var i = 0; i < selRequests.Count; i++)
                        RequestUnloader.UnloadRequest(_sourceFolder, i, selRequests[i], folder);

                    // After the export, the target folder is opened in the shell.
                    Process.Start(folder);
                }
            }
            catch (Exception exc)
            {
                DialogFactory.ShowMessage(exc.GetAllMessagesInString(), MelviliaMsgBoxFlags.Error);
            }
        }
    }
}
