namespace SelleVex.Parameters
{
    #region Класс AddresseeErrorKind - ошибка при построении или получении кода получателя
    /// <summary>
    /// Ошибка при получении или построении кода получателя
    /// </summary>
    public enum AddresseeErrorKind
    {
        /// <summary>
        /// Ошибка при построении кода получателя - одному документу соответствует несколько кодов получателей (подразделений адресатов)
        /// </summary>
        DeloMultipleCodes,
        /// <summary>
        /// Ошибка при получении кода получателя - не установлен код запрашиваемого типа для получателя
        /// </summary>
        DeloNoCode,
        /// <summary>
        /// Ошибка при формировании идентификатора NCES организации (код получателя)
        /// </summary>
        NcesNoCode,
        /// <summary>
        /// Ошибка при получении NCES Id организации - в одном справочнике 2 и более записей с тем же кодом
        /// </summary>
        OrgDuplication,
        /// <summary>
        /// Ошибка при получении NCES Id организации - получатель отключен в справочнике
        /// </summary>
        OrgDisabled,
        /// <summary>
        /// Ошибка при получении NCES Id организации - не заполнено свойство OrganisationName для получателя в справочнике
        /// </summary>
        NoRealRecord
    }
    #endregion
}
