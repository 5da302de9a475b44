/*
 * Base class for the dictionary singletons. Each subclass T gets one lazily created instance,
 * whose constructor loads ElementList from GetElementList and raises OnDictionaryUpdated so that
 * overrides can build derived data. DownloadDictionary asks the reference web service for a
 * directory archive, waits, fetches it and unpacks it into a subfolder of DictionaryRootFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using SelleVex.Extensions;
using SelleVex.Parameters;
namespace SelleVex.Dictionaries
{
    /// <summary>
    /// Абстрактный метод обновления словаря
    /// </summary>
    public abstract class AbstractDictionary<T, U> where T : AbstractDictionary<T, U>, new()
    {
        #region LAZYYYYYYY
        /// <summary>
        /// Because of the self-referencing constraint, each subclass has its own static Lazy; the
        /// default Lazy mode means concurrent first reads of Instance build only one object.
        /// </summary>
        private static readonly Lazy<T> lazy = new Lazy<T>(() => new T());
        public static T Instance
        {
            get
            {
                return lazy.Value;
            }
        }
        #endregion LAZYYYYYYY

        protected DateTime lastWriteTime;

        public event EventHandler OnDictionaryUpdated;

        protected IEnumerable<U> elementList;

        protected AbstractDictionary()
        {
            // Subscribed before UpdateElementList so that the first load already reaches the
            // subclass override, which runs before the subclass constructor body.
            OnDictionaryUpdated += new EventHandler(AbstractDictionary_OnDictionaryUpdated);
            UpdateElementList();
        }

        protected virtual void AbstractDictionary_OnDictionaryUpdated(object sender, EventArgs e) { }

        /// <summary>
        /// Список
        /// </summary>
        public IEnumerable<U> ElementList
        {
            get { return elementList; }
            set { elementList = value; }
        }

        /// <summary>
        /// Обновление списка в соответствии с актуальным файлом справочника
        /// (DictionaryLogic вызывает после каждой загрузки списка)
        /// </summary>
        protected internal void UpdateElementList()
        {
            this.elementList = this.GetElementList();
            this.RaiseOnDictionaryUpdated();
        }

        private void RaiseOnDictionaryUpdated()
        {
            // Raised with a null sender and null event arguments.
            this.OnDictionaryUpdated?.Invoke(null, null);
        }

        #region Загрузка словарей
        /// <summary>
        /// Загрузка списка элементов в соответствии со структурой
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerable<U> GetElementList();

#if SOAP_DICTIONARIES // старая загрузка через SOAP-сервис справочников: прокси WebReference в репозитории нет, вне сборки (README)
        /// <summary>
        /// Uses two calls: chargeActualDictionary requests the directory for today's date in
        /// dd.MM.yyyy format, and its requestGuid is then passed to receiveActualDictionary. An
        /// unexpected status in either step throws with the service's message.
        /// </summary>
        protected void DownloadDictionary(string id, string subFolder)
        {
            var service = new WebReference.actualDictionaryWebService();
            // companyId falls back to a fixed identifier when NSIIdentifier is empty.
            var param = new WebReference.chargeActualDictionary
            {
                actualDate = DateTime.Now.ToString("dd.MM.yyyy"),
                dictionaryId = id,
                companyId = string.IsNullOrEmpty(SharedSettings.Current.NSIIdentifier) ? "00000000-0000-0000-0000-000000000000" : SharedSettings.Current.NSIIdentifier
            };
            var paramResult = service.chargeActualDictionary(param);

            if (paramResult.status == 0 || paramResult.status == WebReference.status.PROCESS)
            {
                // Blocks the calling thread for 320 seconds, then polls once; any status other
                // than OK throws.
                System.Threading.Thread.Sleep(320000);
                var param2 = new WebReference.receiveActualDictionary { requestGuid = paramResult.requestGuid };
                var paramResult2 = service.receiveActualDictionary(param2);
                if (paramResult2.status == WebReference.status.OK)
                {
                    var bytes = paramResult2.dictionaryData;
                    // The subfolder must already exist, because FileStream does not create
                    // folders; the zip is overwritten on each run.
                    var zipPath = Path.Combine(SharedSettings.DictionaryRootFolder, subFolder, "dictionaryData.zip");
                    using (var stream = new FileStream(zipPath, FileMode.Create, System.IO.FileAccess.Write))
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    // The old XML is removed first because ExtractToDirectory in .NET Framework
                    // throws when an entry's target file already exists.
                    FileExtensions.Delete(Path.Combine(SharedSettings.DictionaryRootFolder, subFolder, "dictionaryData.xml"));
                    ZipFile.ExtractToDirectory(zipPath, Path.Combine(SharedSettings.DictionaryRootFolder, subFolder));
                }
                else
                    throw new Exception(paramResult2.message);
            }
            else
                throw new Exception(paramResult.message);
        }
#endif
        #endregion
    }
}
