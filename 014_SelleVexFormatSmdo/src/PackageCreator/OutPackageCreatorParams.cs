using SelleVex.GeneralViewModels;
using System;
using System.Collections.Generic;

namespace SelleVex.FormatSmdo.PackageCreator
{
    /// <summary>
    /// Контейнер с параметрами, необходимыми для создания исходящего пакета.
    /// </summary>
    public class OutPackageCreatorParams
    {
        /// <summary>
        /// Создает параметры, необходимые для создания исходящего пакета.
        /// </summary>
        /// <param name="addressList">Получатели <see cref="Addressee"/></param>
        /// <param name="messageID">Идентификатор передачи</param>
        /// <param name="document">Исходящий документ <see cref="DocOut"/></param>
        /// <param name="pathToUnloadedFiles">Путь до временного каталога с электронными копиями файлов, включенных в исходящий пакет</param>
        /// <param name="shouldFillAlias">Заполнить АЛИАС: true - Заполняем алиасом на основе реквизита Fpp из адресата, false - заполняем алиасом на основе реквизита TID</param>
        /// <param name="isOais">Системный вариант: true - МОАИС, false - СВ-МВ</param>
        public OutPackageCreatorParams(List<Addressee> addressList, Guid messageID, DocOut document, string pathToUnloadedFiles, bool shouldFillAlias, bool isOais)
        {
            AddressList = addressList;
            MessageID = messageID;
            Document = document;
            PathToUnloadedFiles = pathToUnloadedFiles;
            IsOais = isOais;
            ShouldFillAlias = shouldFillAlias;
        }

        /// <summary>
        /// Получатели
        /// </summary>
        public List<Addressee> AddressList { get; private set; }

        /// <summary>
        /// Идентификатор передачи сообщения
        /// </summary>
        public Guid MessageID { get; private set; }

        /// <summary>
        /// Документ
        /// </summary>
        public DocOut Document { get; private set; }

        /// <summary>
        /// Путь к пакету
        /// </summary>
        public string PathToUnloadedFiles { get; private set; }

        /// <summary>
        /// Системный вариант: true - МОАИС, false - АИС МВ
        /// </summary>
        public bool IsOais { get; private set; }

        /// <summary>
        /// Заполнить АЛИАС: true - заполняем алиасом на основе реквизита Fpp из адресата, false - заполняем алиасом на основе реквизита TID
        /// </summary>
        public bool ShouldFillAlias { get; private set; }
    }
}
