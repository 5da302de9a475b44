/*
 * Checks an outgoing document before it is sent, using only its checked addressees and checked
 * attached files. Errors go to one list and warnings to another. VerifyDocOutAsync runs
 * synchronously and returns an already completed task. The CheckResultItem gets three things: a
 * flag that is true if there is any message at all, one text with errors first and then warnings,
 * and a flag that is true only when there are no errors.
 */
using SelleVex.GeneralViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Проверка исходящего документа перед отправкой: адресаты и файлы (ошибки, запрещающие отправку, и предупреждения)
    /// </summary>
    public sealed class DocOutVerifier
    {
        /// <summary>
        /// A count of 20 checked files is allowed; 21 adds an error.
        /// </summary>
        private const int MAX_FILES_COUNT = 20;
        /// <summary>
        /// The limit in bytes is 1000 × 1048576, so the message divides by 1048576 and shows 1000
        /// МБ. A total exactly equal to the limit passes, because the check uses strictly greater.
        /// </summary>
        private const long MAX_FILES_SIZE = 1048576000L;

        public Task<CheckResultItem> VerifyDocOutAsync(DocOut doc)
        {
            var errors = new List<string>();
            var warnings = new List<string>();

            // Unchecked addressees are ignored by every check below, including the error check.
            var addressees = doc.AddresseeList.Where(x => x.IsChecked).ToList();
            if (addressees.Count == 0)
                errors.Add("не выбрано ни одного адресата");
            var addresseesWithErrors = addressees.Where(x => x.HasErrors).Select(x => x.NameWithErrors).ToList();
            if (addresseesWithErrors.Count > 0)
                errors.Add("адресаты с ошибками: " + string.Join("; ", addresseesWithErrors));

            var files = doc.AttachedFileList.Where(x => x.IsChecked).ToList();
            // The checks for zero files and for too many files cannot both fire, but the size,
            // error and signature checks still run on an empty list.
            if (files.Count == 0)
                errors.Add("не выбрано ни одного файла");
            if (files.Count > MAX_FILES_COUNT)
                errors.Add($"количество файлов ({files.Count}) превышает максимально допустимое ({MAX_FILES_COUNT})");
            if (files.Sum(x => x.FileSize) > MAX_FILES_SIZE)
                errors.Add($"общий размер файлов превышает максимально допустимый ({MAX_FILES_SIZE / 1048576} МБ)");
            var filesWithErrors = files.Where(x => x.HasErrors).Select(x => x.NameWithErrors).ToList();
            if (filesWithErrors.Count > 0)
                errors.Add("файлы с ошибками: " + string.Join("; ", filesWithErrors));
            // A missing signature only adds a warning, so unsigned files alone leave the no-errors
            // flag true.
            var unsignedFiles = files.Where(x => !x.IsSigned).Select(x => x.Name).ToList();
            if (unsignedFiles.Count > 0)
                warnings.Add("не подписаны файлы: " + string.Join("; ", unsignedFiles));

            // Messages are joined with a semicolon, a line break and an indent, so each starts on
            // its own line.
            var result = new CheckResultItem(errors.Count > 0 || warnings.Count > 0, string.Join(";\r\n   ", errors.Concat(warnings)), errors.Count == 0)
            {
                DocInfo = doc.ToString()
            };
            return Task.FromResult(result);
        }
    }
}
