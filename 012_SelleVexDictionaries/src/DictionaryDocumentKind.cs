/*
 * Exposes the shared document-type list as the DictionaryDocumentKind singleton and starts a
 * service download of that directory into its DocumentKind subfolder.
 */
using System.Collections.Generic;

using SelleVex.jalneLio;
namespace SelleVex.Dictionaries
{
    /// <summary>
    /// Справочник видов документов
    /// </summary>
    public sealed class DictionaryDocumentKind : AbstractDictionary<DictionaryDocumentKind, DocumentType>
    {
        /// <summary>
        /// Returns the DictionaryLogic list; ElementList is taken again each time DictionaryLogic
        /// loads a new list.
        /// </summary>
        protected override IEnumerable<DocumentType> GetElementList()
        {
            return DictionaryLogic.NcesDocKindList;
        }

#if SOAP_DICTIONARIES // старая загрузка через SOAP-сервис справочников: прокси WebReference в репозитории нет, вне сборки (README)
        #region Загрузка словаря
        public void DownloadDictionary()
        {
            this.DownloadDictionary("b774521b-c2db-44ea-8118-244cbc07ab00", "DocumentKind");
        }
        #endregion
#endif
    }
}
