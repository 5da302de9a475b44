using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SylaVia;
using GarbeVio;
using SelleVex.Delo;
using SelleVex.FormatSmdo;
using SelleVex.Parameters;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.Enumerates;
using Newtonsoft.Json;
using SelleVex.MelviliaDatabase;
using SelleVex.UI.MessageBox;
using SelleVex.Extensions;
using SelleVex.Dictionaries;
using SelleVex.jalneLio;


namespace SelleVex.Controller
{
    public sealed class DocumentRegistrator : BaseDocumentRegistrator
    {
        static readonly Lazy<DocumentRegistrator> lazy = new Lazy<DocumentRegistrator>(() => new DocumentRegistrator());
        public static DocumentRegistrator Instance => lazy.Value;

        List<string> _registeredRegNums = new List<string>();

        #region РУЧНАЯ РЕГИСТРАЦИЯ

        /// <summary>
        /// РУЧНАЯ Регистрация документа в СЭД
        /// </summary>
        /// <param name="document">Документ</param>
        public async Task<bool> RegisterAsync(DocIn document)
        {
            if (document == null) { return false; }

            if (IsAlreadyRegisteredOrRefused(document.Id))
                return false;

            if (!document.IsOais && !await Register_PreparationCheckAsync())
                return false;

            WriteMessageToLog("----------> НАЧАЛО РУЧНОЙ РЕГИСТРАЦИИ ДОКУМЕНТА / " +
                              $@"исх: №{document.RegNumber} от {document.Regdate?.ToShortDateString()}, " +
                              $@"msg id: {document.MessageGuid}, packageId: {document.PackageId}", document.IsOais);

            // проверка на блокировку
            if (!Checkin_Repository.CheckCheckIn(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, document.Id, out string errorText))
            {
                DialogFactory.ShowMessage(errorText, MelviliaMsgBoxFlags.Warning);
                WriteMessageToLog(errorText, document.IsOais);
                return false;
            }
            Checkin_Repository.AddCheckin(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, document.Id); // блокировка документа

            _registeredRegNums = new List<string>();
            var registerResult = false;

            try
            {
            if (document.IsOais)
            {
                registerResult = await RegisterOaisAsync(document);
            }
            else
            {
                registerResult = await RegisterDocumentAsync(isOais: false, document: document);
            }

            if (_registeredRegNums.Count > 0)
            {
                DialogFactory.ShowMessage($@"Регистрация окончена. Зарегистрировано РК: {_registeredRegNums.Count};" + "\r\n\r\n" +
                                          "Регистрационные номера:\r\n   " + string.Join(";\r\n   ", _registeredRegNums) + ";\r\n\r\nДля доступа к РК перейдите в окно СЭД " +
                                          "\"Документы, зарегистрированные сегодня\"",
                        MelviliaMsgBoxFlags.Information);
                WriteMessageToLog($"Регистрация окончена. Зарегистрировано РК: {_registeredRegNums.Count}", document.IsOais);
            }
            }
            finally
            {
                Checkin_Repository.RemoveCheckin(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, document.Id); // снятие блокировки документа
            }

            return registerResult;
        }
        #endregion

        #region РЕГИСТРАЦИЯ
        /// <summary>
        /// РУЧНАЯ Регистрация документов - ОАИС
        /// </summary>
        public async Task<bool> RegisterOaisAsync(DocIn oaisDocument)
        {
            var result = true;

            try
            {
                await RegisterOais_PreparationCheckAsync();
            }
            catch (Exception ex)
            {
                WriteMessageToLog(ex.Message, isOais: true);
                return false;
            }

            if (oaisDocument != null)
                result = await RegisterDocumentAsync(isOais: true, document: oaisDocument);
            else
                foreach (var document in ListInToRegisterOais.Instance.Data)
                    await RegisterDocumentAsync(isOais: true, document: document);

            return result;
        }

