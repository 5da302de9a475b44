/*
 * Lists the license options and maps each to the one-letter code that LicenseChecker looks for
 * among the tokens of a decrypted license. GetDescriptionV2 reads the codes from a fixed
 * dictionary, not from the StringValue attributes on the members.
 */
using System.Collections.Generic;
namespace SelleVex.Parameters
{
    /// <summary>
    ///  Опция лицензии.
    /// </summary>
    public enum LicenseOptions
    {
        /// <summary>
        /// Members are numbered 97 to 106 in order; the token matched for each is its dictionary
        /// value below, e.g. "a" for this member.
        /// </summary>
        [GarbeVio.StringValue("а")]
        OaisTamIntegration = 97,        //а - OaisTamIntegration

        [GarbeVio.StringValue("б")]
        SmdoTransitInfo = 98,           //б - SmdoTransitInfo

        [GarbeVio.StringValue("в")]
        MelviliaCl = 99,                     //в - MelviliaCl

        [GarbeVio.StringValue("г")]
        MultipleSend = 100,             //г - MultipleSend

        [GarbeVio.StringValue("д")]
        EdOnly = 101,                    //д - EdOnly (включен в обычную версию)

        [GarbeVio.StringValue("е")]
        OaisMPIntegration = 102,        //е - OaisMPIntegration

        [GarbeVio.StringValue("ж")]
        OaisAPIntegration = 103,        //ж - OaisAPIntegration

        [GarbeVio.StringValue("з")]
        CryptoPack = 104,               //з - CryptoPack

        [GarbeVio.StringValue("и")]
        OaisPlusIntegration = 105,      //и - OaisPlusIntegration

        [GarbeVio.StringValue("к")]
        AppealIntergration = 106        //к - AppealIntergration
    }

    public static class LicenseOptionsExtensions
    {
        /// <summary>
        /// Source of the codes compared with license tokens; changing a value changes which license
        /// strings enable that option.
        /// </summary>
        private static readonly Dictionary<LicenseOptions, string> _descriptions = new Dictionary<LicenseOptions, string>(9)
        {
            {LicenseOptions.OaisTamIntegration, "a"},
            {LicenseOptions.SmdoTransitInfo, "b"},
            {LicenseOptions.MelviliaCl, "c"},
            {LicenseOptions.MultipleSend, "d"},
            {LicenseOptions.EdOnly, "e"},
            {LicenseOptions.OaisMPIntegration, "f"},
            {LicenseOptions.OaisAPIntegration, "g"},
            {LicenseOptions.CryptoPack, "h"},
            {LicenseOptions.OaisPlusIntegration, "i"},
            {LicenseOptions.AppealIntergration, "k"},
        };

        /// <summary>
        /// Получить описание параметров типа значений.
        /// </summary>
        /// <param name="source">Параметры перечисления.</param>
        /// <returns>Описание параметров.</returns>
        public static string GetDescriptionV2(this LicenseOptions source)
        {
            // Plain lookup: an enum value absent from the dictionary, such as one cast from an
            // int, throws KeyNotFoundException.
            return _descriptions[source];
        }
    }
}
