/*
 * Unloads every file of the card fetched by EosLogic.GetRc into a new temp folder, with one
 * subfolder per file and each file's signatures saved beside it, and returns a FileViewModel per
 * file. The constructor creates the root folder, UnloadFromRC fills it, and Dispose calls
 * Unprepare on each kept file's contents and deletes the folder tree, ignoring errors. Call
 * UnloadFromRC before Dispose; any failing file stops the whole unload with an exception.
 */
using EApi = EdApi.Model;
using System;
using System.IO;

namespace SylaVia
{
    /// <summary>
    /// Хелпер для выгрузки документов из карточки
    /// </summary>
    public sealed class RcFileHelper : IDisposable
    {
        /// <summary>
        /// ИСН карточки
        /// </summary>
        private readonly int _rcIsn;
        /// <summary>
        /// Документы из карточки
        /// </summary>
        private EApi.Files[] _files;
        /// <summary>
        /// Корневая папка выгрузки
        /// </summary>
        private readonly string _rootFolder;
        
        #region Constructor

        /// <summary>
        /// Констрктор
        /// </summary>
        /// <param name="rcIsn">ИСН карточки</param>
        public RcFileHelper(int rcIsn)
        {
            _rcIsn = rcIsn;
            // The Guid gives each helper its own folder, so several helpers can unload into the
            // temp path without clashing.
            _rootFolder = Path.Combine(Path.GetTempPath(), $"Unload_{Guid.NewGuid()}");
            Directory.CreateDirectory(_rootFolder);
        }
        #endregion

        #region Public

        /// <summary>
        /// Получить корневой каталог куда выгружены данные
        /// </summary>
        public string UnloadFolder => _rootFolder;

        /// <summary>
        /// Выгрузить данные из карточки
        /// </summary>
        public FileViewModel[] UnloadFromRC()
        {
            dynamic rc = EosLogic.GetRc(_rcIsn);

            #region Выгрузка по данным карточки

            // The files are kept here so Dispose can call Unprepare on each one's Contents.
            _files = new EApi.Files[rc.FilesCnt];
            
            FileViewModel[] filesInfo = new FileViewModel[rc.FilesCnt];
            for (int i = 0; i < rc.FilesCnt; i++)
            {
                EApi.Files file = rc.Files[i];
                _files[i] = file;
                // The subfolder is named by Isn, e.g. Isn 42 gives root\42, so files with the same
                // Name do not overwrite each other.
                string fileFolder = Path.Combine(_rootFolder, Convert.ToString(file.Isn));
                Directory.CreateDirectory(fileFolder);
                // This check is outside the try, so its message is not rewrapped with the 698
                // prefix.
                if (file.Contents == null)
                    throw new Exception($"Нет прав для доступа к файлу '{file.Descript}'");

                try
                {
                    file.Contents.Prepare(fileFolder);
                    if (file.Contents.ErrCode != 0)
                        throw new Exception(
                            $"Ошибка 148 при выгрузке файла '{file.Descript}' - {Convert.ToString(file.Contents.ErrText)}");
                    // Prepare may return ErrCode 0 and still write nothing, so the folder itself
                    // is checked.
                    if (Directory.GetFiles(fileFolder).Length == 0)
                        throw new Exception($"Не удалось выгрузить файл '{file.Descript}'");
                    filesInfo[i] = new FileViewModel(file.Descript, Path.GetExtension(file.Name), Path.Combine(fileFolder, file.Name));
                
                    #region Выгрузка ЭЦП по файлу

                    if (file.EDScnt > 0)
                    {
                        for (int g = 0; g < file.EDScnt; g++)
                        {
                            EApi.FileEDS es = file.EDS[g];
                            // Signature g is saved as Name.g.sig, e.g. the second signature of
                            // doc.pdf becomes doc.pdf.1.sig.
                            string edsPath = Path.Combine(fileFolder, $"{file.Name}.{g}.sig");
                            es.SaveToFile(edsPath);
                            if (!File.Exists(edsPath))
                                throw new Exception($"Не удалось выгрузить ЭЦП '{es.Certificate_Owner}' для файла '{file.Descript}'");
                        }
                    }
                    #endregion

                }
                catch (Exception ex)
                {
                    // Failures inside the try, including the exceptions thrown above, are
                    // rewrapped with the file description; only the message is kept, not the inner
                    // exception.
                    throw new Exception($"Ошибка 698 при выгрузке файла '{file.Descript}' - {ex.Message}");
                }
            }
            return filesInfo;
            #endregion
        }

        public void Dispose()
        {
            if (_files != null)
            {
                for (int i = 0; i < _files.Length; i++)
                {
                    try
                    {
                        // Errors are ignored so the remaining files and the folder deletion still
                        // run.
                        _files[i].Contents.Unprepare();
                    }
                    catch
                    {
                    }
                }
            }
            try
            {
                // The recursive delete removes every unloaded file and signature.
                Directory.Delete(_rootFolder, true);
            }
            catch
            {
            }
        }

        #endregion
    }
}
