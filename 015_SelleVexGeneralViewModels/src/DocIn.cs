using SelleVex.Enumerates;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SelleVex.GeneralViewModels
{
    /// <summary>
    /// Входящий документ в мониторе входящих.
    /// </summary>
    public class DocIn : ViewModelBase
                        , IHiddenItem, ISelectableItem
    {
        // Иконка в колонке "Дата" для документов входящего потока - значок "новый повтор".
        public Visibility RepeatIconVisibility { get; private set; } = Visibility.Hidden;

        public DocIn(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Для полной загрузки свойств архивного вх. сообщения 
        /// и связанных сущностей сообщения 
        /// в монитор входящих.
        /// </summary>
        /// <param name="messageGuid">Идентификатор Вх сообщения.</param>
        /// <param name="dateSent">Дата получения сообщения.</param>
        /// <param name="createDate">Дата создания сообщения в СМДО.</param>
        /// <param name="receiveDate">Дата загрузки сообщения в БД МДТ.</param>
        /// <param name="senderIdAbonent">Идентификатор отправителя в СМДО.</param>
        /// <param name="senderCode">Код отправителя в СМДО.</param>
        /// <param name="senderName">Название отправителя.</param>
        /// <param name="regNumber">Рег.номер вх.сообщения.</param>
        /// <param name="regdate">Дата регистрации вх.сообщения.</param>
        /// <param name="contents">Содержание вх.сообщения.</param>
        /// <param name="author">Автор ЭЭ вх.сообщения.</param>
        /// <param name="confident">Уровень оцифровки вх.сообщения.</param>
        /// <param name="messageType">Тип вх.сообщения.</param>
        /// <param name="status">Статус вх.сообщения.</param>
        /// <param name="refusalReason">Причина отказа в регистрации, если отказано.</param>
        /// <param name="refusalDate">Дата отказа в регистрации, если отказано.</param>
        /// <param name="packageId">Идентификатор пакета загрузки.</param>
        /// <param name="userIdMelvilia">Идентификатор пользователя СМДО МДТ.</param>
        /// <param name="isOais"> Тип ГАИС - ОАИС.</param>
        public void FillBy(string messageGuid, DateTime dateSent, DateTime? createDate, DateTime receiveDate,
            string senderIdAbonent, string senderCode, string senderName, string regNumber, DateTime? regdate,
            string contents, string author, string confident, string messageType, IncomingDocumentStatus status,
            string refusalReason, DateTime? refusalDate, RepeatTypeKind repeatType, HiddenLevelKind hiddenLevel,
            bool viewed, string packageId, int userIdMelvilia, bool isOais)
        {
            FillByInternal(messageGuid, dateSent, createDate, receiveDate,
                senderIdAbonent, senderCode, senderName, regNumber, regdate,
                contents, author, confident, messageType, status, repeatType, packageId, userIdMelvilia, isOais);

            RefusalReason = refusalReason;
            RefusalDate = refusalDate;
            HiddenLevel = hiddenLevel;
            Viewed = viewed;
        }//FillBy

        /// <summary>
        /// Для загрузки свойств архивного или оперативного рег.вх. сообщения 
        /// и связанных сущностей в монитор входящих.
        /// </summary>
        /// <param name="rm"></param>
        public void FillBy(RegisteredMessage rm)
        {
            FillByInternal(rm.Message.MessageGuid, rm.Message.DateSend, rm.Message.CREATE_DATE, rm.Message.ReceiveDate,
                rm.Message.SENDER_ID_ABONENT, rm.Message.SENDER_ID, rm.Message.SENDER_NAME, rm.Message.Reg_Number, rm.Message.Regdate,
                rm.Rc.Contents?.Trim(), rm.Message.Author, rm.Message.Confident, rm.Rc.Message_Type,
                rm.Message.Status, rm.Message.RepeatType, rm.Message.PackageId, rm.Message.UserIdMELVILIA, rm.Message.IsOais);

            Isn = rm.Rc.Sed_Isn;
            SedRegnum = rm.Rc.Sed_Regnum;
            SedDocdate = rm.Rc.Sed_Docdate;
        }//FillBy

        /// <summary>
        /// Для полной загрузки свойств архивного или оперативного 
        /// вх. сообщения и связанных сущностей в монитор входящих.
        /// Вызывается только из FillBy-методоа
        /// </summary>
        private void FillByInternal(string messageGuid, DateTime dateSent, DateTime? createDate, DateTime receiveDate,
            string senderIdAbonent, string senderCode, string senderName, string regNumber, DateTime? regdate,
            string contents, string author, string confident, string messageType, IncomingDocumentStatus status, RepeatTypeKind repeatType,
            string packageId, int userIdMelvilia, bool isOais)
        {
            MessageGuid = messageGuid;
            DateSent = dateSent;
            CreateDate = createDate;
            ReceiveDate = receiveDate;

            SenderIdAbonent = senderIdAbonent;
            PackageId = packageId;
            SenderCode = senderCode;
            SenderName = senderName;
            RegNumber = regNumber;
            Regdate = regdate;
            Contents = contents;
            Author = author;
            Confident = confident;
            MessageType = messageType;
            Status = status;
            RepeatType = repeatType;

            IsOais = isOais;

            if (RepeatType != RepeatTypeKind.Поступил_впервые)
            {
                RepeatIconVisibility = Visibility.Visible;
            }

            AttachedFileList = new List<In_File_ViewModel>();
            ReceiptList = new List<Receipt_ViewModel>();

            UserIdMelvilia = userIdMelvilia;

        }//FillByInternal

        public string MessageGuid { get; private set; }
        public DateTime DateSent { get; private set; }
        public DateTime? CreateDate { get; private set; }
        public DateTime ReceiveDate { get; set; }
        public string SenderIdAbonent { get; private set; }
        public string PackageId { get; private set; }
        public string SenderCode { get; private set; }
        public string SenderName { get; private set; }
        public string RegNumber { get; private set; }
        public DateTime? Regdate { get; private set; }
        public string Contents { get; private set; }
        public string Author { get; private set; }
        public string Confident { get; private set; }
        public string MessageType { get; private set; }
        public IncomingDocumentStatus Status { get; set; }
        public string RefusalReason { get; private set; }
        public DateTime? RefusalDate { get; private set; }

        public RepeatTypeKind RepeatType { get; private set; }

        private HiddenLevelKind _HiddenLevel;
        public HiddenLevelKind HiddenLevel
        {
            get { return _HiddenLevel; }
            set
            {
                SetPropertyCustom(ref _HiddenLevel, value);
            }
        }

        private bool _Viewed;
        public bool Viewed
        {
            get { return _Viewed; }
            set
            {
                SetPropertyCustom(ref _Viewed, value);
            }
        }



        // Идентификатор входящего рег.документа в СЭД
        public int Isn { get; set; }

        /// <summary>
        /// Признак того, что получил недостающие вложений:
        /// Если в базе есть файлы из заказа по рег. вх. сообщению, то при подгрузке будут 
        /// отсеиваться строки с этими файлами (это препятствовало дозагрузке недостающих вложений)
        /// </summary>
        public bool GotMissingFiles { get; set; }

        public string SedRegnum { get; private set; }
        public DateTime SedDocdate { get; private set; }

        // Вложения входящего документа
        public List<In_File_ViewModel> AttachedFileList { get; set; }

        // Квитанции по входящему документу
        public List<Receipt_ViewModel> ReceiptList { get; set; }

        /// <summary>
        /// Число Вложений для рег.вх.сщщбщения 
        /// </summary>
        public int FileCount { get; set; }

        /// <summary>
        /// Владелец сообщения поне его config-у:
        /// 0 - g_app;
        /// >0 - дополнительный;
        /// </summary>
        public int UserIdMelvilia { get; set; }

        /// <summary>
        /// Тип ГАИС - ОАИС.
        /// </summary>
        public bool IsOais { get; set; }

        /// <summary>
        /// Для формирования Краткого содержания документа.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string result = RegNumber + (Regdate == null ? "" : " от " + Regdate.Value.ToShortDateString());
            return result;
        }
    }
}
