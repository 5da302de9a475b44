/*
 * Wraps the shared file-type list as a singleton and, when the list is loaded, builds an
 * upper-case array of its extensions. CheckExtension tests one extension against the list.
 * DownloadDictionary fetches the archived directory into the FileType subfolder.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

using GarbeVio;
using SelleVex.Extensions;
using SelleVex.jalneLio;
using SelleVex.Parameters;
using System.Linq;

namespace SelleVex.Dictionaries
{
    /// <summary>
    /// Справочник типов файлов
    /// </summary>
    public sealed class DictionaryFileType : AbstractDictionary<DictionaryFileType, FileType>
    {
        private string[] _Extensions;

        /// <summary>
        /// Список расширений файлов
        /// </summary>
        public string[] Extensions
        {
            get { return _Extensions; }
        }

        #region Перегрузки
        /// <summary>
        /// Runs from the base constructor through UpdateElementList, after ElementList is set, and
        /// skips entries with an empty extension; for example, "pdf" and "" give ["PDF"].
        /// </summary>
        protected override void AbstractDictionary_OnDictionaryUpdated(object sender, EventArgs e)
        {
            this._Extensions = this.ElementList.Where(x => !string.IsNullOrEmpty(x.extension)).Select(x => x.extension.ToUpper()).ToArray();
        }

        protected override IEnumerable<FileType> GetElementList()
        {
            return DictionaryLogic.NcesFileTypeList;
        }
        #endregion

#if SOAP_DICTIONARIES // старая загрузка через SOAP-сервис справочников: прокси WebReference в репозитории нет, вне сборки (README)
        #region Загрузка словаря
        public void DownloadDictionary()
        {
            this.DownloadDictionary("888b497b-f7ca-41ca-9009-3d7be72d4b38", "FileType");
        }
        #endregion
#endif

        #region Проверка наличия расширения файла в справочнике
        /// <summary>
        /// Scans ElementList rather than the Extensions array, comparing without regard to case.
        /// </summary>
        public bool CheckExtension(string extension)
        {
            return ElementList.FirstOrDefault(x=> x.extension.EqualsIgnoreCase(extension))!=null;
        }
        #endregion
    }
}