        /// <summary>
        /// Регистрация документа в СЭД
        /// </summary>
        /// <param name="document">Файл</param>
        private async Task<bool> RegisterDocumentAsync(bool isOais, DocIn document)
        {
            var result = true;
            var messageFlags = (isOais ? MelviliaMsgBoxFlags.Oais | MelviliaMsgBoxFlags.SendMail : MelviliaMsgBoxFlags.None);
            if ((isOais) && (OpsInDb.Main.OaisEnableManualRegistration)) messageFlags &= ~MelviliaMsgBoxFlags.Oais;

            try
            {
                #region ИМПОРТ

                //Формируем пакет из данных из БД
                var documentJson = In_Messages_Jsons_Repository.GetByInMessageId(document.Id);
                if (string.IsNullOrEmpty(documentJson))
                {
                    var message = "Не удалось получить содержимое json документа из базы данных ИПО.";
                    WriteMessageToLog(message, document.IsOais);
                    throw new Exception(message);
                }
                var package = JsonConvert.DeserializeObject<IncomePackage>(documentJson);

                var envelop = package.Body.Envelop;
                var isHaveMainDoc = package.Body.Envelop.Body.Document != null;

                // Удаление расширения при неполной лицензии СМДО > ОАИС
                // (в этом случае регистрация будет как в СМДО)
                if (!LicenseChecker.Contains_OAIS_MPR && !LicenseChecker.Contains_OAIS_TAM && !LicenseChecker.Contains_OAIS_PLUS)
                {
                    if (package.Body?.Envelop?.Body?.Expansion != null)
                            package.Body.Envelop.Body.Expansion = null;

                    if (envelop?.Body?.Expansion != null)
                        envelop.Body.Expansion = null;
                }
                
                var senderId = envelop.Header.Sender.Id;
                var aIsnContact = 0;

                #region Получение списка организаций в справочнике СЭД

                var organizModelList = await SqlQueriesCustom.GetOrganizationListAsync(SearchCondition.SmdoCode, senderId);
                WriteMessageToLog($"Организаций найдено - {organizModelList.Count}", isOais);

                switch (organizModelList.Count)
                {
                    case 0:
                    case 1:
                        if (organizModelList.Count == 0)
                            organizModelList = await CreateOrganizationOrContactAsync(senderId, envelop.Header.Sender.Name, isOais);

                        WriteMessageToLog("Поиск контакта по org...", isOais);
                        if (organizModelList.Count == 0)
                        {
                            throw new Exception($"Регистрация не может быть выполнена. Не удалось добавить организацию ('{senderId}'\\'{envelop.Header.Sender.Name}') " +
                                                "в справочник организаций в СЭД.");
                        }

                        // письмо от несуществующего представителя может прийти
                        // (в БД СЭД существует организация, соответствующая mnemonique в сообщении, но нет контакта, соответствующего id в сообщении).

                        // если будет больше одной записи в таблице CONTACT с одинаковыми ORGANIZ_CL, но разными DUTY
                        // (возможны нюансы при импорте/экспорте справочника, описывал в CWM-4276),
                        // то остальные записи ORGANIZ_CL сохраняем в переменную organizModelList, а дальнейшую обработку
                        // выполняем только для первой записи:
                        aIsnContact = organizModelList[0].ContactList.OrderBy(x => x.Deleted).First(x => x.Post.EqualsIgnoreCase(senderId)).Isn;
                        break;
                    default:
                        throw new Exception($"Регистрация не может быть выполнена. " +
                                            $"Устраните дублирование представителей СМДО в справочнике организаций СЭД. Следующие организации имеют одинаковый код СМДО ({senderId}):" +
                                            Environment.NewLine + Environment.NewLine + string.Join(";\r\n", organizModelList.Select(x => x.Name)));
                }
                #endregion

                #region Проверка соответствия секции СМДО Добавленные документы(расширение - лицензия СМДО\Плюс) выбранному типу входящего в параметрах и проверка на дубликат документа\пакета

                if (!isOais)
                {
                    //проверка соответствия секции СМДО Добавленные документы выбранному типу входящего в параметрах
                    if (envelop.Body.AddDocuments?.Folder != null)
                    {
                        if (envelop.Body.AddDocuments.Folder.Count(x => x.Referred != null) > 0)
                        {
                            if ((string.IsNullOrEmpty(SharedSettings.Current.CurrentAdditionalDocLinkName))
                                || (string.IsNullOrEmpty(SharedSettings.Current.CardForAddDocumentsRegistrationName))
                                || (string.IsNullOrEmpty(SharedSettings.Current.DocGroupForAddDocumentsRegistrationName)))
                            {
                                //если не указано - ругнемся в лог и в форме - не можем регать. надо указать в параметрах связку (в параметры вынести), карточку для рег. прил матрлов и группу.
                                var message = "Регистрация невозможна. В настройках приложения на вкладке 'Доп. материалы' заполните параметры:\r\n" +
                                              "Связка для дополнений к основному документу;\r\n" +
                                              "Картотека для регистрации входящих доп. материалов;\r\n" +
                                              "Группа документов для регистрации входящих доп. материалов.\r\n\r\n" +
                                              "Сохраните настройки и повторите регистрацию.";
                                WriteMessageToLog(message, isOais);
                                DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Error);
                                return false;
                            }
                        }
                    }

                    //проверка на дубликат
                    if (envelop.Body.Document != null)
                    {
                        var isDocumentAlreadyRegistered = await SqlQueriesCustom.CheckDocumentExistanceAsync(document.RegNumber, document.Regdate.Value,
                            organizModelList[0].DCode);
                        if (isDocumentAlreadyRegistered)
                        {
                            var regNum = document.RegNumber;
                            var regDat = document.Regdate.Value.GetString();
                            var message = $@"Документ № {regNum} от {regDat} от корреспондента ""{document.SenderName}"" уже зарегистрирован.";
                            WriteMessageToLog(message, isOais);
                            var dialogResult = DialogFactory.ShowDialogThreaded(message + Environment.NewLine + Environment.NewLine + @"Продолжить регистрацию?",
                                MelviliaMsgBoxButtonSet.YesNo);
                            if (dialogResult == false)
                            {
                                WriteMessageToLog("Отмена регистрации", isOais);
                                return false;
                            }
                            
                            WriteMessageToLog("Продолжение регистрации", isOais);
                        }
                    }
                }
                #endregion

                #region Проверка видов доставки, наличия в БД параметров сообщения

                var deliveryKindIsn = isOais ? OpsInDb.Main.DeliveryKindOaisIsn : SharedSettings.Current.DeliveryKindIsn;
                var deliveryKindName = isOais ? OpsInDb.Main.DeliveryKindOaisName : SharedSettings.Current.DeliveryKindName;
                if (string.IsNullOrWhiteSpace(senderId))
                {
                    var regdate = "не указано";
                    if (document.Regdate != null)
                        regdate = document.Regdate.Value.GetString();
                    DialogFactory.ShowMessage($@"Регистрация документа исх. № {document.RegNumber} от {regdate} невозможна: в справочнике организаций НЦЭУ нет действующей записи отправителя документа " +
                        $@"(название органиазции отправителя: {envelop.Header.Sender.Name}, идентификатор: {senderId}). " +
                        "Обновите справочник организаций НЦЭУ.",
                        MelviliaMsgBoxFlags.Warning);
                    return false;
                }

                if (senderId.Contains('-'))
                {
                    TraceLogger.Instance.Write($@"RDA: Поиск организации {senderId} ...");
                    var organization = DictionaryLogic.NcesOrganizationsList.FirstOrDefault(x => (x.organization != null) && (x.organization.id.ToLower() == senderId.ToLower()) && (x.IsReal.GetValueOrDefault()));
                    TraceLogger.Instance.Write("RDA: Поиск закончен");

                    if (organization != null)
                    {
                        if (string.IsNullOrWhiteSpace(organization.smdoCode))
                        {
                            var regdate = "не указано";
                            if (document.Regdate != null)
                                regdate = document.Regdate.Value.GetString();

                            DialogFactory.ShowMessage($@"Регистрация документа исх. № {document.RegNumber} от {regdate} невозможна: в справочнике организаций НЦЭУ у организации-отправителя " +
                                $@"(название: {envelop.Header.Sender.Name}, идентификатор: {senderId}) отсутствует код СМДО (идентификатор записи в справочнике НЦЭУ: {organization.id}).",
                                MelviliaMsgBoxFlags.Warning);
                            return false;
                        }

                        senderId = organization.smdoCode;
                    }
                    else
                    {
                        var regdate = "не указано";
                        if (document.Regdate != null)
                            regdate = document.Regdate.Value.GetString();

                        DialogFactory.ShowMessage($@"Регистрация документа исх. № {document.RegNumber} от {regdate} невозможна: в справочнике организаций НЦЭУ нет действующей записи отправителя документа " +
                            $@"(название организации отправителя: {envelop.Header.Sender.Name}, идентификатор: {senderId}). Обновите справочник организаций НЦЭУ.",
                            MelviliaMsgBoxFlags.Warning);
                        return false;
                    }
                }

                #endregion
                #endregion


                // регистрация основного документа
                var mainDocRegResult = new Tuple<bool, int>(item1: true, item2: 0);
                if (isHaveMainDoc)
                {
                    int confFlag = 0;
                    if (envelop.Body?.Document?.Confident != null)
                        confFlag = (int)envelop.Body.Document.Confident.Flag;

                    string numCopy = string.Empty;
                    if (envelop.Body?.Document?.Confident != null)
                        numCopy = envelop.Body.Document.Confident.Numcopy;

                        RegDialogResult rw;
                        // авторегистрация ОАИС: картотека и группа документов из настроек ОАИС, без диалога
                        if (isOais && !OpsInDb.Main.OaisEnableManualRegistration)
                            rw = await GetOaisAutoRegistrationAsync(envelop.Header.Sender.Id);
                        else
                        {
                        TraceLogger.Instance.Write("RDA: Поднятие диалога регистрации ...");
                        rw = await Hatiko.CurrentProvider.ShowRegistrationDialogAsync(SharedVariables.AssignOriginalInElectronicForm, confFlag, numCopy);
                        TraceLogger.Instance.Write("RDA: Диалог закрыт");
                        }

                        if (rw == null)
                        {
                            WriteMessageToLog("----------> ПОЛЬЗОВАТЕЛЬ ОТМЕНИЛ РЕГИСТРАЦИЮ", isOais);
                            return false;
                        }

                        short eDoc = rw.SetEdDoc ? (short)1 : (short)0;
                        SharedVariables.Registration_IsEDoc = eDoc == 1;
                        SharedVariables.Registration_DocGroup = rw.DocGroup;
                        SharedVariables.Registration_Card_Due = rw.SelectedCardDue;
                        SharedVariables.Registration_Card_Isn = rw.SelectedCardIsn;
                        SharedVariables.RegistrationDepartmentDCodes = rw.WhosDues;
                        SharedVariables.RegistrationDepartmentIsns = rw.WhosIsns;
                        SharedVariables.AllowForward = rw.AllowForward;

                        WriteMessageToLog(string.Format("Регистрация / Пользов. / карт. - {0} (isn: {1}, DUE: {2}), групп.док. - {3} (DUE: {4})", 
                            rw.SelectedCardName, rw.SelectedCardIsn, rw.SelectedCardDue, rw.DocGroup.Name, rw.DocGroup.DCode), isOais);

                        string сartDue = SharedVariables.Registration_Card_Due;

                        WriteMessageToLog("Variables.RegistrationCardDCode: " + сartDue, isOais);
                        WriteMessageToLog("Variables.RegistrationDepartmentIsnNode: " + string.Join(";", SharedVariables.RegistrationDepartmentIsns), isOais);
                        WriteMessageToLog("Variables.RegistrationDepartmentDCode: " + string.Join(";", SharedVariables.RegistrationDepartmentDCodes), isOais);

                        WriteMessageToLog("ViewVariables.DocGroup: " + (SharedVariables.Registration_DocGroup?.DCode ?? "нет DCode "), isOais);
                        WriteMessageToLog("ViewVariables.DocGroup.Pattern: " + (SharedVariables.Registration_DocGroup?.Pattern ?? "нет Pattern"), isOais);

                        WriteMessageToLog("Регистрация основного документа", isOais);
                        mainDocRegResult = await Register_MainDocumentAsync(envelop, isOais, document, messageFlags, package,
                                                                            deliveryKindIsn, deliveryKindName, organizModelList, aIsnContact, 
                                                                            сartDue, eDoc);
                        if (!mainDocRegResult.Item1)
                            return false;
                }


                await Register_AdditionalMaterialsAsync(
                    envelop, isOais, mainDocRegResult.Item2, document, messageFlags, organizModelList, deliveryKindIsn, 
                    deliveryKindName, aIsnContact, package);

                #region Закрытие / удаление
                //регистрация завершена - помечаем зарегистрированным, удалем JSON
                document.Status = IncomingDocumentStatus._50_Registered;
                In_Messages_Jsons_Repository.DeleteByInMessageId(document.Id);

                // А также удалим содержимое файлов, если в настройках стоит
                if (SharedSettings.Current.DeleteFilesAfterReg)
                {
                    TraceLogger.Instance.Write($@"--> Удаление содержимого файлов для входящего документа id:{document.Id}");
                    using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
                    {
                        using (var tr = db.Database.BeginTransaction())
                        {
                            try
                            {
                                var inFileIds = await db.In_Files.Where(e => e.InMessage.Id == document.Id).Select(e => e.Id).ToArrayAsync();
                                for (int i = 0; i < inFileIds.Length; i++)
                                {
                                    var inFileId = inFileIds[i];
                                    var attc = document.AttachedFileList.FirstOrDefault(x => x.Id == inFileId && x.AddedToRc);
                                    if (attc == null)
                                    {
                                        TraceLogger.Instance.Write($@"--> Содержимое не удалено, файл не был добавлен в РК");
                                        continue;
                                    }
                                    TraceLogger.Instance.Write($"--> Id в ИПО:{inFileId}; Имя:{attc.RealName}");
                                    
                                    var fii = (db.Database.SqlQuery<FileIdInfo>($"select filedata_id, FileDataPdfAId from in_file where id={inFileId}")
                                        .FirstOrDefault() ?? new FileIdInfo());

                                    if (fii.filedata_id != null)
                                    {
                                        db.Database.ExecuteSqlCommand($"update in_file set filedata_id=null where id={inFileId}");
                                        db.Database.ExecuteSqlCommand($"delete from in_file_data where FirstBlockId={fii.filedata_id}");
                                        await db.SaveChangesAsync();
                                        TraceLogger.Instance.Write("--> Содержимое удалено");
                                    }
                                    if (fii.FileDataPdfAId != null)
                                    {
                                        db.Database.ExecuteSqlCommand($"update in_file set FileDataPdfAId=null where id={inFileId}");
                                        db.Database.ExecuteSqlCommand($"delete from in_file_data where FirstBlockId={fii.FileDataPdfAId}");
                                        await db.SaveChangesAsync();
                                        TraceLogger.Instance.Write("--> Содержимое образа файла удалено");
                                    }
                                }
                                tr.Commit();
                                TraceLogger.Instance.Write("--> Подтверждение транзакции");
                            }
                            catch (Exception ex)
                            {
                                TraceLogger.Instance.Write($"--> Откат транзакции: {ex.GetRootMessage()}");
                                tr.Rollback();
                            }
                        }
                    }
                }
                else
                    TraceLogger.Instance.Write($"--> Удаление содержимого файлов отключено");
                #endregion
            }


