/*
 * Defines the numeric result codes of the KP crypto API and pairs each with a Russian message for
 * the user through a System.ComponentModel.Description attribute. The codes are grouped by the
 * subsystem named in the plain comments above each block: TLS tunnel, digest and CMS calls, core,
 * verification, Bauth, configuration and downloading, signing, card access and GOST. Most of those
 * blocks occupy their own numeric band. The enum holds no logic, so getting the text for a code
 * means reading the attribute by reflection from the field whose value matches. KpOperationKind,
 * in the same namespace, names which operation was run.
 */
namespace VellaDor.CryptAPI.KP
{
    /// <summary>
    /// Перечень ошибок
    /// </summary>
    public enum KpErrors
    {
        /// <summary>
        /// SUCCESS is 0, so default(KpErrors) and any zeroed field read as success. It is the only
        /// member without a Description attribute, so an attribute lookup on it returns nothing and
        /// callers must supply their own text.
        /// </summary>
        SUCCESS = 0,
        /// <summary>
        /// ToString and Enum.Parse use the exact member name. Renaming any member, this one
        /// included, changes the text produced for that value and breaks parsing of names that were
        /// stored earlier.
        /// </summary>
        [System.ComponentModel.Description("Неизвестная ошибка.")]
        UNKNOUN = 1,
        /// <summary>
        /// Values are assigned explicitly and are not in declaration order: 400 and 500 come before
        /// STUNNEL_FAILED_TO_INIT at 100. Moving lines around changes nothing, but changing a
        /// number changes the code that callers compare against.
        /// </summary>
        [System.ComponentModel.Description("Структура пакета неверна.")]
        BAD_REQUEST = 400,
        /// <summary>
        /// Casting an int that is not listed, such as 300, still produces a KpErrors value.
        /// Enum.IsDefined returns false for it and a Description lookup finds no field, so display
        /// code has to handle that case.
        /// </summary>
        [System.ComponentModel.Description("Непредвиденная ошибка сервера.")]
        INTERNAL_ERROR = 500,
        // STUNNEL
        [System.ComponentModel.Description("Не удалось инициализировать TLS-соединение.")]
        STUNNEL_FAILED_TO_INIT = 100,
        // BLL/CRYPTO, SCO_LIB
        [System.ComponentModel.Description("Ошибка получения структуры EVP_MD.")]
        CO_FAILED_TO_GET_DIGEST = 201,
        /// <summary>
        /// The 201–219 block covers digest, certificate-store and CMS library calls. Its messages
        /// quote native parameter names such as ctx, cnt, md, mdname and pkey word for word, so
        /// they describe the failing call rather than what the user did.
        /// </summary>
        [System.ComponentModel.Description("Ошибка инициализации ctx контекста дайджеста.")]
        CO_DIGEST_INIT_FAILED = 202,
        [System.ComponentModel.Description("Ошибка хеширования cnt байтов данных в контекст дайджеста ctx.")]
        CO_DIGEST_UPDATE_FAILED = 203,
        [System.ComponentModel.Description("Ошибка получения значения дайджеста из ctx и помещения его в md.")]
        CO_DIGEST_FINAL_FAILED = 204,
        [System.ComponentModel.Description("Ошибка установки ctx контекста проверки для использования дайджеста с именем «mdname» и открытым ключом «pkey».")]
        CO_DIGEST_VERIFY_INIT_FAILED = 205,
        [System.ComponentModel.Description("Ошибка хеширования cnt байт данных в контекст проверки ctx.")]
        CO_DIGEST_VERIFY_UPDATE_FAILED = 206,
        [System.ComponentModel.Description("Не удалось собрать сведения о СОК.")]
        CO_PARSE_CERT_FAILED = 207,
        [System.ComponentModel.Description("Не удалось собрать сведения о CMS-структуре.")]
        CO_PARSE_CMS_FAILED = 208,
        [System.ComponentModel.Description("Не удалось создать структуру X509_STORE.")]
        CO_CREATE_X509_STORE_FAILED = 209,
        [System.ComponentModel.Description("Не удалось добавить СОК в структуру X509_STORE.")]
        CO_ADD_CERT_TO_STORE_FAILED = 210,
        [System.ComponentModel.Description("Не удалось добавить CRL в структуру X509_STORE.")]
        CO_ADD_CRL_TO_STORE_FAILED = 211,
        /// <summary>
        /// CO_STORE_SET_PURPOSE_FAILED (212) and CO_STORE_SET_FLAG_FAILED (213) have identical
        /// text, so only the number tells them apart in a log.
        /// </summary>
        [System.ComponentModel.Description("Не удалось установить значение по умолчанию для соответствующих значений, используемых при проверке цепочки СОК.")]
        CO_STORE_SET_PURPOSE_FAILED = 212,
        [System.ComponentModel.Description("Не удалось установить значение по умолчанию для соответствующих значений, используемых при проверке цепочки СОК.")]
        CO_STORE_SET_FLAG_FAILED = 213,
        [System.ComponentModel.Description("Не удалось вернуть указатель на указатель ASN1_OCTET_STRING, содержащий встроенный контент.")]
        CO_GET_CMS_CONTENT_FAILED = 214,
        /// <summary>
        /// CMS_VERIFICATION_FAILURE and the codes after it carry a different prefix but continue
        /// the same 2xx band. The band marks the group, not the name prefix.
        /// </summary>
        [System.ComponentModel.Description("Не удалось проверить CMS-структуру.")]
        CMS_VERIFICATION_FAILURE = 215,
        [System.ComponentModel.Description("Не удалось проверить СОК.")]
        CMS_CERTIFICATE_VERIFY_ERROR = 216,
        [System.ComponentModel.Description("Не удалось вернуть все структуры CMS_SignerInfo, связанные со структурой signedData CMS.")]
        CMS_GET0_SIGNERINFOS_ERROR = 217,
        [System.ComponentModel.Description("Не удалось получить структуру CMS_SignerInfo.")]
        SK_CMS_SIGNERINFO_VALUE_ERROR = 218,
        /// <summary>
        /// Member casing is not uniform: this name mixes case, as do several in the GOST block.
        /// Code that parses names must either use the exact spelling or pass ignoreCase to
        /// Enum.Parse.
        /// </summary>
        [System.ComponentModel.Description("Не удалось извлечь ЭЦП, связанную с si, в указателе на структуру ASN1_OCTET_STRING.")]
        CMS_SignerInfo_get0_signature_ERROR = 219,
        // CORE
        [System.ComponentModel.Description("Не получена команда на инициализацию.")]
        NEED_INIT = 801,
        /// <summary>
        /// The core codes run from 801 to 809 with no gaps, and nothing is assigned to 800.
        /// </summary>
        [System.ComponentModel.Description("Пароль заблокирован навсегда.")]
        PASSWORD_LOCKED_FOREVER = 802,
        [System.ComponentModel.Description("Не удалось отправить защищенную команду на терминал.")]
        FAILED_TO_GET_PROTECTED_COMMAND = 803,
        [System.ComponentModel.Description("Отменен ввод пароля.")]
        PASSWORD_ENTRY_CANCELED = 804,
        [System.ComponentModel.Description("Пароль заблокирован.")]
        PASSWORD_LOCKED = 805,
        [System.ComponentModel.Description("Отменен выбор СОК.")]
        SELECTION_OF_CERTIFICATE_CANCELED = 806,
        /// <summary>
        /// Code 807 covers the length query and 808 the encoding itself for the signing-time
        /// attribute, following a two-call pattern of first asking for the size and then encoding
        /// into a buffer of that size.
        /// </summary>
        [System.ComponentModel.Description("Ошибка получения длины закодированной структуры szOID_RSA_signingTime.")]
        CRYPTENCODEOBJECTEX_LEN_FAILED = 807,
        [System.ComponentModel.Description("Ошибка получения закодированной структуры szOID_RSA_signingTime.")]
        CRYPTENCODEOBJECTEX_FAILED = 808,
        [System.ComponentModel.Description("Ошибка получения OID алгоритма хеширования.")]
        ERROR_GETTING_OID_HASH_ALGORITHM = 809,
        // VERIFICATION
        [System.ComponentModel.Description("Не совпали данные ЭЦП и Scope_ПС.")]
        SPS_SCOPE_DO_NOT_MATCH = 900,
        [System.ComponentModel.Description("Нет базовой ЭЦП в CMS-структуре.")]
        NO_S_ = 901,
        [System.ComponentModel.Description("Не удалось проверить ЭЦП.")]
        FAILED_TO_VERIFY_SIGNATURE = 902,
        /// <summary>
        /// The 300-second limit exists here only as message text and nothing in this enum enforces
        /// it. Changing the limit wherever it is checked does not update this message.
        /// </summary>
        [System.ComponentModel.Description("ЭЦП вычислена позже, чем 300 с.")]
        TIME_DIDNT_CONCIDE = 903,
        [System.ComponentModel.Description("Нет подписанных данных.")]
        NO_CONTENT = 904,
        [System.ComponentModel.Description("Формат ЭЦП некорректен.")]
        CMS_UNSUPPORTED_TYPE = 905,
        /// <summary>
        /// FAILED_TO_VERIFY_SIGNATURE (902) and CMS_VERIFY_FAILED (906) display the same sentence
        /// and differ only by their number.
        /// </summary>
        [System.ComponentModel.Description("Не удалось проверить ЭЦП.")]
        CMS_VERIFY_FAILED = 906,
        [System.ComponentModel.Description("Не удалось проверить базовую ЭЦП.")]
        BASE_VERIFY_FAILED = 907,
        // BAUTH
        [System.ComponentModel.Description("Не удалось прочитать данные с идентификационной карты (КТА).")]
        READ_KTA_2c02_FILE = 908,
        /// <summary>
        /// READ_KTA_2c02_FILE, READ_KTA_2c03_FILE and FAILED_TO_READ_KTA_FILE (917) share one
        /// card-read message. The identifier in each name is never part of the displayed text.
        /// </summary>
        [System.ComponentModel.Description("Не удалось прочитать данные с идентификационной карты (КТА).")]
        READ_KTA_2c03_FILE = 909,
        [System.ComponentModel.Description("Не удалось инициализировать протокол Bauth.")]
        FAILED_INIT_BAUTH = 910,
        [System.ComponentModel.Description("Не удалось проверить СОК терминала.")]
        FAILED_CHECK_CERT_BAUTH = 911,
        /// <summary>
        /// The message names are counted from zero: M0 is described as the first message of the
        /// protocol and M2 as the third.
        /// </summary>
        [System.ComponentModel.Description("Не удалось отправить первое сообщение протокола Bauth.")]
        FAILED_SEND_M0_BAUTH = 912,
        [System.ComponentModel.Description("Не удалось отправить третье сообщение протокола Bauth.")]
        FAILED_SEND_M2_BAUTH = 913,
        [System.ComponentModel.Description("Ошибка одного из шагов терминала.")]
        FAILED_TERMINAL_STEP = 914,
        [System.ComponentModel.Description("Не удалось отправить защищенную команду на идентификационную карту (КТА).")]
        FAILED_PROXY_TERMINAL_COMMAND = 915,
        /// <summary>
        /// FAILED_TO_SWITCH_CONTEXT (916) and SWITCH_CONNECTION_ERROR (937) show the same
        /// engine-initialisation text even though they sit in different blocks.
        /// </summary>
        [System.ComponentModel.Description("Не удалось инициализировать engine.")]
        FAILED_TO_SWITCH_CONTEXT = 916,
        [System.ComponentModel.Description("Не удалось прочитать данные с идентификационной карты (КТА).")]
        FAILED_TO_READ_KTA_FILE = 917,
        [System.ComponentModel.Description("Отменено подтверждение списка запрашиваемых разрешений.")]
        CLAIMS_CANCELED = 918,
        // BLL/CONFABULATION
        [System.ComponentModel.Description("Не удалось загрузить CRL.")]
        CONF_FAILED_TO_READ_ROOT_CA_LINK_PARAM = 919,
        /// <summary>
        /// The configuration and downloader blocks interleave. Codes 919, 920 and 922 belong to one
        /// and 921 and 923–926 to the other, so a number in the 919–926 range does not by itself
        /// identify the subsystem.
        /// </summary>
        [System.ComponentModel.Description("xxxxxxxxxxxxxxxxxxxxx.")]
        CONF_FAILED_TO_READ_SUB_CA_LINK_PARAM = 920,
        // BLL/DOWNLOADER
        [System.ComponentModel.Description("Не удалось загрузить CRL.")]
        DL_FAILED_TO_CREATE_FOLDER = 921,
        // BLL/CONFABULATION
        [System.ComponentModel.Description("Не удалось загрузить CRL.")]
        CONF_FAILED_TO_READ_SUB_CA_CRL_LINK_PARAM = 922,
        // BLL/DOWNLOADER
        [System.ComponentModel.Description("Не удалось загрузить CRL.")]
        DL_FAILED_TO_OPEN_FILE = 923,
        /// <summary>
        /// Several configuration and downloader codes show the same CRL-load sentence, so the
        /// user-facing text does not reveal which step failed. Only the logged number does.
        /// </summary>
        [System.ComponentModel.Description("Не удалось загрузить CRL.")]
        DL_FAILED_TO_READ_SERVER_REPLY = 924,
        [System.ComponentModel.Description("Не удалось загрузить CRL.")]
        DL_FAILED_TO_WRITE_TO_FILE = 925,
        [System.ComponentModel.Description("Не удалось загрузить CRL.")]
        DL_FAILED_TO_DOWNLOAD_FILE = 926,
        /// <summary>
        /// Code 927 records a user declining a confirmation, as do 804, 806 and 918. The enum marks
        /// no cancellation category, so callers that treat cancellation differently from failure
        /// must list these values explicitly.
        /// </summary>
        [System.ComponentModel.Description("Отменено подтверждение отсутствия роли в СОК.")]
        CERT_LIST_CANCELED = 927,
        // SIGN
        [System.ComponentModel.Description("Не удалось загрузить открытый ключ.")]
        THE_OPERATION_ISNT_SUPPORTED = 928,
        [System.ComponentModel.Description("Не удалось загрузить открытый ключ.")]
        FAILED_TO_LOAD_PRIVATE_KEY = 929,
        [System.ComponentModel.Description("Не удалось создать CMS-структуру.")]
        FAILED_TO_GENERATION_CMS_SIGNED_DATA = 930,
        [System.ComponentModel.Description("Некорректный пароль.")]
        PASSWORD_FAIL = 931,
        [System.ComponentModel.Description("Не удалось загрузить ключи с usb-токена.")]
        FAILED_ENUM_KEYS = 932,
        [System.ComponentModel.Description("Не удалось получить сертификат из CMS-структуры.")]
        DNT_GET_CMS_CERT = 933,
        [System.ComponentModel.Description("Не удалось выработать ЭЦП.")]
        SIGN_ERROR = 934,
        [System.ComponentModel.Description("Не удалось загрузить СОК.")]
        FAILED_TO_LOAD_CERTIFICATE = 935,
        [System.ComponentModel.Description("Не удалось подписать хеш-значение.")]
        SIGN_BASE_HASH = 936,
        [System.ComponentModel.Description("Не удалось инициализировать engine.")]
        SWITCH_CONNECTION_ERROR = 937,
        /// <summary>
        /// As with READ_KTA_FILE5110 at 949, the digits appear only in the member name and not in
        /// the message.
        /// </summary>
        [System.ComponentModel.Description("Не удалось прочитать сертификат терминала eSign с идентификационной карты (КТА).")]
        READ_KTA_FILE5120 = 938,
        // CMS/SIGN_CMS_ASN
        [System.ComponentModel.Description("Не удалось собрать сведения о CMS-структуре.")]
        PARSE_CMS_ERROR = 939,
        // CMS/CMS_ASN
        [System.ComponentModel.Description("Не удалось найти роль в СОК.")]
        NO_V_ASN1_SEQUENCE = 940,
        /// <summary>
        /// Codes 940–943 all display the same role-not-found sentence, so four distinct ASN.1
        /// lookup steps collapse into one message for the user.
        /// </summary>
        [System.ComponentModel.Description("Не удалось найти роль в СОК.")]
        NO_V_ASN1_OBJECT = 941,
        [System.ComponentModel.Description("Не удалось найти роль в СОК.")]
        NO_GET_BY_NID = 942,
        [System.ComponentModel.Description("Не удалось найти роль в СОК.")]
        DO_NOT_MATCH_BPKI_ROLE_IDC = 943,
        [System.ComponentModel.Description("Не удалось получить СОК при шифровании.")]
        CERTIFICATE_FAILED = 944,
        // CONOV
        [System.ComponentModel.Description("Не удалось расшифровать данные.")]
        ENV_ERROR = 945,
        /// <summary>
        /// Codes 946–948 share one message about decrypting through the crypto-provider program and
        /// differ only by number.
        /// </summary>
        [System.ComponentModel.Description("Не удалось расшифровать данные через программу криптопровайдера.")]
        NO_HSTORE = 946,
        [System.ComponentModel.Description("Не удалось расшифровать данные через программу криптопровайдера.")]
        CRYPT_DECRYPT_MESS_ERR = 947,
        [System.ComponentModel.Description("Не удалось расшифровать данные через программу криптопровайдера.")]
        DECRYPT_ERR = 948,
        [System.ComponentModel.Description("Не удалось получить СОК с идентификационной карты (КТА).")]
        READ_KTA_FILE5110 = 949,
        [System.ComponentModel.Description("Не удалось законвертировать данные.")]
        TOKEN_CMS_ENCRYPT_ERROR = 950,
        // Card
        [System.ComponentModel.Description("Не удалось получить список подключенных считывателей КТА.")]
        GETSLOTIDLIST_ERROR = 951,
        [System.ComponentModel.Description("Не удалось найти подключенный считыватель КТА из списка..")]
        GETSLOTNAMEBYTEID_ERROR = 952,
        /// <summary>
        /// CARD_NOT_CONNECTED (953) and READER_NOT_CONNECTED (954) separate a missing card from a
        /// missing reader, so a caller can prompt for the right device.
        /// </summary>
        [System.ComponentModel.Description("Идентификационная карта (КТА) не подключена.")]
        CARD_NOT_CONNECTED = 953,
        [System.ComponentModel.Description("Считыватель КТА не подключен..")]
        READER_NOT_CONNECTED = 954,
        // GOST
        [System.ComponentModel.Description("Ошибка проверки открытого ключа.")]
        EVP_PKEY_verify_init_ERROR = 955,
        /// <summary>
        /// The GOST block, 955–975, largely mirrors native EVP call names with their original
        /// casing. The message therefore identifies the failing call, such as context setup, digest
        /// update or final signing.
        /// </summary>
        [System.ComponentModel.Description("Не удалось установить тип профиля сообщения, используемый в ЭЦП.")]
        EVP_PKEY_CTX_set_signature_md_ERROR = 956,
        [System.ComponentModel.Description("Не удалось подписать открытый ключ.")]
        EVP_PKEY_SIGN_ERROR = 957,
        [System.ComponentModel.Description("Не удалось получить CTX.")]
        CTX_ERROR = 958,
        [System.ComponentModel.Description("Не удалось инициализировать CTX контекста алгоритма открытого ключа для ЭЦП.")]
        EVP_PKEY_sign_init_ERROR = 959,
        [System.ComponentModel.Description("Не удалось получить MD.")]
        MD_ERROR = 960,
        [System.ComponentModel.Description("Не удалось установить контекст.")]
        EVP_DigestSignInit_ERROR = 961,
        [System.ComponentModel.Description("Не удалось подписать данные CTX и поместить ЭЦП в sig.")]
        EVP_DigestSignFinal_ERROR = 962,
        [System.ComponentModel.Description("Не удалось хешировать байт данных в контекст ЭЦП.")]
        EVP_DigestSignUpdate_ERROR = 963,
        [System.ComponentModel.Description("Не удалось расшифровать сообщение.")]
        COULD_NOT_DECRYPT_REQUEST = 964,
        [System.ComponentModel.Description("Не удалось выделить контекст алгоритма открытого ключа, используя алгоритм, указанный в pkey и ENGINE.")]
        EVP_PKEY_CTX_NEW_FAILED = 965,
        [System.ComponentModel.Description("Не удалось инициализировать контекст алгоритма открытого ключа, используя ключ pkey для операции дешифрования.")]
        EVP_PKEY_DECRYPT_INIT_FAILED = 966,
        [System.ComponentModel.Description("Не удалось отправить управляющую операцию в контекст.")]
        EVP_PKEY_CTX_CTRL_FAILED = 967,
        [System.ComponentModel.Description("Не удалось выполнить операцию дешифрования открытого ключа с помощью ctx.")]
        EVP_PKEY_DECRYPT_FAILED = 968,
        /// <summary>
        /// MAC_FAILED (969) covers computing the MAC, while MAC_DO_NOT_MATCH (974) covers comparing
        /// it.
        /// </summary>
        [System.ComponentModel.Description("Не удалось вычислить mac.")]
        MAC_FAILED = 969,
        [System.ComponentModel.Description("Не удалось авторизоваться.")]
        LOGIN_ERROR = 970,
        [System.ComponentModel.Description("Не удалось сгенерировать ключевую пару.")]
        GENERATE_KEY_PAIR_ERROR = 971,
        [System.ComponentModel.Description("Не удалось сохранить key.pem и shard.")]
        FAILED_TO_SAVE_KEY_TO_BUFFER = 972,
        [System.ComponentModel.Description("Некорректные входные параметры, отсутствует env_data.")]
        NO_ENV_DATA = 973,
        [System.ComponentModel.Description("Не удалось сравнить mac.")]
        MAC_DO_NOT_MATCH = 974,
        /// <summary>
        /// COULD_NOT_DECRYPT_REQUEST (964) and cipherDecrypt_ERROR (975) show the same text.
        /// Numbering then jumps from 975 to 978, so 976 and 977 have no member, and casting either
        /// yields an unnamed value.
        /// </summary>
        [System.ComponentModel.Description("Не удалось расшифровать сообщение.")]
        cipherDecrypt_ERROR = 975,
        // CONOV/LIBEIDAL_PKCS7
        [System.ComponentModel.Description("Не удалось собрать сведения об объекте безопасности.")]
        COULD_NOT_PARSE_SO_CONTENT = 978,
        // CONOV/LIB_EID_ASNUTILS
        [System.ComponentModel.Description("Хеш-значения групп данных не совпадают.")]
        DG_HASH_ARE_NOT_EQUAL = 979,
        /// <summary>
        /// This member sits far outside every other band, with its value repeated in its name. Its
        /// message is close to that of PASSWORD_FAIL (931), so code that maps wrong-password
        /// results must check both values.
        /// </summary>
        [System.ComponentModel.Description("Неверный пароль.")]
        PASSWORD_FIAL_25537 = 25537
    }
}
