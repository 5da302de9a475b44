using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using SelleVex.Parameters;
using SelleVex.Delo;
using SelleVex.GeneralViewModels;
using SelleVex.Extensions;
using SelleVex.Enumerates;
using SelleVex.Loggers;


namespace SelleVex.FormatSmdo
{
    [JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// входящее сообщение
    /// </summary>
    public sealed class OutPackage : BaseApkObject
    {
        [JsonIgnore]
        /// <summary>
        /// Файлы с ЭП для удаления и отправки
        /// </summary>
        public List<FileWithEdsModel> Files { get; set; } = new List<FileWithEdsModel>();


        public OutPackage()
        {
            Adressates = new List<OutDocumentAdressate>();
        }

        public OutPackage(DateTime dateSent, string parentId)
        {
            this.DateSent = dateSent.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            this.Adressates = new List<OutDocumentAdressate>();
            this.ParentId = parentId;
        }


        /// <summary>
        /// адресаты
        /// </summary>
        [JsonProperty("to")]
        public List<OutDocumentAdressate> Adressates { get; set; }


        /// <summary>
        /// GUI посылки
        /// </summary>
        [JsonProperty("packageId")]
        public string PackageId { get; set; }

        /// <summary>
        /// GUI отправителя
        /// </summary>
        [JsonProperty("headerId")]
        public string HeaderId { get; set; }

        /// <summary>
        /// GUID посылки, к которой относится данное письмо
        /// </summary>
        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// дата отправления
        /// </summary>
        [JsonProperty("dateSent")]
        public string DateSent { get; set; }

        /// <summary>
        /// письмо
        /// </summary>
        [JsonProperty("body")]
        public PackageContent PackageContent { get; set; }

        /// <summary>
        /// список приложений
        /// </summary>
        [JsonProperty("attachments")]
        public List<OutAttachment> Attachments { get; set; }

        /// <summary>
        /// EDS - электронно-цифровые подписи
        /// </summary>
        [JsonProperty("additionalProperties")]
        public string AdditionalProperties { get; set; }


        /// <summary>
        /// Объем файлов пакета в байтах
        /// </summary>
        public long FilesSize()
        {
            return this.Files.Sum(x => x.Size);
        }

        /// <summary>
        /// Количество файлов пакета
        /// </summary>
        public int FilesCount()
        {
            return this.Files.Count;
        }

        /// <summary>
        /// Вычисляет общее кол-во файлов в пакете, включая ЭП и ДП
        /// </summary>
        public int FilesWithEdsCount()
        {    
            // файл письма + файл ЭП к пакету
            int packagePartsCount = 1;

            foreach (var file in this.Files)
            {
                // прибавим кол-во ЭП, ДП к приложению и сами файлы, 1 файл + 1 ЭП + 1 ДП (конвертация к JsonBase64 отдельная, своего рода deep копия)
                packagePartsCount += 2;
            }
            return packagePartsCount;
        }
    }
}
