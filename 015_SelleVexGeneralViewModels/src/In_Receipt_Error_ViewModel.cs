using System;
using SelleVex.MelviliaDatabase;

namespace SelleVex.GeneralViewModels
{
    /// <summary>
    /// ViewModel для отображения информации о квитанциях с ошибкой в DataGrid
    /// </summary>
    public class In_Receipt_Error_ViewModel:ViewModelBase,ISelectableItem
    {
        public In_Receipt_Error_ViewModel(In_Receipt poco)
        {
            Id = poco.Id;
            PackageId = poco.PackageId;
            ReceiveDate = poco.CREATE_DATE.Value;
            SenderCode = poco.SENDER_ID;
            SenderName = poco.SENDER_NAME;
            RegNumber = poco.REG_NUMBER;
            Regdate = poco.REGDATE;
            ErrorCode = poco.ERROR_CODE;
            AckResult = poco.ACK_RESULT;
            Reason = poco.REASON;
            UserIdStream = poco.UserIdStream;
            DateSent = poco.DateSent;
            ReceiptGuid = poco.RECEIPT_GUID;
            IdAbonenta = poco.SENDER_ID_ABONENT;
            CreateDate = poco.CREATE_DATE;
        }

        /// <summary>
        /// Идентификатор сообщения, из которого пришла Квитанция
        /// </summary>
        public string PackageId { get; }
        /// <summary>
        /// Дата приема
        /// </summary>
        public DateTime ReceiveDate { get; }
        /// <summary>
        /// Код организации, приславшей сообщение
        /// </summary>
        public string SenderCode { get; }
        /// <summary>
        /// Название организации, приславшей сообщение
        /// </summary>
        public string SenderName { get; }
        /// <summary>
        /// РК полученный от SmdoCode
        /// </summary>
        public string RegNumber { get; }
        /// <summary>
        /// Дата РК
        /// </summary>
        public DateTime? Regdate { get; }
        /// <summary>
        /// Код ошибки
        /// </summary>
        public int? ErrorCode { get; }

        public string ErrorCodeStr => ErrorCode?.ToString() ?? String.Empty;
        /// <summary>
        /// Текст ошибки
        /// </summary>
        public string AckResult { get; }
        /// <summary>
        /// Причина отказа в доставке
        /// </summary>
        public string Reason { get; }
        /// <summary>
        /// Id пользователя, который обработал данную квитанцию
        /// </summary>
        public int UserIdStream { get; }

        public DateTime DateSent { get; }
        /// <summary>
        /// ID сообщения
        /// </summary>
        public string ReceiptGuid { get; }
        /// <summary>
        /// ID абонента
        /// </summary>
        public string IdAbonenta { get;}
        /// <summary>
        /// Дата создания записи в БД
        /// </summary>
        public DateTime? CreateDate { get; }

    }
}
