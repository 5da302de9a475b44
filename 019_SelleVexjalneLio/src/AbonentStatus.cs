/*
 * Lists the states an abonent record can take, each carrying a Russian display text in a
 * Description attribute that other code can read as a label.
 */
using System.ComponentModel;
using SelleVex.Loggers;
using Newtonsoft.Json;

namespace SelleVex.jalneLio
{
    public enum AbonentStatus
    {
        [Description("Не определено")]
        NOT_DETERMINED,
        [Description("Неактивный")]
        INACTIVE,
        [Description("Активный")]
        ACTIVE,
        [Description("Отключен")]
        DISABLED,
        [Description("Не активирован")]
        NOT_ACTIVATED,
        [Description("На согласовании")]
        ON_CORDINATE,
        [Description("Запись закрыта")]
        CLOSED
    }
}
