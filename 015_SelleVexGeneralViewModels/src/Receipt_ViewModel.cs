/*
 * Gives one display shape to receipts from four sources: outgoing and incoming receipt view
 * models, and their database rows. Each constructor copies the ids, status, date, error code and
 * acknowledgement text, and turns the status into text with GetDescriptionV2. Each one also
 * assigns SentStatus through its setter, which fills SentStatusToolTip. The two incoming sources
 * always get SentStatusKind.НеОтправлена, while outgoing ones keep their own SentStatus. Setters
 * are internal, so only this assembly can change a receipt after it is built.
 */
using System;
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase;
using SelleVex.jalneLio;

namespace SelleVex.GeneralViewModels
{
    public class Receipt_ViewModel : ViewModelBase, ISelectableItem
    {
        SentStatusKind _SentStatus;

        /// <summary>
        /// Leaves every member at its default. SentStatusToolTip stays null because the SentStatus
        /// setter never runs, and OrderNum stays 0 until it is assigned.
        /// </summary>
        internal Receipt_ViewModel() { }

        public Receipt_ViewModel(Out_Receipt_ViewModel vm)
        {
            Id = vm.Id;
            MsgId = vm.ReceiptGuid;
            StatusCode = vm.Smdo_Status;
            Status = vm.Smdo_Status.GetDescriptionV2();
            CreateDate = vm.DateSent;
            ErrorCode = vm.Errorcode;
            AckResult = vm.Ack_Result;
            SentStatus = vm.SentStatus;
            PackageId = vm.PackageId;
            Message_Id = vm.Message_Id;
            ParentId = vm.ParentId;
        }

        public Receipt_ViewModel(In_Receipt_ViewModel vm)
        {
            Id = vm.Id;
            MsgId = vm.Receipt_Guid;
            StatusCode = vm.Status;
            Status = vm.Status.GetDescriptionV2();
            CreateDate = vm.DateSent;
            ErrorCode = vm.ERROR_CODE;
            AckResult = vm.ACK_RESULT;
            // Incoming receipts carry no send state of their own here, so they get НеОтправлена
            // and its tooltip.
            SentStatus = SentStatusKind.НеОтправлена;
            PackageId = vm.PackageId;
            Message_Id = vm.Message_Id;
            ParentId = vm.ParentId;
        }

        public Receipt_ViewModel(In_Receipt vm)
        {
            Id = vm.Id;
            MsgId = vm.RECEIPT_GUID;
            StatusCode = vm.STATUS;
            Status = vm.STATUS.GetDescriptionV2();
            CreateDate = vm.DateSent;
            ErrorCode = vm.ERROR_CODE;
            AckResult = vm.ACK_RESULT;
            SentStatus = SentStatusKind.НеОтправлена;
            PackageId = vm.PackageId;
            Message_Id = vm.MESSAGE_ID;
            ParentId = vm.ParentId;
        }

        public Receipt_ViewModel(Out_Receipt vm)
        {
            Id = vm.Id;
            MsgId = vm.ReceiptGuid;
            StatusCode = vm.Smdo_Status;
            Status = vm.Smdo_Status.GetDescriptionV2();
            CreateDate = vm.DateSent;
            ErrorCode = vm.Errorcode;
            AckResult = vm.Ack_Result;
            SentStatus = vm.SentStatus;
            PackageId = vm.PackageId;
            Message_Id = vm.Message_Id;
            ParentId = vm.ParentId;
        }

        /// <summary>
        /// Message_Id
        /// </summary>
        public int Message_Id { get; internal set; }
        /// <summary>
        /// Message_GUID
        /// </summary>
        public string MsgId { get; internal set; }
        /// <summary>
        /// Идентификатор сообщения
        /// </summary>
        public string PackageId { get; internal set; }
        public MessageStatus StatusCode { get; internal set; }
        public string Status { get; internal set; }
        public DateTime CreateDate { get; internal set; }
        public int ErrorCode { get; internal set; }
        public string AckResult { get; internal set; }
        public SentStatusKind SentStatus
        {
            get { return _SentStatus; }
            set
            {
                // The field is set first, then the tooltip for the new value. A value missing from
                // the switch leaves the previous tooltip in place, and no change notification is
                // raised.
                _SentStatus = value;

                switch (_SentStatus)
                {
                    case SentStatusKind.Создана:
                        SentStatusToolTip = "Квитанция создана, но еще не отправлена";
                        break;
                    case SentStatusKind.НеОтправлена:
                        SentStatusToolTip = "При отправке квитанции получен ответ от Маршрутизатора с ошибкой или не было связи с мОАИС";
                        break;
                    case SentStatusKind.Ожидаем:
                        SentStatusToolTip = "Квитанция отправлена, ожидается подтверждение (квитанция) от Маршрутизатора";
                        break;
                    case SentStatusKind.Успешно:
                        SentStatusToolTip = "Квитанция отправлена, получено подтверждение (квитанция) от Маршрутизатора";
                        break;
                    case SentStatusKind.Ошибочно:
                        SentStatusToolTip = "Квитанция отправлена, получен отказ в приеме (квитанция) от Маршрутизатора";
                        break;
                    case SentStatusKind.Внимание:
                        SentStatusToolTip = "Квитанция получена, не получено подтверждение на запрос от Маршрутизатора";
                        break;

                }
            }
        }
        public string SentStatusToolTip { get; internal set; }
        /// <summary>
        /// ID родителя в заголоввке
        /// </summary>
        public string ParentId { get; internal set; }
        /// <summary>
        /// Порядковый номер квитанции для последовательной обработки
        /// </summary>
        public int OrderNum { get; internal set; }

        /// <summary>
        /// Example: ErrorCode 0 with status 221 is an error, while ErrorCode 0 with status 405 is
        /// not. Any nonzero ErrorCode is an error whatever the status.
        /// </summary>
        public bool IsHaveError => ErrorCode != 0 || StatusCode == MessageStatus._221_SentToAddresseeErrorDisconnected;
    }
}