            catch (Exception ex)
            {
                //если ошибка в обращении к БД Hatiko только лишь и причина такова, то выкидываем исключение
                //по нему в MainViewModel останавливается процесс выборки новых документов и регистрации
                if (ex.Message.Contains("Общая ошибка сети") || ex.Message.Contains("Ошибка соединения"))
                {
                    WriteMessageToLog(ex.Message, document.IsOais);
                    throw new Exception(ex.Message);
                }

                result = false;
                var regdate = "не указано";
                if (document.Regdate != null)
                    regdate = document.Regdate.Value.GetString();
                NoticeInfo ni = null;
                if (messageFlags.HasFlag(MelviliaMsgBoxFlags.SendMail))
                {
                    ni = new NoticeInfo(ErrorCode.EXCEPTION_WHILE_REGISTRATION, document.MessageGuid, document.RegNumber, document.Regdate, PacketKind.Inc);
                }
                var msgForUser = $"Ошибка при регистрации документа № {document.RegNumber} от {regdate}." + "\r\n" + ex.GetRootMessage();
                var msgForUserWithStackTrace = msgForUser + @"\r\n" + ex.StackTrace;

                WriteMessageToLog(msgForUserWithStackTrace, document.IsOais);
                
                DialogFactory.ShowMessage(
                    msgForUser,
                    MelviliaMsgBoxFlags.Warning | messageFlags, null, ni);
            }

            return result;
        }

        /// <summary>
        /// метод создает документ и его прил матерьялы.
        /// дополнительно возвращает флаг необходимости выдачи сообщения об ошибке (по такому принципу сделано, потому что в случае - наличия подмененной карты и непривязанного к ней юзера - сообщение об ошибке показывает)
        /// и isn созданного документа.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Untested query")]
        private async Task<Tuple<bool, int>> Register_MainDocumentAsync(InEnvelop30Personal envelop, bool isOais, DocIn document, MelviliaMsgBoxFlags messageFlags, IncomePackage package, 
                    int deliveryKindIsn, string deliveryKindName, List<OrganizModel> organizModelList, int aIsnContact, string сartDue, short eDoc)
        {
            if (envelop.Body.Document == null)
                return new Tuple<bool, int>(item1: true, item2: 0);

            #region Определение номера

            var aIsnNomenc = default(int?);
            if (Hatiko.CurrentProvider.SpecificParams.ContainsKey(SpecificParamKind.DatabaseType))
                WriteMessageToLog(Hatiko.CurrentProvider.SpecificParams[SpecificParamKind.DatabaseType], isOais);

            if (SharedVariables.Registration_DocGroup.Pattern.Contains("{3}"))
            {
                // Если в шаблоне для создания регистрационных номеров входящих документов содержится {3} то выполняем выбор номенклатуры:
                WriteMessageToLog("Выбор номенклатуры...", isOais);
                aIsnNomenc = (await Hatiko.CurrentProvider.SelectNomenclAsync())?.ISN_LCLASSIF;
                if (!aIsnNomenc.HasValue)
                    return new Tuple<bool, int>(item1: false, item2: 0);
            }

            WriteMessageToLog("Формирование номера РК", isOais);
            SylaVia.ReservedNum rn = await ReserveNumbersAsync(SharedVariables.Registration_DocGroup.Pattern, SharedVariables.Registration_DocGroup.DCode, 
                                                              сartDue, isOais);

            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                WriteMessageToLog($@"Присвоен номер: {rn.aFreeNum}", isOais);
            }
            #endregion


            #region Параметры документа в момент регистрации

