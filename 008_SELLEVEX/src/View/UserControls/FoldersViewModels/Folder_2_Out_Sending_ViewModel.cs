/*
 * Backs the outgoing "sending" folder view. It shows documents from the shared ListOutSending
 * list, filtered by text and by the TempUpdater toggles, together with the addressees, files and
 * requests of the selected document. Events from SenderThread and from the to-send folder trigger
 * refreshes. DocStatusChanged reloads one document from the repository on the UI thread and
 * appends any request rows it does not have yet. The pause, resume, hide and delete commands
 * change the stored Out_Message for each ticked row. Deletion also calls the router over HTTP on a
 * background task, saves a UserRequest and annotates each addressee, and every bulk command except
 * hiding ends with a report of accepted and rejected documents.
 */
using SylaVia;
using DravoLio;
using SELLEVEX.View.Windows;
using SelleVex.Controller;
using SelleVex.Delo;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.jalneLio;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SELLEVEX.View.UserControls.FoldersViewModels
{
  /// <summary>
  /// Init is empty, so all wiring of commands and event handlers happens in the constructor.
  /// </summary>
  public sealed class Folder_2_Out_Sending_ViewModel : BaseFolderOut
  {
    private DocOutSending _selectedItem;
    private RequestOutSending _selectedRequest;
    /// <summary>
    /// Unfiltered working list that every display property filters from. RefreshDocuments points it
    /// at ListOutSending.Instance.Data itself rather than a copy, so a removal from that list is
    /// also seen here.
    /// </summary>
    private List<DocOutSending> _docsToSend = new List<DocOutSending>();
    private string _docsFilter = string.Empty;
    private string _addresseeFilter = string.Empty;
    /// <summary>
    /// Bound to the view. DeletePacket clears it while its background task runs and sets it back in
    /// its finally block.
    /// </summary>
    private bool _isEnabled = true;

    public Folder_2_Out_Sending_ViewModel()
    {
      // Pausing is disabled while the OAIS view (ShowAP) is on. The other document commands need
      // only a selected document, and the two request commands need a selected request.
      this.PauseSendCommand = new EdRelayCommand(x => this.PauseSend(), x => this.SelectedItem != null && !TempUpdater.ShowAP);
      this.ResumeSendCommand = new EdRelayCommand(x => this.ResumeSend(), x => this.SelectedItem != null);
      this.DeletePacketCommand = new EdRelayCommand(x => this.DeletePacket(), x => this.SelectedItem != null);
      this.ShowRequestCommand = new EdRelayCommand(x => this.ShowRequest(), x => this.SelectedRequest != null);
      this.UnloadRequestsCommand = new EdRelayCommand(x => this.UnloadRequests(), x => this.SelectedRequest != null);
      this.HidePacketCommand = new EdRelayCommand(x => this.HidePackets(), x => this.SelectedItem != null);
      // SenderThread raises these from its sending work. The four upload handlers look up the
      // affected row through SenderThread.DocId, while DocStatusChanged receives the id directly.
      SenderThread.UploadDocStarted += () => this.UploadDocStart();
      SenderThread.UploadDocEnded += () => this.UploadDocEnd();
      SenderThread.UploadFileStarted += () => this.UploadFileStart();
      SenderThread.UploadFileEnded += () => this.UploadFileEnd();
      SenderThread.DocStatusChanged += id => this.DocStatusChanged(id);
      // After the to-send folder sends documents, the shared list is reloaded first, then
      // UpdateDoc rebuilds the counts and selection and notifies the main window.
      Folder_1_Out_ToSend_ViewModel.DocSend += () =>
      {
        ListOutSending.Instance.Update();
        this.UpdateDoc();
      };
    }

    public override void Init()
    {
    }

    public ICommand PauseSendCommand { get; }

    public ICommand ResumeSendCommand { get; }

    public ICommand DeletePacketCommand { get; }

    public ICommand ShowRequestCommand { get; }

    public ICommand UnloadRequestsCommand { get; }

    public ICommand HidePacketCommand { get; }

    public override void RefreshDocuments(FolderKinds folderKind)
    {
      // Both counts cover the whole shared list and ignore every filter. The OAIS count is passed
      // on only when an OAIS license is present.
      int docsCount = ListOutSending.Instance.Data.Where<DocOutSending>(x => !x.IsOais).Count<DocOutSending>();
      int oaisDocsCount = ListOutSending.Instance.Data.Where<DocOutSending>(x => x.IsOais).Count<DocOutSending>();
      if (LicenseChecker.Contains_OAIS_ANY)
        this.SetDocCount(docsCount, oaisDocsCount);
      else
        this.SetDocCount(docsCount);
      // Reference assignment, not a copy: the working list and the shared list are the same object
      // from here on.
      this._docsToSend = ListOutSending.Instance.Data;
      // Rows that the current filters hide lose their selection flag, so they are unselected if a
      // filter change brings them back into view.
      this.ClearSelect(this.DocsToSend);
      // The last filtered document becomes the selection. When the filters leave nothing it is
      // null, which disables the document commands.
      this.SelectedItem = this.DocsToSend.LastOrDefault<DocOutSending>();
      this.OnPropertyChanged("DocsToSend");
      this.OnPropertyChanged("DocumentsTitle");
      // Marks again the document that SenderThread is currently uploading, if a file or document
      // upload is under way, and raises DocsToSend again.
      this.UploadFileStart();
      this.UploadDocStart();
    }

    public List<DocOutSending> DocsToSend
    {
      get
      {
        // Filtering runs on every read, so each binding refresh gets a freshly built list.
        return this.ApplyFilter(this._docsToSend);
      }
    }

    public List<AddressOutSending> AddresseeList
    {
      get
      {
        // Case-insensitive substring match on either organisation or name, so an empty filter
        // keeps every addressee. Returns null, not an empty list, when nothing is selected.
        if (this.SelectedItem != null)
          return this.SelectedItem.Addresses.Where<AddressOutSending>(x => x.Org.ToLower().Contains(this.AddresseeFilter.ToLower()) || x.Name.ToLower().Contains(this.AddresseeFilter.ToLower())).ToList<AddressOutSending>();
        return null;
      }
    }

    private List<DocOutSending> ApplyFilter(List<DocOutSending> docs)
    {
      // Case-insensitive match on registration number or contents. A null field never matches, so
      // a document with both fields null is dropped even when the filter is empty. For example,
      // filter "AB" keeps Regnum "ab-12" and drops Regnum "12" whose contents lack "ab".
      List<DocOutSending> list = docs.Where<DocOutSending>(x => x.Regnum != null && x.Regnum.ToLower().Contains(this.DocsFilter.ToLower()) || x.Contents != null && x.Contents.ToLower().Contains(this.DocsFilter.ToLower())).ToList<DocOutSending>();
      // The user and hidden toggles narrow the text-filtered result further. Hidden documents stay
      // visible only while ShowHD is on.
      if (TempUpdater.ShowOnlyCurrentUserRecords)
        list = list.Where<DocOutSending>(x => x.UserIdMelvilia == SharedSettings.Current.UserId).ToList<DocOutSending>();
      if (!TempUpdater.ShowHD)
        list = list.Where<DocOutSending>(x => !x.Hidden).ToList<DocOutSending>();
      // Exactly one set is kept: OAIS documents when ShowAP is on, non-OAIS documents otherwise.
      if (TempUpdater.ShowAP)
        list = list.Where<DocOutSending>(x => x.IsOais).ToList<DocOutSending>();
      else
        list = list.Where<DocOutSending>(x => !x.IsOais).ToList<DocOutSending>();
      return list;
    }

    public string DocsFilter
    {
      get
      {
        return this._docsFilter;
      }
      set
      {
        // Raising DocsToSend makes the view read the list again through ApplyFilter.
        this._docsFilter = value;
        this.OnPropertyChanged("DocsFilter");
        this.OnPropertyChanged("DocsToSend");
      }
    }

    public string AddresseeFilter
    {
      get
      {
        return this._addresseeFilter;
      }
      set
      {
        this._addresseeFilter = value;
        this.OnPropertyChanged("AddresseeFilter");
        this.OnPropertyChanged("AddresseeList");
      }
    }

    public DocOutSending SelectedItem
    {
      get
      {
        return this._selectedItem;
      }
      set
      {
        // A new selection changes the addressee list and all three section titles, so each
        // dependent property is raised.
        this._selectedItem = value;
        this.OnPropertyChanged("SelectedItem");
        this.OnPropertyChanged("AddressesTitle");
        this.OnPropertyChanged("AddresseeList");
        this.OnPropertyChanged("FilesTitle");
        this.OnPropertyChanged("RequestTitle");
      }
    }

    public RequestOutSending SelectedRequest
    {
      get
      {
        return this._selectedRequest;
      }
      set
      {
        this._selectedRequest = value;
        this.OnPropertyChanged("SelectedRequest");
      }
    }

    public string DocumentsTitle
    {
      get
      {
        // Both numbers come from the private helpers below rather than from DocsToSend, so typing
        // in the text filter does not change this title.
        return string.Format("ДОКУМЕНТЫ[{0}] СКРЫТЫЕ[{1}]", _docsCount, _hiddenDocsCount);
      }
    }

    public string AddressesTitle
    {
      get
      {
        if (this.SelectedItem == null)
          return "АДРЕСАТЫ [0]";
        // Counts the addressee list after AddresseeFilter is applied, so this title follows the
        // filter.
        return string.Format("АДРЕСАТЫ [{0}]", AddresseeList.Count);
      }
    }

    public override string FilesTitle
    {
      get
      {
        if (this.SelectedItem == null)
          return "ФАЙЛЫ [0]";
        // Counts all files of the selected document; no filter applies to files.
        return string.Format(_filesTitleFormat, SelectedItem.Files.Count);
      }
    }

    public string RequestTitle
    {
      get
      {
        if (this.SelectedItem == null)
          return "ЗАПРОСЫ [0]";
        return string.Format("ЗАПРОСЫ [{0}]", SelectedItem.Requests.Count);
      }
    }

    public bool IsEnabled
    {
      get
      {
        return this._isEnabled;
      }
      set
      {
        this._isEnabled = value;
        this.OnPropertyChanged("IsEnabled");
      }
    }

    /// <summary>
    /// Applies the same user, hidden and OAIS rules as ApplyFilter but skips the text filter. For
    /// example, 10 non-OAIS documents with 3 hidden, ShowHD off and ShowAP off give "7".
    /// </summary>
    private string _docsCount
    {
      get
      {
        // Works on a copy, so the shared list itself is never filtered.
        List<DocOutSending> list = new List<DocOutSending>(_docsToSend);
        if (TempUpdater.ShowOnlyCurrentUserRecords)
          list = list.Where<DocOutSending>(x => x.UserIdMelvilia == SharedSettings.Current.UserId).ToList<DocOutSending>();
        if (!TempUpdater.ShowHD)
          list = list.Where<DocOutSending>(x => !x.Hidden).ToList<DocOutSending>();
        if (TempUpdater.ShowAP)
          list = list.Where<DocOutSending>(x => x.IsOais).ToList<DocOutSending>();
        else
          list = list.Where<DocOutSending>(x => !x.IsOais).ToList<DocOutSending>();
        return list.Count.ToString();
      }
    }

    /// <summary>
    /// Counts hidden documents in the current OAIS or non-OAIS set whatever ShowHD says. With
    /// ShowOnlyCurrentUserRecords on, only the current user's hidden documents count. For example,
    /// 4 hidden non-OAIS documents, one of them the current user's, give "1" with the user filter
    /// on.
    /// </summary>
    private string _hiddenDocsCount
    {
      get
      {
        List<DocOutSending> list;
        if (TempUpdater.ShowAP)
          list = this._docsToSend.Where<DocOutSending>(x => x.IsOais).ToList<DocOutSending>();
        else
          list = this._docsToSend.Where<DocOutSending>(x => !x.IsOais).ToList<DocOutSending>();
        if (TempUpdater.ShowOnlyCurrentUserRecords)
          return list.Count<DocOutSending>(x =>
          {
            if (x.Hidden)
              return x.UserIdMelvilia == SharedSettings.Current.UserId;
            return false;
          }).ToString();
        return list.Count<DocOutSending>(x => x.Hidden).ToString();
      }
    }

    private void PauseSend()
    {
      // Only ticked rows that also pass the current filters are processed.
      List<DocOutSending> list1 = this.DocsToSend.Where<DocOutSending>(x => x.IsSelected).ToList<DocOutSending>();
      List<string> list2 = new List<string>();
      UserSenderLogger.Instance.Write(string.Format("Остановка отправки заявки. Выбрано документов: {0}", list1.Count), nameof (PauseSend));
      StringBuilder stringBuilder = new StringBuilder();
      foreach (DocOutSending docOutSending in list1)
      {
        UserSenderLogger.Instance.Write(string.Format("Остановка отправки заявки Id док-та: {0}", docOutSending.Id), nameof (PauseSend));
        Out_Message forEditing = Out_Message_Repository.SelectById(docOutSending.Id);
        // A row missing from the database is counted as rejected but gets no line in the detail
        // text.
        if (forEditing == null)
        {
          UserSenderLogger.Instance.Write(" № " + docOutSending.Regnum + " от " + docOutSending.Docdate.ToShortDateString() + ": данная запись не найдена в БД ИПО.", nameof (PauseSend));
          list2.Add("№ " + docOutSending.Regnum + " от " + docOutSending.Docdate.ToShortDateString());
        }
        else
        {
          // A pause request is written only for the three active sending statuses, and only when
          // the current user sent the request.
          if ((forEditing.Status == OutMessageStatus.ЗаявкаПринятаМарш || forEditing.Status == OutMessageStatus.ИдетОтправДокум || forEditing.Status == OutMessageStatus.ОтправДокумПродолжПользов) && forEditing.UserIdMELVILIA == SharedSettings.Current.UserId)
          {
            Out_Message_Repository.SetStatus(forEditing, OutMessageStatus.ЗапросНаОстановОтправДокум, "", "");
            UserSenderLogger.Instance.Write("Документ № " + docOutSending.Regnum + " от " + docOutSending.Docdate.ToShortDateString() + ": пользователем отправлена заявка на приостановку отправки.", nameof (PauseSend));
          }
          else
          {
            // When both the user and the status fail the check, only the user mismatch is
            // reported.
            string message = forEditing.UserIdMELVILIA != SharedSettings.Current.UserId ? string.Format("Пользователь, выполнивший отправку заявки ({0}), не соответствует текущему пользователю ({1}).", forEditing.UserIdMELVILIA, SharedSettings.Current.UserId) : "Статус отправки документа(" + forEditing.Status.GetDescriptionV2() + ") отсутствует в списке допустимых.";
            stringBuilder.Append("№ " + docOutSending.Regnum + " от " + docOutSending.Docdate.ToShortDateString() + " - " + message + "\r\n");
            list2.Add("№ " + docOutSending.Regnum + " от " + docOutSending.Docdate.ToShortDateString());
            UserSenderLogger.Instance.Write(message, nameof (PauseSend));
          }
          // Runs for rejected documents too: it reloads the row on the UI thread and pulls in any
          // new request rows.
          this.DocStatusChanged(docOutSending.Id);
        }
      }
      // The header with the allowed statuses is added only when at least one document was rejected
      // for a reason. Records missing from the database alone leave the detail text empty.
      if (stringBuilder.Length > 0)
        stringBuilder.Insert(0, "Статусы, допустимые для применения операции: ЗаявкаПринятаМарш, ИдетОтправДокум, ОтправДокумПродолжПользов.\r\nОперация применима только к заявкам, отправленным текущим пользователем.\r\n\r\nОперация неприменима:\r\n");
      // Accepted equals selected minus rejected, where rejected also includes missing records. For
      // example, 5 selected, 1 missing and 1 with a wrong status give 3 accepted and 2 rejected,
      // with a single detail line.
      new DialogWithReportWindow(string.Format("Выбрано документов для приостановки отправки: {0};\r\n", list1.Count) + string.Format("Принята заявка на приостановку отправки: {0};\r\n", list1.Count - list2.Count) + string.Format("Заявка на приостановку отправки отклонена: {0};\r\n{1}", list2.Count, string.Join(";\r\n", list2)), stringBuilder.ToString()).ShowDialog();
    }

    private void ResumeSend()
    {
      // Same flow as PauseSend, but with a different status set and no user check. Logging goes
      // through WriteToLog, so in the OAIS view it lands in the OAIS log.
      List<DocOutSending> list1 = this.DocsToSend.Where<DocOutSending>(x => x.IsSelected).ToList<DocOutSending>();
      List<string> list2 = new List<string>();
      StringBuilder stringBuilder = new StringBuilder();
      this.WriteToLog(string.Format("Возобновление отправки заявки. Выбрано документов: {0}", list1.Count), TempUpdater.ShowAP);
      foreach (DocOutSending docOutSending in list1)
      {
        this.WriteToLog(string.Format("Возобновление отправки заявки Id док-та: {0}", docOutSending.Id), TempUpdater.ShowAP);
        Out_Message forEditing = Out_Message_Repository.SelectById(docOutSending.Id);
        if (forEditing == null)
        {
          this.WriteToLog(" № " + docOutSending.Regnum + " от " + docOutSending.Docdate.ToShortDateString() + ": данная запись не найдена в БД ИПО.", TempUpdater.ShowAP);
          list2.Add("№ " + docOutSending.Regnum + " от " + docOutSending.Docdate.ToShortDateString());
        }
        else
        {
          // The resumable statuses include a pending pause request and a failed router deletion.
          // Each of them moves to ОтправДокумПродолжПользов.
          if (forEditing.Status == OutMessageStatus.НевозмСформирЗапрос || forEditing.Status == OutMessageStatus.ОтправДокумНеВыпол || (forEditing.Status == OutMessageStatus.ЗапросНаОстановОтправДокум || forEditing.Status == OutMessageStatus.ОтправДокумОстановПользов) || forEditing.Status == OutMessageStatus.ЗаявкаНеУдаленаНаМарш)
          {
            Out_Message_Repository.SetStatus(forEditing, OutMessageStatus.ОтправДокумПродолжПользов, "", "");
            this.WriteToLog("Документ № " + docOutSending.Regnum + " от " + docOutSending.Docdate.ToShortDateString() + ": отправка документа продолжена пользователем.", TempUpdater.ShowAP);
          }
          else
          {
            string str = "Статус отправки документа (" + forEditing.Status.GetDescriptionV2() + ")  отсутствует в списке допустимых.";
            stringBuilder.Append("№ " + docOutSending.Regnum + " от " + docOutSending.Docdate.ToShortDateString() + " - " + str + "\r\n");
            list2.Add("№ " + docOutSending.Regnum + " от " + docOutSending.Docdate.ToShortDateString());
            this.WriteToLog(str, TempUpdater.ShowAP);
          }
          this.DocStatusChanged(docOutSending.Id);
        }
      }
      // Counting works as in PauseSend: rejected includes records not found in the database.
      string res = string.Format("Выбрано документов для продолжения отправки: {0};\r\n", list1.Count) + string.Format("Принята заявка на продолжение отправки: {0};\r\n", list1.Count - list2.Count) + string.Format("Заявка на продолжение отправки отклонена:  {0};\r\n{1}", list2.Count, string.Join(";\r\n", list2));
      if (stringBuilder.Length > 0)
        stringBuilder.Insert(0, "Статусы, допустимые для применения операции: НевозмСформирЗапрос, ОтправДокумНеВыпол, ЗапросНаОстановОтправДокум, ОтправДокумОстановПользов, ЗаявкаНеУдаленаНаМарш.\r\n\r\nОперация неприменима:\r\n");
      new DialogWithReportWindow(res, stringBuilder.ToString()).ShowDialog();
    }

    private void DeletePacket()
    {
      // Runs on a thread-pool task. Changes to IsEnabled and the final dialogs go through the
      // dispatcher, while the repository, HTTP and logging calls run off the UI thread.
      Task.Run(async () =>
      {
        try
        {
          // Stored settings supply the base URL, which is used only to rebuild the request text
          // saved with each request record.
          StoredSettings ss = OpsInDb.Main.GetSS(nameof (DeletePacket));
          System.Windows.Application.Current.Dispatcher.Invoke((Action) (() => this.IsEnabled = false));
          StringBuilder report = new StringBuilder();
              // The selection is read from the filtered list when the task starts running.
              List<DocOutSending> selectedItems = this.DocsToSend.Where<DocOutSending>(x => x.IsSelected).ToList<DocOutSending>();
          List<string> notAppliedErrors = new List<string>();
          List<string> errors = new List<string>();
              this.WriteToLog(string.Format("Удаление заявки. Выбрано документов: {0}", selectedItems.Count), TempUpdater.ShowAP);
          foreach (DocOutSending item in selectedItems)
          {
            this.WriteToLog("Удаление заявки для документа № " + item.Regnum + " от " + item.Docdate.ToShortDateString(), TempUpdater.ShowAP);
            Out_Message message = Out_Message_Repository.SelectById(item.Id);
            if (message == null)
            {
              this.WriteToLog(" № " + item.Regnum + " от " + item.Docdate.ToShortDateString() + ": данная запись не найдена в БД ИПО.", TempUpdater.ShowAP);
              errors.Add("№ " + item.Regnum + " от " + item.Docdate.ToShortDateString());
            }
            else
            {
              // Deletion applies only to stopped or failed sends of the current user.
              // ЗаявкаНеУдаленаНаМарш is in the list, so a deletion the router refused can be
              // tried again.
              if ((message.Status == OutMessageStatus.НевозмСформирЗапрос || message.Status == OutMessageStatus.ОтправДокумНеВыпол || message.Status == OutMessageStatus.ОтправДокумОстановПользов || message.Status == OutMessageStatus.ЗаявкаНеУдаленаНаМарш) && message.UserIdMELVILIA == SharedSettings.Current.UserId)
              {
                string respCode;
                string answer;
                // DeleteRequest returns success, and passes back the response code and body
                // through out parameters. Both branches save a UserRequest and annotate the
                // addressees before the status changes.
                bool deleteResult = HttpContext.DeleteRequest(message.PackageId, true, out respCode, out answer);
                string requestText = "DELETE " + ss.ApkUrl + "/api/receiver/1.0.0/org/SMDO~1.0.0/package/" + message.PackageId;
                if (deleteResult)
                {
                              // This text is put in front of each addressee's existing note.
                              string noteMessage = string.Format("<{0}СМДО, {1}, пользователь {2}: удаление заявки (packageId: {3}); принято марш./>", SharedSettings.Current.UserId, DateTime.Now, SharedSettings.Current.UserId, message.PackageId);
                  UserRequestData requestUserData = new UserRequestData(RequestDataTypeKind.Запрос, false, requestText, requestText);
                  UserRequestData responseUserData = new UserRequestData(RequestDataTypeKind.Ответ, false, answer, requestText);
                  UserRequest userRequest = Folder_2_Out_Sending_ViewModel.CreateRequest(message, respCode, requestUserData, responseUserData, deleteResult, "");
                  UserRequestRepository.Insert(userRequest);
                  // On success the addressees' send date is cleared. The record is then hidden,
                  // and its status set to ЗаявкаУдаленаНаМарш.
                  await Folder_2_Out_Sending_ViewModel.MakeChangesToSedAddresatesAsync(message, noteMessage, true);
                  Out_Message_Repository.SetHidden(message.Id, true);
                  Out_Message_Repository.SetStatus(message, OutMessageStatus.ЗаявкаУдаленаНаМарш, "Запрос выполнен успешно", respCode);
                              this.WriteToLog(string.Format("Документ {0} от {1}: удаление заявки на марш. (packageId: {2}); принят марш. Заявка удалена. Документ не отправлен.", message.Regnum, message.Docdate, message.PackageId), TempUpdater.ShowAP);
                }
                else
                {
                  // The parsed error text is preferred. When ErrorsParser finds none, the raw
                  // response body is used for the note, the saved response and the log.
                  string errorText = ErrorsParser.GetError(answer);
                  string errorDescription = string.IsNullOrEmpty(errorText) ? answer : errorText;
                              string noteMessage = string.Format("<{0}СМДО, {1}, пользователь {2}: удаление заявки (packageId: {3}); не принято марш. ", SharedSettings.Current.UserId, DateTime.Now, SharedSettings.Current.UserId, message.PackageId) + "(код ошибки " + respCode + "/" + errorDescription + " )/>";
                  UserRequestData requestUserData = new UserRequestData(RequestDataTypeKind.Запрос, false, requestText, requestText);
                  UserRequestData responseUserData = new UserRequestData(RequestDataTypeKind.Ответ, false, errorDescription, requestText);
                  UserRequest userRequest = Folder_2_Out_Sending_ViewModel.CreateRequest(message, respCode, requestUserData, responseUserData, deleteResult, errorDescription);
                  UserRequestRepository.Insert(userRequest);
                  await Folder_2_Out_Sending_ViewModel.MakeChangesToSedAddresatesAsync(message, noteMessage, false);
                  // The stored status gets the parsed text, which may be empty, while the note and
                  // the saved response use errorDescription.
                  Out_Message_Repository.SetStatus(message, OutMessageStatus.ЗаявкаНеУдаленаНаМарш, errorText, respCode);
                              this.WriteToLog(string.Format("Документ {0} от {1}: удаление заявки на марш.; не принято марш. (ошибка: код ошибки {2}/{3} ", message.Regnum, message.Docdate, respCode, errorDescription) + "). Документ не отправлен (packageId: " + message.PackageId + ").", TempUpdater.ShowAP);
                  // A router refusal counts in errors and also adds a line to the detail report.
                  errors.Add("№ " + item.Regnum + " от " + item.Docdate.ToShortDateString());
                  report.Append("№ " + item.Regnum + " от " + item.Docdate.ToShortDateString() + " - Маршрутизатор не принял заявку на удаление.\r\n");
                }
              }
              else
              {
                          // When both the user and the status fail the check, only the user
                          // mismatch is reported, as in PauseSend.
                          string logMessage = message.UserIdMELVILIA != SharedSettings.Current.UserId ? string.Format("Пользователь, выполнивший отправку заявки ({0}), не соответствует текущему пользователю ({1}).", message.UserIdMELVILIA, SharedSettings.Current.UserId) : "Статус отправки документа(" + message.Status.GetDescriptionV2() + ") отсутствует в списке допустимых.";
                report.Append("№ " + item.Regnum + " от " + item.Docdate.ToShortDateString() + " - " + logMessage + "\r\n");
                notAppliedErrors.Add("№ " + item.Regnum + " от " + item.Docdate.ToShortDateString());
                this.WriteToLog(logMessage, TempUpdater.ShowAP);
              }
              this.DocStatusChanged(item.Id);
            }
          }
          StringBuilder stringBuilder = new StringBuilder();
              // Deleted equals selected minus router errors minus not-applicable. For example, 6
              // selected, 1 missing from the database, 1 refused and 2 with a wrong status give 2
              // deleted, 2 errors (the missing record counts as a router error) and 2 not
              // applicable.
              stringBuilder.Append(string.Format("Выбрано документов для удаления заявки: {0};\r\n", selectedItems.Count) + string.Format("Заявка удалена: {0};\r\n", selectedItems.Count - errors.Count - notAppliedErrors.Count) + string.Format("Заявка не удалена: ошибка от АИС МВ – {0};\r\n", errors.Count) + string.Format("                   операция неприменима – {0}.\r\n", notAppliedErrors.Count));
          if (errors.Count > 0)
                  stringBuilder.Append("Ошибка от АИС МВ:\r\n" + string.Join(";\r\n", errors) + "\r\n");
          if (notAppliedErrors.Count > 0)
                  stringBuilder.Append("Операция неприменима:\r\n" + string.Join(";\r\n", notAppliedErrors));
              // The report is built and shown on the UI thread. IsEnabled is set to true here and
              // again in finally.
              System.Windows.Application.Current.Dispatcher.Invoke(() =>
          {
            this.IsEnabled = true;
            if (report.Length > 0)
              report.Insert(0, "Статусы, допустимые для применения операции: НевозмСформирЗапрос, ОтправДокумНеВыпол, ОтправДокумОстановПользов, ЗаявкаНеУдаленаНаМарш.\r\n\r\nОперация неприменима:\r\n");
            new DialogWithReportWindow(stringBuilder.ToString(), report.ToString()).ShowDialog();
              });
        }
        catch (Exception ex)
        {
          // Any exception ends the loop early. Documents already processed keep their new
          // statuses, and no summary report is shown.
          this.WriteToLog(ExceptionExtensions.GetAllMessagesInString(ex), TempUpdater.ShowAP);
              System.Windows.Application.Current.Dispatcher.Invoke(() => DialogFactory.ShowMessage(ExceptionExtensions.GetAllMessagesInString(ex), MelviliaMsgBoxFlags.Warning, null, null));
        }
        finally
        {
          // Re-enables the view whether the loop finished or threw.
          System.Windows.Application.Current.Dispatcher.Invoke((Action) (() => this.IsEnabled = true));
        }
      });
    }

    /// <summary>
    /// Builds the log record for a router deletion. The type is always _070_, the record is linked
    /// to the document by Id and PackageId, and the request, reply and create dates all share one
    /// timestamp. Paging and GUID fields stay empty.
    /// </summary>
    private static UserRequest CreateRequest(
      Out_Message message,
      string responseCode,
      UserRequestData userRequest,
      UserRequestData answer,
      bool isSuccess,
      string errorText)
    {
      DateTime now = DateTime.Now;
      UserRequest userRequest1 = new UserRequest();
      userRequest1.MelviliaFileId = new int?();
      int? nullable1 = new int?(message.Id);
      userRequest1.MelviliaDocumentId = nullable1;
      userRequest1.RequestTYPE = RequestKind._070_удаление_не_отправленного_на_обработку_пакета;
      userRequest1.MESSAGE_GUID = null;
      userRequest1.ACK_MESSAGE_GUID = null;
      userRequest1.PackageId = message.PackageId;
      userRequest1.AttachmentsId = null;
      userRequest1.ParentId = null;
      userRequest1.ConfirmId = null;
      userRequest1.MultiPartRequestID = null;
      userRequest1.Page = new int?();
      userRequest1.Size = new long?();
      userRequest1.OnlyNew = new bool?();
      userRequest1.DateExec = new DateTime?();
      userRequest1.HasNext = new bool?();
      userRequest1.CountElements = new int?();
      userRequest1.CountConfirmElements = new int?();
      userRequest1.RequestDATE = now;
      userRequest1.ReplyDATE = now;
      userRequest1.ErrorCode = responseCode;
      // The response code is stored in both cases; error text only on failure.
      userRequest1.ErrorText = isSuccess ? "" : errorText;
      userRequest1.UserIdMELVILIA = SharedSettings.Current.UserId;
      userRequest1.Host = Environment.MachineName;
      userRequest1.Request = userRequest;
      userRequest1.Response = answer;
      UserRequest ret = userRequest1;
      ret.CREATE_DATE = new DateTime?(now);
      ret.IsError = isSuccess ? RequestStatus.Положительный_ответ : RequestStatus.Отрицательный_ответ;
      return ret;
    }

    /// <summary>
    /// For every addressee of the message, it prepends noteMessage to the external addressee
    /// record's note and rewrites that record through UpdateRefSendAsync.
    /// </summary>
    private static async Task MakeChangesToSedAddresatesAsync(
      Out_Message message,
      string noteMessage,
      bool clearSendDate)
    {
      foreach (Out_Addressee addressee in Out_Addressee_Repository.Select(message.Id, null))
      {
        // Looks up the external addressee record by the addressee's Isn_Ref_Send.
        List<AddrModel> addrList = await SqlQueriesCustom.GetAddrListAsync(new int[1]
        {
          addressee.Isn_Ref_Send
        });
        if (addrList != null && addrList.Count > 0)
        {
          // Only the first returned record is used. Its other fields are written back as they were
          // read.
          string note = noteMessage + addrList.FirstOrDefault<AddrModel>().Note;
          // Passing clearSendDate true (a successful deletion) gives a null send date; false
          // stamps the current time.
          DateTime? sendDate = !clearSendDate ? new DateTime?(DateTime.Now) : new DateTime?();
          try
          {
            await Hatiko.CurrentProvider.StoredProcedures.UpdateRefSendAsync(message.Rc_Isn, addressee.Isn_Ref_Send, new int?(addrList[0].IsnContact.Value), sendDate, addrList[0].SendPerson, addrList[0].IsnDelivery, note, "", addrList[0].RegDate, 0);
          }
          catch (Exception ex)
          {
            // A failure is reported for that addressee, and the loop moves on to the next one.
            DialogFactory.ShowMessage("Ошибка при добавлении информации в поле Примечание адресату документа " + message.Regnum + ": " + ex.Message, MelviliaMsgBoxFlags.Warning, null, null);
          }
        }
        else if (addrList != null && addrList.Count == 0)
          Out_Addressee_Repository.Update_DeloStatus(addressee, 1);
      }
    }

    private void ShowRequest()
    {
      // Loads the full request, including its payload data, by the selected row's Id. The viewer
      // title is built from the selected document's number and date.
      UserRequest byIdIncludeRequestData = UserRequestRepository.GetByIdIncludeRequestData(this.SelectedRequest.Id);
      if (byIdIncludeRequestData == null)
      {
        DialogFactory.ShowMessage("Данный запрос не найден в БД", MelviliaMsgBoxFlags.Error, null, null);
      }
      else
      {
        string docRegDate = "№ (исх.) " + this.SelectedItem.Regnum + " от " + this.SelectedItem.Docdate.ToShortDateString();
        RequestViewer_Window requestViewerWindow = new RequestViewer_Window(SelleVex.Enumerates.SourceFolder.Исходящие, byIdIncludeRequestData, this.SelectedRequest, "Запрос к документу " + docRegDate, docRegDate, RequestOwner.Документ, null);
        requestViewerWindow.ShowDialog();
      }
    }

    private void UnloadRequests()
    {
      try
      {
        // Only the ticked request rows of the selected document are exported.
        List<RequestOutSending> list = this.SelectedItem.Requests.Where<RequestOutSending>(x => x.IsSelected).ToList<RequestOutSending>();
        string pathPrefix = "Документ № " + this.SelectedItem.Regnum + " от " + this.SelectedItem.Docdate.ToShortDateString();
        // The export folder is created if missing, so the folder dialog can open there.
        if (!Directory.Exists(SharedSettings.FolderExport))
          Directory.CreateDirectory(SharedSettings.FolderExport);
        VistaFolderBrowserDialog folderBrowserDialog = new VistaFolderBrowserDialog();
        folderBrowserDialog.SelectedPath = SharedSettings.FolderExport + "\\";
        bool? nullable = folderBrowserDialog.ShowDialog();
        // Export continues only when the dialog returns true; cancelling returns without
        // exporting.
        if (!(nullable.GetValueOrDefault() == true & nullable.HasValue))
          return;
        // A target directory is prepared under the chosen folder from the document prefix. Each
        // request is then written with its position index in the ticked list.
        string path = RequestUnloader.PrepareDirectory(folderBrowserDialog.SelectedPath, pathPrefix);
        for (int i = 0; i < list.Count; ++i)
          RequestUnloader.UnloadRequest(SelleVex.Enumerates.SourceFolder.Исходящие, i, list[i], path);
        // Opens the result folder in the shell once all requests are written.
        System.Diagnostics.Process.Start(path);
      }
      catch (Exception ex)
      {
        DialogFactory.ShowMessage(ExceptionExtensions.GetAllMessagesInString(ex), MelviliaMsgBoxFlags.Warning, null, null);
      }
    }

    private void HidePackets()
    {
      // Flips the hidden flag of each ticked row on its own: hidden rows become visible and
      // visible rows become hidden, so a mixed selection stays mixed.
      List<DocOutSending> list = this.DocsToSend.Where<DocOutSending>(x => x.IsSelected).ToList<DocOutSending>();
      foreach (DocOutSending docOutSending in list)
      {
        if (docOutSending.Hidden)
          Out_Message_Repository.Update_Hidden(LogicFolderKind.Out_Sending, docOutSending.Id, false);
        else
          Out_Message_Repository.Update_Hidden(LogicFolderKind.Out_Sending, docOutSending.Id, true);
        // The reload picks up the new Hidden value, and UpdateDoc then refreshes the list so the
        // row shows or disappears according to ShowHD.
        this.DocStatusChanged(docOutSending.Id);
      }
      DialogFactory.ShowMessage("Готово", MelviliaMsgBoxFlags.None, null, null);
    }

    private void UploadFileStart()
    {
      // Does nothing, and raises nothing, when no file upload is running.
      if (!SenderThread.IsSendingFileNow)
        return;
      DocOutSending docOutSending = this._docsToSend.Where<DocOutSending>(x => x.Id == SenderThread.DocId).FirstOrDefault<DocOutSending>();
      if (docOutSending != null)
        docOutSending.InSendingFile = true;
      this.OnPropertyChanged("DocsToSend");
    }

    private void UploadFileEnd()
    {
      // Clears the flag without checking SenderThread's state, keyed by SenderThread.DocId at the
      // moment the event is handled.
      DocOutSending docOutSending = this._docsToSend.Where<DocOutSending>(x => x.Id == SenderThread.DocId).FirstOrDefault<DocOutSending>();
      if (docOutSending != null)
        docOutSending.InSendingFile = false;
      this.OnPropertyChanged("DocsToSend");
    }

    private void UploadDocStart()
    {
      // Does nothing, and raises nothing, when no document upload is running.
      if (!SenderThread.IsSendingDocNow)
        return;
      DocOutSending docOutSending = this._docsToSend.Where<DocOutSending>(x => x.Id == SenderThread.DocId).FirstOrDefault<DocOutSending>();
      if (docOutSending != null)
        docOutSending.InSending = true;
      this.OnPropertyChanged("DocsToSend");
    }

    private void UploadDocEnd()
    {
      // Clears the flag without checking SenderThread's state, keyed by SenderThread.DocId at the
      // moment the event is handled.
      DocOutSending docOutSending = this._docsToSend.Where<DocOutSending>(x => x.Id == SenderThread.DocId).FirstOrDefault<DocOutSending>();
      if (docOutSending != null)
        docOutSending.InSending = false;
      this.OnPropertyChanged("DocsToSend");
    }

    private void DocStatusChanged(int id)
    {
      // The row update is sent to the UI thread when an application instance exists; otherwise it
      // runs on the calling thread. UpdateRequests then runs on the calling thread and sends its
      // own row additions to the UI thread.
      if (System.Windows.Application.Current != null)
        System.Windows.Application.Current.Dispatcher.Invoke(() => this.UpdateDoc(id));
      else
        this.UpdateDoc(id);
      this.UpdateRequests(id);
    }

    private void UpdateDoc(int id)
    {
      Out_Message byId = Out_Message_Repository.SelectById(id);
      DocOutSending docOutSending = ListOutSending.Instance.Data.FirstOrDefault<DocOutSending>(x => x.Id == id);
      // A successfully sent document leaves this folder. It is removed from the shared list, which
      // is also the working list, then counts and selection are rebuilt and the main window
      // counters are notified.
      if (byId != null && byId.Status == OutMessageStatus.ДокумУспешнОтправл && docOutSending != null)
      {
        ListOutSending.Instance.Data.Remove(docOutSending);
        this.RefreshDocuments(FolderKinds._020_OutSending);
        MainWindow.UpdateDocCountEvent?.Invoke();
      }
      else
      {
        // Nothing to do when either the record or the row is gone.
        if (byId == null || docOutSending == null)
          return;
        // Each field is assigned only when it differs, so unchanged values are not written.
        if (docOutSending.Status != byId.Status)
          docOutSending.Status = byId.Status;
        if (docOutSending.StatusDate != byId.StatusDate)
          docOutSending.StatusDate = byId.StatusDate;
        if (docOutSending.SentProgressValue != byId.SentProgressValue)
          docOutSending.SentProgressValue = byId.SentProgressValue;
        if (docOutSending.ErrorCode != byId.ErrorCode)
          docOutSending.ErrorCode = byId.ErrorCode;
        if (docOutSending.ErrorText != byId.ErrorText)
          docOutSending.ErrorText = byId.ErrorText;
        // Only a change of Hidden triggers a full refresh, because it changes which rows the
        // filters show and the hidden count.
        if (docOutSending.Hidden == byId.Hidden)
          return;
        docOutSending.Hidden = byId.Hidden;
        this.RefreshDocuments(FolderKinds._020_OutSending);
      }
    }

    private void UpdateRequests(int id)
    {
      // Only rows for request Ids the document does not hold yet are added. Existing rows are
      // never updated or removed.
      IEnumerable<UserRequest_ViewModel> requestViewModelList = UserRequestRepository.GetByMessageId2(SelleVex.Enumerates.SourceFolder.Исходящие, id);
      DocOutSending activeDoc = this._docsToSend.Where<DocOutSending>(x => x.Id == id).FirstOrDefault<DocOutSending>();
      // If the database and the row hold the same number of requests, the method returns before
      // any per-Id comparison.
      if (requestViewModelList == null || activeDoc == null || requestViewModelList.Count<UserRequest_ViewModel>() == activeDoc.Requests.Count)
        return;
      foreach (UserRequest_ViewModel requestViewModel in requestViewModelList)
      {
        if (!activeDoc.Requests.Select<RequestOutSending, int>(x => x.Id).Contains<int>(requestViewModel.Id))
        {
          Out_File outFile = null;
          string requestViewFormat = string.Empty;
          string confirmViewFormat = string.Empty;
          string directoryViewFormat = string.Empty;
          int countEds = 0;
          string note = string.Empty;
          // The display strings depend on the request type. Types not listed here keep empty
          // strings and no file.
          switch (requestViewModel.RequestType)
          {
            case RequestKind._010_создание_заявки_на_отправку_документа:
              requestViewFormat = "msg_id " + requestViewModel.MessageGuid;
              confirmViewFormat = "msg_id " + requestViewModel.MessageGuid;
              directoryViewFormat = "packageId " + requestViewModel.PackageId;
              break;
            case RequestKind._020_добавление_файла_к_документу:
              // A missing file id is looked up as -1.
              outFile = Out_File_Repository.SelectFileById(requestViewModel.MelviliaFileId.HasValue ? requestViewModel.MelviliaFileId.Value : -1);
              requestViewFormat = "packageId " + requestViewModel.PackageId;
              confirmViewFormat = "packageId " + requestViewModel.PackageId;
              directoryViewFormat = "attachId " + requestViewModel.AttachmentId;
              break;
            case RequestKind._030_добавление_ЭЦП_к_документу:
              outFile = Out_File_Repository.SelectFileById(requestViewModel.MelviliaFileId.HasValue ? requestViewModel.MelviliaFileId.Value : -1);
              requestViewFormat = "attachId " + requestViewModel.AttachmentId;
              confirmViewFormat = "packageId: " + requestViewModel.PackageId + "\r\nattachId: " + requestViewModel.AttachmentId;
              // Only signature requests carry a signature count, taken from the file or 0 when
              // there is no file.
              countEds = outFile?.CountEDS ?? 0;
              break;
            case RequestKind._100_отправка_пакета_в_маршрутизатор_на_обработку:
              requestViewFormat = "packageId " + requestViewModel.PackageId;
              confirmViewFormat = "packageId " + requestViewModel.PackageId;
              break;
            case RequestKind._430_подтверждение_получения_одного_пакета:
              outFile = Out_File_Repository.SelectFileById(requestViewModel.MelviliaFileId.HasValue ? requestViewModel.MelviliaFileId.Value : -1);
              requestViewFormat = "attachId " + requestViewModel.AttachmentId;
              confirmViewFormat = "attachId " + requestViewModel.AttachmentId;
              break;
            case RequestKind._410_Получение_Вложения:
              outFile = Out_File_Repository.SelectFileById(requestViewModel.MelviliaFileId.HasValue ? requestViewModel.MelviliaFileId.Value : -1);
              requestViewFormat = "attachId " + requestViewModel.AttachmentId;
              confirmViewFormat = "attachId " + requestViewModel.AttachmentId;
              break;
            case RequestKind._300_запрос_списка_пакетов:
              requestViewFormat = "packageId " + requestViewModel.PackageId;
              confirmViewFormat = "packageId " + requestViewModel.PackageId;
              break;
            case RequestKind._070_удаление_не_отправленного_на_обработку_пакета:
              requestViewFormat = "packageId " + requestViewModel.PackageId;
              confirmViewFormat = "packageId " + requestViewModel.PackageId;
              break;
            case RequestKind._080_получение_неотправленного_на_обработку_пакета:
              requestViewFormat = "packageId " + requestViewModel.PackageId;
              confirmViewFormat = "packageId " + requestViewModel.PackageId;
              break;
          }
          RequestOutSending request = new RequestOutSending(requestViewModel.Id, requestViewModel.IsError, requestViewModel.RequestType, requestViewModel.RequestDate, outFile?.Name ?? "", outFile?.AttachName ?? "", countEds, requestViewModel.ResponseCode, requestViewModel.ErrorText != null ? requestViewModel.ErrorText : "", requestViewFormat, confirmViewFormat, directoryViewFormat, note, requestViewModel.UserIdMelvilia, requestViewModel.SenderId);
          // Rows are added on the UI thread. Without an application instance, nothing is added.
          if (System.Windows.Application.Current != null)
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
              activeDoc.Requests.Add(request);
              this.OnPropertyChanged("RequestTitle");
            });
        }
      }
    }

    private void UpdateDoc()
    {
      // Refreshes from the list as it stands, without reloading it, then notifies the main window
      // counters.
      this.RefreshDocuments(FolderKinds._020_OutSending);
      MainWindow.UpdateDocCountEvent?.Invoke();
    }

    private void ClearSelect(List<DocOutSending> docs)
    {
      // Except uses the type's default equality. Every row of the shared list that is not in docs
      // gets deselected.
      IEnumerable<DocOutSending> docOutSendings = ListOutSending.Instance.Data.Except<DocOutSending>(docs);
      foreach (DocOutSending docOutSending in docOutSendings)
        docOutSending.IsSelected = false;
    }

    private void WriteToLog(string message, bool isOais)
    {
      // Callers pass TempUpdater.ShowAP, so messages go to the OAIS log while the OAIS view is on
      // and to the user sender log otherwise.
      if (isOais)
        OutOaisLogger.Instance.Write(message, nameof (WriteToLog));
      else
        UserSenderLogger.Instance.Write(message, nameof (WriteToLog));
    }
  }
}
