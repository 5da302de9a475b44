/*
 * Holds one outgoing request row for display, built either from full database fields or, through
 * the shorter constructor, from a file without file names or a table id. Both constructors assign
 * through the property setters, so the Status setter fills StatusToolTip and the id setters turn
 * null or empty ids into "---". Error text is settled in the constructor: the codes "200", "201"
 * and "204" replace whatever text was passed with a fixed success message.
 */
using System;

using SelleVex.Enumerates;
using SelleVex.Extensions;

namespace SelleVex.GeneralViewModels
{
    public class RequestOutSending
    {
        public   string  ErrorText { get; set; } = string.Empty;
        /// <summary>
        /// Starts empty, but both constructors assign it through the IdForAisRequestForView setter,
        /// so a constructed object holds either a real id or "---".
        /// </summary>
        private string idForAisRequestForView = string.Empty;
        /// <summary>
        /// Public backing field for IdForAisRequestForTable; writing it directly skips the "---"
        /// substitution that the property setter applies.
        /// </summary>
        public string idForAisRequestForTable;
        private string idFromAisAnswer;
        /// <summary>
        /// Written only through Status, so StatusToolTip is updated together with it.
        /// </summary>
        private RequestStatus _Status;
        private string parentId;

        public RequestOutSending(int id, RequestStatus status, RequestKind requestType, DateTime requestDate, string fileName,
            string fileAttachName, int fileEdsCount, string errorCode, string errorText,
            string idForAisRequestForTable, string idForAisRequestForView,
            string idFromAisAnswer, string parentId,  int userId, string senderId)
        {
            Id = id;
            Status = status;
            RequestType = requestType;
            // RequestTypeStr has no setter, so it is fixed here; assigning RequestType later does
            // not refresh it.
            RequestTypeStr = requestType.GetShortDescription();
            RequestDate = requestDate;
            FileName = fileName;
            FileAttachName = fileAttachName;
            FileEdsCount = fileEdsCount;
            ErrorCode = errorCode;
            // Example: errorCode "201" with errorText "timeout" stores the success text; any other
            // code, null included, keeps errorText exactly as passed.
            ErrorText = (errorCode == "200" || errorCode == "201" || errorCode == "204")
              ? "Успешная операция" : errorText;
            IdForAisRequestForTable = idForAisRequestForTable;
            IdForAisRequestForView = idForAisRequestForView;
            IdFromAisAnswer = idFromAisAnswer;
            Sender = senderId;
            ParentId = parentId;
            UserId = userId;
        }

        // для загрузки из файла
        public RequestOutSending(int id, RequestStatus reqStatus, RequestKind reqKind, DateTime reqDate, 
            string errorCode, string errorText, 
            string idForAisRequest, string idFromAisAnswer, int userId, 
            string parentId, string senderId)
        {
            // FileName, FileAttachName, FileEdsCount and IdForAisRequestForTable are not set here,
            // so the names stay null, the count stays 0, and the table id stays null because its
            // setter is never called.
            Id = id;
            Status = reqStatus;
            RequestType = reqKind;
            RequestTypeStr = reqKind.GetShortDescription();
            RequestDate = reqDate;
            ErrorCode = errorCode;
            ErrorText = (errorCode == "200" || errorCode == "201" || errorCode == "204")
              ? "Успешная операция" : errorText;
            // The single id read from the file goes to the view id only.
            IdForAisRequestForView = idForAisRequest;
            IdFromAisAnswer = idFromAisAnswer;
            UserId = userId;
            Sender = senderId;
            ParentId = parentId;
        }

        // ID исходящего запроса (не вложенного)
        public int Id { get; set; }
        // статус исходящего запроса (не вложенного)
        public RequestStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
                // Only Success and Error set a tooltip; any other status leaves the previous one,
                // which is null on a fresh object.
                switch (_Status)
                {
                    case RequestStatus.Положительный_ответ:
                        StatusToolTip = "Запрос выполнен успешно";
                        break;
                    case RequestStatus.Отрицательный_ответ:
                        StatusToolTip = "Запрос не выполнен: получен ответ от Маршрутизатора с ошибкой или не было связи с мОАИС";
                        break;
                }
            }
        }

        public string StatusToolTip { get; set; }
        // тип исходящего запроса (EXC_AGREEMENT, EXC_REJECTION и т.д.)
        public RequestKind RequestType { get; set; }
        // Короткое имя для выбранного RequestKind (EXC_AGREEMENT -> о согл.)
        public string RequestTypeStr { get; }
        public DateTime RequestDate { get; set; }
        public string FileName { get; set; }
        public string FileAttachName { get; set; }
        public int FileEdsCount { get; set; }
        public string ErrorCode { get; set; }
        /// <summary>
        /// Recomputed on every read; each CR and LF becomes a space, so "a\r\nb" turns into "a  b"
        /// with two spaces, giving a single-line cell.
        /// </summary>
        public string   ErrorTextInWithoutWrap    => ErrorText?.Replace('\r', ' ').Replace('\n', ' ');

        // ID запроса в АИС, видимый в таблице, взятый из ответа на запрос 
        public string IdForAisRequestForTable
        {
            get
            {
                return idForAisRequestForTable;
            }
            set
            {
                // Null and empty both become "---"; whitespace-only values are kept as given.
                idForAisRequestForTable = string.IsNullOrEmpty(value) ? "---" : value;
            }
        }
        // ID запроса в АИС, видимый в таблице, взятый из ответа на запрос 
        public string IdForAisRequestForView
        {
            get
            {
                return idForAisRequestForView;
            }
            set
            {
                idForAisRequestForView = string.IsNullOrEmpty(value) ? "---" : value;
            }
        }
        // ID полученного ответа в АИС (Уведомления)
        public string IdFromAisAnswer
        {
            get
            {
                return idFromAisAnswer;
            }
            set
            {
                idFromAisAnswer = string.IsNullOrEmpty(value) ? "---" : value;
            }
        }
        public bool IsSelected { get; set; }

        public int      UserId      { get; set; }

        public string  ParentId
        {
            get => parentId;
            // Same rule as the id setters: null or empty is stored as "---".
            set => parentId = string.IsNullOrEmpty(value) ? "---" : value;
        }

        public string Sender { get; set; } //Идентификатор ведомства-отправителя
    }
}
