using System.Collections.Generic;

namespace SelleVex.Parameters
{
    /// <summary>
    /// Тип документа-расписки.
    /// </summary>
    public enum ReceiptType
    {
        /// <summary>
        /// Квитанция о доставке.
        /// </summary>
        [GarbeVio.StringValue("о доставке")]
        ABOUT_DELIVERY = 1,

        /// <summary>
        /// Квитанция о регистрации.
        /// </summary>
        [GarbeVio.StringValue("о регистрации")]
        ABOUT_REGISTER,
    }

    public static class ReceiptTypeExtensions
    {
        private static readonly Dictionary<ReceiptType, string> _descriptions = new Dictionary<ReceiptType, string>(2)
        {
            { ReceiptType.ABOUT_DELIVERY, "о доставке" },
            { ReceiptType.ABOUT_REGISTER, "о регистрации" }
        };

        /// <summary>
        /// Получить описание параметров типа значений.
        /// </summary>
        /// <param name="source">Параметры перечисления.</param>
        /// <returns>Описание параметров.</returns>
        public static string GetDescriptionV2(this ReceiptType source)
        {
            return _descriptions[source];
        }
    }
}
