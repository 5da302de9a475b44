using GarbeVio;
using SylaVia;
using SelleVex.Delo;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Шаги регистрации входящего документа в СЭД: проверки, организация-отправитель, номер, гриф, примечание,
    /// файлы, рубрики, связки, реквизит SMDO_DOCPARENT, пересылка
    /// </summary>
    public abstract class BaseDocumentRegistrator
    {
        #region Журнал и проверки

        protected void WriteMessageToLog(string message, bool isOais)
        {
            if (isOais)
                InOaisLogger.Instance.Write(message, "Registration");
            else
                TraceLogger.Instance.Write(message, "Registration");
        }

        /// <summary>
        /// Документ уже зарегистрирован или в регистрации отказано
        /// </summary>
        protected bool IsAlreadyRegisteredOrRefused(int id)
        {
            var status = In_Message_Repository.GetStatus(id);
            var isDone = status == IncomingDocumentStatus._50_Registered || status == IncomingDocumentStatus._40_RefusedRegistration;
            if (isDone)
                TraceLogger.Instance.Write($"Документ id {id} уже обработан: {status}", nameof(IsAlreadyRegisteredOrRefused));
            return isDone;
        }

        /// <summary>
        /// Проверка возможности ручной регистрации: подключение к СЭД и вид доставки СМДО
        /// </summary>
        protected async Task<bool> Register_PreparationCheckAsync()
        {
            string error = null;
            if (Hatiko.CurrentProvider == null)
                error = "нет подключения к СЭД.";
            else if (SharedSettings.Current.DeliveryKindIsn == 0)
                error = "в настройках не выбран вид доставки СМДО.";
            else if (!await Hatiko.CurrentProvider.CheckDeliveryKindExistanceAsync(SharedSettings.Current.DeliveryKindIsn))
                error = $"вид доставки {SharedSettings.Current.DeliveryKindName} не найден в справочнике СЭД. Проверьте настройки.";

            if (error == null)
                return true;

            WriteMessageToLog("Регистрация невозможна: " + error, false);
            DialogFactory.ShowMessage("Регистрация невозможна: " + error, MelviliaMsgBoxFlags.Warning);
            return false;
        }

        /// <summary>
        /// Проверка возможности регистрации ОАИС (исключение с причиной): подключение к СЭД, вид доставки ОАИС,
        /// картотека и группа документов авторегистрации
        /// </summary>
        protected Task RegisterOais_PreparationCheckAsync()
        {
            if (Hatiko.CurrentProvider == null)
                throw new Exception("Регистрация ОАИС невозможна: нет подключения к СЭД.");
            if (OpsInDb.Main.DeliveryKindOaisIsn == 0)
                throw new Exception("Регистрация ОАИС невозможна: не выбран вид доставки для ОАИС.");
            if (!OpsInDb.Main.OaisEnableManualRegistration
                && (string.IsNullOrWhiteSpace(OpsInDb.Main.FirstOaisAutoRegistrationCardCode) || string.IsNullOrWhiteSpace(OpsInDb.Main.FirstOaisAutoRegistrationDocGroupCode)))
                throw new Exception("Регистрация ОАИС невозможна: не выбраны картотека и группа документов для регистрации (#1).");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Параметры авторегистрации ОАИС вместо диалога регистрации: картотека и группа документов из настроек ОАИС
        /// (для АП отдельной регистрации - вторая пара настроек)
        /// </summary>
        protected async Task<RegDialogResult> GetOaisAutoRegistrationAsync(string senderSmdoCode)
        {
            var ss = OpsInDb.Main.GetSS(nameof(GetOaisAutoRegistrationAsync));
            var isSpecialAp = LicenseChecker.Contains_OAIS_MPR && !string.IsNullOrEmpty(ss.SpecialSelectedApSmdoCode) && ss.SpecialSelectedApSmdoCode.EqualsIgnoreCase(senderSmdoCode);
            var cardDue = isSpecialAp ? ss.SecondOaisAutoRegistrationCardCode : ss.FirstOaisAutoRegistrationCardCode;
            var docGroupDue = isSpecialAp ? ss.SecondOaisAutoRegistrationDocGroupCode : ss.FirstOaisAutoRegistrationDocGroupCode;

            var docGroup = await Hatiko.CurrentProvider.GetDocGroupAsync(docGroupDue)
                           ?? throw new Exception($"Не найдена группа документов для регистрации ОАИС (код {docGroupDue}).");
            var card = await Hatiko.CurrentProvider.GetSimpleCardAsync(cardDue)
                       ?? throw new Exception($"Не найдена картотека для регистрации ОАИС (код {cardDue}).");

            return new RegDialogResult
            {
                SelectedCardIsn = card.Isn,
                SelectedCardDue = card.Due,
                SelectedCardName = card.CardName,
                SetEdDoc = SharedVariables.AssignOriginalInElectronicForm,
                DocGroup = docGroup,
                WhosDues = new string[0],
                WhosIsns = new int[0],
                AllowForward = false,
            };
        }

        #endregion

        #region Организация, номер, гриф, примечание

        /// <summary>
        /// Организация-отправитель с контактом СМДО (код СМДО - в должности контакта) в справочнике организаций СЭД
        /// </summary>
        protected async Task<List<OrganizModel>> CreateOrganizationOrContactAsync(string smdoId, string name, bool isOais)
        {
            if (SharedSettings.Current.NotAddNewOrganization)
            {
                WriteMessageToLog("Добавление организаций в справочник СЭД отключено в настройках", isOais);
                return new List<OrganizModel>();
            }

            var vertex = isOais ? SharedSettings.Current.DictionaryAdminProcSedVertexCode : SharedSettings.Current.DictionaryOrganizationSedVertexCode;
            WriteMessageToLog($"Добавление организации '{name}' ({smdoId}) в справочник организаций СЭД (вершина {vertex})", isOais);

            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                var organization = await Hatiko.CurrentProvider.StoredProcedures.SaveOrganizWebAsync("I", 0, null, vertex, name, null, null, null, name, null, null, null, null, 0, null, null);
                await Hatiko.CurrentProvider.StoredProcedures.SaveContactWebAsync("I", 0, null, organization.Item2, "СМДО", null, smdoId, null, null, null, null, null, null);
            }
            else
            {
                var isnHighNode = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($"{{getOrganizCl(due:\"{vertex.FixForGrafSubquery()}\"){{isnNode}}}}");
                if (string.IsNullOrEmpty(isnHighNode))
                    throw new Exception($"В справочнике организаций не найдена вершина с кодом \"{vertex}\"");
                dynamic result = await Hatiko.CurrentProvider.ExecuteDynamicAsync("mutation{createOrganizCl(input:{clientMutationId:\"createOrganizCl\",data:{isNode:1,isnHighNode:" +
                    isnHighNode + ",classifName:\"" + name.FixForGrafSubquery() + "\",fullname:\"" + name.FixForGrafSubquery() + "\"," +
                    "contacts:{createContact:{surname:\"СМДО\",duty:\"" + smdoId.FixForGrafSubquery() + "\",ordernum:1}}}}){success,message,data{isnNode,due}}}");
                if (result.data.createOrganizCl.success != true)
                    throw new Exception(Convert.ToString(result.data.createOrganizCl.message));
            }

            return await SqlQueriesCustom.GetOrganizationListAsync(SearchCondition.SmdoCode, smdoId);
        }

        /// <summary>
        /// Резервирование регистрационного номера в группе документов
        /// </summary>
        protected async Task<ReservedNum> ReserveNumbersAsync(string pattern, string docGroupDue, string cardDue, bool isOais)
        {
            var reservedNum = await Hatiko.CurrentProvider.StoredProcedures.ReserveNumAsync(docGroupDue, cardDue);
            WriteMessageToLog($"Номер РК (шаблон '{pattern}', группа {docGroupDue}, картотека {cardDue}): {reservedNum.aFreeNum ?? "присваивает СЭД"}", isOais);
            return reservedNum;
        }

        /// <summary>
        /// Гриф РК по грифу документа (иначе гриф по умолчанию) и признак ограничения доступа к документу
        /// </summary>
        protected async Task<Tuple<int?, bool>> GetSecurLevelAsync(InEnvelop30Personal envelop, DocIn document, MelviliaMsgBoxFlags messageFlags)
        {
            var confident = envelop.Body.Document?.Confident;
            var hadLimitation = confident != null && confident.Flag != FlagKind.открытый;
            // гриф по умолчанию - из настроек, если не выбран - общий (1), как у доп. материалов
            int? classVal = SharedSettings.Current.CurrentSecurityIsn == 0 ? 1 : SharedSettings.Current.CurrentSecurityIsn;

            if (!string.IsNullOrEmpty(confident?.Value))
            {
                var securityIsn = await SqlQueriesCustom.GetSecurityIsnAsync(confident.Value);
                if (securityIsn.HasValue)
                    classVal = securityIsn;
                else
                {
                    var message = $"Гриф документа № {document.RegNumber} «{confident.Value}» не найден в справочнике СЭД: установлен гриф {SharedSettings.Current.CurrentSecurityName}.";
                    WriteMessageToLog(message, document.IsOais);
                    DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Warning | messageFlags, null,
                        new NoticeInfo(ErrorCode.GENERAL_ACCESS_LEVEL_INSTEAD_OF_LIMITED, document.MessageGuid, document.RegNumber, document.Regdate, PacketKind.Inc));
                }
            }

            return new Tuple<int?, bool>(classVal, hadLimitation);
        }

        /// <summary>
        /// Экземпляр РК: номер экземпляра документа с ограничением доступа, иначе признак электронного оригинала
        /// </summary>
        protected string GetSpecimen(InEnvelop30Personal envelop, out bool isReal, short eDoc)
        {
            var numcopy = envelop.Body.Document?.Confident?.Numcopy;
            isReal = !string.IsNullOrWhiteSpace(numcopy);
            if (isReal)
                return numcopy;
            return eDoc == 1 ? "EMPTY" : null;
        }

        /// <summary>
        /// Примечание РК: откуда поступил документ и что не удалось перенести в реквизиты РК
        /// </summary>
        protected string CreateNote(string packageId, InEnvelop30Personal envelop, bool hadLimitation, bool isReal, string docTypeDue, string rubricDue,
            bool isMainDoc, bool isOais)
        {
            if (!SharedSettings.Current.WriteNoteOnRegistration)
                return string.Empty;

            var parts = new List<string>
            {
                $"Поступил по {(isOais ? "ОАИС" : "СМДО")} {(isMainDoc ? "(документ)" : "(доп. материалы)")}: packageId {packageId}, msg_id {envelop.Msg_Id}"
            };
            if (string.IsNullOrEmpty(rubricDue) && !string.IsNullOrEmpty(docTypeDue))
                parts.Add($"{docTypeDue} (рубрика не найдена в СЭД)");
            if (hadLimitation)
                parts.Add($"Ограничение доступа: {envelop.Body.Document?.Confident?.Value}");
            if (isReal)
                parts.Add($"Экземпляр № {envelop.Body.Document?.Confident?.Numcopy}");
            return string.Join("; ", parts);
        }

        #endregion

        #region Файлы

        /// <summary>
        /// Файлы основного документа (из БД ИПО) с подписями - в РК; образы PDF/A - если так задано в настройках
        /// </summary>
        protected async Task AttachFilesToRCAsync(int databaseRcIsn, DocIn document, List<InDocTransfer30> docTransList)
        {
            await AttachTransfersAsync(databaseRcIsn, document, 0, docTransList);
        }

        /// <summary>
        /// Файлы папки доп. материалов и служебный файл со сведениями о них - в РК
        /// </summary>
        /// <returns>Число файлов, добавленных к РК по пакету</returns>
        protected async Task<int> AttachFilesToADAsync(DocIn document, InEnvelop30Personal envelop, int rcIsn, int orderNum, int folderIndex)
        {
            var transfers = envelop.Body.AddDocuments.Folder[folderIndex].DocTransfer ?? new List<InDocTransfer30>();
            orderNum += await AttachTransfersAsync(rcIsn, document, (byte)(folderIndex + 1), transfers);

            var infoFile = FileProcessor.CreateAddDocumentsInfoFile(document.PackageId, envelop, folderIndex);
            await Hatiko.CurrentProvider.StoredProcedures.UploadFileAsync(rcIsn, infoFile);
            infoFile.Delete();
            return orderNum + 1;
        }

        private async Task<int> AttachTransfersAsync(int rcIsn, DocIn document, byte folderNum, List<InDocTransfer30> docTransfers)
        {
            var count = 0;
            foreach (var docTransfer in docTransfers)
            {
                var file = document.AttachedFileList.FirstOrDefault(x => x.FolderNum == folderNum && x.AttachName.EqualsIgnoreCase(docTransfer.Data?.referenceid))
                           ?? throw new Exception($"Файл {docTransfer.Name} не найден в БД ИПО.");

                var path = await In_File_Repository.DropOnDiskAsync(file.Id);
                var fileIsn = await Hatiko.CurrentProvider.StoredProcedures.UploadFileAsync(rcIsn, path, docTransfer.Name);
                foreach (var signature in docTransfer.Signatures ?? new List<InSignature30>())
                    await Hatiko.CurrentProvider.StoredProcedures.UploadSigAsync(fileIsn, Convert.ToBase64String(signature.Value), null, signature.Signer, signature.SignTime);
                path.Delete();

                if (OpsInDb.Main.AttachFilesConvertation == AttachFilesType.Attach)
                {
                    var pdfPath = await In_File_Repository.DropPreviewFileOnDiskAsync(file.Id);
                    if (!string.IsNullOrEmpty(pdfPath))
                    {
                        await Hatiko.CurrentProvider.StoredProcedures.UploadFileAsync(rcIsn, pdfPath);
                        pdfPath.Delete();
                    }
                }

                file.AddedToRc = true;
                count++;
            }
            return count;
        }

        #endregion

        #region Рубрики, связки, реквизиты, пересылка

        /// <summary>
        /// Рубрика вида документа
        /// </summary>
        protected async Task AddRubricToRCAsync(int rcIsn, DocIn document, MelviliaMsgBoxFlags messageFlags, string rubricDue, bool isOais)
        {
            if (string.IsNullOrEmpty(rubricDue))
                return;
            try
            {
                await Hatiko.CurrentProvider.StoredProcedures.AddRubricAsync(rcIsn, rubricDue);
                WriteMessageToLog($"Добавлена рубрика {rubricDue}", isOais);
            }
            catch (Exception ex)
            {
                var message = $"Документ № {document.RegNumber}: рубрика {rubricDue} не добавлена - {ex.GetRootMessage()}";
                WriteMessageToLog(message, isOais);
                DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Warning | messageFlags, null,
                    new NoticeInfo(ErrorCode.RUBRIC_NOT_ADDED, document.MessageGuid, document.RegNumber, document.Regdate, PacketKind.Inc));
            }
        }

        /// <summary>
        /// Связки с ранее поступившими от того же корреспондента документами, на которые ссылается документ
        /// </summary>
        protected async Task AddLinkToPreviousAsync(DocIn document, MelviliaMsgBoxFlags messageFlags, InEnvelop30Personal envelop, int rcIsn,
            List<OrganizModel> organizModelList, bool isOais)
        {
            var referreds = envelop.Body.Document?.Referreds;
            if (SharedSettings.Current.PreviousLinkIsn == 0 || referreds == null)
                return;

            foreach (var referred in referreds.Where(x => x?.RegNumber != null))
            {
                var isns = await SqlQueriesCustom.GetRefCorrespIsnsAsync(organizModelList[0].DCode, referred.RegNumber.Value,
                    referred.RegNumber.RegDate.GetDateTime(default(DateTime)), MessageType.Document);
                foreach (var isn in isns.Where(x => x != rcIsn))
                    await AddLinkAsync(document, messageFlags, rcIsn, isn, SharedSettings.Current.PreviousLinkIsn, isOais);
            }
        }

        /// <summary>
        /// Связки с документами, на которые ссылаются доп. материалы
        /// </summary>
        protected async Task ProcessReferredListAsync(DocIn document, List<InReferred30> referreds, string orgDue, int rcIsn, int linkIsn,
            MessageType messageType, MelviliaMsgBoxFlags messageFlags, bool isOais)
        {
            foreach (var referred in referreds.Where(x => x?.RegNumber != null))
            {
                var isns = await SqlQueriesCustom.GetIsnListOfLinkedRcAsync(orgDue, referred.RegNumber.Value,
                    referred.RegNumber.RegDate.GetDateTime(default(DateTime)), messageType);
                foreach (var isn in isns.Where(x => x != rcIsn))
                    await AddLinkAsync(document, messageFlags, rcIsn, isn, linkIsn, isOais);
            }
        }

        private async Task AddLinkAsync(DocIn document, MelviliaMsgBoxFlags messageFlags, int rcIsn, int linkedRcIsn, int linkIsn, bool isOais)
        {
            try
            {
                await Hatiko.CurrentProvider.StoredProcedures.AddRefLinkAsync(rcIsn, linkedRcIsn, linkIsn);
                WriteMessageToLog($"Добавлена связка РК {rcIsn} с РК {linkedRcIsn}", isOais);
            }
            catch (Exception ex)
            {
                var message = $"Документ № {document.RegNumber}: связка с РК (isn: {linkedRcIsn}) не добавлена - {ex.GetRootMessage()}";
                WriteMessageToLog(message, isOais);
                DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Warning | messageFlags, null,
                    new NoticeInfo(ErrorCode.LINK_NOT_ADDED, document.MessageGuid, document.RegNumber, document.Regdate, PacketKind.Inc));
            }
        }

        /// <summary>
        /// Документ-ответ: связка с исходящим документом, на который дан ответ
        /// </summary>
        protected async Task AddDocParentsAsync(InEnvelop30Personal envelop, int databaseRcIsn, bool isOais)
        {
            var docParent = envelop.Body.Document?.DocParent;
            if (docParent == null || string.IsNullOrEmpty(docParent.Lastmsg_id))
                return;

            var outMessage = Out_Message_Repository.Select(docParent.Lastmsg_id, false);
            if (outMessage == null)
            {
                WriteMessageToLog($"Исходящий документ (msg_id: {docParent.Lastmsg_id}), на который дан ответ, не найден в БД ИПО", isOais);
                return;
            }
            if (SharedSettings.Current.CurrentLinkIsn == 0)
            {
                WriteMessageToLog("В настройках не выбрана связка для документов-ответов", isOais);
                return;
            }

            await Hatiko.CurrentProvider.StoredProcedures.AddRefLinkAsync(databaseRcIsn, outMessage.Rc_Isn, SharedSettings.Current.CurrentLinkIsn);
            WriteMessageToLog($"Добавлена связка с исходящим документом № {outMessage.Regnum} (isn: {outMessage.Rc_Isn})", isOais);
        }

        /// <summary>
        /// Реквизит SMDO_DOCPARENT новой РК: сведения о полученном документе для ответа на него
        /// (тип доставки|организация|номер|дата|idnumber|msg_id|msg_id родительского)
        /// </summary>
        protected async Task Fill_SmdoDocParent_PropAsync(InEnvelop30Personal envelop, EdDocGroupModel regGroup, int newRcIsn, DocIn document, MelviliaMsgBoxFlags messageFlags)
        {
            if (!SharedVariables.HasSmdoDocPar)
                return;

            var doc = envelop.Body.Document;
            var value = string.Join("|", (int)DeliveryTypeKind.поступивших_по_АисМв, envelop.Header.Sender.Id, doc.RegNumber?.Value, doc.RegNumber?.RegDate,
                doc.IdNumber, envelop.Msg_Id, doc.DocParent?.Lastmsg_id);
            try
            {
                await Hatiko.CurrentProvider.StoredProcedures.EditArAsync(newRcIsn, ArNames.SMDO_DOCPARENT, value, DataTypeKind.Строковый);
                WriteMessageToLog($"Заполнен реквизит SMDO_DOCPARENT (группа документов {regGroup?.Name}): {value}", document.IsOais);
            }
            catch (Exception ex)
            {
                var message = $"Документ № {document.RegNumber}: реквизит SMDO_DOCPARENT не заполнен - {ex.GetRootMessage()}";
                WriteMessageToLog(message, document.IsOais);
                DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Warning | messageFlags, null,
                    new NoticeInfo(ErrorCode.SMDO_DOC_PARENT_NOT_ADDED, document.MessageGuid, document.RegNumber, document.Regdate, PacketKind.Inc));
            }
        }

        /// <summary>
        /// Запись о пересылке РК подразделениям, выбранным при регистрации
        /// </summary>
        protected async Task AddForwardRecordAsync(DocIn document, MelviliaMsgBoxFlags messageFlags, int rcIsn, string cardDue)
        {
            if (!SharedVariables.AllowForward)
                return;
            try
            {
                await Hatiko.CurrentProvider.StoredProcedures.AddForwardAsync(rcIsn, cardDue, SharedVariables.RegistrationDepartmentDCodes);
            }
            catch (Exception ex)
            {
                var message = $"Документ № {document.RegNumber}: запись о пересылке не добавлена - {ex.GetRootMessage()}";
                TraceLogger.Instance.Write(message, nameof(AddForwardRecordAsync));
                DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Warning | messageFlags, null,
                    new NoticeInfo(ErrorCode.FORWARDING_RECORD_NOT_ADDED, document.MessageGuid, document.RegNumber, document.Regdate, PacketKind.Inc));
            }
        }

        #endregion
    }
}
