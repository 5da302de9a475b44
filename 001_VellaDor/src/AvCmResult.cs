/*
 * Gives each error code of the certificate library a name and a Russian message for the user, held
 * in a DescriptionAttribute. The enum is unsigned 32-bit, so codes near 0xE82A01xx fit as they
 * are. Most members take their value implicitly as the previous member plus one, and explicit
 * values restart the count at fixed points. Declaration order therefore matters: inserting or
 * moving a member shifts every implicit value after it, up to the next explicit one. To get text
 * for a code, cast the number to this type and read the Description of the matching field; a
 * number with no member has no text.
 */
using System.ComponentModel;

namespace VellaDor;

/// <remarks>
/// скопировано и изменено из systemenums.cs
/// </remarks>
public enum AvCmResult : uint
{
	#region Константы

	/// <summary>
	/// Base of the numbering: 0xE82A0100 is 3895066880, so AVCMR_ALLOC_ERROR below is 3895066881
	/// and the implicit run goes up to AVCMR_CERT_CA_NOT_FOUND at 3895066895. The base is itself a
	/// member, so a raw base code casts to this name.
	/// </summary>
	AVCMR_BASE = 0xE82A0100,

	#endregion

	/// <summary>
	/// Zero is the only success code; every other member lies at or above the base.
	/// </summary>
	[Description("OK")] AVCMR_SUCCESS = 0,

	#region Коды ошибок