            var isSpecException = false;
            var noteAddon = string.Empty;
            var rubricDueForCurrentMsgType = string.Empty;

            if ((isOais) && (envelop?.Body?.Expansion?.Varset?.docType != null))
            {
                WriteMessageToLog(string.Format("DocType в сообщении: {0}", envelop?.Body?.Expansion?.Varset?.docType), isOais);
                //тут мы проверяем, есть ли в строках рубрикатора ОДИН из наборы значений указанных в pp смдо.
                var oaisRubricForMsgTypeSetting = await SqlQueriesCustom.SelectDocKindIsnByNameFromRubricsAsync("ОАИС_Типы сообщений");

                if (oaisRubricForMsgTypeSetting != null)
                {
                    var ruleDue = await SqlQueriesCustom.GetDocKindDueByCodeAsync(oaisRubricForMsgTypeSetting.ToString(), envelop.Body.Expansion.Varset.docType.ToString());
                    var rightCard = Hatiko.CurrentProvider.AvailableCards.Where(x => x.DCode == сartDue).First();
                    WriteMessageToLog($"Права на редактирование рубрик: { rightCard.Permissions.Contains(CardPermission.EDIT_REF_RUBRIC)}", isOais);
                    if (rightCard.Permissions.Contains(CardPermission.EDIT_REF_RUBRIC) && !string.IsNullOrEmpty(ruleDue))
                    {
                        rubricDueForCurrentMsgType = ruleDue;
                    }
                    else
                    {
                        var docKindName = await SqlQueriesCustom.GetDocKindNameByDueAsync(ruleDue);
                        isSpecException = true;
                        noteAddon = string.IsNullOrEmpty(docKindName) ? $@"ОАИС_Тип сообщения {envelop.Body.Expansion.Varset.docType};" : $@"ОАИС_Тип сообщения {docKindName};";
                        docKindName = null;
                    }

                    ruleDue = null;
                }
            }
            else if (isOais)
            {
                if ((LicenseChecker.Contains_OAIS_MPR) || (LicenseChecker.Contains_OAIS_TAM) || (LicenseChecker.Contains_OAIS_PLUS))
                {
                    //Если нет лицензии МПР или ТАМ, то смысла в отчете этого нет
                    isSpecException = true;
                    WriteMessageToLog("DocType в сообщении не заполнен", isOais);
                    noteAddon = "ОАИС: В пакете не заполнен тип сообщения АП;";
                }
            }

            var securLevelRes = await GetSecurLevelAsync(envelop, document, messageFlags);
            var classVal = securLevelRes.Item1;
            var hadLimitation = securLevelRes.Item2;

            var pages = envelop.Body.Document.Pages.ToString();


            var sSpecimen = GetSpecimen(envelop, out bool isReal, eDoc);


            string content = DocFromAddresseProcessor.GetContentsForMainDocument(envelop.Body.Document);

            var docTypeDue = @"СМДО_" + envelop.Body.Document.Kind;
            var rubricDueForNote = await SqlQueriesCustom.GetRubricDueAsync(docTypeDue);
            
            var aNote = CreateNote(package.Id, envelop, hadLimitation, isReal, docTypeDue, rubricDueForNote, true, isOais);

            if (isSpecException)
            {
                aNote = $"{noteAddon}\r\n{aNote}";
                if (!Hatiko.CurrentProvider.AvailableCards.Where(x => x.DCode == сartDue).First().Permissions.Contains(CardPermission.EDIT_REF_RUBRIC))
                    aNote = $"{docTypeDue}; \r\n{aNote}";
            }

            var addCorrespSign = DocFromAddresseProcessor.GetCorrespSign(package);

            var sDepIsns = string.Join("|", SharedVariables.RegistrationDepartmentDCodes);
            #endregion

            #region Создаем РК основного дока - add_rc

            WriteMessageToLog("Создание РК документа", isOais);
            int newRcIsn = 0;
            RcCardDocGroupModel currentRc;

            try
            {
                aNote = aNote ?? "";
                aNote = aNote.Replace("\r\n", string.Empty);

                if (!await Hatiko.CurrentProvider.CheckDeliveryKindExistanceAsync(deliveryKindIsn))
                    throw new Exception($@"Вид доставки {deliveryKindName} не найден в справочнике СЭД. Проверьте настройки.");

                #region Вызов процедуры добавления документа

                if (Hatiko.ApiKind == DeloApiKind.EAPI)
                {
                    await Hatiko.CurrentProvider.ReconnectAsync();

                    newRcIsn = await Hatiko.CurrentProvider.StoredProcedures.CreateDocRcInEapiAsync(
                            aDueCard: сartDue, aDueDocgroup: SharedVariables.Registration_DocGroup.DCode, aOrderNum: rn.aOrderNum, aFreeNum: rn.aFreeNum, aDocDate: DateTime.Now,
                            aSecurlevel: classVal, aConsists: pages, aSpecimen: sSpecimen, aPlanDate: null, aFactDate: null, aControlState: null,
                            aAnnotat: content, aNote: aNote, aDuePersonWhos: sDepIsns, aIsnDelivery: deliveryKindIsn,
                            aDueOrganiz: organizModelList[0].DCode, aIsnContact: aIsnContact,
                            aCorrespNum: document.RegNumber, aCorrespDate: document.Regdate, aCorrespSign: addCorrespSign,
                            aIsnCitizen: null, aIsCollective: null, aIsAnonim: null, aSigns: null, aDuePersonExe: null, aIsnNomenc: aIsnNomenc,
                            aNothardcopy: null, aCito: null, aIsnLinkingDoc: null, aIsnLinkingPrj: null, aIsnClLink: null,
                            aCopyShablon: null, aVisas: null, aEDocument: eDoc, aSends: null, askipcopy_ref_file_isns: null,
                            aIsnLinkTranparent: null, aIsnLinkTranparentPare: null, aTelNum: null, aAccessMode: null);
                    await Hatiko.CurrentProvider.ReconnectAsync();
                    TraceLogger.Instance.Write($@"Выполнена add_rc: isn: {newRcIsn}");

                    var realIsn = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>("SELECT ISN_DOC FROM DOC_RC where isn_doc=" + newRcIsn);
                    if (String.IsNullOrEmpty(realIsn))
                        throw new Exception("ADD_RC завершилась успешно, но РК не добавлена в БД СЭД. Регистрация документа не выполнена.");
                    else
                    {

                        TraceLogger.Instance.Write($@"Найдена в БД: isn: {realIsn}");
                    }
                }
                else
                {
                    int cardIsn = await Hatiko.CurrentProvider.ExecuteScalarAsync<int>($"{{getDepartment(due:\"{сartDue}\"){{isnNode}}}}");
                    newRcIsn = await Hatiko.CurrentProvider.StoredProcedures.CreateDocRcInGrafAsync(
                            dg: SharedVariables.Registration_DocGroup, regCardIsn: cardIsn, docDate: DateTime.Now, securLevel: classVal,
                            consist: pages, speciman: sSpecimen, annotat: content, note: aNote, dueWho: SharedVariables.RegistrationDepartmentDCodes,
                            corrContactIsn: aIsnContact, corrOrgDue: organizModelList[0].DCode, corrNum: document.RegNumber, corrDate: document.Regdate, corrSigner: addCorrespSign,
                            deliveryIsn: deliveryKindIsn, nomencl: aIsnNomenc, dgEdoc: eDoc, isAnonim: false, isCollective: false);
                }
                #endregion

                currentRc = await Hatiko.CurrentProvider.GetRcCardAndDocGroupAsync(newRcIsn);
            }
            catch (NullReferenceException nre)
            {
                var message = nre.Message + " at " + nre.StackTrace;
                TraceLogger.Instance.Write(message);

                if (rn.ReserverFromDelo)
                    Hatiko.CurrentProvider.StoredProcedures.ReturnNum(SharedVariables.Registration_DocGroup.DCode, rn.aOrderNum);

                throw new Exception(message);
            }
            catch (Exception ex)
            {
                var message = ex.Message + " at " + ex.StackTrace;
                TraceLogger.Instance.Write(message);

                if (Hatiko.ApiKind == DeloApiKind.EAPI)
                {
                    var storProcsLastError = ex.Message;
                    if (storProcsLastError.ContainsIgnoreCase("ошибка при формировании номера РК"))
                        storProcsLastError = $"Регистрация документа невозможна в группу документов '{SharedVariables.Registration_DocGroup.Name}' с шаблоном номерообразования '{SharedVariables.Registration_DocGroup.Pattern}'.";

                    if (rn.ReserverFromDelo)
                        Hatiko.CurrentProvider.StoredProcedures.ReturnNum(SharedVariables.Registration_DocGroup.DCode, rn.aOrderNum);

                    throw new Exception(storProcsLastError);
                }
                throw ex;
            }
            #endregion

