/*
 * Enumerations shared across the program cover vocabulary kinds and search fields, user
 * permissions, card and link types, login and view modes, audit operation codes and search
 * conditions. Most of them use implicit numbering, so their numeric values follow declaration
 * order and shift if members are inserted or reordered. Enums with explicit values keep their
 * numbers whatever the order. KIND_OBJECT is internal and supplies the numeric value that
 * UserListKind reuses. Several enums store their values as byte, and a few tag members with
 * attributes that carry a structure kind or a short code.
 */
using System;
using System.Xml.Serialization;

namespace SylaVia {
	#region context enums
	
	/// <summary>
	/// Members take the byte values 0 to 10 in declaration order. Each one carries a ClassifStruct
	/// attribute marking it Linear or Hierarchy. The five Hierarchy members are Department,
	/// DocGroup, Organiz, Regions and Rubric.
	/// </summary>
	public enum VocabularyKind : byte {
		[ClassifStruct(ClassifStructKind.Linear)]
		Category,
		[ClassifStruct(ClassifStructKind.Linear)]
		Citizen,
		[ClassifStruct(ClassifStructKind.Linear)]
		Delivery,
		[ClassifStruct(ClassifStructKind.Hierarchy)]
		Department,
		[ClassifStruct(ClassifStructKind.Hierarchy)]
		DocGroup,
		[ClassifStruct(ClassifStructKind.Linear)]
		Link,
		[ClassifStruct(ClassifStructKind.Hierarchy)]
		Organiz,
		[ClassifStruct(ClassifStructKind.Hierarchy)]
		Regions,
		[ClassifStruct(ClassifStructKind.Hierarchy)]
		Rubric,
		[ClassifStruct(ClassifStructKind.Linear)]
		Security,
		[ClassifStruct(ClassifStructKind.Linear)]
		SignKind,
	}
	/// <summary>
	/// none is 0, so it is the value of an unset field. The other members run from NAME = 1 to
	/// LAYER = 12, which puts FULLNAME at 10. Appending after LAYER leaves these numbers intact.
	/// </summary>
	public enum SearchVocabularyValue : byte {
		none,
		NAME,
		NOTE,
		CITY,
		POSTINDEX,
		ADDRESS,
		INDEX,
		DEPART,
		SURNAME,
		POST,
		/// <summary>
		/// ФИО
		/// </summary>
		FULLNAME,
		LAW_ADDRESS,
		LAYER
	}
	/// <summary>
	/// The Obsolete attribute makes every use of this type raise a warning. The values are
	/// explicit, so each member keeps its number regardless of order.
	/// </summary>
	[Obsolete("rename to SearchMode")]
	public enum SearchKind : byte {
		none = 0,
		Like = 1,
		Begin = 2,
		Equal = 3
	}
	#endregion context enums

