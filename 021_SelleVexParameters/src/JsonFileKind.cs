/*
 * Lists kinds of settings data, each tagged through a Description attribute with the name of its
 * JSON file.
 */
using System.ComponentModel;

namespace SelleVex.Parameters
{
    #region Класс JsonFileKind - Вид данных в файле настроек
    /// <summary>
    /// Вид данных в файле настроек
    /// </summary>
    public enum JsonFileKind
    {
        [Description("AdminGetPackagesParameters.json")]
        AdminGetPackagesParams,
        [Description("FindPacketInAisParameters.json")]
        FindPacketInAisParams
    }
    #endregion
}