            #region Сопроводительный документ

            if (SharedVariables.Registration_DocGroup.RcKind == RcType.Письмо)
            {
                try
                {
                    WriteMessageToLog($"Добавление сопроводительного документа - тип РК по группе документов - {SharedVariables.Registration_DocGroup.RcKind}", isOais);
                    WriteMessageToLog("Добавление сопроводительного документа...", isOais);

                    var senderSmdoId = envelop.Header.Sender.Id;
                    var orgDue = string.Empty;
                    var contactIsn = string.Empty;

                    if (Hatiko.ApiKind == DeloApiKind.EAPI)
                    {
                        var sql = "select ORGANIZ_CL.DUE, CONTACT.ISN_CONTACT from ORGANIZ_CL join CONTACT on CONTACT.ISN_ORGANIZ = ORGANIZ_CL.ISN_NODE where lower(CONTACT.DUTY) = '" +
                                  senderSmdoId.ToLower().Replace("'", "''") + "'";
                        var rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(sql);
                        if (rows.Length != 0)
                        {
                            orgDue = rows[0].Columns[0].Data;
                            contactIsn = rows[0].Columns[1].Data;
                        }
                    }
                    else
                    {
                        var senderSmdoIdForQuery = senderSmdoId.Replace("\\", "\\\\").Replace("\"", "\\\"");
                        var query = "{organizClsPg(first:5000,filter:{contacts:{any:{duty:{contains:{value:\"" + senderSmdoIdForQuery +
                                    "\"}}}}}){items{due,contactsPg(first:5000,filter:{duty:{contains:{value:\"" + senderSmdoIdForQuery +
                                    "\"}}}){items{isnContact}}}}}";
                        dynamic response = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                        if (response.data.organizClsPg.items.Count > 0)
                        {
                            foreach (var item in response.data.organizClsPg.items)
                            {
                                if (item.contactsPg.items.Count > 0)
                                {
                                    orgDue = Convert.ToString(item.due);
                                    contactIsn = Convert.ToString(item.contactsPg.items[0].isnContact);
                                    break;
                                }
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(orgDue))
                    {
                        WriteMessageToLog("Не найдена организация по " + senderSmdoId, isOais);
                    }
                    else
                    {
                        var mainDoc = package.Body.Envelop.Body.Document;
                        WriteMessageToLog($"rcIsn: {newRcIsn}; org DCode: {orgDue}; regNum: {mainDoc.RegNumber?.Value}; " + "regDat: " + mainDoc.RegNumber?.RegDate, isOais);

                        try
                        {
                            var signerName = mainDoc.Author?.FirstOrDefault()?.OrganizationWithSign?.OfficialPersonWithSign?.FirstOrDefault()?.Name?.Value;
                            await Hatiko.CurrentProvider.StoredProcedures.AddCoverDocAsync(newRcIsn, orgDue, mainDoc.RegNumber?.Value, mainDoc.RegNumber?.RegDateTs,
                                                                                           int.Parse(contactIsn), signerName, null, null);
                            WriteMessageToLog("Добавлен сопроводительный документ", isOais);
                        }
                        catch (Exception ex)
                        {
                            WriteMessageToLog("Не добавлен сопроводительный документ: " + ex.Message, isOais);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteMessageToLog("Не добавлен сопроводительный документ: " + ex.Message, isOais);
                }
            }
            #endregion

            RcModelSimple rc = await SqlQueriesCustom.GetRcByIsnAsync(newRcIsn);


            string mainDocumentString = DocFromAddresseProcessor.GetMainDocumentString(package);

            InsertAsRegistered(document, newRcIsn, content, rc, mainDocumentString);

            if (!isSpecException && !string.IsNullOrEmpty(rubricDueForCurrentMsgType))
            {
                WriteMessageToLog("Добавление рубрики типа док-та", isOais);
                await Hatiko.CurrentProvider.StoredProcedures.AddRubricAsync(newRcIsn, rubricDueForCurrentMsgType);
            }

            #region DOC

            WriteMessageToLog("Добавление файлов к РК...", isOais);
            await AttachFilesToRCAsync(databaseRcIsn: newRcIsn, document: document, docTransList: envelop.Body.Document.DocTransfer);
            WriteMessageToLog("Добавление файлов к РК завершено", isOais);

            await AddRubricToRCAsync(newRcIsn, document, messageFlags, rubricDueForNote, isOais);

            await AddLinkToPreviousAsync(document, messageFlags, envelop, newRcIsn, organizModelList, isOais);

            #endregion

            #region SMDO_DocParent

            WriteMessageToLog("Обработка SMDO_DocParent...", isOais);
            await AddDocParentsAsync(envelop, databaseRcIsn: newRcIsn, isOais: isOais);
            WriteMessageToLog("Обработка SMDO_DocParent завершена", isOais);
            await Fill_SmdoDocParent_PropAsync(envelop, regGroup: SharedVariables.Registration_DocGroup,
                                               newRcIsn: newRcIsn, document: document, messageFlags: messageFlags);
            #endregion
            WriteMessageToLog("Добавление записи о пересылке...", isOais);
            if (SharedVariables.RegistrationDepartmentIsns.Length > 0)
            {
                int forwardResult = await Hatiko.CurrentProvider.GetRightForwardRecord(SharedVariables.Registration_DocGroup.Isn);
                if (forwardResult == 0)
                {
                    WriteMessageToLog($"AddForwardRecord : newRcIsn - {newRcIsn}, сartDue - {сartDue} ", isOais);
                    var refAccessCards = await Hatiko.CurrentProvider.GetRcRefAccessCard(newRcIsn);
                    bool useSelectedCartInsteadOfRegGroup = refAccessCards.Contains(сartDue);
                    await AddForwardRecordAsync(document, messageFlags, newRcIsn, useSelectedCartInsteadOfRegGroup ? сartDue : currentRc.CardDue);
                    WriteMessageToLog("Добавление записи о пересылке ОК", isOais);
                }
                else
                    WriteMessageToLog($"Запись о пересылке не добавлялась forwardResult = {forwardResult}", isOais);

                if (SharedSettings.Current.AddJournalForOrigInEVid && SharedVariables.Registration_IsEDoc)
                {
                    try
                    {
                        await Hatiko.CurrentProvider.StoredProcedures.AddJournalCopyAsync(newRcIsn, SharedVariables.Registration_Card_Due, SharedVariables.RegistrationDepartmentDCodes);
                        WriteMessageToLog("Добавление записи ЖПД ОК", isOais);
                    }
                    catch (Exception eee)
                    {
                        var errm = $"Запись ЖПД не добавлялась: {eee.GetRootMessage()}";
                        DialogFactory.ShowMessage(errm, MelviliaMsgBoxFlags.Warning | messageFlags);
                        WriteMessageToLog(errm, isOais);
                    }

                }
            }

            //обновим сообщение в SELLEVEX
            In_Message_Repository.Update_Status(document.Id, IncomingDocumentStatus._50_Registered);


            string strMessageFromSedToLog = $"исх: № {document.RegNumber} от {document.Regdate?.GetString("dd.MM.yyyy")}, msg_id: {envelop.Msg_Id}";
            string descr = $"вх: № {rc.RegNum}, isn: {newRcIsn}";
            WriteMessageToLog($"Ручная регистрация документа выполнена / {strMessageFromSedToLog} / {descr}", isOais);
            WriteMessageToLog($@"Картотека регистрации РК - {currentRc.CardName} (isn: {currentRc.CardIsn}, DUE: {currentRc.CardDue}); " +
                              $@"Группа док-в - {currentRc.DocGroupName} (DUE: {currentRc.DocGroupDue}) (ISN: {currentRc.DocGroupIsn})", isOais);

            document.Isn = newRcIsn;

            #region Отчет об обработке

            var rs = new ReceiptSender(document.SenderIdAbonent);
            rs.CreateReceiptStandart(LoggerType.trace_log, ReceiptType.ABOUT_REGISTER, MessageStatus._420_Registered, false, document.ReceiveDate, document.Id, 0,
                                     0, document.SenderCode, document.SenderName, document.MessageGuid, document.RegNumber, document.Regdate, null, rc.RegNum, rc.DocDate, document.PackageId);
            #endregion

            if ((!isOais) || (OpsInDb.Main.OaisEnableManualRegistration))
            {
                #region Включен открытие рк после обработки пакета сэд
                if (SharedSettings.Current.OpenRcInDeloAfterSuccessRegistration)
                {
                    await Hatiko.CurrentProvider.ViewRcAsync(newRcIsn, ViewRcKind.CardAndCabFromRc);
                }
                #endregion
            }
            _registeredRegNums.Add($"№ {rc.RegNum}");

            return new Tuple<bool, int>(item1: true, item2: newRcIsn);
        }

        /// <summary>
        /// Запись о регистрации основного документа в архивную таблицу
        /// </summary>
        private static void InsertAsRegistered(DocIn document, int newRcIsn, string aAnnotat, RcModelSimple rc, string mt)
        {
            In_Message_Registered_Repository.Insert(new In_Message_Registered()
            {
                Message_Id = document.Id,
                Ordernum = 0,
                Message_Type = mt,
                Sed_Isn = newRcIsn,
                Sed_Regnum = rc.RegNum,
                Sed_Docdate = DateTime.Now,
                Contents = aAnnotat,
            });
        }

        /// <summary>
        /// Регистрация ОАИС - "заполнить доп. реквизиты" и "добавить примечание"
        /// </summary>
        private async Task Register_AdditionalMaterialsAsync(InEnvelop30Personal envelop, bool isOais, int newRcIsn, DocIn document,
                MelviliaMsgBoxFlags messageFlags, List<OrganizModel> organizModelList, int deliveryKindIsn, string deliveryKindName, int aIsnContact,
                IncomePackage package)
        {
            if (envelop.Body.AddDocuments?.Folder == null) return;

            #region Регистрация доп. материалов

            WriteMessageToLog("Регистрация доп. материалов", isOais);
            WriteMessageToLog($@"Начало регистрации доп. материалов. Кол-во доп.материалов: {envelop.Body.AddDocuments.Folder.Count}", isOais);

            var docTransferOrderNum = 0;
            var cardCode = SharedSettings.Current.CardForAddDocumentsRegistrationDCode;

            EdDocGroupModel docGroup;
            if (isOais)
            {
                docGroup = SharedVariables.Registration_DocGroup;
            }
            else
            {
                if (String.IsNullOrEmpty(SharedSettings.Current.DocGroupForAddDocumentsRegistrationDCode))
                    throw new Exception("Не задана группа документов для регистрации входящих доп. материалов");
                docGroup = await Hatiko.CurrentProvider.GetDocGroupAsync(SharedSettings.Current.DocGroupForAddDocumentsRegistrationDCode);
                if (docGroup is null)
                    throw new Exception("Не удалось найти группу документов для регистрации входящих доп. материалов по коду");
            }

            for (int fi = 0; fi < envelop.Body.AddDocuments.Folder.Count; fi++)
            {
                WriteMessageToLog($"Обработка {fi + 1} доп.материала", isOais);
                
                var folder = envelop.Body.AddDocuments.Folder[fi];

                if ((envelop.Body.Document != null) && ((folder.Referred == null)
                    || ((!string.IsNullOrEmpty(folder.Referred.IdNumber)) && (folder.Referred.IdNumber).EqualsIgnoreCase(envelop.Body.Document.IdNumber))))
                {
                    #region доп материал добавляется в основной документ в таком случае недоступен выбор группы и картотеки.
                    //доп материалы для основного документа - Связка присутствует - входящий. (СМДО 1.6.3.1.2)
                    WriteMessageToLog("IdNumber доп.материалов совпадает с idNumber док-та.", isOais);

                    #region Создание рубрики
                    WriteMessageToLog("Получение рубрики прилагаемых материалов", isOais);
                    var rubricDue = await SqlQueriesCustom.GetRubricDueAddDocumentsAsync((int)folder.Add_Type);
                    WriteMessageToLog("Due рубрики - " + rubricDue, isOais);

                    if (!string.IsNullOrEmpty(rubricDue))
                    {
                        try
                        {
                            await Hatiko.CurrentProvider.StoredProcedures.AddRubricAsync(newRcIsn, rubricDue);
                        }
                        catch (Exception ex)
                        {
                            NoticeInfo ni = null;
                            if (messageFlags.HasFlag(MelviliaMsgBoxFlags.SendMail))
                            {
                                ni = new NoticeInfo(ErrorCode.RUBRIC_NOT_ADDED, document.MessageGuid, document.RegNumber, document.Regdate, PacketKind.Inc);
                            }
                            var message = $"Ошибка при регистрации документа № {document.RegNumber} от {document.Regdate?.GetString("dd.MM.yyyy")}: {ex.Message}" +
                                $"{Environment.NewLine}{Environment.NewLine}" + "Рубрика не добавлена!";

                            WriteMessageToLog(message, isOais);
                            DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Warning | messageFlags, null, ni);
                            if (Hatiko.ApiKind == DeloApiKind.EAPI)
                            {
                                if (ex.Message.Contains("Общая ошибка сети") || ex.Message.Contains("Ошибка соединения"))
                                    throw ex;
                            }
                            else
                                throw ex;
                        }
                    }
                    #endregion

                    #region Добавление файлов в доп.материал
                    WriteMessageToLog("Добавление файлов в доп.материал", isOais);
                    docTransferOrderNum = await AttachFilesToADAsync(document, envelop, newRcIsn, docTransferOrderNum, fi);
                    #endregion

                    #endregion
                }
                else
                {
                    #region доп материалы для другого документа

                    var aIsnNomenc = default(int?);

                    if (!isOais)
                    if (docGroup.Pattern.Contains("{3}"))
                    {
                        // Если в шаблоне для создания регистрационных номеров входящих документов содержится {3} то выполняем выбор номенклатуры:
                        aIsnNomenc = (await Hatiko.CurrentProvider.SelectNomenclAsync())?.ISN_LCLASSIF;
                    }

                    // Регистрация доп. материала, который будет новым документом
                    SylaVia.ReservedNum rn = await ReserveNumbersAsync(docGroup.Pattern, docGroup.DCode, cardCode, isOais);
                    
                    // Регистрация доп. материалза РК
                    var aIsn_AddDocuments = 0;
                    var aConsists = Convert.ToString(SharedSettings.Current.CurrentConsist);
                    var aAnnotat = $"{folder.Contents}. Подробная информация в файле {fi + 1}_{"СМДО_Доп_материалы.txt"}";

                    var rubricName = "Вид дополнительных материалов: " + DocFromAddresseProcessor.GetAddDocumentsType(folder.Add_Type);
                    var rubricDue = await SqlQueriesCustom.GetRubricDueAddDocumentsAsync((int)folder.Add_Type);
                    var aNote = CreateNote(package.Id, envelop, false, false, rubricName, rubricDue, false, isOais);

                    var aCorrespNum = "не указан";
                    var aCorrespDate = DateTime.Now;

                    var currentReceiver = envelop.Header.Receiver.FirstOrDefault(x => x.Id.EqualsIgnoreCase(SharedSettings.Current.CurrentOrganizationId));
                    if (folder.Referred != null)
                    {
                        aCorrespNum = folder.Referred.RegNumber.Value;
                        aCorrespDate = folder.Referred.RegNumber.RegDate.GetDateTime(default(DateTime));
                    }
                    else if (envelop.Body.Document == null)
                        if (currentReceiver.Referreds != null)
                        {
                            aCorrespNum = currentReceiver.Referreds[0].RegNumber.Value;
                            aCorrespDate = currentReceiver.Referreds[0].RegNumber.RegDate.GetDateTime(default(DateTime));
                        }

                    //получим список РК документов которые можно использовать как связку.
                    int? aIsnLinkingDoc = null;
                    var linkingDocsList = await SqlQueriesCustom.GetIsnListOfLinkedRcAsync(organizModelList[0].DCode, aCorrespNum, aCorrespDate, MessageType.AddDocuments);
                    foreach (var rcIsn in linkingDocsList)
                    {
                        if (rcIsn == aIsn_AddDocuments)
                        {
                            continue;
                        }
                        aIsnLinkingDoc = rcIsn;
                        break;
                    }

                    short eDocAddMaterials = 0;
                    if (SharedVariables.IsSedDbVerGreatThan15_3)
                    {
                        //Если чекбокс "Присваивать оригиналам реквизит ЭФ" включен, то установим ручную
                        if (SharedVariables.AssignOriginalInElectronicForm)
                            eDocAddMaterials = 1; // Ручная
                        else
                            eDocAddMaterials = (short) docGroup.EDocument;
                    }

                    var aIsnClLink = aIsnLinkingDoc.HasValue ? SharedSettings.Current.CurrentAdditionalDocLinkIsn : default(int?);
                   
                    WriteMessageToLog("Добавление РК(доп.материалы)", isOais);

                    string aSpecimen = eDocAddMaterials == 1 ? "EMPTY" : null;
                    try
                    {

                        if (!await Hatiko.CurrentProvider.CheckDeliveryKindExistanceAsync(deliveryKindIsn))
                            throw new Exception($@"Вид доставки {deliveryKindName} не найден в справочнике СЭД. Проверьте настройки.");

                        if (Hatiko.ApiKind == DeloApiKind.EAPI)
                        {
                            await Hatiko.CurrentProvider.ReconnectAsync();
                            aIsn_AddDocuments = await Hatiko.CurrentProvider.StoredProcedures.CreateDocRcInEapiAsync(
                                    aDueCard: cardCode, aDueDocgroup: docGroup.DCode, aOrderNum: rn.aOrderNum, aFreeNum: rn.aFreeNum, aDocDate: DateTime.Now,
                                    aSecurlevel: 1, aConsists: aConsists, aSpecimen: aSpecimen, aPlanDate: null, aFactDate: null, aControlState: null,
                                    aAnnotat: aAnnotat, aNote: aNote, aDuePersonWhos: null, aIsnDelivery: deliveryKindIsn,
                                    aDueOrganiz: organizModelList[0].DCode, aIsnContact: aIsnContact,
                                    aCorrespNum: aCorrespNum, aCorrespDate: aCorrespDate, aCorrespSign: null,
                                    aIsnCitizen: null, aIsCollective: null, aIsAnonim: null, aSigns: null, aDuePersonExe: null, aIsnNomenc: aIsnNomenc,
                                    aNothardcopy: null, aCito: null, aIsnLinkingDoc: aIsnLinkingDoc, aIsnLinkingPrj: null, aIsnClLink: aIsnClLink,
                                    aCopyShablon: null, aVisas: null, aEDocument: eDocAddMaterials, aSends: null, askipcopy_ref_file_isns: null,
                                    aIsnLinkTranparent: null, aIsnLinkTranparentPare: null, aTelNum: null, aAccessMode: null);
                            await Hatiko.CurrentProvider.ReconnectAsync();

                            var realIsn = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>("SELECT ISN_DOC FROM DOC_RC where isn_doc=" + aIsn_AddDocuments);
                            if (String.IsNullOrEmpty(realIsn))
                                throw new Exception("ADD_RC завершилась успешно, но РК не добавлена в БД СЭД. Регистрация документа не выполнена.");
                        }
                        else
                        {
                            var cardIsn = await Hatiko.CurrentProvider.ExecuteScalarAsync<int>($"{{getDepartment(due:\"{cardCode}\"){{isnNode}}}}");
                            aIsn_AddDocuments = await Hatiko.CurrentProvider.StoredProcedures.CreateDocRcInGrafAsync(
                                    dg: docGroup, regCardIsn: cardIsn, docDate: DateTime.Now, securLevel: 1,
                                    consist: aConsists, speciman: aSpecimen, annotat: aAnnotat, note: aNote, dueWho: null,
                                    corrContactIsn: aIsnContact, corrOrgDue: organizModelList[0].DCode, corrNum: aCorrespNum, corrDate: aCorrespDate, corrSigner: null,
                                    deliveryIsn: deliveryKindIsn, nomencl: aIsnNomenc, dgEdoc: eDocAddMaterials, isAnonim: false, isCollective: false);
                            if ((aIsnLinkingDoc.HasValue) && (aIsnClLink.HasValue))
                                await Hatiko.CurrentProvider.StoredProcedures.AddRefLinkAsync(aIsn_AddDocuments, aIsnLinkingDoc.Value, aIsnClLink.Value);
                        }
                    }
                    catch (NullReferenceException rex)
                    {
                        string sMes =$"{rex.Message} at {rex.StackTrace}";
                        TraceLogger.Instance.Write(sMes);

                        if (rn.ReserverFromDelo)
                            Hatiko.CurrentProvider.StoredProcedures.ReturnNum(docGroup.DCode, rn.aOrderNum);

                        throw new Exception(sMes);
                    }
                    catch (Exception ex)
                    {
                        if (Hatiko.ApiKind == DeloApiKind.EAPI)
                        {
                            var storProcsLastError = ex.Message;
                            if (storProcsLastError.ContainsIgnoreCase(@"ошибка при формировании номера РК"))
                                storProcsLastError = $"Регистрация документа невозможна в группу документов '{docGroup.Name}' с шаблоном номерообразования '{docGroup.Pattern}'.";

                            if (rn.ReserverFromDelo)
                                Hatiko.CurrentProvider.StoredProcedures.ReturnNum(docGroup.DCode, rn.aOrderNum);

                            WriteMessageToLog("РК не добавлена\r\n" + storProcsLastError, isOais);
                            throw new Exception(storProcsLastError);
                        }
                        throw ex;
                    }

                    var rc = await SqlQueriesCustom.GetRcByIsnAsync(aIsn_AddDocuments);

                    if (envelop.Body.Document == null)
                        In_Message_Repository.Update_Status(document.Id, IncomingDocumentStatus._50_Registered);


                    // Добавляем запись в архивную таблицу
                    In_Message_Registered_Repository.Insert(new In_Message_Registered()
                    {
                        Message_Id = document.Id,
                        Ordernum = (byte)(fi + 1),
                        Message_Type = DocFromAddresseProcessor.GetAddDocumentsString(package, folder),
                        Sed_Isn = aIsn_AddDocuments,
                        Sed_Regnum = rc.RegNum,
                        Sed_Docdate = DateTime.Now,
                        Contents = folder.Contents,
                    });


                    if (!string.IsNullOrEmpty(rubricDue))
                    {
                        #region Создание рубрики
                        WriteMessageToLog("Добавление рубрики", isOais);
                        try
                        {
                            await Hatiko.CurrentProvider.StoredProcedures.AddRubricAsync(aIsn_AddDocuments, rubricDue);
                        }
                        catch (Exception ex)
                        {
                            NoticeInfo ni = null;
                            if (messageFlags.HasFlag(MelviliaMsgBoxFlags.SendMail))
                            {
                                ni = new NoticeInfo(ErrorCode.RUBRIC_NOT_ADDED, document.MessageGuid, document.RegNumber, document.Regdate, PacketKind.Inc);
                            }
                            var message = $"Ошибка при регистрации документа № {document.RegNumber} от {document.Regdate?.GetString("dd.MM.yyyy")}: {ex.Message}" +
                                $"{Environment.NewLine}{Environment.NewLine}" + "Рубрика не добавлена!";

                            WriteMessageToLog(message, isOais);
                            DialogFactory.ShowMessage(message, MelviliaMsgBoxFlags.Warning | messageFlags, null, ni);
                            if (Hatiko.ApiKind == DeloApiKind.EAPI)
                            {
                                if (ex.Message.Contains("Общая ошибка сети") || ex.Message.Contains("Ошибка соединения"))
                                    throw ex;
                            }
                            else
                                throw ex;
                        }
                        #endregion
                    }
                    
                    if (SharedSettings.Current.CurrentAdditionalDocLinkIsn != 0)
                        if (folder.Referred != null)
                        {
                            //добавление ссылающегося на доп материалах
                            var reffs = new List<InReferred30> { folder.Referred };
                            await ProcessReferredListAsync(document, reffs, organizModelList[0].DCode, aIsn_AddDocuments,
                                                           SharedSettings.Current.CurrentAdditionalDocLinkIsn, MessageType.AddDocuments, messageFlags, isOais);
                        }
                        else if (envelop.Body.Document == null)
                        {
                            if (currentReceiver.Referreds != null)
                                await ProcessReferredListAsync(document, currentReceiver.Referreds, organizModelList[0].DCode, aIsn_AddDocuments, 
                                                               SharedSettings.Current.CurrentAdditionalDocLinkIsn, MessageType.AddDocuments, messageFlags, isOais);
                        }



                    #region DOC
                    WriteMessageToLog("Добавление файлов в доп.материал", isOais);
                    docTransferOrderNum = await AttachFilesToADAsync(document, envelop, aIsn_AddDocuments, docTransferOrderNum, fi);
                    
                    #endregion
                    
                    _registeredRegNums.Add($"№ {rc.RegNum} (доп. материалы)");
                    
                    WriteMessageToLog($"Зарегистрирован доп. материал / № {rc.RegNum} / msg_id: {envelop.Msg_Id} / {aIsn_AddDocuments}", isOais);

                    #region Включен открытие рк после обработки пакета сэд
                    if (SharedSettings.Current.OpenRcInDeloAfterSuccessRegistration)
                    {
                            await Hatiko.CurrentProvider.ViewRcAsync(aIsn_AddDocuments, ViewRcKind.CardAndCabFromRc);
                    }
                    #endregion

                    #endregion
                }
            }

            #endregion
        }

        #endregion

        #region ОТКАЗ В РЕГИСТРАЦИИ
        /// <summary>
        /// РУЧНОЙ Отказ в регистрации нескольких документов
        /// </summary>
        /// <returns></returns>
        public bool ManualRefuse(int id, string idAbonent, string sourcePackageId, Func<Tuple<short, string>> getRefusalReason)
        {
            if (IsAlreadyRegisteredOrRefused(id))
                return true;

            var document = ListInNotRegistered.Instance.Data.FirstOrDefault(x => x.Id == id);
            if (document is null)
                return true;


            //проверка на блокировку
            string errorText;
            bool canRegister = Checkin_Repository.CheckCheckIn(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id, out errorText);
            if (!canRegister)
            {
                DialogFactory.ShowMessage(errorText, MelviliaMsgBoxFlags.Warning);
                return false;
            }
            Checkin_Repository.AddCheckin(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id); // блокировка документа


            //отказать от регистрации ОАИС нельзя будет
            if (document.IsOais)
            {
                //снятие блокировки документа
                Checkin_Repository.RemoveCheckin(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id);
                DialogFactory.ShowMessage(@"Отказ в регистрации недоступен для пакетов ОАИС.", MelviliaMsgBoxFlags.Information);
                return false;
            }

            try
            {
                var refusalReason = getRefusalReason.Invoke();
                if (refusalReason == null)
                {
                    //снятие блокировки документа
                    Checkin_Repository.RemoveCheckin(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id);
                    return false;
                }

                var documentJson = In_Messages_Jsons_Repository.GetByInMessageId(document.Id);
                if (String.IsNullOrEmpty(documentJson))
                {
                    //снятие блокировки документа
                    Checkin_Repository.RemoveCheckin(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id);
                    DialogFactory.ShowMessage("Не удалось получить содержимое json документа из базы данных ИПО", MelviliaMsgBoxFlags.Warning);
                    return false;
                }

                // Создание отчета об отказе
                var json = In_Messages_Jsons_Repository.GetByInMessageId(document.Id);
                var package = JsonConvert.DeserializeObject<IncomePackage>(json);
                if (package.Body.Envelop.Body.Document != null)
                {
                    var rs = new ReceiptSender(idAbonent);
                    rs.CreateReceiptStandart(LoggerType.trace_log, ReceiptType.ABOUT_REGISTER, MessageStatus._415_Refused, false, document.ReceiveDate, document.Id, 0,
                                             refusalReason.Item1, document.SenderCode, document.SenderName, document.MessageGuid, document.RegNumber, 
                                             document.Regdate, refusalReason.Item2, null, null, sourcePackageId);
                }

                In_Message_Repository.Update_Refusal(document.Id, refusalReason.Item2);
                document.Status = IncomingDocumentStatus._40_RefusedRegistration;

                const string sMess = @"Отказ / msg_id: {0} / Sender id: {1}; исх: № {2} от {3}";
                TraceLogger.Instance.Write(string.Format(sMess, document.MessageGuid, document.SenderCode, document.RegNumber, document.Regdate?.ToShortDateString()));

            }
            catch (Exception ex)
            {
                //снятие блокировки документа
                Checkin_Repository.RemoveCheckin(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id);
                DialogFactory.ShowMessage("Ошибка при отказе в регистрации", MelviliaMsgBoxFlags.Warning, ex.GetRootMessage() + "\r\n" + ex.StackTrace);
                return false;
            }
            
            //снятие блокировки документа
            Checkin_Repository.RemoveCheckin(CheckinOperationType.работа_с_записью_в_папке_Для_регистрации, CheckinTargetType.ID_записи_в_БД_ИПО, id);
            DialogFactory.ShowMessage($@"Отказ в регистрации окончен. Обработано пакетов: {1}", MelviliaMsgBoxFlags.Information);
            return true;
        }
        #endregion
    }
}
