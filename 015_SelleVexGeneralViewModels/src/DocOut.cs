/*
 * Holds one document for the outgoing mail views: its registration data, its addressees and
 * attached files, and status summaries derived from them. Three constructors fill it from
 * different sources, and the two that take an id also look up MessageTypeName from the message
 * type. Once AddresseeList is filled, callers run three methods: GetAddresseeCount to refresh the
 * counters, VerifyAddressee to flag checked addressees that repeat an SmdoCode, and
 * UpdateErrorSoIcon to pick the SoIcon. None of these runs by itself when the list changes. The
 * verify icon follows VerifyShowErrorIcon only when UpdateDocVerifyStatusIcon is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SylaVia;
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.Parameters;

namespace SelleVex.GeneralViewModels
{
    public class DocOut : ViewModelBase, ISelectableItem, ICloneable
    {
        /// <summary>
        /// _hidden backs Hidden and is also read directly by IsHaveAdressErrors, so both see the
        /// same flag.
        /// </summary>
        private bool _hidden;
        private string _docVerifyStatusIcon;
        private MessageType _type;
        private string _VerifyErrorsMsg;

        /// <summary>
        /// Можно ли отправлять
        /// </summary>
        public bool IsCanSend { get; set; } = true;

        /// <summary>
        /// Used for documents without a table id. Guid, PackageId, SendDate and MessageTypeName are
        /// not assigned here, while Icon is chosen from docKind.
        /// </summary>
        public DocOut(int isn, RcType docKind, string regNum, DateTime docDate, string contents, string signers, int fileCount, MessageType type, bool isOais)
        {
            Isn = isn;
            DocKind = docKind;
            RegNum = regNum;
            DocDate = docDate;
            Contents = contents;
            Signers = signers;
            FileCount = fileCount;
            Type = type;

            Icon = GetIcon(docKind);
            // VerifyShowErrorIcon still has its default false at this point, so
            // DocVerifyStatusIcon starts as the OK image until the flag is set and
            // UpdateDocVerifyStatusIcon runs again.
            UpdateDocVerifyStatusIcon();
            AddresseeList = new List<Addressee>();
            AttachedFileList = new List<FileOut>();
            IsOais = isOais;
        }
        /// <summary>
        /// Конструктор для документов из таблицы Out_Packet / Outbox
        /// </summary>
        public DocOut(int id, int isn, RcType docKind, string regNum, DateTime docDate, string contents, DateTime? createDate, DateTime? sendDate, string guid, MessageType messageType, bool hidden, int userIdMELVILIA, string packageId, bool isOais)
        {
            Id = id;
            Isn = isn;
            DocKind = docKind;
            RegNum = regNum;
            DocDate = docDate;
            Contents = contents;
            // A null createDate does not fail; it leaves CreateDate at default(DateTime), the
            // smallest DateTime value.
            if (createDate.HasValue) CreateDate = createDate.Value;
            SendDate = sendDate;
            Guid = guid;
            Type = messageType;
            // This is a Dictionary indexer, so a Type with no entry in MessageTypeDictionary
            // throws KeyNotFoundException; every message type passed here needs a name entry.
            MessageTypeName = MessageTypeNames.MessageTypeDictionary[Type];
            Hidden = hidden;
            UserIdMelvilia = userIdMELVILIA;

            Icon = GetIcon(docKind);
            AddresseeList = new List<Addressee>();
            AttachedFileList = new List<FileOut>();
            PackageId = packageId;
            IsOais = isOais;
        }
        /// <summary>
        /// Конструктор для документов из таблицы Archive
        /// </summary>
        public DocOut(int id, int isn, RcType docKind, string regNum, DateTime docDate, string contents, DateTime createDate, DateTime? sendDate, string guid, MessageType messageType, bool hidden, bool isOais)
        {
            Id = id;
            Isn = isn;
            DocKind = docKind;
            RegNum = regNum;
            DocDate = docDate;
            Contents = contents;
            CreateDate = createDate;
            SendDate = sendDate;
            Guid = guid;
            Type = messageType;
            // Same lookup and the same KeyNotFoundException rule as the Out_Packet constructor;
            // here CreateDate is required and is always assigned.
            MessageTypeName = MessageTypeNames.MessageTypeDictionary[Type];
            Hidden = hidden;

            AddresseeList = new List<Addressee>();
            IsOais = isOais;
        }

        #region Свойства, которые нужны только для окна создания РК
        /// <summary>
        /// Номер РК
        /// </summary>
        public int Isn { get; set; }

        /// <summary>тип рка</summary>
        public RcType DocKind { get; set; }

        /// <summary>группа документа</summary>
        public string DocGroupDue { get; set; }
        #endregion
        /// <summary>
        /// Иконка
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// Иконка результата поведения в СО
        /// </summary>
        public string SoIcon { get; set; }
        /// <summary>
        /// Текст Tooltip для SoIcon
        /// </summary>
        public string SoIconText { get; set; }
                
        /// <summary>
        /// Ошибки в адресатах и в файлах
        /// </summary>
        public string DocVerifyStatusIcon
        {
            get { return _docVerifyStatusIcon; }
            set
            {
                _docVerifyStatusIcon = value;
                // OnPropertyChanged is called on every assignment, even when the new path equals
                // the old one.
                OnPropertyChanged("DocVerifyStatusIcon");
            }
        }
        /// <summary>
        /// РК
        /// </summary>
        public string RegNum { get; set; }
        /// <summary>
        /// Дата документа
        /// </summary>
        public DateTime DocDate { get; set; }
        /// <summary>
        /// Дата создания
        /// </summary>
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Дата отправки
        /// </summary>
        public DateTime? SendDate { get; set; }

        /// <summary>
        /// Дата отправки для системного использования (при сортировке для null возвращает дату максимально далекую)
        /// </summary>
        public DateTime SendDateInternal
        {
            get
            {
                // Unsent documents (null SendDate) map to DateTime.MaxValue, so an ascending sort
                // on this property puts them after every sent one.
                return SendDate ?? DateTime.MaxValue;
            }
        }
        /// <summary>
        /// Содержание
        /// </summary>
        public string Contents { get; set; }
        /// <summary>
        /// Подписавшие лица
        /// </summary>
        public string Signers { get; set; }
        /// <summary>
        /// GUID сообщения
        /// </summary>
        public string Guid { get; private set; }

        /// <summary>
        /// Для цепочек сообщения ID родителя в заголовке
        /// </summary>
        public string PackageId { get; private set; }

        /// <summary>
        /// Скрыт
        /// </summary>
        public bool Hidden
        {
            get { return _hidden; }
            set
            {
                this.SetPropertyCustom(ref _hidden, value, "Hidden");
            }
        }

        /// <summary>
        /// Есть ли проблемы в статусах адресатов
        /// </summary>
        public bool IsHaveAdressErrors
        {
            get
            {
                // True only when the document is not hidden and at least one addressee has status
                // 200, 220, 221 or 400. A hidden document or a null list gives false.
                if (AddresseeList != null && !_hidden && AddresseeList.Any(x => x.SmdoStatusCode == MessageStatus._200_DeliveredToDispatcherError
                                                                                || x.SmdoStatusCode == MessageStatus._220_SentToAddresseeError
                                                                                || x.SmdoStatusCode == MessageStatus._221_SentToAddresseeErrorDisconnected
                                                                                || x.SmdoStatusCode == MessageStatus._400_DeliveredToAddresseeError
                                                                              ))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Picks SoIcon from the receipts of addressees whose SmdoCode equals org25018, ignoring
        /// case. The failure search runs over all addressees first, so a failure match wins even if
        /// a completion receipt also exists. Each search stops at its first match. If neither
        /// search matches, SoIcon and SoIconText keep their previous values, which are null on a
        /// new object.
        /// </summary>
        public void UpdateErrorSoIcon()
        {
            string do25_ERR = "Документ относится к категории нерегистрируемых";
            string do25_MES = "Система обращений не поддерживает регистрацию документов и заданий";
            foreach (var notify in AddresseeList)
            {
                if (notify.SmdoCode.EqualsIgnoreCase("org25018"))
                {
                    foreach (var receipt in notify.ReceiptList)
                    {
                        if (receipt.StatusCode == MessageStatus._420_Registered && receipt.ErrorCode == 0)
                        {
                            // A failure needs a registered receipt (420) with ErrorCode 0 whose
                            // AckResult contains do25_MES. The addressee's own RegNum must also
                            // contain do25_ERR. Both checks ignore case.
                            if (notify.RegNum.ContainsIgnoreCase(do25_ERR) && receipt.AckResult.ContainsIgnoreCase(do25_MES))
                            {
                                SetSoIcon(true);
                                return;
                            }
                        }
                    }
                }

            }
            string done_MES1 = "Документ о исполнении";
            string done_MES2 = "доставлен в систему";
            foreach (var notify in AddresseeList)
            {
                if (notify.SmdoCode.EqualsIgnoreCase("org25018"))
                {
                    foreach (var receipt in notify.ReceiptList)
                    {
                        if (receipt.StatusCode == MessageStatus._405_DeliveredToAddressee && receipt.ErrorCode == 0)
                        {
                            // A completion needs a delivered receipt (405) with ErrorCode 0 whose
                            // AckResult contains both phrases, in any order, ignoring case.
                            if (receipt.AckResult.ContainsIgnoreCase(done_MES1) && receipt.AckResult.ContainsIgnoreCase(done_MES2))
                            {
                                SetSoIcon(false);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Количество отобранных и в буфере
        /// </summary>
        public int AddresseeCount { get; set; }
        /// <summary>
        /// Количество не отправленных
        /// </summary>
        public int AddresseeCountNotDeliveredDispatcher { get; set; }
        /// <summary>
        /// Количество отправленный в Подсистему обращения, но квитанция цикла не получена
        /// </summary>
        public int AddresseeCountDeliveredDispatcher { get; set; }
        /// <summary>
        /// Количество отправленный в Подсистему обращения, с ошибкой
        /// </summary>
        public int AddresseeCountDeliveredDispatcherError { get; set; }
        /// <summary>
        /// Counts of addressees at status 405 and at status 400. GetAddresseeCount also copies the
        /// 400 figure into AddresseeCountDeliveredError.
        /// </summary>
        public int AddresseeCountDeliveredAddressee { get; set; }
        public int AddresseeCountDeliveredAddresseeError { get; set; }
        /// <summary>
        /// Количество зарегистрированных
        /// </summary>
        public int AddresseeCountRegistered { get; set; }
        /// <summary>
        /// Количество отклоненных в доставке
        /// </summary>
        public int AddresseeCountRefused { get; set; }
        /// <summary>
        /// Количество не доставленных
        /// </summary>
        public int AddresseeCountNotDelivered { get; set; }
        /// <summary>
        /// Количество в обобщенной ошибке
        /// </summary>
        public int AddresseeCountDeliveredError { get; set; }
        /// <summary>
        /// Количество вложенных файлов
        /// </summary>
        public int FileCount { get; set; }

        /// <summary>
        /// Goes through SetPropertyCustom. MessageTypeName is filled only in the constructors and
        /// does not follow later changes to Type.
        /// </summary>
        public MessageType Type
        {
            get => _type;

            set
            {
                this.SetPropertyCustom(ref _type, value, nameof(Type));
            }
        }

        /// <summary>
        /// Признак Рка из очереди ОАИС
        /// </summary>
        public bool IsOais { get; set; }

        /// <summary>
        /// Static shortcut to MessageTypeNames.MessageTypeDictionary, the same table the
        /// constructors use to fill MessageTypeName.
        /// </summary>
        public static Dictionary<MessageType, string> MessageTypeDictionary => MessageTypeNames.MessageTypeDictionary;
        /// <summary>
        /// Описание типа документа
        /// </summary>
        public string MessageTypeName { get; set; }

        /// <summary>
        /// ID пользователя-владельца
        /// </summary>
        public int UserIdMelvilia { get; set; }
        /// <summary>
        /// Адресаты документа
        /// </summary>
        public List<Addressee> AddresseeList { get; set; }
        /// <summary>
        /// Список прикрепленных файлов
        /// </summary>
        public List<FileOut> AttachedFileList { get; set; }

        /// <summary>
        /// A plain auto-property. After changing it, call UpdateDocVerifyStatusIcon so that
        /// DocVerifyStatusIcon matches it.
        /// </summary>
        public bool VerifyShowErrorIcon { get; set; }
        public string VerifyErrorsMsg
        {
            get { return _VerifyErrorsMsg; }
            set
            {
                this.SetPropertyCustom(ref _VerifyErrorsMsg, value, "VerifyErrorsMsg");
            }
        }

        /// <summary>
        /// Получить иконку для Рка
        /// </summary>
        string GetIcon(RcType docKind)
        {
            // Any RcType other than the two listed cases yields an empty string, not null.
            var retVal = string.Empty;
            switch (docKind)
            {
                /// РКО ) - входящий
                case RcType.Входящий:
                    retVal = "/Images/RcIn.png";
                    break;
                /// РКО ) - исходящий 
                case RcType.Исходящий:
                    retVal = "/Images/RcOut.png";
                    break;
            }
            return retVal;
        }


        /// <summary>
        /// Sets the image and its tooltip text together so they always match. Both are plain
        /// properties, so no change notification is raised here.
        /// </summary>
        void SetSoIcon(bool failed)
        {
            if (failed)
            {
                SoIcon = @"/Images/so_fail_16.png";
                SoIconText = "Проверьте статус обращения в личном кабинете в Системе обращений";
            }
            else
            {
                SoIcon = @"/Images/so_ok_16.png";
                SoIconText = "Рассмотрение обращения завершено в Системе обращений";
            }
        }

        public void UpdateDocVerifyStatusIcon()
        {
            DocVerifyStatusIcon = GetDocVerifyStatusIcon();
        }

        string GetDocVerifyStatusIcon()
        {
            if (VerifyShowErrorIcon)
                return "/Images/CheckToSendStatusError.png";
            else
                return "/Images/CheckToSendStatusOK.png";
        }

        public override string ToString()
        {
            // Produces "№" + RegNum + " от " + the short date + Contents in quotes. The date text
            // follows the current culture's short date pattern.
            return "№" + RegNum + " от " + DocDate.ToShortDateString() + " \"" + Contents + "\"";
        }

        /// <summary>
        /// Recomputes OrgDuplication errors for the whole AddresseeList. Call it after any
        /// addressee's IsChecked or SmdoCode changes, because nothing else refreshes these errors.
        /// </summary>
        public void VerifyAddressee()
        {
            UpdateAdresseeList(AddresseeList);
        }

        void UpdateAdresseeList(List<Addressee> addresseeList)
        {
            foreach (Addressee addressee in addresseeList)
            {
                // ToArray collects the matches first. Removing from ErrorList while the Where
                // query is still reading it would throw InvalidOperationException.
                AddresseeError[] errors =
                    addressee.ErrorList.Where(x => x.ErrorKind == AddresseeErrorKind.OrgDuplication).ToArray();
                if (errors != null && errors.Length > 0)
                {
                    foreach (var error in errors)
                        addressee.ErrorList.Remove(error);
                }

                // Only checked addressees are counted, and codes are compared exactly, with case.
                // Example: two checked addressees with code X both get the error, but if one of
                // them is unchecked the count is 1 and neither does. An addressee with an empty
                // code is never flagged.
                if (!string.IsNullOrEmpty(addressee.SmdoCode))
                    if (addresseeList.Count(x => string.Equals(x.SmdoCode, addressee.SmdoCode) && x.IsChecked) > 1)
                        addressee.AddToErrorList(new AddresseeError(AddresseeErrorKind.OrgDuplication, true));
            }

        }

        /// <summary>
        /// shallow copy
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone makes a shallow copy. A clone therefore shares AddresseeList,
            // AttachedFileList and the Addressee and FileOut objects in them with the source, so
            // editing an addressee through either copy changes both.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Counts addressees by SmdoStatusCode into the counter properties, and the groups overlap:
        /// AddresseeCountNotDelivered equals NotDeliveredDispatcher + DeliveredDispatcher +
        /// DeliveredDispatcherError plus those at 300. Example: addressees at 405, 405, 100, 220
        /// and 420 give Count 5, NotDelivered 2, NotDeliveredDispatcher 1, DeliveredDispatcherError
        /// 1, DeliveredAddressee 2 and Registered 1. A status in no list is counted only in
        /// AddresseeCount. The counters change only when this method runs again.
        /// </summary>
        public void GetAddresseeCount()
        {
            AddresseeCount = AddresseeList.Count;
            AddresseeCountNotDelivered = AddresseeList.Count(x => x.SmdoStatusCode == MessageStatus._100_Created
                                                                  || x.SmdoStatusCode == MessageStatus._110_SentToDispatcher
                                                                  || x.SmdoStatusCode == MessageStatus._205_DeliveredToDispatcher
                                                                  || x.SmdoStatusCode == MessageStatus._215_SentToAddressee
                                                                  || x.SmdoStatusCode == MessageStatus._200_DeliveredToDispatcherError
                                                                  || x.SmdoStatusCode == MessageStatus._210_Obsolete_SentToAddresseeError
                                                                  || x.SmdoStatusCode == MessageStatus._211_Obsolete_SentToAddresseeErrorDisconnected
                                                                  || x.SmdoStatusCode == MessageStatus._220_SentToAddresseeError
                                                                  || x.SmdoStatusCode == MessageStatus._221_SentToAddresseeErrorDisconnected
                                                                  || x.SmdoStatusCode == MessageStatus._300_DeliveredToArm);
            AddresseeCountDeliveredAddressee = AddresseeList.Count(x => x.SmdoStatusCode == MessageStatus._405_DeliveredToAddressee);
            AddresseeCountDeliveredAddresseeError = AddresseeList.Count(x => x.SmdoStatusCode == MessageStatus._400_DeliveredToAddresseeError);
            AddresseeCountRegistered = AddresseeList.Count(x => x.SmdoStatusCode == MessageStatus._420_Registered);
            AddresseeCountRefused = AddresseeList.Count(x => x.SmdoStatusCode == MessageStatus._410_RefusedError || x.SmdoStatusCode == MessageStatus._415_Refused);
            AddresseeCountNotDeliveredDispatcher = AddresseeList.Count(x => x.SmdoStatusCode == MessageStatus._100_Created || x.SmdoStatusCode == MessageStatus._110_SentToDispatcher);
            AddresseeCountDeliveredDispatcher = AddresseeList.Count(x => x.SmdoStatusCode == MessageStatus._205_DeliveredToDispatcher || x.SmdoStatusCode == MessageStatus._215_SentToAddressee);
            AddresseeCountDeliveredDispatcherError = AddresseeList.Count(x => x.SmdoStatusCode == MessageStatus._200_DeliveredToDispatcherError || x.SmdoStatusCode == MessageStatus._210_Obsolete_SentToAddresseeError || x.SmdoStatusCode == MessageStatus._211_Obsolete_SentToAddresseeErrorDisconnected || x.SmdoStatusCode == MessageStatus._220_SentToAddresseeError || x.SmdoStatusCode == MessageStatus._221_SentToAddresseeErrorDisconnected);
            // Mirrors only the addressee-side error count (400). Dispatcher errors are kept
            // separately in AddresseeCountDeliveredDispatcherError.
            AddresseeCountDeliveredError = AddresseeCountDeliveredAddresseeError;
        }
    }
}
