/*
 * Read-only display model for one attachment of an incoming message. Both constructors copy the
 * same values and derive three of them: EdsCerts and EdsToolTip reformat the semicolon-separated
 * certificate list, and GotMissingData is true only when blocksCount is 0. The longer constructor
 * also fills the PDF/A conversion fields, which the shorter one leaves at their defaults. Apart
 * from AddedToRc, ConversionResult, NamePdfA and ErrorPdfA, the properties can only be set during
 * construction or, for AttachId and InMsg, inside the class.
 */
using System;
using SelleVex.Enumerates;

namespace SelleVex.GeneralViewModels
{
    public sealed class In_File_ViewModel : BaseFileViewModel
    {
        public In_File_ViewModel(int inMsg, int id, string realName, string attachName, long size, int edsCount, string edsCerts, bool serviceTag, int folderNum, int blocksCount, string attId)
        {
            InMsg = inMsg;
            Id = id;
            RealName = realName;
            AttachName = attachName;
            Size = size;
            EdsCount = edsCount;
            // Example: "A;B" becomes "A; B" for the inline list, and "A; " then a line break then
            // "B" for the tooltip. Null, empty or whitespace-only input is passed through
            // unchanged.
            EdsCerts = !String.IsNullOrWhiteSpace(edsCerts) ? edsCerts.Replace(";", "; ") : edsCerts;
            EdsToolTip = !String.IsNullOrWhiteSpace(edsCerts) ? edsCerts.Replace(";", "; \r\n") : edsCerts;
            ServiceTag = serviceTag;
            FolderNum = folderNum;
            // blocksCount only feeds this flag and is not stored: 0 gives true, and 3 gives false.
            GotMissingData = blocksCount == 0;
            AttachId = attId;
        }

        /// <summary>
        /// Must stay in step with the constructor above; only the last three assignments differ.
        /// </summary>
        public In_File_ViewModel(int inMsg, int id, string realName, string attachName, long size, int edsCount, string edsCerts, bool serviceTag, int folderNum, int blocksCount, string attId, ConversionResult conversionResult, string namePdfA, string errorPdfA)
        {
            InMsg = inMsg;
            Id = id;
            RealName = realName;
            AttachName = attachName;
            Size = size;
            EdsCount = edsCount;
            EdsCerts = !String.IsNullOrWhiteSpace(edsCerts) ? edsCerts.Replace(";", "; ") : edsCerts;
            EdsToolTip = !String.IsNullOrWhiteSpace(edsCerts) ? edsCerts.Replace(";", "; \r\n") : edsCerts;
            ServiceTag = serviceTag;
            FolderNum = folderNum;
            GotMissingData = blocksCount == 0;
            AttachId = attId;
            ConversionResult = conversionResult;
            NamePdfA = namePdfA;
            ErrorPdfA = errorPdfA;
        }
        /// <summary>
        /// Guid вложения в пакете
        /// </summary>
        public string AttachId { get; private set; }
        /// <summary>
        /// Id входящего сообщения
        /// </summary>
        public int InMsg { get; private set; }
        /// <summary>
        /// Файл скачан?
        /// </summary>
        public bool GotMissingData { get; }
        /// <summary>
        /// Настоящее название
        /// </summary>
        public string RealName { get; }
        /// <summary>
        /// Вложения package'а
        /// </summary>
        public string AttachName { get; }
        /// <summary>
        /// Размер
        /// </summary>
        public long Size { get; }
        /// <summary>
        /// Количество ЭП
        /// </summary>
        public int EdsCount { get; }
        /// <summary>
        /// Сертификаты, которыми подписан файл.
        /// </summary>
        public string EdsCerts { get; }
        /// <summary>
        /// Текст подсказки, содержащей данные сертификата.
        /// </summary>
        public string EdsToolTip { get; }
        /// <summary>
        /// Сервисное
        /// </summary>
        public bool ServiceTag { get; }
        /// <summary>
        /// Код подпапки основной папки
        /// </summary>
        public int FolderNum { get; }
        /// <summary>
        /// Едосы для этого файла загружены в БД Рк
        /// </summary>
        public bool AddedToRc { get; set; }

        public ConversionResult ConversionResult { get; set; }

        public string NamePdfA { get; set; }

        public string ErrorPdfA { get; set; }
    }
}
