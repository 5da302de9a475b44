using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GarbeVio;
using EdModels;
using BraroRa;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SylaVia
{
    public enum DatabaseKind : byte
    {
        MSSQL = 1,
        ORACLE = 2
    }


    public enum ClassifStructKind { Linear, Hierarchy }

    [Obsolete("merge app tag")]
    public enum AppTag
    {
        TEST_APP = 0,
        MELVILIA_AIS = 1,
        SELLEVEX = 2,
        MELVILIA_SO = 3,
        REPORTS_APP = 4,
        DELO_CABINET_MONITORING = 5
    }

    public static class GrafVars
    {
        public const int PgSingleFirst = 2000;
        public const int PgStep = 500;
    }

    public enum DepTreeStatusKind
    {
        NoChild,
        ContainChilds,
        NoChilds_Deleted,
        ContainChilds_Deleted
    }

    public enum AuthKindEnum
    {
        NOT_DEFINED = 0,
        EapiClassic = 1,
        EapiDomain = 2,
        WebGrafQL = 3,
    }

    public enum DbApi { undefined, eapi, graf }

    public enum DeloApiKind { EAPI, Graf }

    public enum DataTypeKind { Строковый = 0, Числовой = 2 };

    public enum IsControlKind
    {
        На_контроле = 1,
        Снят_с_контроля = 2
    };

    public enum ItemTypeKind : byte
    {
        All = 0,
        Leaf = 1,
        Node = 3
    };

    public enum AddressFlagKind
    {
        РК_не_имеет_ни_одного_адресата = 0,
        РК_имеет_только_внешних_адресатов = 1,
        РК_имеет_и_внешних_и_внутренних_адресатов = 2,
        РК_имеет_только_внутренних_адресатов = 3
    }

    public enum DocDefVal
    {
        TERM_EXEC,      // Поручение_срок_исполнения_по_умолчанию
        TERM_EXEC_M,    // Поручение_срок_исполнения_должен_быть_заполнен
        TERM_EXEC_TYPE  // Поручение_тип_срока_исполнения_по_умолчанию
    }

    public enum JournalRecType : int
    {
        TransferCandidates = 1,             // "В формирование дела"
        DocumentTransfer = 2,               // "В выполнение"
        WriteOffToFile = 3,                 // "Подшито в дело"
        DocumentDestruction = 4,            // "Уничтожено"
    }

    public enum DocgroupRcType
    {
        Unspecified,
        Incoming,
        CitizenLetter,
        Outgoing
    }

    public enum CardPermission : byte
    {
        DELRC = 0,
        REGDOC = 1,     // Регистрация документов в картотеку
        EDITRC = 2,     // Редактирование документов
        SEARCH = 3,     // Поиск документов
        REPORTS = 4,    // Отчеты
        REMARKDOC = 5,  // Переотметка документов
        BROWSEDOC = 6,  // Просмотр документов
        BUNDLEDOC = 7,  // Списание документов в дело
        FORWARDRC = 8,  // Разрешено редактировать перенаправление для любого реквизита
        E_MAIL = 9,     // Разрешена отправка писем по E-Mail
        W_DELO = 10,    // Разрешена отметка отправки
        DEPOSIT = 11,   // Разрешена опись
        ADDFILES = 12,  // Разрешено добавлять файлы
        READFILES = 13, // Разрешено читать файлы
        UPDFILES = 14,  // Разрешено редактирование файлов
        DELFILES = 15,  // Разрешено удаление файлов
        VIEWRESOL = 16, // Разрешен просмотр поручений
        EDIT_REF_RUBRIC = 17, // Разрешено редактирование признака рубрики Внешний
        SEV = 18,             // Разрешено отправлять сообщения по СЭВ
        EDIT_AR_RC_VALUE = 19, // Разрешено редактирование доп.реквизитов
        EDIT_REF_LINK = 20,   // Разрешено редактирование связок

    };


    public enum FuncList : byte
    {
        _01_Регистрация_документов = 1,
        _02_Поиск_документов = 2,
        _03_Редактирование_РК = 3,
        _04_Удаление_РК = 4,
        _05_Пересылка_РК = 5,
        _06_Получение_отчетов = 6,
        _07_Переотметка_документов = 7,
        _08_Списание_документов_в_дело = 8,
        _09_Отметка_ознакомления = 9,
        _10_Отправка_по_email = 10,
        _11_Отметка_отправки = 11,
        _12_Опись_дел = 12,
        _13_Добавлять_файлы = 13,
        _14_Читать_файлы = 14,
        _15_Редактировать_файлы = 15,
        _16_Удалять_файлы = 16,
        _17_Просмотр_поручений = 17,
        _18_Отправка_сообщений_СЭВ = 18,
        _19_Редактирование_доп_реквизитов = 19,
        _20_Редактирование_рубрик = 20,
        _21_Редактирование_связок = 21,
        _22_Отправка_по_СДС = 22
    }

#if false // второй экземпляр FilenameKind, в сборке — PublicParameters.cs
    public enum FilenameKind
    {
        [Description("rcRegFormFilter_smdo.txt")]
        RcRegDialogFilter_SMDO,

        [Description("rcRegFormFilter_so.txt")]
        RcRegDialogFilter_SO
    }
#endif


    public enum AddPropsType : int
    {
        Int = 3,
        Dec = 4,
        Date = 7,
        Text = 8,
        Bool = 11
    }

    public enum GroupsToShow
    {
        Все,
        Вхд,
        Исх,
        Обр
    }

    public enum ClassifKind : int
    {
        organiz = 0,
        citizen = 1,
        department = 2
    }

    public interface IClassif
    {
        int Isn { get; }
        bool IsNode { get; set; }
        string DisplayValue { get; }
        bool SelectedInList { get; set; }
    }

    public interface IClassifList : IClassif
    {
        void FillByEapiSource(object source);
    }

    public interface IDeloProvider
    {
        AppTag AppTag { get; }
        bool SortDocGroupsBySedWeight { get; set; }
        void AllowShowSuccessConnectionMessage();
        Dictionary<SpecificParamKind, string> SpecificParams { get; }
        AuthKindEnum AuthKind { get; }
        string ConnectedAs { get; }
        LoggedUser ActiveUser { get; }
        CardModel[] AvailableCards { get; }
        List<CardFullModel> CardsForRegistration { get; }
        int IsnOfMainCabinetOfMainCardOfCurrentUser { get; }
        Task GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync();
        UserPermission[] UserPermissions { get; }

        Task LoginAsync(params string[] values);
        Task LoginWithOfficeIniAsync(string path, string user, string password);
        Task DisconnectAsync();

        Task<RegDialogResult> ShowRegistrationDialogAsync(GroupsToShow gts = GroupsToShow.Все);
        Task<RegDialogResult> ShowRegistrationDialogAsync(bool setEDoc, int flag, String numCopy, GroupsToShow gts = GroupsToShow.Все);

        Task<bool> IsRcExistsAsync(int isn);
        Task<RcType> GetRcTypeAsync(object isn);
        Task<bool> IsnDocGroupRequiredWhomAsync(int dgIsn);

        Task CheckDocGroupTermExecSettingsAsync(int dgIsn);

        Task<T> ExecuteScalarAsync<T>(string query);
        Task<dynamic> ExecuteDynamicAsync(string query);
        Task<dynamic> ExecuteDynamicAsync(string query, string urlParameters);

        [Obsolete("use dynamic")]
        Task<EdDataRow[]> ExecuteRowsAsync(string query);
        Task<bool> IsDocGroupContainsArAsync(
            int dgIsn,
            string apiName
        );
        Task<EdDocGroupModel> GetDocGroupAsync(string due);
        Task<RcFileInfo[]> GetFileListAsync(int rcIsn, bool fillSigContent);
        Task<RcFileInfo[]> GetPrjFilesAsync(int prjIsn);
        Task<string> UnloadFileAsync(int rcIsn, int fileIsn, string targetFolder, bool addGuidFolder = true);

        [Obsolete("Untested, split to UI")] 
        Task<NomenclModel> SelectNomenclAsync();

        [Obsolete("Untested")]
        Task<AddrModel> GetRefSendByIsnAsync(int isnRefSend);

        [Obsolete("Untested")]
        Task<DpRefLink[]> GetRefLinksAsync(int rcIsn);

        [Obsolete("Untested")]
        Task<DpCoverDoc[]> GetCoverDocsAsync(int rcIsn);

        Task<DpJournal[]> GetJournalsAsync(int rcIsn);
        Task<Rubric_CL[]> GetRubricsAsync(int rcIsn);
        Task<DpFlatRc> GetFlatRcAsync(int rcIsn, bool fillAddProps = false);

        [Obsolete("Untested")]
        Task<DpFlatRc> GetFlatRcSqlAsync(int rcIsn);

        [Obsolete("Untested")]
        Task<AddrModel[]> GetRcAddrsAsync(int rcIsn);
        Task<RcAddr[]> GetRcAddrsExtendedAsync(int rcIsn);
        Task<DpAuthor[]> GetRcAuthorsAsync(int rcIsn);
        Task<DpCorresp[]> GetRcCorrespsAsync(int rcIsn);
        Task ViewRcAsync(int isn, ViewRcKind vrk = ViewRcKind.CardAndCabFromRc);
        Task ViewPrjAsync(int isn);

        Boolean IsDeloInstalled();
        String GetRcArValue(int rcIsn, string arName);
        Task<string> GetRcArValueAsync(int rcIsn, string arName);

        [Obsolete("Untested query")]
        Task<bool> IsForwardGroupSelectedForDocGroupAsync(int dgIsn);

        [Obsolete("Untested")]
        Task<string> GetKartDepByChildDep(int depIsn);

        [Obsolete("Untested")]
        Task<Department_CL[]> GetDepartmentChildsAsync(int isn);
        Task<Department_CL> GetDepartmentByDueAsync(string due);

        [Obsolete("Untested")]
        Task UpdateCacheAsync();
        Task UpdateCacheAsync(object obj);
        Task<bool> IsRcContainsArAsync(int rcIsn, string apiName);

        Task<EdRcOut> GetEdRcOutAsync(int rcIsn);

        [Obsolete("Untested")]
        Task<bool> FileContentExistsAsync(int rcIsn, int fileIsn);
        Task<List<OrganizModel>> GetOrganizationListAsync(SearchCondition condition, string searchText, bool ignoreContacts = false);

        Task<List<OrganizModel>> GetOrganizationListV2Async(
            IEdLogger logger,
            SearchCondition condition, 
            string searchText, 
            bool ignoreContacts, 
            [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);

        IMutation_CL MutationsCL { get; }
        IStoredProcedures StoredProcedures { get; }
        IVocabularies Vocabularies { get; }
        IUserLists UserLists { get; }
        
        [Obsolete("Untested query")] 
        Task<int> GetRightForwardRecord(int docGroupIsn);
        Task<RcCardDocGroupModel> GetRcCardAndDocGroupAsync(int rcIsn);
        Task<SimpleCard> GetSimpleCardAsync(string due);
        
        [Obsolete("Untested query")]
        Task<bool> DocGroupIsForwardWhom(int isn);

        /// <summary>
        /// Выгружает файл документа в папку под именем оригинального файла
        /// </summary>
        /// <param name="rcIsn">Id карты</param>
        /// <param name="fileIsn">Id файла карты</param>
        /// <param name="path">Путь, по которому будет сохранен файл</param>
        Task UnloadFileClassicAsync(int rcIsn, int fileIsn, string path);
        Task<string> UnloadFileV2Async(int rcIsn, int fileIsn, string path);

        [Obsolete("Untested")] 
        Task<string[]> GetRcRefAccessCard(int isn);

        string DB_SERVER { get; set; } // Имя сервера
        string DB_OWNER { get; set; } // Имя владельца БД
        void CheckVersions();

        Task<string> GetEdsContentAsync(int rcIsn, int fileIsn, int edsIsn);
        Task ReconnectAsync();
        string DB_VERSION { get; set; }
        Task<bool> CheckDeliveryKindExistanceAsync(int isn);

        DateTime ServerToDay { get; }

        Task EditRcNoteAsync(int rcIsn, string newNote);
        Task EditRcNoteAsync(int rcIsn, string newNote, EditNodeKind editKind, string separator);

        bool IsDBVerGreaterThan15_3 { get; }
        Task<string> GetDeloDbVersionAsync();

        Task<string> GetSecurityNoteAsync(int rcIsn);

        object GetEapiHead();

        Task<EdResolution[]> GetRcResolutionsAsync(int rcIsn);
        Task<string[]> GetRubricsDuesByCodesAsync(List<string> codes);

        Task<EdDepartment[]> GetWhosAsync(int rcIsn);
        Task<Tuple<string, string>> GetReplyFileTextAndEdsAsync(int resolIsn, int replyIsn, int fileIsn);
        Task<string> UnloadReplyFileAndSigAsync(int resolIsn, int replyIsn, int fileIsn);
    }

    public enum EditNodeKind
    {
        InsertAtStart,
        InsertAtEnd
    }

    public interface IMutation_CL
    {
        IDeloProvider Owner { get; }
        Task DeleteOrganizLogicalAsync(string due);
        [Obsolete("Untested query")]
        Task<OrganizForUpdateModel> GetOrganizationForUpdateAsync(int isn);
        [Obsolete("Untested query")]
        Task<string> GetContactEmailAsync(int isn);
        Task DeleteCitizenAsync(int isn);
        Task<CitizenViewModel> GetCitizenByIsn(int isn);
        Task<CitizenViewModel[]> SearchCitizensByContainsSurnameAsync(string surName);
        Task<CitizenViewModel[]> SearchCitizensByValueInFioOrNoteAsync(string value);
        Task SetFileIsHiddenAsync(int fileIsn, bool state);
    }

    public interface IStoredProcedures
    {
        IDeloProvider Owner { get; }
        Task EditArAsync(int rcIsn, string arName, string arValue, DataTypeKind dataType, bool checkExistance = true);
        Task MarkFolderItemAsReadAsync(int folderItemIsn, int docKind);
        [Obsolete("Для графа лучше использовать свою мутацию для занесения нужных данных, в некоторых случаях 24 сэд ругается при сохранении")]
        Task<Tuple<int, string>> SaveOrganizWebAsync(
            string oper, int isn, string due, object highNode, string classifName, object zipCode, string city,
            string address, string fullname, string okpo, string unp, string regionDue, string email, int mailForAll, int? isnAddrCategory, string note);
        [Obsolete("Для графа лучше использовать свою мутацию для занесения нужных данных, в некоторых случаях 24 сэд ругается при сохранении")]
        Task<Tuple<int, string>> UpdateOrganizWebAsync(OrganizForUpdateModel organization);
        [Obsolete("Для графа лучше использовать свою мутацию для занесения нужных данных, в некоторых случаях 24 сэд ругается при сохранении")]
        Task<int> SaveContactWebAsync(
           string oper, int contactIsn, string depDue, string orgDue, string surname, string surnameDp, string duty, string dep,
           string phoneLocal, string phone, string fax, string email, string note);
        [Obsolete("mote tests")]
        Task<int> SaveCitizenWebAsync(
           string aOper, int aIsn, string aSurname, string aZipCode, string aCity, string aAddress,
           string aDue_region, string aIsn_Addr_Category, string aCitstatusCl_Due, string aEmail, string aPhone, string aNote,
           string aInn, string aSnils, int? aSex, string aSeries, string aNPasport,
           string aGiven);

        [Obsolete("Untested query")]
        Task AddCoverDocAsync(int rcIsn, string orgDue, string outNum, DateTime? outDate, int contactIsn, string sign, string annotat, string note);

        [Obsolete("Untested")]
        Task AddForwardAsync(int rcIsn, string cardDue, string[] departmentDues);

        Task AddJournalCopyAsync(int aIsnDoc, string aCard, string[] depDues);
        [Obsolete("Untested")]
        Task AddRefLinkAsync(int rcIsn, int linkedRcIsn, int linkClIsn);
        [Obsolete("Untested query")]
        Task AddRubricAsync(int rcIsn, string rubricDue);
        [Obsolete("Untested query")]
        Task UpdateRefSendAsync(
            int rcIsn,
            int refSendIsn,
            int? contactIsn,
            DateTime? sendDate,
            string sendPerson,
            int? deliveryIsn,
            string note,
            string regN,
            DateTime? regDate,
            int answer);
        Task<int> CreateDocRcInEapiAsync(
            string aDueCard, string aDueDocgroup, int? aOrderNum, string aFreeNum, DateTime aDocDate,
            int? aSecurlevel, string aConsists, string aSpecimen, DateTime? aPlanDate, DateTime? aFactDate,
            int? aControlState, string aAnnotat, string aNote, string aDuePersonWhos, int? aIsnDelivery,
            string aDueOrganiz, int? aIsnContact, string aCorrespNum, DateTime? aCorrespDate, string aCorrespSign,
            int? aIsnCitizen, int? aIsCollective, int? aIsAnonim, string aSigns, string aDuePersonExe,
            int? aIsnNomenc, int? aNothardcopy, int? aCito, int? aIsnLinkingDoc, int? aIsnLinkingPrj,
            int? aIsnClLink, string aCopyShablon, string aVisas, short? aEDocument, string aSends,
            string askipcopy_ref_file_isns, short? aIsnLinkTranparent, short? aIsnLinkTranparentPare,
            string aTelNum, short? aAccessMode
        );
        Task<int> CreateDocRcInGrafAsync(
            EdDocGroupModel dg,
            int regCardIsn,
            DateTime docDate,
            int? securLevel,
            string consist,
            string speciman,
            string annotat,
            string note,
            string[] dueWho,
            int corrContactIsn,
            string corrOrgDue,
            string corrNum,
            DateTime? corrDate,
            string corrSigner,
            int deliveryIsn,
            int? nomencl,
            int dgEdoc,
            bool isAnonim,
            bool isCollective
        );
        Task<ReservedNum> ReserveNumAsync(string docGroupDue, string cartDue);
        Task<int> UploadFileAsync(int rcIsn, string pathToFile, string description = null);
        Task<int> UploadPrjFileAsync(int prjIsn, string pathToFile, string description = null);
        Task<int> UploadSigAsync(int fileIsn, string sigContent, int? kindIsn, string certOwner, DateTime? signTime);
        void ReturnNum(string docDue, int? orderNum);
        Task DeleteRcAsync(int rcIsn);
        [Obsolete("Untested query")]
        Task WriteToProtocolAsync(int isn, ProtocolOperationType protocolOperationType, string comment = "");
        [Obsolete("Untested query")]
        Task AddSentAsync(int rcIsn, string cardDue, int? cab, ClassifKind classif, string adrCodes, string flagsOriginal, string origNums, string copyNums,
         string dateSent, string sendPerson, string deliveryIsn, int? sendingType, string contactsIsns, string notes, string consist);
        [Obsolete("Untested query")]
        Task AddSentV2Async(int rcIsn, string cardDue, int? cab, ClassifKind classif, string adrCodes, string flagsOriginal, string origNums, string copyNums,
         DateTime? dateSent, string sendPerson, string deliveryIsn, int? sendingType, string contactsIsns, string notes, string consist);
        Task DeleteFileFromRcAsync(int fileIsn, int rcIsn);
        Task ChangeFileLockFlagAsync(int? fileIsn, int rcIsn, int kind, string ext, string name, bool locked, bool isGreater172);
    }

    public interface IVocabularies
    {
        Category_CL[] Category_Select(ClassifSelectorOptions cso);
        Citizen_CL[] Citizen_Select(ClassifSelectorOptions cso);
        Delivery_CL[] Delivery_Select(ClassifSelectorOptions cso);
        Department_CL[] Department_Select(ClassifSelectorOptions cso);
        DocGroup_CL[] DocGroup_Select(ClassifSelectorOptions cso);
        Link_CL[] Link_Select(ClassifSelectorOptions cso);
        Organiz_CL[] Organiz_Select(ClassifSelectorOptions cso);
        Region_CL[] Regions_Select(ClassifSelectorOptions cso);
        Rubric_CL[] Rubric_Select(ClassifSelectorOptions cso);
        Security_CL[] Security_Select(ClassifSelectorOptions cso);
        SignKind_CL[] SignKind_Select(ClassifSelectorOptions cso);

        Task<object[]> GetClassifItemsAsync(VocabularyKind vk, ClassifSearcherOptions cso);
    }

    public interface IUserLists
    {
        [Obsolete("Untested")]
        Task<List<DpUserListItem>> GetUserListsAsync(UserListKind listKind);
        [Obsolete("Untested")]
        Task<DpUserListItem[]> GetUserListItemsAsync(UserListKind listKind, int isnList);
        Task<List<DpUserListItem>> GetGeneralDepsUserListItemsAsync();
    }

    public interface IGrafClassifRepo
    {
        Task<IClassif[]> GetAsync(ClassifSelectorOptions cso);
        Task<IClassif[]> GetAsync(string parentUID, ClassifSelectorOptions cso);
        Task<IClassif[]> SearchByStringAsync(ClassifSelectorOptions cso, string filter);
    }
}
