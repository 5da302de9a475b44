using System;
using System.Collections.Generic;
using SelleVex.Enumerates;
using SelleVex.Parameters;
using SelleVex.MelviliaDatabase;
using SelleVex.Dictionaries;
using DravoLio;
using System.Linq;
using SelleVex.jalneLio;
using SelleVex.Extensions;
using GarbeVio;

namespace SelleVex.GeneralViewModels
{
    /// <summary>
    /// Адресат-получатель документов.
    /// </summary>
    public class Addressee
        : ViewModelBase
    {
        public Addressee(int isnRefSend, string name, string smdoCode, 
                         string sendTo, bool isOais)
        {
            // Полное наименование абонента.
            IsnRefSend = isnRefSend;
            Name = name;
            
            // Код абонента в СМДО.
            SmdoCode = smdoCode;
            // Название отпавителя
            SendTo = sendTo;

            // Данные для этого абонента в оперативном НЦЭУ.
            IOrganization  ncesData = null;

            if (!isOais || Exts_String.EqualsIgnoreCase(SmdoCode, 
                                            "Orgoais"))
                ncesData = AbstractDictionary<DictionaryOrganization,
                           Subscriber>.Instance.
                        ElementList.FirstOrDefault(x => (x.smdoCode != null &&
                                       x.smdoCode.ToLower() == SmdoCode?.ToLower()) &&
                                       x.IsReal ==true);
            else
                ncesData = AbstractDictionary<DictionaryIDAdminProc,
                           Subscriber>.Instance.GetElementBySmdoCode(SmdoCode);

            NsesId = ncesData?.NsesId;

            ErrorList = CreateErrorList(ncesData);
            ErrorText = CreateErrorText();

            if (ErrorList.Count == 0
                || ErrorList.Count(x => x.ErrorKind ==
                                        AddresseeErrorKind.ErrorOrgIsDisabled) == 1)
            {
                NameNces = ncesData?.FullName;
                ShortNameNces = ncesData?.ShortName;
                System = ncesData?.SystemVersion;
                Address = ncesData?.FullAdress;
            }
            IsChecked = true;
        }

        /// <summary>
        /// Адресат по исходящему попавший в монитор.
        /// </summary>
        public Addressee(Out_Addressee outAddr)
        {
            //  Полное наименование адресата.
            Name = outAddr.Name;

            //  Код абонента в СМДО.
            SmdoCode = outAddr.Smdo_Code;
            //  Код статуса отправки в формате MessageStatus.
            SmdoStatusCode = outAddr.Smdo_Status;
            //  Дата доставки документа адресату.
            DeliveryDate = outAddr.Delivery_Date;
            // Дата внутренней регистрации документа
            RegDate = outAddr.Regdate;
            // Номер внутренней регистрации документа
            RegNum = outAddr.Reg_Number;
            // Код отметки получения документа в РК исходящего документа.
            DeloStatusCode = outAddr.Delo_Status;
            // Описание кода статуса отправки документа в СМДО.
            SmdoStatus = outAddr.Smdo_Status.GetDescriptionV2();
            // Описание статуса отправки документа в РК исходящего документа
            // в части отметки получения документа.
            if (outAddr.Delo_Status == 1)
            {
                DeloStatus = "не найден";
            }

            ReceiptList = new  List<Receipt_ViewModel>();
            IdAbonent = outAddr.IdAbonent;
        }//Addressee(outAddr)

        public void GetAckResult()
        {
            var receipt = ReceiptList.OrderByDescending(x => x.StatusCode).FirstOrDefault();
            if (receipt != null)
            {
                AckResultCode = receipt.ErrorCode;
                AckResult = receipt.AckResult;
            }
        }

        public void GetAckResultIfError()
        {
            if (SmdoStatusCode == MessageStatus.ERROR
                || SmdoStatusCode == MessageStatus.DELO_ERROR
                || SmdoStatusCode == MessageStatus.ERROR_NOT_RESEND
                || SmdoStatusCode == MessageStatus.DELO_ERROR_NOT_RESEND
                || SmdoStatusCode == MessageStatus.TIMEOUT
                || SmdoStatusCode == MessageStatus.CONTROL_TIMEOUT
                || SmdoStatusCode == MessageStatus.DELO_TIMEOUT)
            {
                var receipt = ReceiptList
                    .Where(x => x.StatusCode == MessageStatus.ERROR
                        || x.StatusCode == MessageStatus.DELO_ERROR
                        || x.StatusCode == MessageStatus.ERROR_NOT_RESEND
                        || x.StatusCode == MessageStatus.DELO_ERROR_NOT_RESEND
                        || x.StatusCode == MessageStatus.TIMEOUT
                        || x.StatusCode == MessageStatus.CONTROL_TIMEOUT
                        || x.StatusCode == MessageStatus.DELO_TIMEOUT)
                    .OrderByDescending(x => x.StatusCode).FirstOrDefault();
                if (receipt != null)
                {
                    AckResultCode = receipt.ErrorCode;
                    AckResult = receipt.AckResult;
                }
            }
        }

        /// <summary>
        /// Порядковый номер записи в таблице исходящих адресатов.
        /// </summary>
        public int IsnRefSend { get; private set; }
        /// <summary>
        /// Идентификатор абонента в СМДО.
        /// </summary>
        public string IdAbonent { get; private set; }
        /// <summary>
        /// Полное наименование адресата.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Идентификатор абонента в НЦЭУ (ApParentRef.rcId).
        /// </summary>
        public string NsesId { get; private set; }
        /// <summary>
        /// Имя абонента в НЦЭУ (ApParentRef.ApParentName).
        /// </summary>
        public string NameNces { get; private set; }
        /// <summary>
        /// Краткое имя абонента в НЦЭУ (ApParentRef.FAPName).
        /// </summary>
        public string ShortNameNces { get; private set; }
        /// <summary>
        /// Код абонента в СМДО.
        /// </summary>
        public string SmdoCode { get; private set; }
        /// <summary>
        /// Идентификатор системы адресата: ЕСЭД, СЭД МЧС, ММП и т.п..
        /// </summary>
        public string System { get; private set; }
        /// <summary>
        /// Адрес адресата.
        /// </summary>
        public string Address { get; private set; }
        /// <summary>
        /// Описание кода статуса отправки документа в СМДО.
        /// </summary>
        public string SmdoStatus { get; private set; }
        /// <summary>
        /// Код статуса отправки документа в формате MessageStatus.
        /// </summary>
        public MessageStatus SmdoStatusCode { get; private set; }
        /// <summary>
        /// Дата доставки документа адресату.
        /// </summary>
        public DateTime? DeliveryDate { get; private set; }
        /// <summary>
        /// Дата внутренней регистрации документа
        /// </summary>
        public DateTime? RegDate { get; private set; }
        /// <summary>
        /// Номер внутренней регистрации документа
        /// </summary>
        public string RegNum { get; private set; }
        /// <summary>
        /// Код отметки получения документа в СЭД.
        /// </summary>
        public int AckResultCode { get; private set; }
        /// <summary>
        /// Код отметки получения документа в СЭД.
        /// </summary>
        public string AckResult { get; private set; }
        /// <summary>
        /// Описание статуса отправки документа в СЭД 
        /// в части отметки получения документа.
        /// </summary>
        public string DeloStatus { get; private set; }
        /// <summary>
        /// Код статуса отметки получения документа:
        /// 0 - ок, 1 -документ не найден в СЭД.
        /// </summary>
        public byte DeloStatusCode { get; private set; }
        /// <summary>
        /// Список ошибок в адресе получателя.
        /// </summary>
        public List<AddresseeError> ErrorList { get; set; }
        /// <summary>
        /// Текст с описанием ошибок в адресе получателя.
        /// </summary>
        public string ErrorText { get; private set; }
        /// <summary>
        /// Название отправителя
        /// </summary>
        public string SendTo { get; private set; }

        /// <summary>
        /// Альтернативное имя организации
        /// </summary>
        public string AliasName { get; set; }

        public string NameWithErrors
        {
            get
            {
                return HasErrors ? ("[" + SmdoCode + "] " + Name + Environment.NewLine + "-"
                 + string.Join(Environment.NewLine, new string[] {ErrorText}))
                 : ("[" + SmdoCode + "] " + Name);
            }
        }

        /// <summary>
        /// Признак того, что в данных адресата есть ошибки,
        /// блокирующие отправку.
        /// </summary>
        public bool HasErrors => ErrorList?.Count > 0;

        // Квитанции
        public List<Receipt_ViewModel> ReceiptList { get; set; }

        /// <summary>
        /// Создает список ошибок произошедших при обработке адреса получателя. 
        /// </summary>
        /// <returns>Список ошибок произошедших при обработке адреса получателя. </returns>
        private List<AddresseeError> CreateErrorList(IOrganization ncesData)
        {
            List<AddresseeError> result = new List<AddresseeError>();

            if (string.IsNullOrEmpty(SmdoCode))
            {
                result.Add(new AddresseeError(AddresseeErrorKind.ErrorSedOrgIsEmpty, true));
            }
            else if (SmdoCode.Contains(Environment.NewLine))
            {
                result.Add(new AddresseeError(AddresseeErrorKind.ErrorSedMultipleOrgInCell, true));
            }
            else if (ncesData == null)
            {
                result.Add(new AddresseeError(AddresseeErrorKind.ErrorNcesOrgIsNotFound, true));
            }
            if (!result.Any(x => x.ErrorKind == AddresseeErrorKind.ErrorNcesOrgIsNotFound))
                if (ncesData != null) if (!ncesData.IsActual())
                    result.Add(new AddresseeError(AddresseeErrorKind.ErrorOrgIsDisabled, true));
            if (!result.Any(x => x.ErrorKind == AddresseeErrorKind.ErrorNcesOrgIsNotFound))
                if (ncesData != null)
                    if (ncesData.IsReal != true)
                        result.Add(new AddresseeError(AddresseeErrorKind.ErrorOrgIsNotReal, true));
            return result;
        }

        /// <summary>
        /// Создает текст с описанием ошибок произошедших при обработке адреса получателя. 
        /// </summary>
        /// <returns>Текст с описанием ошибок произошедших при обработке адреса 
        ///  получателя. </returns>
        public string CreateErrorText()
        {
            string result = string.Empty;
            foreach (AddresseeError errorInfo in ErrorList)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += Environment.NewLine;
                }
                switch (errorInfo.ErrorKind)
                {
                    case AddresseeErrorKind.ErrorSedMultipleOrgInCell:
                        result += "Несколько Org";
                        break;
                    case AddresseeErrorKind.ErrorSedOrgIsEmpty:
                        result += "Нет Org (СЭД)";
                        break;
                    case AddresseeErrorKind.ErrorNcesOrgIsNotFound:
                        result += "Нет Org (НЦЭУ)";
                        break;
                    case AddresseeErrorKind.ErrorOrgDataIsDoubled:
                        result += "Дублирование Org";
                        break;
                    case AddresseeErrorKind.ErrorOrgIsDisabled:
                        result += "Отключен " + (SmdoCode.ContainsIgnoreCase("ap")? "(ОАИС)": "(НЦЭУ)");
                        break;
                    case AddresseeErrorKind.ErrorOrgIsNotReal:
                        result += "Нет действ. записи " + (SmdoCode.ContainsIgnoreCase("ap") ? "(ОАИС)" : "(НЦЭУ)");
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Добавляет новую ошибку в список.
        /// </summary>
        /// <param name="error">Ошибка.</param>
        public void AddToErrorList(AddresseeError error)
        {
            if(ErrorList == null)
            {
                ErrorList = new List<AddresseeError>();
            }
            ErrorList.Add(error);
            ErrorText = CreateErrorText();
        }

        /// <summary>
        /// Собирает из данных НЦЭУ адрес абонента.
        /// </summary>
        /// <param name="ncesData">Данные НЦЭУ.</param>
        /// <returns>Адрес абонента.</returns>
        public string CreateAddress(Subscriber ncesData)
        {
            return ncesData.organization != null ? ncesData.organization.GetFullAddress() : "";
        }

        /// <summary>
        /// Спрашивает, есть ли ошибки с адресатом?.
        /// Для подцвета в мониторах исходящих.
        /// </summary>
        public bool IsHaveAdressErrors
        {
            get
            {
                if (SmdoStatusCode == MessageStatus.ERROR || 
                    SmdoStatusCode == MessageStatus.DELO_ERROR || 
                    SmdoStatusCode == MessageStatus.ERROR_NOT_RESEND ||
                    SmdoStatusCode == MessageStatus.TIMEOUT)
                       return true;
                else
                       return false;
            }
        }

        /// <summary>
        /// Устанавливает строковое представление вьюмодели.
        /// </summary>
        public override string ToString()
        {
            return SmdoCode + " - " + Name;
        }

        /// <summary>
        /// True, если адресат = СОВР= "Объект системы обработки реплик".
        /// </summary>
        /// <returns></returns>
        public bool FlagAdrIsSystemObr()
        {
            return Exts_String.EqualsIgnoreCase(SmdoCode.Trim(), "org25018");
        }   
    }
}
