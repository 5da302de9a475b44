/*
 * Loads the requests linked to a receipt into an observable list and lets the user open one of
 * them or export the checked ones. The constructor stores the source folder, the display number
 * and the receipt kind. It wires two commands that are enabled by how many rows have IsSelected
 * set, then runs Init, which fills Requests. Init chooses its lookup by source folder and turns
 * each stored request into a display row. ShowRequest reloads the current request with its data
 * and opens a modal viewer. UnloadRequests asks for a folder and writes each checked row into a
 * subfolder for the document and receipt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GarbeVio;
using DravoLio;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using Ookii.Dialogs.Wpf;

namespace SELLEVEX.View.Windows
{
    public class AckRequests_Window_ViewModel : BaseWindowViewModel
    {
        private readonly SourceFolder sourceFolder;
        private readonly String regNum;
        private readonly String docDate;
        private readonly MessageStatus recieptType;
        public String TableTitle { get; set; } = "none";

        public ICommand ShowRequestCommand { get; }
        public ICommand UnloadRequestsCommand { get; }

        /// <summary>
        /// Used by the DataContext element in the XAML; it leaves the commands and Requests null,
        /// and the window replaces this instance right after InitializeComponent.
        /// </summary>
        public AckRequests_Window_ViewModel()
        {
        }

        public AckRequests_Window_ViewModel(SourceFolder sourceFolder, Int32 recieptId, String sourceRegNum, String sourceDocDate,
            MessageStatus recieptType, String receiptPackageId, String msgId)
        {
            this.sourceFolder = sourceFolder;
            // Outgoing documents show their number as it is, and every other folder adds a prefix,
            // so "12/3" from Входящие becomes "(исх.) 12/3".
            regNum = sourceFolder == SourceFolder.Исходящие ? sourceRegNum : "(исх.) " + sourceRegNum;
            docDate = sourceDocDate;
            this.recieptType = recieptType;

            // Details need exactly one checked row and export needs at least one; both count the
            // IsSelected flags rather than looking at the list's current item.
            ShowRequestCommand = new EdRelayCommand(x => ShowRequest(), x => Requests.Count(y => y.IsSelected) == 1);
            UnloadRequestsCommand = new EdRelayCommand(x => UnloadRequests(), 
                x => Requests.Count(y => y.IsSelected) > 0);

            // Created before Init because Init adds rows to it directly.
            Requests = new ObservableCollection<RequestOutSending>();
            Init(recieptId, receiptPackageId, msgId);

            // Built after Init, and later passed to the request viewer by ShowRequest.
            TableTitle = "Документ № " + regNum + " от " + docDate + ", квитанция: " + recieptType.GetDescriptionV2();
        }

        public ObservableCollection<RequestOutSending> Requests { get; set; }

        RequestOutSending _selectedRequest;

        public RequestOutSending SelectedRequest
        {
            get => _selectedRequest;
            set
            {
                _selectedRequest = value;
                OnPropertyChanged(nameof(SelectedRequest));
            }
        }

        /// <summary>
        /// Any exception is shown in a message box, and Requests keeps whatever rows were added
        /// before the failure.
        /// </summary>
        private void Init(Int32 rcpId, String receiptPackageId, String msgId)
        {
            try
            {
                List<UserRequest> userRequests = new List<UserRequest>();

                // Исходящие and Входящие use repository queries; a folder that is none of them or ВходящиеСбКвит
                // leaves the list empty.
                if (sourceFolder == SourceFolder.Исходящие)
                    userRequests = UserRequestRepository.GetByRecieptIdExOut(rcpId, receiptPackageId, msgId);

                if (sourceFolder == SourceFolder.Входящие)
                    userRequests = UserRequestRepository.GetByRecieptIdExIn(rcpId, receiptPackageId, msgId);

                if (sourceFolder == SourceFolder.ВходящиеСбКвит)
                {
                    // For ВходящиеСбКвит the query selects requests of the two result/confirmation kinds
                    // whose MelviliaDocumentId equals the receipt id. A request is kept only when an
                    // In_Receipts row has that id and the same PackageId, which costs one extra
                    // query per request.
                    using (var ctx = new MelviliaDatabaseContext())
                    {
                        ctx.Faster();

                        // AsNoTracking returns entities that the context does not track, so they
                        // serve only as read data for the rows.
                        var shortRequests = ctx.UserRequests.AsNoTracking().Where(x =>
                            x.MelviliaDocumentId == rcpId && (x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу ||
                                                         x.RequestTYPE ==
                                                         RequestKind._430_подтверждение_получения_одного_пакета)).ToList();

                        foreach (var request in shortRequests)
                        {
                            var recv = ctx.In_Receipts.Any(x =>
                                x.Id == request.MelviliaDocumentId && x.PackageId == request.PackageId);

                            if (recv)
                                userRequests.Add(request);
                        }
                    }
                }

                foreach (var userRequest in userRequests)
                {
                    // sndMsg and sndDoc fill the two lines of the request body column, and parent
                    // fills the link column; the request kind decides which identifiers go where.
                    String sndMsg = null, sndDoc = null, parent = null;
                    switch (userRequest.RequestTYPE)
                    {
                        case RequestKind._200_создание_пакета_с_квитанцией:
                            sndMsg = "msg_Id: " + userRequest.MESSAGE_GUID;
                            sndDoc = "packageId: " + userRequest.PackageId;
                            parent = "parentId: " + userRequest.ParentId;
                            break;
                        case RequestKind._220_отправка_квитанции_на_обработку_в_маршрутизатор:
                            sndMsg = "packageId: " + userRequest.PackageId;
                            sndDoc = null;
                            parent = null;
                            break;
                        case RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу:
                            sndMsg = null;
                            // Puts two labelled values on separate lines of one cell, for example
                            // "packageId: A" over "confirmId: B".
                            sndDoc = "packageId: " + userRequest.PackageId + "\r\nconfirmId: " + userRequest.ConfirmId;
                            parent = "parentId: " + userRequest.ParentId;
                            break;
                        case RequestKind._430_подтверждение_получения_одного_пакета:
                            sndMsg = "confirmId: " + userRequest.ConfirmId;
                            sndDoc = null;
                            parent = null;
                            break;
                        default:
                            // Kinds not listed show the raw ConfirmId with no label and leave the
                            // other two columns null.
                            sndMsg = userRequest.ConfirmId;
                            break;
                    }

                    var newAckRequest = new RequestOutSending(userRequest.Id, userRequest.IsError,
                        userRequest.RequestTYPE,
                        userRequest.RequestDATE, userRequest.ErrorCode, userRequest.ErrorText,
                        sndMsg, sndDoc, userRequest.UserIdMELVILIA, parent, userRequest.SenderId);
                    Requests.Add(newAckRequest);
                }
            }
            catch (Exception exc)
            {
                DialogFactory.ShowMessage(exc.GetRootMessage(), MelviliaMsgBoxFlags.Error);
            }
        }

        /// <summary>
        /// Works on SelectedRequest, the list's current item, which can be a different row from the
        /// single checked row the command requires.
        /// </summary>
        private void ShowRequest()
        {
            if (SelectedRequest == null)
                return;

            // Reloads the request from the database with its request data, because the list row
            // holds only display fields.
            var selectedUserRequest = UserRequestRepository.GetByIdIncludeRequestData(SelectedRequest.Id);

            // The row can remain in the list after its database record is gone, so this case gets
            // a warning instead of an exception.
            if (selectedUserRequest == null)
            {
                DialogFactory.ShowMessage("Данный запрос не найден в БД", MelviliaMsgBoxFlags.Warning);
                return;
            }

            var header = "№ " + regNum + " от " + docDate;
            var reqWindow = new RequestViewer_Window(sourceFolder, selectedUserRequest, SelectedRequest,
                "Запрос к документу " + header, header, RequestOwner.Квитанция, TableTitle);
            reqWindow.ShowDialog();
        }

        /// <summary>
        /// Any exception from creating folders, the dialog or the export is shown in one message
        /// box with all its messages.
        /// </summary>
        private void UnloadRequests()
        {
            try
            {
                // Takes a snapshot of the checked rows; their order in this list gives the index
                // passed to UnloadRequest.
                var selRequests = Requests.Where(x => x.IsSelected).ToList();

                var baseName = "Документ № " + regNum + " от " + docDate;
                // A slash would create nested folders, so it becomes an underscore: "Документ №
                // 12/3" becomes "Документ № 12_3".
                baseName = baseName.Replace('/', '_');

                // Makes sure the dialog's starting folder exists.
                if (!Directory.Exists(SharedSettings.FolderExport))
                    Directory.CreateDirectory(SharedSettings.FolderExport);

                var dialog = new VistaFolderBrowserDialog();
                dialog.SelectedPath = SharedSettings.FolderExport + "\\";

                if (dialog.ShowDialog() == true)
                {
                    var savePath = Path.Combine(dialog.SelectedPath, baseName);
                    // Colons become underscores and dots are removed so the receipt description
                    // can be a folder name; if the description is null, it stays null.
                    var receiptName = recieptType.GetDescriptionV2()?.Replace(":", "_")?.Replace(".", String.Empty);
                    var nextFolder = RequestUnloader.PrepareDirectory(savePath, "Квитанция " + receiptName);

                    for (var i = 0; i < selRequests.Count; i++)
                    {
                        // Passes i, the row's position among the checked requests, along with the
                        // folder returned by PrepareDirectory.
                        RequestUnloader.UnloadRequest(sourceFolder, i, selRequests[i], nextFolder);
                    }
                    // Opens the folder only after every request is written; if the dialog is
                    // cancelled, nothing is exported.
                    Process.Start(nextFolder); //открываем папку с выгруженными запросами
                }
            }
            catch (Exception exc)
            {
                DialogFactory.ShowMessage(exc.GetAllMessagesInString(), MelviliaMsgBoxFlags.Error);
            }
        }
    }
}
