using SylaVia;
using SelleVex.Delo;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    public sealed class ListOutToSend : BaseDataList<ListOutToSend, DocOut>
    {
        #region Поля
        private DocOutVerifier _verifier;
        #endregion Поля

        #region Конструкторы

        public ListOutToSend()
        {
            _verifier = new DocOutVerifier();
        }

        #endregion Конструкторы

        #region Методы

        /// <summary>
        /// Обновление данных из системы ДЕЛО.
        /// </summary>
        public override async Task RefreshAsync(MelviliaDatabase.MelviliaDatabaseContext db)
        {
            Data.Clear();

            //1.Получаем список РК по текущему правилу доставки ИПО
            var rcsToSend = await SqlQueriesCustom.GetRCsSendAsync(SharedSettings.Current.DeliveryKindIsn);
            if (rcsToSend.Count == 0) return;

            //2.Начинаем обработку полученного выше списка РК
            for (int i = 0; i < rcsToSend.Count; i++)
            {
                RcModel rc = rcsToSend[i];

                //3.Определяем тип РК(входящая, исходящая, ВСД).
                var docKind = GetRT(rc.DocKind);

                //4.Если это исходящая, то получаем список подписантов через запрос GetSignersOutAsync,
                //  иначе через запрос GetSignersInAsync. Результат - список ФИО подписантов.
                List<string> signers = docKind == RcType.Исходящий
                    ? await SqlQueriesCustom.GetSignersOutAsync(rc.Isn)
                    : await SqlQueriesCustom.GetSignersInAsync(rc.Isn);

                //5.Определяем тип сообщения для отправки. 2. Проверяем наличие xml-пакета(-ов) в папке SETTINGS.Variables.PathSMDOPar.
                var msgType = await SqlQueriesCustom.DetermineMessageTypeAsync(SharedVariables.HasSmdoDocPar, rc.Isn);

                //6.Формируем модель отображения документа 
                //  Добавляем базовую информацию о файле OutDoc
                var document = new DocOut(
                    rc.Isn,
                    docKind,
                    rc.RegNum,
                    rc.DocDate,
                    rc.Contents?.Trim(),
                    string.Join("; ", signers),
                    rc.FilesCnt,
                    msgType,
                    false)
                {
                    DocGroupDue = rc.DocGroupDue
                };

                //8.Формируем список получателей (AddresseeList).
                int[] isns = rc.AddrList.Where(x => x.Organiz != null).Select(x => x.Organiz.Isn).ToArray();
                var orgsIsns = await SqlQueriesCustom.GetOrganizationsSmdoCodesAsync(isns);
                for (int j = 0; j < rc.AddrList.Length; j++)
                {
                    AddrModelSimple addr = rc.AddrList[j];
                    var smdoCodeList = orgsIsns.Where(x => x.Isn == addr.Organiz.Isn).Select(x => x.SmdoCode).ToArray();

                    document.AddresseeList.Add(new Addressee(
                        addr.IsnRefSend,
                        addr.Organiz.Name,
                        string.Join(Environment.NewLine, smdoCodeList),
                        addr.SendTo,
                        false));
                }

                ChechAddresseeErrors(document.AddresseeList);

                //11.Пытаемся получить список файлов по идентификатору(ISN) РК посредством SylaVia.Delo.HatikoProvider.RC.GetFileListAsync.
                //   Помимо этого сразу получаем подписи к этим файлам.
                //NOTE: на этом этапе можно получить ошибку, если был восстановлен архив из резервной копии, в этом случае последний файл в списке 
                //      будет иметь неправильную длину (размер) и при расшифровке будет возбуждено исключение.
                RcFileInfo[] fileList = new RcFileInfo[0];

                try
                {
                    fileList = await Hatiko.CurrentProvider.GetFileListAsync(rc.Isn, true);
                }
                catch (Exception ex)
                {
                    var err = "РК №" + document.RegNum + " от " + document.DocDate.ToShortDateString() + " возникла ошибка при отборе файлов:\r\n" + ex.Message;
                    Notificator.ShowNotify(NotificationType.Error, err);
                    TraceLogger.Instance.Write(err, nameof(RefreshAsync));
                }
                
                //12.Преобразуем полученные из SylaVia.Delo.HatikoProvider.RC.GetFileListAsync файлы в "Файлы для ИПО".
                try
                {
                    foreach (var file in fileList)
                    {
                        var fo = new FileOut(file.Isn, file.DescriptFull, file.Size, file.Sigs.Length != 0);
                        foreach (var fileSig in file.Sigs) //необходимо для передачи в ОАИС
                        {
                            var sigData = Convert.FromBase64String(fileSig.Content);
                            var evm = new EdsViewModel(fileSig.Isn, fileSig.FileIsn, fileSig.SignKindIsn, sigData);
                            fo.Edses.Add(evm);
                        }

                        document.AttachedFileList.Add(fo);
                    }
                }
                catch (Exception ex)
                {
                    var jstr = JsonConvert.SerializeObject(fileList);
                    var dir = Path.Combine(SharedSettings.FolderLogs, $"ERROR_{Guid.NewGuid()}");
                    Directory.CreateDirectory(dir);
                    var path = Path.Combine(dir, "bad_base64.json");
                    File.WriteAllText(path, jstr);

                    DialogFactory.ShowMessage("РК №" + document.RegNum + " от " + document.DocDate.ToShortDateString() +
                        " не будет отображена в папке \'Для отправки\':\r\n" + ex.Message, MelviliaMsgBoxFlags.Error, null, null);
                    // Без этой РК дальнейшие шаги по формированию не имеют смысла
                    continue;
                }

                CheckFileErrors(document.AttachedFileList);

                //15.Проверяем документ на ошибки приводящие к невозможности его отправки
                await VerifyDocOutAsync(document);

                //16.Добавляем в список "Документов для отправки"
                Data.Add(document);
            }
        }

        private RcType GetRT(int v)
        {
            switch (v)
            {
                case 0:
                    return RcType.НеОпределен;
                case 1:
                    return RcType.Входящий;
                case 7:
                    return RcType.Проект;
                case 3: //ВСД - это тоже исходящий документ
                    return RcType.Исходящий;
                case 2:
                    return RcType.Письмо;
                default:
                    throw new ArgumentOutOfRangeException(nameof(v));
            }
        }

        /// <summary>
        /// Проверка исходящего документа перед отправкой.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public async Task VerifyDocOutAsync(DocOut doc)
        {
            CheckResultItem verifyResult = await _verifier.VerifyDocOutAsync(doc);
            doc.IsCanSend = verifyResult.IsCanSend;
            doc.VerifyShowErrorIcon = verifyResult.ShowErrorIcon;

            string verifyErrorsMsg = string.IsNullOrEmpty(verifyResult.ErrText) ? string.Empty : (verifyResult.DocInfo + "\r\n   " + verifyResult.ErrText).Trim();
            doc.VerifyErrorsMsg = verifyErrorsMsg;

            doc.UpdateDocVerifyStatusIcon();
        }

        private void CheckFileErrors(List<FileOut> attachedFileList)
        {
            foreach (var attachedFile in attachedFileList)
            {
                if (attachedFileList.Count(x => x.Name.Equals(attachedFile.Name)) > 1)
                    attachedFile.AddToErrorList(FileOutError.NameDuplication);
            }
        }

        #endregion Методы
    }
}
