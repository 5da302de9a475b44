/*
 * Holds the expansion block of a body, made of a control set and a variable set. FillForGtk fills
 * both for one document type.
 */
using SelleVex.Enumerates;

using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public class Expansion30
    {
        public Expansion30()
        {
        }

        [JsonProperty("controlset")]
        public ControlSet Controlset { get; set; }

        [JsonProperty("varset")]
        public Varset Varset { get; set; }

        /// <summary>
        /// заполняем поля, связанные с контролем отчетов
        /// </summary>
        /// <param name="docType"></param>
        public void FillForGtk(int docType)
        {
            // Each call replaces both objects. The control-set strings are fixed, and only the
            // Varset depends on docType.
            Controlset = new ControlSet("App1. АП ОРГАН-1", "Версия 2.0", "2022-09-23");
            Varset = new Varset(docType);
        }
    }
}
