/*
 * Tracks one outgoing document in the outgoing monitor: its registration data, send status,
 * progress, error text, and lists of addresses, files and requests. Properties with backing fields
 * raise change notifications so bound views refresh. The setters of SentProgressValue and
 * ErrorText also pass the names of the computed properties that read them, Progress and
 * ErrorTextInWithoutWrap. The parameterless constructor leaves all three collections null; only
 * the full constructor creates them empty.
 */
using SelleVex.Enumerates;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SelleVex.GeneralViewModels
{
    //Исходящие - мониторинг

    /// <summary>
    /// Исходящий документ в мониторе исходящих.
    /// </summary>
    public sealed class DocOutSending : ViewModelBase
    {
        private bool _hidden;
        private bool _inSending = false;
        private bool _inSendingFile = false;
        private OutMessageStatus _status;
        private DateTime _statusDate;
        private int _sentProgressValue;
        private int _sentProgressTotal;
        private string _errorCode;
        private string _errorText;

        public DocOutSending()
        {

        }
        /// <summary>
        /// The isn argument is stored in RcIsn. MessageTypeStr is computed once here from
        /// message_Type, so assigning MessageType later does not update its description.
        /// </summary>
        public DocOutSending(int id, int isn, short rcKind, string regnum, DateTime docdate, string contents, DateTime dateSent, OutMessageStatus status, DateTime statusDate, int sentProgressValue, int sentProgressTotal, string errorCode, string errorText, int userIdMelvilia, MessageType message_Type, bool isHidden, bool isOais)
        {
            Id = id;
            RcKind = rcKind;
            RcIsn = isn;
            Regnum = regnum;
            Docdate = docdate;
            Contents = contents;
            DateSent = dateSent;
            Status = status;
            StatusDate = statusDate;
            SentProgressValue = sentProgressValue;
            SentProgressTotal = sentProgressTotal;
            ErrorCode = errorCode;
            ErrorText = errorText;
            UserIdMelvilia = userIdMelvilia;
            MessageType = message_Type;
            MessageTypeStr = message_Type.GetDescriptionV2();
            // Assigned through the Hidden setter, so construction goes through SetPropertyCustom
            // just like later updates.
            Hidden = isHidden;

            // Created empty for callers to fill. Only Requests is an ObservableCollection, so it
            // is the only collection whose additions a bound view sees.
            Addresses = new List<AddressOutSending>();
            Files = new List<FileOutSending>();
            Requests = new ObservableCollection<RequestOutSending>();

            IsOais = isOais;
        }

        public short RcKind { get; set; }
        public int RcIsn { get; set; }
        public string Regnum { get; set; }
        public DateTime Docdate { get; set; }
        public string Contents { get; set; }
        public DateTime DateSent { get; set; }
        public int UserIdMelvilia { get; set; }
        public MessageType MessageType { get; set; }
        public string MessageTypeStr { get; set; }

        public bool Hidden
        {
            get { return _hidden; }
            set
            {
                SetPropertyCustom(ref _hidden, value);
            }
        }
        /// <summary>
        /// InSending and InSendingFile assign the field and call OnPropertyChanged on every set,
        /// whether or not the value actually changed.
        /// </summary>
        public bool InSending
        {
            get { return _inSending; }
            set
            {
                _inSending = value;
                OnPropertyChanged("InSending");
            }
        }
        public bool InSendingFile
        {
            get { return _inSendingFile; }
            set
            {
                _inSendingFile = value;
                OnPropertyChanged("InSendingFile");
            }
        }
        public OutMessageStatus Status
        {
            get { return _status; }
            set { SetPropertyCustom(ref _status, value); }
        }
        public DateTime StatusDate
        {
            get { return _statusDate; }
            set { SetPropertyCustom(ref _statusDate, value); }
        }
        public int SentProgressValue
        {
            get { return _sentProgressValue; }
            set
            {
                // The extra "Progress" argument names the computed Progress property, which
                // depends on this value.
                SetPropertyCustom(ref _sentProgressValue, value, "Progress");
            }
        }
        // Количество шагов процесса отправки документа.
        public int SentProgressTotal
        {
            get { return _sentProgressTotal; }
            set { SetPropertyCustom(ref _sentProgressTotal, value); }
        }

        public string ErrorCode
        {
            get { return _errorCode; }
            set { SetPropertyCustom(ref _errorCode, value); }
        }

        public string ErrorText
        {
            get { return _errorText; }
            // The extra argument names ErrorTextInWithoutWrap, which is derived from this text.
            set { SetPropertyCustom(ref _errorText, value, "ErrorTextInWithoutWrap"); }
        }

        //Это свойство для биндинга свойства ErrorText элемента 
        //LinksTextBlock(ucc\TextBlocks\Interactive\LinksTextBlock.cs)
        //на столбец Ошибка во вьюхе монитора исходящих 
        //(ucc\Monitors\ucMonitorSentEnableSort.xaml)
        //Свойство нужно,чтобы отображать файловые URI в одну строку,
        //иначе они отображаются некорректно
        public string ErrorTextInWithoutWrap
        {
            get
            {
                // Each CR and each LF becomes a space, so "a\r\nb" turns into "a  b" with two
                // spaces. A null ErrorText yields null.
                return ErrorText?.Replace('\r', ' ').Replace('\n', ' ');
            }
        }

        public List<AddressOutSending> Addresses { get; set; }
        public List<FileOutSending> Files { get; set; }
        public ObservableCollection<RequestOutSending> Requests { get; set; }
        public double Progress
        {
            // Returns a percentage, and a zero total gives 0 instead of dividing by zero. The
            // double cast avoids integer division: 3 of 12 steps gives 25, not 0.
            get { return SentProgressTotal == 0 ? 0 : (SentProgressValue / (double)SentProgressTotal) * 100; }
        }
        public bool IsOais { get; set; }
    }
}
