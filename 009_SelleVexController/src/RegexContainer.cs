using System.Text.RegularExpressions;

namespace SelleVex.Controller
{
    /// <summary>
    /// Регулярные выражения разбора текстов квитанций
    /// </summary>
    internal static class RegexContainer
    {
        /// <summary>
        /// Текст квитанции диспетчера СМДО указывает на организацию-адресата (пакет передан адресату), а не только на приём маршрутизатором
        /// </summary>
        public static readonly Regex GetAddresseeOrgRegex = new Regex(@"адресат|организаци", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}
