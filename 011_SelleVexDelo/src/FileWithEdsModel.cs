/*
 * Describes one file together with its signatures and its validation errors. The first group of
 * properties carries stored values. The second group turns ErrorsList into Russian message text
 * and shows it under the file name.
 */
using SelleVex.jalneLio;
using System.Collections.Generic;

namespace SelleVex.Delo
{
    public class FileWithEdsModel
    {
        #region DB FIELDS
        public int Isn { get; set; }
        public string Name { get; set; }
        public string PacketId { get; set; }
        public string DocumentPacketId { get; set; }
        public FileType FileType { get; set; }
        public int OrderNum { get; set; }
        public string ReferenceId { get; set; }
        public string Path { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }
        #endregion

        #region Отображаемые поля

        /// <summary>
        /// Both lists start empty, so callers can add items without creating the list first.
        /// </summary>
        public List<EdsModel> Edses { get; set; } = new List<EdsModel>();
        public List<Parameters.FileOutError> ErrorsList { get; set; } = new List<Parameters.FileOutError>();
        public string ErrorText { get; set; }
        /// <summary>
        /// Each read rebuilds ErrorText from ErrorsList, so the text always matches the current
        /// error list.
        /// </summary>
        public string NameWithErrors
        {
            get
            {
                ErrorText = CreateErrorText();
                // For name "a" with NoExtension and ZeroSize this gives "a", a line break, "-Нет
                // расширения", another line break, then "Размер файла = 0". The dash appears only
                // before the first message. With no errors and a null Name, the result is "".
                var res = HasErrors ? $"{Name}\r\n-{string.Join("\r\n", ErrorText)}" : Name ?? "";
                return res;
            }
        }

        /// <summary>
        /// A null list gives null &gt; 0, which is false.
        /// </summary>
        public bool HasErrors => ErrorsList?.Count > 0;

        private string CreateErrorText()
        {
            string tmp = string.Empty;
            // Messages are joined with "\r\n" and follow the order of ErrorsList. Error values
            // with no case below add no text.
            foreach (var x in ErrorsList)
            {
                if (!string.IsNullOrEmpty(tmp))
                { tmp += "\r\n"; }

                switch (x)
                {
                    case Parameters.FileOutError.NoExtension: tmp += "Нет расширения"; break;
                    case Parameters.FileOutError.InvalidExtension: tmp += "Нет типа файла (НЦЭУ)"; break;
                    case Parameters.FileOutError.NameDuplication: tmp += "Повтор имени файла"; break;
                    case Parameters.FileOutError.ZeroSize: tmp += "Размер файла = 0"; break;
                    case Parameters.FileOutError.InvalidFileName: tmp += @"Имя файла содержит недопустимые символы (\ / : ? "" < > |)"; break;
                }
            }
            return tmp;
        }

        #endregion
    }
}
