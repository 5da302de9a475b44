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
                                        AddresseeErrorKind.OrgDisabled) == 1)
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
            if (SmdoStatusCode == MessageStatus._200_DeliveredToDispatcherError
                || SmdoStatusCode == MessageStatus._400_DeliveredToAddresseeError
                || SmdoStatusCode == MessageStatus._220_SentToAddresseeError
                || SmdoStatusCode == MessageStatus._410_RefusedError
                || SmdoStatusCode == MessageStatus._221_SentToAddresseeErrorDisconnected
                || SmdoStatusCode == MessageStatus._210_Obsolete_SentToAddresseeError
                || SmdoStatusCode == MessageStatus._211_Obsolete_SentToAddresseeErrorDisconnected)
            {
                var receipt = ReceiptList
                    .Where(x => x.StatusCode == MessageStatus._200_DeliveredToDispatcherError
                        || x.StatusCode == MessageStatus._400_DeliveredToAddresseeError
                        || x.StatusCode == MessageStatus._220_SentToAddresseeError
                        || x.StatusCode == MessageStatus._410_RefusedError
                        || x.StatusCode == MessageStatus._221_SentToAddresseeErrorDisconnected
                        || x.StatusCode == MessageStatus._210_Obsolete_SentToAddresseeError
                        || x.StatusCode == MessageStatus._211_Obsolete_SentToAddresseeErrorDisconnected)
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
                result.Add(new AddresseeError(AddresseeErrorKind.DeloNoCode, true));
            }
            else if (SmdoCode.Contains(Environment.NewLine))
            {
                result.Add(new AddresseeError(AddresseeErrorKind.DeloMultipleCodes, true));
            }
            else if (ncesData == null)
            {
                result.Add(new AddresseeError(AddresseeErrorKind.NcesNoCode, true));
            }
            if (!result.Any(x => x.ErrorKind == AddresseeErrorKind.NcesNoCode))
                if (ncesData != null) if (!ncesData.IsActual())
                    result.Add(new AddresseeError(AddresseeErrorKind.OrgDisabled, true));
            if (!result.Any(x => x.ErrorKind == AddresseeErrorKind.NcesNoCode))
                if (ncesData != null)
                    if (ncesData.IsReal != true)
                        result.Add(new AddresseeError(AddresseeErrorKind.NoRealRecord, true));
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
                    case AddresseeErrorKind.DeloMultipleCodes:
                        result += "Несколько Org";
                        break;
                    case AddresseeErrorKind.DeloNoCode:
                        result += "Нет Org (СЭД)";
                        break;
                    case AddresseeErrorKind.NcesNoCode:
                        result += "Нет Org (НЦЭУ)";
                        break;
                    case AddresseeErrorKind.OrgDuplication:
                        result += "Дублирование Org";
                        break;
                    case AddresseeErrorKind.OrgDisabled:
                        result += "Отключен " + (SmdoCode.ContainsIgnoreCase("ap")? "(ОАИС)": "(НЦЭУ)");
                        break;
                    case AddresseeErrorKind.NoRealRecord:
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
                if (SmdoStatusCode == MessageStatus._200_DeliveredToDispatcherError || 
                    SmdoStatusCode == MessageStatus._400_DeliveredToAddresseeError || 
                    SmdoStatusCode == MessageStatus._220_SentToAddresseeError ||
                    SmdoStatusCode == MessageStatus._221_SentToAddresseeErrorDisconnected)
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