	/// <summary>
	/// Starts the implicit run: each following member with no explicit value is one more than the
	/// previous, so AVCMR_BAD_ATTR is 3895066882 and AVCMR_BAD_FORMAT is 3895066883.
	/// </summary>
	[Description("Ошибка при распределении памяти.")] AVCMR_ALLOC_ERROR = AVCMR_BASE + 1,
	[Description("Идентификатор атрибута неверен.")] AVCMR_BAD_ATTR,
	[Description("Неверный формат сообщения.")] AVCMR_BAD_FORMAT,
	[Description("Дескриптор объекта неверен.")] AVCMR_BAD_HANDLE,
	[Description("Дескриптор соединения неверен.")] AVCMR_BAD_HC,
	[Description("Дескриптор сертификата неверен.")] AVCMR_BAD_HCERT,
	[Description("Дескриптор перебора сертификатов неверен.")] AVCMR_BAD_HENUM,
	[Description("Дескриптор открытого сообщения неверен.")] AVCMR_BAD_HMSG,
	[Description("Дескриптор подписи неверен.")] AVCMR_BAD_HSIGN,
	[Description("В сообщении нет подписи с указанным номером.")] AVCMR_BAD_NUMBER,
	[Description("Пароль неверен.")] AVCMR_BAD_PASSWORD,
	[Description("Выходной буфер слишком мал.")] AVCMR_BUFFER_TOO_SMALL,
	[Description("Не найден личный сертификат.")] AVCMR_CERT_NOT_FOUND,
	[Description("Подпись под сертификатом издателя неверна.")] AVCMR_CERT_CA_INVALID,
	[Description("ертификат издателя не найден.")] AVCMR_CERT_CA_NOT_FOUND, // ТАК В ОРИГИНАЛЕ
	/// <summary>
	/// The explicit 3895066897 skips 3895066896 (base + 0x10), which goes to AVCMR_CERT_EXPIRED
	/// further down. The run then continues from here: AVCMR_CERT_NOT_FOR_SIGN is 3895066898, and
	/// the run ends at AVCMR_TOO_MANY_CERT = 3895066938.
	/// </summary>
	[Description("Сертификат не предназначен для шифрования.")] AVCMR_CERT_NOT_FOR_CRYPT = 3895066897,
	[Description("Сертификат не предназначен для подписи.")] AVCMR_CERT_NOT_FOR_SIGN,
	[Description("Подпись под сертификатом неверна.")] AVCMR_CERT_SIGN_INVALID,
	[Description("Не найдено или пусто хранилище сертификатов.")] AVCMR_CERT_STORE_NOT_FOUND,
	[Description("Не найден контейнер с личными ключами на носителе.")] AVCMR_CONTAINER_NOT_FOUND,
	[Description("одпись под СОС издателя неверна или СОС устарел.")] AVCMR_CRL_INVALID, // ТАК В ОРИГИНАЛЕ
	[Description("СОС издателя не найден.")] AVCMR_CRL_NOT_FOUND,
	[Description("Невозможно подключится к базе данных.")] AVCMR_DB_NOT_FOUND,
	[Description("Не найден носитель.")] AVCMR_DEVICE_NOT_FOUND,
	[Description("Невозможно закрыть объект, объект занят.")] AVCMR_BUSY,
	[Description("Не указаны параметры подключения к базе данных.")] AVCMR_NO_DB_PARAMS,
	[Description("Входное сообщение имеет нулевой размер.")] AVCMR_NO_INPUT,
	[Description("Сообщение не имеет подписи, выработанной на ключа данного сертификата.")] AVCMR_NO_SIGN,
	[Description("Повторная попытка инициализации библиотеки.")] AVCMR_ALREADY_INITIALIZED,
	[Description("Библиотека не была инициализирована.")] AVCMR_NOT_INITIALIZED,
	[Description("Формат даты/времени некорректен.")] AVCMR_BAD_DATE,
	[Description("Функции переданы неверные флаги.")] AVCMR_BAD_FLAGS,
	[Description("Попытка обратится к сессии, созданной в одном потоке, из другого потока.")] AVCMR_BAD_THREAD,
	[Description("Дата не подходящая.")] AVCMR_DATE_NOT_VALID,
	[Description("Внутренняя ошибка библиотеки.")] AVCMR_INTERNAL_ERROR,
	[Description("Объект не найден.")] AVCMR_NOT_FOUND,
	[Description("Функция не реализована.")] AVCMR_NOT_IMPLEMENTED,
	[Description("Подпись не действительна.")] AVCMR_SIGN_INVALID,
	[Description("Сессия создана без авторизации пользователя.")] AVCMR_USER_NO_AUTH,
	[Description("Параметр функции неверен.")] AVCMR_BAD_PARAM,
	[Description("Неверный формат подписи СТБ.")] AVCMR_BAD_FORMED_SIGN,
	[Description("Инициализация криптопровайдера Авест завершилась неудачно.")] AVCMR_AVCSP_INIT_FAILED,
	[Description("Ошибка доступа к реестру Windows.")] AVCMR_REGISTRY_ERROR,
	[Description("Произошла ошибка при вызове функций Win32.")] AVCMR_WIN32_ERROR,
	[Description("Невозможно расшифровать сообщение.")] AVCMR_OTHER_RECIPIENT,
	[Description("Не найден СДЦС (список доверяемых центров сертификации).")] AVCMR_CTL_NOT_FOUND,
	[Description("Сертификат отозван.")] AVCMR_CERT_REVOKED,
	[Description("Нет доверия сертификату.")] AVCMR_CERT_NOT_TRUSTED,
	[Description("Срок действия СОС истек.")] AVCMR_CRL_EXPIRED,
	[Description("Сертификат издателя СОС не найден.")] AVCMR_CRL_ISSUER_NOT_FOUND,
	[Description("Срок действия сертификата издателя СОС истек.")] AVCMR_CRL_ISSUER_EXPIRED,
	[Description("Версия библиотеки не соответствует версии хранилища сертификатов.")] AVCMR_CERT_STORE_BAD_VERSION,
	[Description("В личном хранилище отсутствуют действующие сертификаты.")] AVCMR_MY_STORE_EMPTY,
	[Description("Действие отменено пользователем.")] AVCMR_USER_CANCEL,
	[Description("Сертификат содержит расширенное использование ключа не поддерживаемое центром регистрации.")] AVCMR_RA_EXT_KEY_USAGE_NOT_ALLOWED,
	[Description("Сертификат содержит дополнение не поддерживаемое центром регистрации.")] AVCMR_RA_EXT_NOT_ALLOWED,
	[Description("В личном справочнике несколько действующих сертификатов.")] AVCMR_TOO_MANY_CERT,
	/// <summary>
	/// Jumps to base + 0x40 = 3895066944, leaving 3895066939 to 3895066943 unassigned; the implicit
	/// run from here reaches AVCMR_NO_CONTENT at 3895066955.
	/// </summary>
	[Description("Параметр поиска не существует.")] AVCMR_PARAM_SPEC_NOT_FOUND = 3895066944,
	[Description("Сертификат не является сертификатом ЦР.")] AVCMR_CERT_NOT_RA,
	[Description("Объект уже существует.")] AVCMR_ALREADY_EXISTS,
	[Description("Код ошибки неизвестен библиотеке.")] AVCMR_UNKNOWN_ERROR_CODE,
	[Description("Издатель СОС отличается от ожидаемого издателя, переданного параметром AVCM_CRL_ISSUER_SUBJECT.")] AVCMR_BAD_CRL_ISSUER,
	[Description("В справочнике списков отозванных сертификатов имеется более новый СОС данного издателя.")] AVCMR_OLD_CRL,
	[Description("Дескриптор СОС неверен.")] AVCMR_BAD_HCRL,
	[Description("Сертификат временно приостановлен.")] AVCMR_CERT_TEMPORARY_REVOKED,
	[Description("Вставлен неверный носитель или неверно задан личный пароль.")] AVCMR_REPEAT_AUTHENTICATION_ERROR,
	[Description("Нет прав доступа к базе сертификации.")] AVCMR_DB_AUTHENTICATION_ERROR,
	[Description("Носитель с личным ключом не установлен.")] AVCMR_TOKEN_NOT_FOUND,
	[Description("Сообщение не имеет содержимого.")] AVCMR_NO_CONTENT,
	/// <summary>
	/// Set explicitly to 3895066896, the gap left before AVCMR_CERT_NOT_FOR_CRYPT, so it shares its
	/// value with no other member.
	/// </summary>
	[Description("Срок действия сертификата неверен. Ошибка удалена.")] AVCMR_CERT_EXPIRED = 3895066896, // ТАК В ОРИГИНАЛЕ
	/// <summary>
	/// Must stay explicit: after AVCMR_CERT_EXPIRED the counter would give 3895066897, which is
	/// already AVCMR_CERT_NOT_FOR_CRYPT. This value resumes the run at 3895066956, one past
	/// AVCMR_NO_CONTENT, and the run continues to AVCMR_RENEW_BAD_ATTR at 3895066985.
	/// </summary>
	[Description("Срок действия сертификата не наступил.")] AVCMR_CERT_NOT_VALID_YET = 3895066956,
	[Description("Срок действия сертификата истек.")] AVCMR_CERT_ALREADY_EXPIRED,
	[Description("Носитель не зарегистрирован.")] AVCMR_INVALID_TOKEN,
	[Description("Ошибка расшифрования ключа.")] AVCMR_BAD_KEY,
	[Description("Ошибка записи на носитель.")] AVCMR_TOKEN_WRITE_ERROR,
	[Description("Сертификат не найден, но найден отказ УЦ в выдаче сертификата по данному запросу.")] AVCMR_REQUEST_DENIED,
	[Description("Передан некорректный указатель на выходной буфер.")] AVCMR_BAD_BUFFER_PTR,
	[Description("Объект заблокирован другим приложением.")] AVCMR_OBJ_LOCKED,
	[Description("Отсутствуют получатели зашифрованного сообщения.")] AVCMR_NO_RECIPIENTS,
	[Description("Алгоритм не поддерживается.")] AVCMR_ALG_NOT_SUPPORTED,
	[Description("Сертификат не отозван.")] AVCMR_CERT_NOT_REVOKED,
	[Description("Невозможно зарегистрировать запрос на сертификат УЦ.")] AVCMR_REQUEST_FOR_CA_DENIED,
	[Description("Невозможно зарегистрировать запрос на сертификат УЦ.")] AVCMR_REQUEST_FOR_RA_DENIED,
	[Description("РЦ не имеет права на выполнение данной операции.")] AVCMR_REQUEST_FOR_REVOKE_DENIED,
	[Description("УЦ не имеет права выдавать сертификаты или не может является конечным сертификатом.")] AVCMR_INVALID_BASIC_CONSTRAINTS,
	[Description("Синтаксическая ошибка AvCryptSQL.")] AVCMR_CRYPTSQL_SYNTAX_ERROR,
	[Description("Сертификат/СОС не удовлетворяет условиям отбора.")] AVCMR_NOT_CONDITION,
	[Description("Не удалось проверить ЭЦП. Возможно, потеряно соединение с AvHSM.")] AVCMR_VERIFY_ERROR,
	[Description("Нарушена целостность входных данных.")] AVCMR_BAD_DATA,
	[Description("Не найден оригинальный файл для проверки подписи.")] AVCMR_ORIGINAL_FILE_FOR_VERIFY_NOT_FOUND,
	[Description("Сертификат не предназначен для подписи сертификатов.")] AVCMR_CERT_NOT_FOR_SIGN_CERT,
	[Description("Сертификат не предназначен для подписи СОС.")] AVCMR_CERT_NOT_FOR_SIGN_CRL,
	[Description("Сертификат содержит неизвестное критическое дополнение.")] AVCMR_CERT_UNKNOWN_CRITICAL_EXT,
	[Description("СОС содержит неизвестное критическое дополнение.")] AVCMR_CRL_UNKNOWN_CRITICAL_EXT,
	[Description("Применение ключа задано неверно.")] AVCMR_INVALID_KEY_USAGE,
	[Description("Сертификат РЦ выпущен другим УЦ.")] AVCMR_INVALID_RACERT,
	[Description("Нет описания по документации и в исходниках.")] AVCMR_CRLSERVER_ERROR,
	[Description("Ошибка загрузки библиотеки PKCS#11.")] AVCMR_LOADLIBPKCS11_ERROR,
	[Description("Неверно задан путь к точкам распространения СОС.")] AVCMR_CRLDP_BAD_PATH,
	[Description("Атрибуты запроса на сертификат имеют отличия от атрибутов продлеваемого сертификата.")] AVCMR_RENEW_BAD_ATTR,
	/// <summary>
	/// Jumps to base + 0x70 = 3895066992, leaving 3895066986 to 3895066991 unassigned; the run from
	/// here reaches AVCMR_SCEP_ERROR at 3895067001.
	/// </summary>
	[Description("Нет описания по документации и в исходниках.")] AVCMR_POLICY_NOT_FOUND = 3895066992,
	[Description("Нет описания по документации и в исходниках.")] AVCMR_POLICY_NOT_APPLY,
	[Description("Сертификат не предназначен для подписи атрибутных сертификатов.")] AVCMR_CERT_NOT_FOR_SIGN_ACERT,
	[Description("Ошибка при обращении к OCSP серверу.")] AVCMR_OCSP_ERROR,
	[Description("Срок личного ключа истек.")] AVCMR_KEY_ALREADY_EXPIRED,
	[Description("Носитель не установлен.")] AVCMR_PKCS11_TOKEN_NOT_PRESENT_ERROR,
	[Description("Ошибка при вызове функции PKCS#11.")] AVCMR_PKCS11_ERROR,
	[Description("Не выбрано действие для сохранения объекта в LDAP.")] AVCMR_LDAP_ACTION_NOT_FOUND,
	[Description("Запрос на сертификат ждет ручного утверждения.")] AVCMR_SCEP_PENDING,
	[Description("Ошибка при обращении к серверу SCEP.")] AVCMR_SCEP_ERROR,

