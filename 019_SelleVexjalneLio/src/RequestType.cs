/*
 * Enumerates the kinds of requests the client can make, each with a Russian Description attribute
 * naming the operation.
 */
using System.ComponentModel;

namespace SelleVex.jalneLio
{
    public enum RequestType
    {
        /// <summary>
        /// Member order sets the underlying integer values starting at 0, so inserting or
        /// reordering members shifts every later value.
        /// </summary>
        [Description("Запрос токена")]
        GetToken,
        [Description("Фильтр справочника виды документов")]
        GetFilteredKindDictionary,
        [Description("Фильтр справочника типы документов")]
        GetFilteredTypeDictionary,
        [Description("Фильтр справочника виды ведомственных СЭД")]
        GetFilteredDepartamentKindDictionary,
        [Description("Фильтр справочника справочник организаций абонентов")]
        GetFilteredOrganizationDictionary,
        [Description("Виды документов")]
        GetDocTypeDictionary,
        [Description("Расширения документов")]
        GetFileTypeDictionary,
        [Description("Виды ведомственных СЭД")]
        GetDepartamentKindDictionary,
        [Description("Справочник организаций абонентов")]
        GetOrganizationDictionary,
        /// <summary>
        /// From here on the members use Russian identifiers, so code that refers to them or parses
        /// them by name must use these exact spellings.
        /// </summary>
        [Description("Вложение_к_пакету")]
        Вложение_к_пакету,
        [Description("Список входящих документов")]
        Пакет_регистрации,
        [Description("Отправка в маршрутизатор")]
        Отправка_в_маршрутизатор,
        [Description("Отправка эцп")]
        Отправка_эцп,
        [Description("Удаление заявки")]
        Удаление_заявки,
        [Description("Административные процедуры")]
        Список_административных_процедур,
        [Description("Сокращенные административные процедуры")]
        Список_сокращенных_АП,
        [Description("Отправка тела квитанции")]
        Отправка_Тела_Квитанции,
    }
}
