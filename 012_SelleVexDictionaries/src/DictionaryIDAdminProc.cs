/*
 * Checks for the administrative-procedure archive in the IDAdminProc subfolder and looks up
 * procedures by exchange code in DictionaryLogic.NcesAPList. IsExactDictionary reads the XML only
 * up to the first name element. Found procedures are kept in APCache so later calls skip the scan.
 */
using System.Linq;
using System.IO;
using System.Xml;
using System.Collections.Generic;

using SelleVex.Parameters;
using SelleVex.jalneLio;
using GarbeVio;
namespace SelleVex.Dictionaries
{
    /// <summary>
    /// Идентификаторы административных процедур
    /// </summary>
    public sealed class DictionaryIDAdminProc : AbstractDictionary<DictionaryIDAdminProc, Subscriber>
    {
        /// <summary>
        /// Uses the default case-sensitive comparer while the list match ignores case, so each
        /// casing of a code gets its own entry.
        /// </summary>
        public Dictionary<string, AdministrativeProcedure> APCache;
        public DictionaryIDAdminProc()
        {
            APCache = new Dictionary<string, AdministrativeProcedure>();
        }

        public bool IsDictionaryExists()
        {
            string dicPath = Path.Combine(SharedSettings.DictionaryRootFolder, "IDAdminProc", "dictionaryData.xml");

            return File.Exists(dicPath);
        }

        //Проверка наличия корректного справочника
        public bool IsExactDictionary()
        {
            // Decides at the first name element: true only if its text matches the expected title
            // ignoring case, and false if the file is missing or has no name element.
            if (!IsDictionaryExists())
                return false;

            string dicPath = Path.Combine(SharedSettings.DictionaryRootFolder, "IDAdminProc", "dictionaryData.xml");

            using (XmlReader reader = XmlReader.Create(dicPath))
            {
                reader.MoveToContent();

                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.Element) && (reader.Name.EqualsIgnoreCase("name")))
                    {
                        // Moves into the element's content; an empty element, or one that starts
                        // with a child node, gives false.
                        reader.Read();
                        if ((reader.NodeType == XmlNodeType.Text) && (reader.Value.EqualsIgnoreCase("Идентификатор АП")))
                            return true;
                        else
                            return false;
                    }
                }
            }
            return false;
        }

        #region Перегрузки
        /// <summary>
        /// Returns a new empty list, so ElementList here is always empty; lookups use NcesAPList
        /// and APCache instead.
        /// </summary>
        protected override IEnumerable<Subscriber> GetElementList()
        {
            var _List = new List<Subscriber>();
            return _List;
        }
        #endregion

#if SOAP_DICTIONARIES // старая загрузка через SOAP-сервис справочников: прокси WebReference в репозитории нет, вне сборки (README)
        #region Загрузка словаря
        public void DownloadDictionary()
        {
            this.DownloadDictionary("0a367424-6786-4fc2-887c-9ebff8ed2196", "IDAdminProc");
        }
        #endregion
#endif

        public AdministrativeProcedure GetElementBySmdoCode(string smdoCode)
        {
            AdministrativeProcedure result = null;
            if (APCache.ContainsKey(smdoCode))
            {
                result = APCache[smdoCode];
            }
            else
            {
                result = DictionaryLogic.NcesAPList.FirstOrDefault(x => !string.IsNullOrEmpty(x.SmdoCode) && x.SmdoCode.Equals(smdoCode, System.StringComparison.OrdinalIgnoreCase));
                // Only hits are cached, so an unknown code is searched again on every call.
                if(result!=null)
                    APCache.Add(smdoCode, result);
            }
            return result;
        }
    }
}