	#endregion

	/// <summary>
	/// From here every member is explicit. The block starts at base + 0x80 = 3895067008, after a
	/// gap from 3895067002 to 3895067007, and runs one by one to 3895067017, so members in this
	/// block can be reordered without changing their values.
	/// </summary>
	[Description("OCSP сервис для данного сертификата не задан.")] AVCMR_OCSP_NOT_DEFINED = 3895067008,
	[Description("Ошибка дополнительной проверки.")] AVCMR_EXTERNALCHECKS_ERROR2 = 3895067009,
	[Description("Второй СОС для архивной проверки не найден.")] AVCMR_CRL2_NOT_FOUND = 3895067010,
	[Description("Сертификат отправителя не найден.")] AVCMR_ORIGINATOR_NOT_FOUND = 3895067011,
	[Description("Шифрования заданным алгоритмом не поддерживается для данного сертификата.")] AVCMR_ENC_ALG_BAD = 3895067012,
	[Description("В выдаче сертификата отказано сервером SCEP.")] AVCMR_SCEP_ERROR2 = 3895067013,
	[Description("OCSP-серверу не удалось определить статус сертификата.")] AVCMR_OCSP_BAD_STATUS = 3895067014,
	[Description("Ошибка HTTP.")] AVCMR_HTTP_ERROR = 3895067015,
	[Description("Ответ сервера.")] AVCMR_SERVER_ERROR = 3895067016,
	[Description("Сервер запросил аутентификацию клиента, но переданный мандат не содержит требуемый сертификат клиента.")] AVCMR_TLS_INCOMPLETE_CREDENTIALS = 3895067017,
}
