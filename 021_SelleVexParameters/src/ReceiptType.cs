using System.ComponentModel;

namespace SelleVex.Parameters
{
    #region Класс ReceiptType - Виды квитанций
    public enum ReceiptType
    {
        /// <summary>
        /// Документ о доставке
        /// </summary>
        [Description("о доставке")]
        ABOUT_DELIVERY = 1,
        /// <summary>
        /// Документ о регистрации.
        /// </summary>
        [Description("о регистрации")]
        ABOUT_REGISTER = 2
    }
    #endregion
}
