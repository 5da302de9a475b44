/*
 * Describes one outgoing attachment and the problems found with it. The constructor that takes a
 * name, size and signed flag validates the name at once. CreateErrorList checks for characters
 * invalid in file names, a missing extension and an extension the file type dictionary does not
 * know, and CreateErrorText turns the list into one message per line. The constructor from
 * Out_File_DTO copies the row fields without validation, so ErrorList stays null and HasErrors is
 * false until AddToErrorList is called. NameWithErrors and HasErrors read these values on each
 * access.
 */
using System.Collections.Generic;
using System.Linq;
using SelleVex.Dictionaries;
using SelleVex.jalneLio;
using SelleVex.Parameters;
using System.IO;

namespace SelleVex.GeneralViewModels
{
    public class FileOut : BaseFileViewModel
    {
        private bool _IsSigned;

        /// <summary>
        /// Доступен изменения состояния кнопки выбора файла к отправке
        /// </summary>
        public bool FlagIsCheckEnabled { get; set; } = true;

        public FileOut(int isnRefFile, string fileName, long fileSize, bool isSigned)
        {
            IsnRefFile = isnRefFile;
            Name = fileName;
            FileSize = fileSize;
            IsSigned = isSigned;
            // Order matters here: Name must be set before CreateErrorList runs, and ErrorList
            // before CreateErrorText, which reads it.
            ErrorList = CreateErrorList();
            ErrorText = CreateErrorText();
            Edses = new List<EdsViewModel>();
        }
        /// <summary>
        /// Конструктор для файлов из таблицы ATTACH
        /// </summary>
        public FileOut(Out_File_DTO dto)
        {
            Id = dto.Id;
            IsnRefFile = dto.IsnRefFile;
            Name = dto.Name;
            AttachName = dto.AttachName;
            FileSize = dto.Size;
            Edses = new List<EdsViewModel>();
        }

        /// <summary>
        /// Номер вложения
        /// </summary>
        public int IsnRefFile { get; set; }
        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Имя вложения в пакете
        /// </summary>
        public string AttachName { get; set; }
        /// <summary>
        /// Размер
        /// </summary>
        public long FileSize { get; set; }

        public bool IsSigned
        {
            get => _IsSigned;
            set => this.SetPropertyCustom(ref _IsSigned, value, "IsSigned");
        }
        /// <summary>
        /// Количество ЭП
        /// </summary>
        public int EdsCount => Edses == null ? 0 : Edses.Count;

        /// <summary>
        /// Ошибки файла
        /// </summary>
        public List<FileOutError> ErrorList { get; set; }
        /// <summary>
        /// Текст ошибок
        /// </summary>
        public string ErrorText { get; set; }

        /// <summary>
        /// Файл с проблемами
        /// </summary>
        public string NameWithErrors => HasErrors ? Name + System.Environment.NewLine + "-" + string.Join(System.Environment.NewLine, ErrorText) : Name ?? "";

        /// <summary>
        /// Возвращает, есть ли ошибки в вложении.
        /// </summary>
        public bool HasErrors => ErrorList?.Count > 0;

        /// <summary>
        /// Полное имя файла
        /// </summary>
        public string FullFilePath { get; set; }

        /// <summary>
        /// Ссылка на ЭП
        /// </summary>
        public List<EdsViewModel> Edses { get; set; }

        /// <summary>
        /// Создает список ошибок
        /// </summary>
        /// <returns></returns>
        List<FileOutError> CreateErrorList()
        {
            // Only three errors can come from here. NameDuplication and ZeroSize can only arrive
            // through AddToErrorList.
            var errorList = new List<FileOutError>();

            var rest = Path.GetInvalidFileNameChars();
            if (Name.Any(x => rest.Contains(x)))
                errorList.Add(FileOutError.InvalidFileName);

            // The extension is the text after the last dot. Example: report.tar.gz gives .gz, and
            // a name without dots gives NoExtension. A trailing dot, as in "a.", passes just "."
            // to the dictionary check.
            var splittedName = Name.Split('.');
            if (splittedName.Length < 2)
            {
                errorList.Add(FileOutError.NoExtension);
            }
            else
            {
                var ext = "." + splittedName.Last();
                if (!AbstractDictionary<DictionaryFileType, FileType>.Instance.CheckExtension(ext))
                    errorList.Add(FileOutError.InvalidExtension);
            }

            return errorList;
        }

        /// <summary>
        /// Создает текст ошибки
        /// </summary>
        /// <returns></returns>
        public string CreateErrorText()
        {
            // Builds one message per error, in ErrorList order, separated by Environment.NewLine.
            // An empty list gives an empty string.
            var retVal = string.Empty;
            foreach (var errr in ErrorList)
            {
                if (!string.IsNullOrEmpty(retVal))
                {
                    retVal += System.Environment.NewLine;
                }
                switch (errr)
                {
                    case FileOutError.NoExtension:
                        retVal += "Нет расширения";
                        break;
                    case FileOutError.InvalidExtension:
                        retVal += "Нет типа файла (НЦЭУ)";
                        break;
                    case FileOutError.NameDuplication:
                        retVal += "Повтор имени файла";
                        break;
                    case FileOutError.ZeroSize:
                        retVal += "Размер файла = 0";
                        break;
                    case FileOutError.InvalidFileName:
                        retVal += "Имя файла содержит недопустимые символы (\\ / : ? \" < > |)";
                        break;
                }
            }
            return retVal;
        }

        public void AddToErrorList(FileOutError error)
        {
            if (ErrorList == null)
            {
                ErrorList = new List<FileOutError>();
            }
            ErrorList.Add(error);
            // ErrorText is rebuilt after each add so that it matches ErrorList. Changing ErrorList
            // directly does not update ErrorText.
            ErrorText = CreateErrorText();
        }
    }
}