	#region boost enums
	/// <summary>
	/// Every member has an explicit int value, so order does not matter and the numbers are not
	/// contiguous: DOC_RC = 1, RESOLUTION = 4 and CITIZEN = 109, for example. Being internal, the
	/// type is visible only inside its assembly, but its constants can still seed public enums such
	/// as UserListKind.
	/// </summary>
	internal enum KIND_OBJECT {
		ACQUAINTANCE = 131,			DOC_RC = 1,			ADDR_CATEGORY_CL = 349,			ADDRESS = 742,			APP_HOST = 740,			APROACH = 518,			AR_CATEGORY = 611,			AR_CLS = 654,			AR_CLS_CONTROL = 655,			AR_CLS_FIELD = 656,			AR_DESCRIPT = 513,			AR_DOCGROUP = 514,			AR_ORGANIZ_VALUE = 733,			AR_PRJ_VALUE = 657,			AR_RC_VALUE = 515,			AR_RUBRIC_VALUE = 516,			AR_VALUE_LIST = 517,			ARCH_CLASSIFY_CL = 578,			ARCH_DEPARTMENT_CL = 558,			ARCH_DESTRUCT_ACT = 589,			ARCH_DOCUMENT = 567,			ARCH_DOCUMENT_OD = 581,			ARCH_DOCUMENT_RUBRIC = 591,			ARCH_DOCUMENT_RUBRIC_OD = 593,			ARCH_FUND_CL = 572,			ARCH_INVENTORY_KIND_CL = 563,			ARCH_JOURNAL = 562,			ARCH_KEEPING_CL = 579,			ARCH_KEEPINGTYPE_CL = 580,			ARCH_LIST_CL = 560,			ARCH_NOM_EXT_RUBRIC = 590,			ARCH_NOM_EXT_RUBRIC_OD = 592,			ARCH_NOMENKL = 561,			ARCH_NOMENKL_EXT = 568,			ARCH_NOMENKL_EXT_OD = 8,			ARCH_NOMENKL_LIST = 602,			ARCH_NOMENKL_LIST_OD = 603,			ARCH_NOMENKL_PECULIARITY = 569,			ARCH_NOMENKL_STATUS = 576,			ARCH_ORGANIZATION_CL = 577,			ARCH_PECULIARITY_CL = 570,			ARCH_REF_FILE = 594,			ARCH_REF_FILE_OD = 586,			ARCH_RETIREMENT_CL = 573,			ARCH_STORE_CL = 601,			ARCH_SUM_INVENTORY_CL = 566,			BANK_RECVISIT = 658,			BAR_CODE_SUPPORT = 499,			BUF_FOLDER = 704,			BUF_MESSAGE = 702,			BUF_MESSAGE_FIELDS = 703,			BUF_RULE = 706,			BUF_USER_FOLDER = 705,			BULK_DELETE_PROT = 638,			CA_CATEGORY = 720,			CABINET = 120,			CALENDAR_CL = 643,			CB_PRINT_INFO = 713,			CERTIFICATE = 582,			CHECKIN = 659,			CITIZEN = 109,			CITIZEN_STATUS = 488,			CITSTATUS_CL = 487,			CL_SEARCH = 737,			CLASSIF_LIST = 519,			CONTACT = 630,			CRITERION = 660,			DELIVERY_CL = 112,			DELO_BLOB = 715,			DELO_OWNER = 520,			DEPARTMENT = 104,			DEPARTMENT_REPL = 738,			DG_FILE_CONSTRAINT = 700,			DIC_BUF = 661,			DIC_OBJ_BUF = 663,			DIC_OBJECT = 662,			DOC_DEFAULT = 634,			DOC_DEFAULT_VALUE = 635,			DOC_EXE = 689,			DOC_FOLDER_ITEM = 525,			DOC_SIGN = 618,			DOC_TEMPLATES = 521,			DOC_WHO = 617,			DOCGROUP_CL = 105,			EDS_CATEGORY_CL = 722,			BRIRARIA_DB_REGISTRATION = 664,			BRIRARIA_OBJECT = 665,			BRIRARIA_TASKS = 522,			EVNT_FEED = 712,			EVNT_QUEUE_ITEM = 506,			EVNT_SUBSCRIPTION = 505,			EXT_PROT = 651,			EXT_PROT_OPER_TYPES = 652,			EXT_PROT_SETTINGS = 653,			FIG_ROLE_CL = 610,			FIGURANT = 609,			FILE_CONTENTS = 523,			FILE_CONTENTS2 = 666,			FOLDER = 524,			FORMAT_CL = 668,			FORUM_MSG = 698,			FORUM_THEME = 697,			FORWARD = 352,			JOURNAL = 121,			LINK_CL = 123,			LIST_ITEMS = 526,			MESSAGES = 527,			MGF_EXCH_MESSAGE = 11,			MODULES = 529,			NEW_RECORD_CABINET = 741,			NOMENKL_CL = 119,			NOTIFY_CL = 588,			NTFY_EVENT = 644,			NTFY_MESSAGE = 646,			NTFY_OPERATION = 642,			NTFY_PERIODICITY = 641,			NTFY_SUBSCRIPTION = 647,			NTFY_SYSTEM_PARAMS = 649,			NTFY_USER_EMAIL = 648,			NUMCREATION = 530,			OBJ_TEMPLATE = 699,			OBJECT_USE = 531,			ORG_TYPE_CL = 486,			ORGANIZ_CL = 106,			PACK_ITEMS = 354,			PATCH_HISTORY = 532,			PLUGINS = 670,			PRJ_CURR_PRJ = 600,			PRJ_DEFAULT = 636,			PRJ_DEFAULT_VALUE = 637,			PRJ_EXEC = 640,			PRJ_FOLDER_ITEM = 597,			PRJ_FORUM = 500,			PRJ_NUMCREATION = 599,			PRJ_RC = 7,			PRJ_REF_RUBRIC = 501,			PRJ_REF_SEND = 596,			PRJ_RETURN = 734,			PRJ_VISA_SIGN = 595,			PROGRAMS = 533,			PROT = 534,			PROT_FILE_SSCAN = 671,			PROT_NAME = 535,			PROT_STREAM_SCAN = 672,			RECEIPT_COUNT = 744,			REESTR_NEW = 481,			REESTRTYPE_CL = 124,			REF_ACCESS_CARD = 118,			REF_CONTEXT = 694,			REF_CORRESP = 108,			REF_FILE = 128,			REF_FILE_ACCESS = 639,			REF_FILE_EDS = 583,			REF_LETTER = 110,			REF_LINK = 129,			REF_RUBRIC = 548,			REF_SEND = 536,			REF_SOISP = 115,			REF_UFOLDER = 537,			REF_VISA = 116,			REGION_CL = 333,			REMINDER = 625,			REP_NUMCREATION = 673,			REP_NUMCREATION2 = 674,			REPEAT_RES = 714,			REPLY = 117,			REQUEST = 675,			RESOLUTION = 4,			RESOLUTION_CARD = 130,			RESOLUTION_CATEGORY_CL = 616,			RESPRJ_PRIORITY_CL = 710,			RESPRJ_STATUS_CL = 711,			RUBRIC_CL = 107,			SECURITY_CL = 111,			SEND_PACKAGE = 353,			SEV_ASSOCIATION = 682,			SEV_CHANNEL = 686,			SEV_COLLISION = 695,			SEV_PARTICIPANT = 683,			SEV_PARTICIPANT_RULE = 684,			SEV_REPORT = 688,			SEV_REPORT_EVENT = 687,			SEV_RULE = 685,			SEV_SUBSCRIBE = 739,			SEV_SYNC_REPORT = 709,			SHABLON_CL = 484,			SHABLON_DETAIL = 550,			SIGN_KIND_CL = 622,			SOFTWARE = 676,			SQLCOMMANDS = 538,			SRCH_AR_HIER = 621,			SRCH_CATEGORY = 613,			SRCH_CRITERY = 612,			SRCH_REQ_DESC = 615,			SRCH_REQUEST = 614,			SRCH_VIEW = 691,			SRCH_VIEW_DESC = 693,			STATUS_EXEC_CL = 623,			STATUS_REPLY_CL = 624,			STOP_WORDS = 539,			STTEXT = 627,			STTEXT_CONTROL = 628,			STTEXT_LIST = 629,			SW_LIST = 677,			SW_MODULES = 678,			SW_USE = 679,			T_WORDS = 540,			T_WU = 541,			TEMP_RC = 701,			UFOLDER = 542,			UFOLDER_ACCESS = 707,			USER_AUDIT = 587,			USER_CABINET = 544,			USER_CARD_DOCGROUP = 543,			USER_CERT_PROFILE = 721,			USER_CL = 125,			USER_DOCGROUP_ACCESS = 633,			USER_EDIT_ORG_TYPE = 743,			USER_HISTORY = 696,			USER_LISTS = 545,			USER_ORGANIZ = 632,			USER_PARMS = 546,			USER_REQUEST = 626,			USER_RIGHT_DOCGROUP = 726,			USER_TECH = 708,			USER_VIEW = 692,			USERCARD = 126,			USERDEP = 631,			USERSECUR = 402,			V_DEP_CABINET = 549,			VIEWPROT = 650,			VISA_TYPE_CL = 598,			WAPI_SESSION = 680,			WEIGHT_DUE = 681,			WF_INSTANCE = 512,			WF_INSTANCE_STATE = 504,			WF_LIBRARY = 507,			WF_PROCESS_CONFIG = 509,			WF_PROCESS_TYPE = 508,			WF_SERVICE = 510,			WF_SUBSCRIPTION = 511
	}
	/// <summary>
	/// Values are implicit, from ADMIN = 0 to SSTU = 24. Because SSTU sits last, adding members
	/// after it leaves ADMIN through ADDPROJECT at 0 to 23.
	/// </summary>
	public enum UserPermission {
		ADMIN,
		ALLCARD,
		SENDDOC,
		VIEWALLRCRESOL,
		ADDREZOL,
		ADDREZOLALL,
		ADDPRJRESOL,
		EXECRESOL,
		CHECKRESOL,
		EXECVISA,
		EXECSIGN,
		ADDCORR,
		REDCORR,
		REDREGN,
		ONCONTROL,
		SYSTEMQUERY,
		READALLFILE,
		READCONFRC,
		READCONFFILE,
		READCONFRCALL,
		READCONFFILEALL,
		ADDREZOLISUNLIM,
		ADDPRJRESOLISUNLIM,
		ADDPROJECT,
		// добавленные права доступа
		SSTU
	}
	/// <summary>
	/// Values are explicit and skip 4 to 6, so casting one of those integers gives a value with no
	/// named member. The default value, 0, is НеОпределен.
	/// </summary>
	public enum RcType {
		НеОпределен = 0,
		Входящий = 1,
		Письмо = 2,
		Исходящий = 3,
		Проект = 7
	}
	/// <summary>
	/// Explicit values 0 to 3 keep each action's number fixed even if the members are reordered.
	/// </summary>
	public enum SaveFileWfAction {
		Удалить = 0,
		Добавить = 1,
		Изменить = 2,
		ИзменитьЗаголовок = 3
	}
	/// <summary>
	/// Values are explicit: DatabaseType is 0 and ClientVersion is 1. This makes DatabaseType the
	/// default value of the type.
	/// </summary>
	public enum SpecificParamKind {
		/// <summary>
		/// В зависимости от типа базы данных, отдаются данные.
		/// </summary>
		DatabaseType = 0,
		/// <summary>
		/// <para>Версия клиента: 54 - Дело-WEB.</para>
		/// <para>Внимание! С версии клиента 26.1 (55.9368 - Дело5.2.20) новые клиенты обязаны передавать 2 параметр: идентификатор библиотеки, его значение из GUIHELP.INI ie:ID. 
		/// Проверять включение конкретной библиотеки, и, если она включена, применять изменения.
		/// </para>
		/// </summary>
		ClientVersion = 1
	}
	/// <summary>
	/// Типы пользовательских списков
	/// </summary>
	public enum UserListKind {
		/// <summary>
		/// The member copies the constant KIND_OBJECT.DEPARTMENT, which is 104. A UserListKind
		/// value therefore casts to the matching KIND_OBJECT member with no translation.
		/// </summary>
		DEPARTMENT = KIND_OBJECT.DEPARTMENT
	}
	/// <summary>
	/// CardAndCabFromRc is 0 and CardAndCabFromUser is 1, so an unset field means CardAndCabFromRc.
	/// </summary>
	public enum ViewRcKind {
		CardAndCabFromRc, CardAndCabFromUser,
	}
	/// <summary>
	/// Values are stored as a byte. Classic is 0, so it is the default login kind.
	/// </summary>
	public enum LoginKind : byte {
		Classic, Domain,
	}
	/// <summary>
	/// empty = 0 serves as the unset value, and the three named categories follow as 1 to 3.
	/// </summary>
	public enum LinkCategory {
		empty, Повторность, Исполнение, Проекты
	}
	/// <summary>
	/// Идентификаторы авторизации. Узел в БД Web.
	/// <para>ProtocolOperationType --> AUTOHORIZATION --> AuthorizationType</para>
	/// </summary>
	public enum ProtocolOperationType : byte {
		// Справочник: Организации
		[System.ComponentModel.Description("BAS")]
		ChangeOrganizName = 1,
		// Справочник: Корреспонденты
		[System.ComponentModel.Description("COF")]
		ChangeContactName,
		/// <summary>
		/// Members count up from ChangeOrganizName = 1, giving ChangeContactName = 2 and
		/// ChangeContactPost = 3. No member has the value 0, so default(ProtocolOperationType) has
		/// no name. Each member's Description attribute holds a short code that can be read through
		/// System.ComponentModel.
		/// </summary>
		[System.ComponentModel.Description("COD")]
		ChangeContactPost,
	}
	#endregion
	#region [] YAGNI
	/// <summary>
	/// Many is 0, so an unset SelectKind means multiple selection.
	/// </summary>
	public enum SelectKind : byte {
		Many = 0, One = 1
	}
	/// <summary>
	/// none is -1, which leaves Жен at 0 and Муж at 1. default(SexKind) is therefore Жен, not none,
	/// so code that needs an unset value has to assign none explicitly.
	/// </summary>
	public enum SexKind { none = -1, Жен, Муж, }
	/// <summary>
	/// Values are implicit: Any = 0, Tree = 1 and Leaf = 2. Any is the default.
	/// </summary>
	public enum TreeNodeSelectionKind {
		Any, Tree, Leaf
	}
	/// <summary>
	/// Тип условия отбора при работе со справочником: Корреспонденты
	/// </summary>
	public enum SearchCondition {
		/// <summary>
		/// None = 0 is the default. The rest follow as Name = 1, NamePart = 2, SmdoCode = 3, Unp =
		/// 4 and AdminProcNumber = 5, so inserting a member shifts every later number.
		/// </summary>
		None,
		/// <summary>
		/// Название.
		/// <para>Где: название начинается.</para>
		/// </summary>
		Name,
		/// <summary>
		/// Где часть названия, где слова разделены знаком: пробел.
		/// <para>Сам критерий состоит из нескольких слов.</para>
		/// </summary>
		NamePart,
		SmdoCode,
		Unp,
		AdminProcNumber,
	}
	#endregion
}
