/*
 * Wraps named stored procedures of the document database in static methods that register cards,
 * link documents, reserve and return numbers, save contacts, organizations, citizens, files and
 * signatures, record sends and write protocol entries. Each wrapper gets a Command from
 * HeadWrapper.HeadLink.GetProc, appends its ADO parameters in a fixed order, runs ExecuteProc, and
 * then calls ProcessEx, which turns a nonzero ErrCode on the same shared link into an exception.
 * Only after ProcessEx returns are in/out parameters read back into ref arguments or return
 * values. HeadWrapper.SystemVersion decides which version-gated parameters AddRc sends.
 * DeleteFileFromRc runs no procedure of its own and delegates to SAVE_FILE_WF, which may fall back
 * on a result-set lookup of the card's last file.
 */
using System;
using System.Text;
using ADODB;
using EdModels;
using BraroRa;

namespace SylaVia
{
    /// <summary>
    /// The attribute's message points callers to DeloProvider, but every method below still runs
    /// and can be called directly.
    /// </summary>
    [System.Obsolete("Use DeloProvider")]
    public static class StoredProcs 
    {
        /// <summary>
        /// Shared error check that every procedure wrapper calls right after ExecuteProc. It raises
        /// an exception when HeadLink.ErrCode is not 0 and does nothing otherwise. Callers pass no
        /// argument, so CallerMemberName fills in the calling method's name; a failure inside
        /// ADD_FORWARD, for example, is reported under "ADD_FORWARD" and not under the procedure's
        /// database name "add_forward".
        /// </summary>
        private static void ProcessEx([System.Runtime.CompilerServices.CallerMemberName]string callerMemberName = "")
        {
            // ErrCode is read from the shared link, so this check only reflects the procedure that
            // ran last on that link.
            if (HeadWrapper.HeadLink.ErrCode != 0)
            {
                string description = string.Empty;
                // The client and database version lookups only add detail to the message, so any
                // exception they throw is swallowed and the suffix stays empty. The original
                // ErrCode and ErrText are still reported.
                try
                {
                    // The suffix lists the client version and the database version, each on its
                    // own line after the error text.
                    description = $"\r\nверсия ТК:{EosLogic.GetFatClientVersion()}\r\nверсия БД:{EosLogic.GetSysVersion()}";
                    
                }
                catch
                {
                }
                // The message gives the numeric code in parentheses, the caller's method name in
                // quotes, the link's ErrText, and then the optional version suffix.
                throw new Exception($@"Ошибка ({HeadWrapper.HeadLink.ErrCode}) при выполнении хранимой процедуры ""{callerMemberName}"": {HeadWrapper.HeadLink.ErrText}{description}");
            }
        }

        /// <summary>
        /// Возвращает Isn "живого", последнего, присоединенного файла документа
        /// </summary>
        /// <param name="rcIsn">Isn документа</param>
        /// <returns>Возвращает Isn последнего, присоединенного файла документа </returns>
        private static int? GetLastFileIsn(int rcIsn)
        {
            // Stays null when the card has no rows or no files, so callers must handle a missing
            // result.
            int? result = null;
            EApi.ResultSet data = HeadWrapper.HeadLink.GetResultSet();
            // The query goes through the link's result-set API, with the criterion "Table"
            // filtered by the card's ISN. It is not a stored procedure call, so ProcessEx is not
            // consulted here.
            data.Source = HeadWrapper.HeadLink.GetCriterion("Table");
            // The criterion parameter "Rc.ISN" restricts the set to the single card whose ISN was
            // passed in.
            data.Source.SetParameters("Rc.ISN", rcIsn);
            data.Fill();
            // Both tests are needed. Count guards against a missing card, and FilesCnt greater
            // than 0 keeps the index below from going negative.
            if (data.Count > 0 && Convert.ToInt32(data[0].FilesCnt) > 0)
            {              
                // The last file is taken as the one at index FilesCnt - 1. With FilesCnt = 3, for
                // example, Files[2].Isn is returned.
                result = Convert.ToInt32(data[0].Files[Convert.ToInt32(data[0].FilesCnt) - 1].Isn);
            }
            return result;

        }

        /// <summary>
        /// Стандартизированная процедура добавления регистрационно-контрольной карточки в случае,
        /// когда необходимо сослаться на существующую карточку поручение/документ ссылается на существующую карточку
        /// </summary>
        public static void ADD_FORWARD(
            int rcIsn,
            string cardDue,
            int cabIsn,
            string adrDues)
        {
            // The card ISN, card id (48 chars), cabinet ISN and a list of addressee codes (up to
            // 2000 chars) are sent. The procedure returns nothing to the caller.
            Command proc = HeadWrapper.HeadLink.GetProc("add_forward");
            // The parameter names use the procedure's own spelling, such as "aIsnDoc" and "codes",
            // and not the C# argument names.
            proc.Parameters.Append(PG.Get<int>(proc, "aIsnDoc", DataTypeEnum.adInteger, 4, rcIsn));
            proc.Parameters.Append(PG.Get<string>(proc, "acard", DataTypeEnum.adVarChar, 48, cardDue));
            proc.Parameters.Append(PG.Get<int>(proc, "acab", DataTypeEnum.adInteger, 4, cabIsn));
            proc.Parameters.Append(PG.Get<string>(proc, "codes", DataTypeEnum.adVarChar, 2000, adrDues));

            // ExecuteProc is followed at once by ProcessEx, so an error code from this call
            // becomes an exception before any other procedure can reset it.
            HeadWrapper.HeadLink.ExecuteProc(proc);
            // Without an argument, ProcessEx reports this method's name, ADD_FORWARD, in the
            // exception text.
            ProcessEx();

        }

        /// <summary>
        /// Процедура присоединения вх.документа/проекта вх.документа
        /// </summary>
        /// <param name="docIsn">Документ регрегистрационной карточки</param>
        /// <param name="linkDocIsn">Присоединенного документа.</param>
        /// <param name="linkIsn">Присоединенного проекта вх.документа.</param>
        /// <param name="linkedNum">Необходимо указать регистрационный номер присоединенного документа</param>
        /// <param name="cardDue">ИД регистрационно-контрольной карточки</param>
        /// <param name="urlStr">URL-ссылка в корпоративном портале, соответствующая документу</param>
        public static void ADD_LINK(
            int docIsn,
            int? linkDocIsn,
            int linkIsn,
            string linkedNum,
            string cardDue,
            string urlStr)
        {
            Command proc = HeadWrapper.HeadLink.GetProc("add_link");
            proc.Parameters.Append(PG.Get<int>(proc, "aisndoc", DataTypeEnum.adInteger, 4, docIsn));
            proc.Parameters.Append(PG.Get<int?>(proc, "aisn_linkdoc", DataTypeEnum.adInteger, 4, linkDocIsn));
            proc.Parameters.Append(PG.Get<int>(proc, "aisn_link", DataTypeEnum.adInteger, 4, linkIsn));
            proc.Parameters.Append(PG.Get<string>(proc, "alinked_num", DataTypeEnum.adVarChar, 255, linkedNum));
            proc.Parameters.Append(PG.Get<string>(proc, "acard", DataTypeEnum.adVarChar, 48, cardDue));
            proc.Parameters.Append(PG.Get<string>(proc, "aUrlStr", DataTypeEnum.adVarChar, 255, urlStr));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

        }

        /// <summary>
        /// Процедура добавления новой рег.-контр.карточки.
        /// </summary>
        /// <param name="aDueCard">Идент.карточки.</param>
        /// <param name="aIsnCab">ИСН кабинета карточки.</param>
        /// <param name="aDueDocgroup">Индекс группы документов.</param>
        /// <param name="aOrderNum">Числовой номер карточки.</param>
        /// <param name="aFreeNum">Свободный номер карточки (номер текстовый).</param>
        /// <param name="aDocDate">Дата документа.</param>
        /// <param name="aSecurlevel">Уровень защиты документа.</param>
        /// <param name="aConsists">Состав документа на бумажном носителе.</param>
        /// <param name="aSpecimen">Экземпляр документа.</param>
        /// <param name="aPlanDate">Плановая дата выполнения поручения по документу.</param>
        /// <param name="aFactDate">Дата выполнения документа.</param>
        /// <param name="aControlState">Состояние контроля.</param>
        /// <param name="aAnnotat">Краткое содержание документа.</param>
        /// <param name="aNote">Примечания.</param>
        /// <param name="aDuePersonWhos">Идент. сотрудника, подписавшего отправл. документ.</param>
        /// <param name="aIsnDelivery">ИСН способа доставки.</param>
        /// <param name="aDueOrganiz">Идент.организации-отправителя/организации-автора.</param>
        /// <param name="aIsnContact">ИСН контакта в организации-отправителе.</param>
        /// <param name="aCorrespNum">Номер корреспондентского документа.</param>
        /// <param name="aCorrespDate">Дата корреспондентского документа.</param>
        /// <param name="aCorrespSign">Подпись на корреспондентском документе.</param>
        /// <param name="aIsnCitizen">ИСН физ.лица-отправителя.</param>
        /// <param name="aIsCollective">Признак коллективного письма (признак документа от коллективных отправителей).</param>
        /// <param name="aIsAnonim">Признак анонимного письма (документ от анонимных отправителей).</param>
        /// <param name="aSigns">Служебные отметки.</param>
        /// <param name="aDuePersonExe">Иден. испполнителя, зарегистрировавшего документ.</param>
        /// <param name="aIsnNomenc">ИСН предоставленной выборки для документа.</param>
        /// <param name="aNothardcopy">Признак того, что документ не имеет электронной или бумажной версии.</param>
        /// <param name="aCito">Не использовать, если указан код типовой резолюции</param>
        /// <param name="aIsnLinkingDoc">Идентификатор присоединяемого док.</param>
        /// <param name="aIsnLinkingPrj">Идентификатор присоединяемого проекта исходящего док.</param>
        /// <param name="aIsnClLink">Идентификатор рег-контр. карт., к которой присоединен док.</param>
        /// <param name="aCopyShablon">Признак копирования документа из шаблона «Первый экземпляр».</param>
        /// <param name="aVisas">List-строка, содержащая идентификаторы всех виз, наложенных на документ.</param>
        /// <param name="aEDocument">Отметка о документе, оформленном в системе управления электронными документами.</param>
        /// <param name="aSends">Идентификатор отправки.</param>
        /// <param name="askipcopy_ref_file_isns">Похоже, что передаётся ISN-ы файлов, для которых не нужно делать копии. Не использовать.</param>
        /// <param name="aIsnLinkTranparent">Идентификатор прошлого документа (Не использовать).</param>
        /// <param name="aIsnLinkTranparentPare">Идентификатор прошлого проекта исходящего документа из предоставленной пары (Не использовать).</param>
        /// <param name="aTelNum">Аксесор элемента - Телефон организации-отправителя</param>
        /// <param name="aAccessMode">Код режима доступа </param>
        public static int AddRc(
            string aDueCard,
            int aIsnCab,
            string aDueDocgroup,
            int? aOrderNum,
            string aFreeNum,
            DateTime aDocDate,
            int? aSecurlevel,
            string aConsists,
            string aSpecimen,
            DateTime? aPlanDate,
            DateTime? aFactDate,
            int? aControlState,
            string aAnnotat,
            string aNote,
            string aDuePersonWhos,
            int? aIsnDelivery,
            string aDueOrganiz,
            int? aIsnContact,
            string aCorrespNum,
            DateTime? aCorrespDate,
            string aCorrespSign,
            int? aIsnCitizen,
            int? aIsCollective,
            int? aIsAnonim,
            string aSigns,
            string aDuePersonExe,
            int? aIsnNomenc,
            int? aNothardcopy,
            int? aCito,
            int? aIsnLinkingDoc,
            int? aIsnLinkingPrj,
            int? aIsnClLink,
            string aCopyShablon,
            string aVisas,
            short? aEDocument,
            string aSends,
            string askipcopy_ref_file_isns,
            short? aIsnLinkTranparent,
            short? aIsnLinkTranparentPare,
            string aTelNum,
            short? aAccessMode)
        {
            // Logs the call's arguments under the tag "AddRc" before anything is sent, so the log
            // keeps the input even when the procedure fails.
            ExternalLogger.Write(
                $"aDueCard - {aDueCard}\r\n aIsnCab - {aIsnCab}\r\n aDueDocgroup - {aDueDocgroup}\r\n aOrderNum - {aOrderNum}\r\n aFreeNum - {aFreeNum}\r\n" +
                $"aDocDate - {aDocDate}\r\n aSecurlevel - {aSecurlevel}\r\n aConsists - {aConsists}\r\n aSpecimen - {aSpecimen}\r\n aPlanDate - {aPlanDate}\r\n aFactDate - {aFactDate}\r\n" +
                $"aControlState - {aControlState}\r\n aNote - {aNote}\r\n aDuePersonWhos - {aDuePersonWhos}\r\n aIsnDelivery - {aIsnDelivery}\r\n aDueOrganiz - {aDueOrganiz}\r\n" +
                $"aIsnContact - {aIsnContact}\r\n aCorrespNum - {aCorrespNum}\r\n aCorrespDate - {aCorrespDate}\r\n aCorrespSign - {aCorrespSign}\r\n aIsnCitizen - {aIsnCitizen}\r\n aIsCollective - {aIsCollective}\r\n" +
                $"aIsAnonim - {aIsAnonim}\r\n aSigns - {aSigns}\r\n aDuePersonExe - {aDuePersonExe}\r\n aIsnNomenc - {aIsnNomenc}\r\n aNothardcopy - {aNothardcopy}\r\n  aCito - {aCito}\r\n" +
                $"aIsnLinkingDoc - {aIsnLinkingDoc}\r\n aIsnLinkingPrj - {aIsnLinkingPrj}\r\n aIsnClLink - {aIsnClLink}\r\n aCopyShablon - {aCopyShablon}\r\n  aVisas - {aVisas}\r\n  aEDocument - {aEDocument}\r\n" +
                $"aSends - {aSends}\r\n askipcopy_ref_file_isns - {askipcopy_ref_file_isns}\r\n aIsnLinkTranparent - {aIsnLinkTranparent}\r\n  aIsnLinkTranparentPare - {aIsnLinkTranparentPare}\r\n  aTelNum - {aTelNum}\r\n  aAccessMode - {aAccessMode}\r\n",

                "AddRc");


            // Sent as 0 in the input direction of the in/out aIsn parameter. The card ISN that the
            // procedure produces replaces it and becomes the return value.
            int aIsn = 0;

            Command proc = HeadWrapper.HeadLink.GetProc("ADD_RC");
            // The aIsn parameter uses adParamInputOutput, so its Value can be read after
            // execution; the other parameters are input only.
            proc.Parameters.Append(PG.Get<int>(proc, "aIsn", DataTypeEnum.adInteger, 4, aIsn, ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<string>(proc, "aDueCard", DataTypeEnum.adVarChar, 48, aDueCard));
            proc.Parameters.Append(PG.Get<int>(proc, "aIsnCab", DataTypeEnum.adInteger, 4, aIsnCab));
            proc.Parameters.Append(PG.Get<string>(proc, "aDueDocgroup", DataTypeEnum.adVarChar, 48, aDueDocgroup));
            proc.Parameters.Append(PG.Get<int?>(proc, "aOrderNum", DataTypeEnum.adInteger, 4, aOrderNum));
            proc.Parameters.Append(PG.Get<string>(proc, "aFreeNum", DataTypeEnum.adVarChar, 64, aFreeNum));
            // Dates are sent as 20-character varchar values with the "yyyyMMdd" pattern passed
            // alongside. aPlanDate, aFactDate and aCorrespDate below use the same pattern but
            // accept null.
            proc.Parameters.Append(PG.Get<DateTime>(proc, "aDocDate", DataTypeEnum.adVarChar, 20, aDocDate, "yyyyMMdd"));
            proc.Parameters.Append(PG.Get<int?>(proc, "aSecurlevel", DataTypeEnum.adInteger, 4, aSecurlevel));
            proc.Parameters.Append(PG.Get<string>(proc, "aConsists", DataTypeEnum.adVarChar, 255, aConsists));
            proc.Parameters.Append(PG.Get<string>(proc, "aSpecimen", DataTypeEnum.adVarChar, 64, aSpecimen));
            proc.Parameters.Append(PG.Get<DateTime?>(proc, "aPlanDate", DataTypeEnum.adVarChar, 20, aPlanDate, "yyyyMMdd"));
            proc.Parameters.Append(PG.Get<DateTime?>(proc, "aFactDate", DataTypeEnum.adVarChar, 20, aFactDate, "yyyyMMdd"));
            proc.Parameters.Append(PG.Get<int?>(proc, "aControlState", DataTypeEnum.adInteger, 4, aControlState));
            proc.Parameters.Append(PG.Get<string>(proc, "aAnnotat", DataTypeEnum.adVarChar, 2000, aAnnotat));
            proc.Parameters.Append(PG.Get<string>(proc, "aNote", DataTypeEnum.adVarChar, 2000, aNote));
            proc.Parameters.Append(PG.Get<string>(proc, "aDuePersonWhos", DataTypeEnum.adVarChar, 8000, aDuePersonWhos));
            proc.Parameters.Append(PG.Get<int?>(proc, "aIsnDelivery", DataTypeEnum.adInteger, 4, aIsnDelivery));
            proc.Parameters.Append(PG.Get<string>(proc, "aDueOrganiz", DataTypeEnum.adVarChar, 48, aDueOrganiz));
            proc.Parameters.Append(PG.Get<int?>(proc, "aIsnContact", DataTypeEnum.adInteger, 4, aIsnContact));
            proc.Parameters.Append(PG.Get<string>(proc, "aCorrespNum", DataTypeEnum.adVarChar, 64, aCorrespNum));
            proc.Parameters.Append(PG.Get<DateTime?>(proc, "aCorrespDate", DataTypeEnum.adVarChar, 20, aCorrespDate, "yyyyMMdd"));
            proc.Parameters.Append(PG.Get<string>(proc, "aCorrespSign", DataTypeEnum.adVarChar, 255, aCorrespSign));
            proc.Parameters.Append(PG.Get<int?>(proc, "aIsnCitizen", DataTypeEnum.adInteger, 4, aIsnCitizen));
            proc.Parameters.Append(PG.Get<int?>(proc, "aIsCollective", DataTypeEnum.adInteger, 4, aIsCollective));
            proc.Parameters.Append(PG.Get<int?>(proc, "aIsAnonim", DataTypeEnum.adInteger, 4, aIsAnonim));
            proc.Parameters.Append(PG.Get<string>(proc, "aSigns", DataTypeEnum.adVarChar, 8000, aSigns));
            proc.Parameters.Append(PG.Get<string>(proc, "aDuePersonExe", DataTypeEnum.adVarChar, 8000, aDuePersonExe));
            proc.Parameters.Append(PG.Get<int?>(proc, "aIsnNomenc", DataTypeEnum.adInteger, 4, aIsnNomenc));
            proc.Parameters.Append(PG.Get<int?>(proc, "aNothardcopy", DataTypeEnum.adInteger, 4, aNothardcopy));

            // aCito and aEDocument are always appended, so the parameter count does not change.
            // When SystemVersion compares below "15.3" as a string, DBNull.Value is sent in place
            // of the caller's value. With "15.4" the value goes through; with "14.5" it is
            // replaced, because '4' sorts before '5' in the second character.
            proc.Parameters.Append(
                PG.Get<object>(
                    proc,
                    "aCito",
                    DataTypeEnum.adInteger,
                    4,
                    string.Compare(HeadWrapper.SystemVersion, "15.3") >= 0 ? aCito : DBNull.Value));
            proc.Parameters.Append(PG.Get<int?>(proc, "aIsnLinkingDoc", DataTypeEnum.adInteger, 4, aIsnLinkingDoc));
            proc.Parameters.Append(PG.Get<int?>(proc, "aIsnLinkingPrj", DataTypeEnum.adInteger, 4, aIsnLinkingPrj));
            proc.Parameters.Append(PG.Get<int?>(proc, "aIsnClLink", DataTypeEnum.adInteger, 4, aIsnClLink));
            proc.Parameters.Append(PG.Get<string>(proc, "aCopyShablon", DataTypeEnum.adVarChar, 20, aCopyShablon));
            proc.Parameters.Append(PG.Get<string>(proc, "aVisas", DataTypeEnum.adVarChar, 8000, aVisas));
            proc.Parameters.Append(
                PG.Get<object>(
                    proc,
                    "aEDocument",
                    DataTypeEnum.adSmallInt,
                    2,
                    string.Compare(HeadWrapper.SystemVersion, "15.3") >= 0 ? aEDocument : DBNull.Value));
            proc.Parameters.Append(PG.Get<string>(proc, "aSends", DataTypeEnum.adVarChar, 8000, aSends));

            // The next three parameters are appended only when SystemVersion compares at or above
            // "13.1". Below that they are left out entirely rather than sent as DBNull, so the
            // call carries fewer parameters.
            if (string.Compare(HeadWrapper.SystemVersion, "13.1") >= 0)
            {
                proc.Parameters.Append(PG.Get<string>(proc, "askipcopy_ref_file_isns", DataTypeEnum.adVarChar, 8000, askipcopy_ref_file_isns));
                proc.Parameters.Append(PG.Get<short?>(proc, "aIsnLinkTranparent", DataTypeEnum.adSmallInt, 2, aIsnLinkTranparent));
                proc.Parameters.Append(
                    PG.Get<short?>(proc, "aIsnLinkTranparentPare", DataTypeEnum.adSmallInt, 2, aIsnLinkTranparentPare));
            }

            // aTelNum is appended only when SystemVersion compares at or above "13.2" with
            // string.Compare.
            if (string.Compare(HeadWrapper.SystemVersion, "13.2") >= 0)
            {
                proc.Parameters.Append(PG.Get<string>(proc, "aTelNum", DataTypeEnum.adVarChar, 64, aTelNum));
            }

            // aAccessMode is appended only when SystemVersion compares at or above "14.5". With
            // all three gates passed, it is the last parameter in the list.
            if (string.Compare(HeadWrapper.SystemVersion, "14.5") >= 0)
            {
                proc.Parameters.Append(PG.Get<short?>(proc, "aAccessMode", DataTypeEnum.adSmallInt, 2, aAccessMode));
            }


            // Runs ADD_RC with every parameter appended above. ProcessEx must return before the
            // output is read, so a failed insert throws instead of returning a bogus ISN.
            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();
            // The ISN comes from the output side of the in/out "aIsn" parameter and is converted
            // with Convert.ToInt32. A null Value would become 0.
            aIsn = Convert.ToInt32(proc.Parameters["aIsn"].Value);

            return aIsn;
        }

        /// <summary>
        /// Стандартизированная процедура добавления рубрик в регистрационно-контрольную карточку
        /// </summary>
        public static void ADD_RUBRIC(int rcIns, string codes, string acard)
        {
  
            // Sends the card ISN, the rubric codes (up to 2000 chars) and the card id (48 chars).
            // Here the card id is appended after the codes, unlike the argument order.
            Command proc = HeadWrapper.HeadLink.GetProc("add_rubric");
            proc.Parameters.Append(PG.Get<int>(proc, "aIsnDoc", DataTypeEnum.adInteger, 4, rcIns));
            proc.Parameters.Append(PG.Get<string>(proc, "codes", DataTypeEnum.adVarChar, 2000, codes));
            proc.Parameters.Append(PG.Get<string>(proc, "acard", DataTypeEnum.adVarChar, 48, acard));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

        }

        /// <summary>
        /// Calls edit_ar for the owner ISN with a name of up to 24 chars and a value of up to 2000
        /// chars. No output is read back.
        /// </summary>
        public static void EDIT_AR(int aIsnOwner, string aArName, string aValue)
        {

            // No card id is taken from the caller; the aCard parameter is always sent as null.
            string aCard = null;

            Command proc = HeadWrapper.HeadLink.GetProc("edit_ar");
            proc.Parameters.Append(PG.Get<int>(proc, "aIsnOwner", DataTypeEnum.adInteger, 4, aIsnOwner));
            proc.Parameters.Append(PG.Get<string>(proc, "aArName", DataTypeEnum.adVarChar, 24, aArName));
            proc.Parameters.Append(PG.Get<string>(proc, "aCard", DataTypeEnum.adVarChar, 48, aCard));
            proc.Parameters.Append(PG.Get<string>(proc, "aValue", DataTypeEnum.adVarChar, 2000, aValue));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

        }

        /// <summary>
        /// Стандартизированная процедура редактирования информации об отправке.
        /// </summary>
        /// <param name="a_isn_doc">Исн карточки</param>
        /// <param name="a_isn_ref_send">Исн отправки</param>
        /// <param name="a_card">Идент. карточки</param>
        /// <param name="a_cab">Исн кабинета</param>
        /// <param name="a_isn_contact">Исн контакта</param>
        /// <param name="a_send_date">Дата отправления</param>
        /// <param name="a_send_person">Отправитель</param>
        /// <param name="a_isn_delivery">Исн способа доставки</param>
        /// <param name="a_sending_type">Назначение отправлки</param>
        /// <param name="a_note">Примечания</param>
        /// <param name="a_reg_n">Номер рег.док. в выбр.организации</param>
        /// <param name="a_reg_date">Дата рег.док. в выбр.организации.</param>
        /// <param name="a_answer">Признак получения ответного письма.</param>
        public static void EDIT_OUTER_SEND(
            int a_isn_doc,
            object a_isn_ref_send,
            string a_card,
            int? a_cab,
            object a_isn_contact,
            object a_send_date,
            object a_send_person,
            object a_isn_delivery,
            int a_sending_type,
            string a_note,
            object a_reg_n,
            object a_reg_date,
            int a_answer)
        {


            // Several arguments are typed object so the caller can pass DBNull.Value or a value
            // for the same parameter. The send date is the only one reshaped before it is
            // appended.
            Command proc = HeadWrapper.HeadLink.GetProc("edit_outer_send");

            proc.Parameters.Append(PG.Get<int>(proc, "a_isn_doc", DataTypeEnum.adInteger, 4, a_isn_doc));
            proc.Parameters.Append(PG.Get<object>(proc, "a_isn_ref_send", DataTypeEnum.adInteger, 4, a_isn_ref_send));
            proc.Parameters.Append(PG.Get<string>(proc, "a_card", DataTypeEnum.adVarChar, 48, a_card));
            proc.Parameters.Append(PG.Get<int?>(proc, "a_cab", DataTypeEnum.adInteger, 4, a_cab));
            proc.Parameters.Append(PG.Get<object>(proc, "a_isn_contact", DataTypeEnum.adInteger, 4, a_isn_contact));


            // The returned value is compared against DBNull.Value; otherwise its first 15
            // characters are kept and "00" is appended. For text in the "yyyyMMdd HH:mm:ss"
            // pattern passed here, 15 characters reach the colon after the minutes, so the seconds
            // become "00" and the result stays 17 characters.
            var a_send_dateFormatted = PG.FormatValue(a_send_date, 20, "yyyyMMdd HH:mm:ss");
            proc.Parameters.Append(
                PG.Get<object>(proc, "a_send_date", DataTypeEnum.adVarChar, 20, a_send_dateFormatted == DBNull.Value ? DBNull.Value : a_send_dateFormatted.Substring(0, 15) + "00"));

            proc.Parameters.Append(PG.Get<object>(proc, "a_send_person", DataTypeEnum.adVarChar, 64, a_send_person));
            proc.Parameters.Append(PG.Get<object>(proc, "a_isn_delivery", DataTypeEnum.adInteger, 4, a_isn_delivery));
            proc.Parameters.Append(PG.Get<int>(proc, "a_sending_type", DataTypeEnum.adInteger, 4, a_sending_type));
            proc.Parameters.Append(PG.Get<string>(proc, "a_note", DataTypeEnum.adVarChar, 2000, a_note));
            proc.Parameters.Append(PG.Get<object>(proc, "a_reg_n", DataTypeEnum.adVarChar, 64, a_reg_n));
            // The registration date is sent as a 20-character varchar with only the "yyyyMMdd"
            // pattern, so no time part is requested for it.
            proc.Parameters.Append(PG.Get<object>(proc, "a_reg_date", DataTypeEnum.adVarChar, 20, a_reg_date, "yyyyMMdd"));
            proc.Parameters.Append(PG.Get<int>(proc, "a_answer", DataTypeEnum.adInteger, 4, a_answer));


            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();



        }

        /// <summary>
        /// Runs the same edit_outer_send procedure with the same parameters as EDIT_OUTER_SEND. The
        /// difference is that the send date arrives as DateTime? and its seconds are not zeroed.
        /// </summary>
        public static void edit_outer_send(
            int a_isn_doc,
            object a_isn_ref_send,
            string a_card,
            int? a_cab,
            object a_isn_contact,
            DateTime? aDate,
            object a_send_person,
            object a_isn_delivery,
            int a_sending_type,
            string a_note,
            object a_reg_n,
            object a_reg_date,
            int a_answer)
        {


            Command proc = HeadWrapper.HeadLink.GetProc("edit_outer_send");

            proc.Parameters.Append(PG.Get<int>(proc, "a_isn_doc", DataTypeEnum.adInteger, 4, a_isn_doc));
            proc.Parameters.Append(PG.Get<object>(proc, "a_isn_ref_send", DataTypeEnum.adInteger, 4, a_isn_ref_send));
            proc.Parameters.Append(PG.Get<string>(proc, "a_card", DataTypeEnum.adVarChar, 48, a_card));
            proc.Parameters.Append(PG.Get<int?>(proc, "a_cab", DataTypeEnum.adInteger, 4, a_cab));
            proc.Parameters.Append(PG.Get<object>(proc, "a_isn_contact", DataTypeEnum.adInteger, 4, a_isn_contact));


            // The value is passed on as returned unless it equals DBNull.Value. There is no
            // Substring step here, so seconds in the "yyyyMMdd HH:mm:ss" text are kept.
            var dateStr = PG.FormatValue(aDate, 20, "yyyyMMdd HH:mm:ss");
            proc.Parameters.Append(PG.Get(proc, "a_send_date", DataTypeEnum.adVarChar, 20,
                dateStr == DBNull.Value ? DBNull.Value : dateStr));

            proc.Parameters.Append(PG.Get<object>(proc, "a_send_person", DataTypeEnum.adVarChar, 64, a_send_person));
            proc.Parameters.Append(PG.Get<object>(proc, "a_isn_delivery", DataTypeEnum.adInteger, 4, a_isn_delivery));
            proc.Parameters.Append(PG.Get<int>(proc, "a_sending_type", DataTypeEnum.adInteger, 4, a_sending_type));
            proc.Parameters.Append(PG.Get<string>(proc, "a_note", DataTypeEnum.adVarChar, 2000, a_note));
            proc.Parameters.Append(PG.Get<object>(proc, "a_reg_n", DataTypeEnum.adVarChar, 64, a_reg_n));
            proc.Parameters.Append(PG.Get<object>(proc, "a_reg_date", DataTypeEnum.adVarChar, 20, a_reg_date,
                "yyyyMMdd"));
            proc.Parameters.Append(PG.Get<int>(proc, "a_answer", DataTypeEnum.adInteger, 4, a_answer));


            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

        }




        /// <summary>
        /// Процедура резервирования рег. номера /поручения/документа. сли указать код кабинета,
        /// то нумерация будет идти по группе документов и кабинету, в противном случае только по группе документов
        /// </summary>
        public static void RESERVE_NUM(string docGroupDue, int year, string cardId, ref int? orderNum, ref string freeNum)
        {
            // The session id is always sent as null; no caller value reaches it.
            string aSessionId = null;

            Command proc = HeadWrapper.HeadLink.GetProc("RESERVE_NUM");

            // The operation code "N" is sent in a 2-character varchar. ReturnNum sends "R" to a
            // different procedure, RETURN_NUM.
            proc.Parameters.Append(PG.Get<string>(proc, "aOper", DataTypeEnum.adVarChar, 2, "N"));
            proc.Parameters.Append(PG.Get<string>(proc, "aDueDocgroup", DataTypeEnum.adVarChar, 48, docGroupDue));
            proc.Parameters.Append(PG.Get<int>(proc, "aYear", DataTypeEnum.adInteger, 4, year));
            proc.Parameters.Append(PG.Get<string>(proc, "card_id", DataTypeEnum.adVarChar, 48, cardId));
            // aOrderNum and aFreeNum are in/out. The caller's current values go in, and the values
            // that the procedure reports come back out through the ref arguments.
            proc.Parameters.Append(PG.Get<int?>(proc, "aOrderNum", DataTypeEnum.adInteger, 4, orderNum, ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<string>(proc, "aFreeNum", DataTypeEnum.adVarChar, 64, freeNum, ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<string>(proc, "aSessionId", DataTypeEnum.adVarChar, 255, aSessionId));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

            // Both ref arguments are overwritten only after ProcessEx has passed, so on error the
            // caller keeps its original values. A null numeric Value converts to 0, and
            // Convert.ToString turns null into an empty string.
            orderNum = Convert.ToInt32(proc.Parameters["aOrderNum"].Value);
            freeNum = Convert.ToString(proc.Parameters["aFreeNum"].Value);
        }


        /// <summary>
        /// освобождение рег. номера /поручения/документа
        /// </summary>
        public static void ReturnNum(string docGroupDue, int year, int orderNum)
        {
            // The free-text number is always sent as null. Only the numeric order number
            // identifies what is returned.
            string aFreeNum = null;


            Command proc = HeadWrapper.HeadLink.GetProc("RETURN_NUM");

            // "R" goes to RETURN_NUM with the document group, year and order number. There is no
            // card id or session parameter here, unlike RESERVE_NUM.
            proc.Parameters.Append(PG.Get<string>(proc, "aOper", DataTypeEnum.adVarChar, 2, "R"));
            proc.Parameters.Append(PG.Get<string>(proc, "aDueDocgroup", DataTypeEnum.adVarChar, 48, docGroupDue));
            proc.Parameters.Append(PG.Get<int>(proc, "aYear", DataTypeEnum.adInteger, 4, year));

            // orderNum is non-nullable here, so a number is always sent, and it is input only.
            proc.Parameters.Append(PG.Get<int>(proc, "aOrderNum", DataTypeEnum.adInteger, 4, orderNum));
            proc.Parameters.Append(PG.Get<string>(proc, "aFreeNum", DataTypeEnum.adVarChar, 64, aFreeNum));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();



        }

        /// <summary>
        /// Добавление/редактирование/удаление бинарного файла, присоединенного к регистрационно-контрольной карточке версий 13.3 и выше
        /// </summary>
        public static void ChangeFileLockFlag(
            ref int? fileIsn,
            int rcIsn,
            int aKind_Doc,
            string extension,
            string description,
            bool isLocked,
            bool isGreater172)
        {
            // Category, security level and access list are sent as null, so this call only changes
            // the lock flag and the descriptive fields passed in.
            object aSecur = null;
            object aCategory = null;
            object aFileAccessDues = null;
            // The bool is mapped to 1 when locked and 0 when unlocked, as aLockFlag expects an
            // integer.
            int lockFlag = isLocked ? 1 : 0;
            int fileSize = 0;

            Command proc = HeadWrapper.HeadLink.GetProc("SAVE_FILE_WF");
            // The action code is fixed at 3. fileIsn is sent input only and is never assigned
            // here, so the ref argument comes back unchanged.
            proc.Parameters.Append(PG.Get<int>(proc, "action", DataTypeEnum.adInteger, 4, 3));
            // A null fileIsn is passed on as a nullable int, so the procedure receives no file ISN
            // in that case.
            proc.Parameters.Append(PG.Get<int?>(proc, "aISN_REF_FILE", DataTypeEnum.adInteger, 4, fileIsn));
            proc.Parameters.Append(PG.Get<int>(proc, "aISN_RC", DataTypeEnum.adInteger, 4, rcIsn));
            proc.Parameters.Append(PG.Get<int>(proc, "aKind_Doc", DataTypeEnum.adInteger, 4, aKind_Doc));
            proc.Parameters.Append(PG.Get<string>(proc, "aFileExt", DataTypeEnum.adVarChar, 255, extension));
            proc.Parameters.Append(PG.Get<string>(proc, "aDescription", DataTypeEnum.adVarChar, 255, description));

            proc.Parameters.Append(PG.Get<object>(proc, "aCategory", DataTypeEnum.adVarChar, 64, aCategory));
            proc.Parameters.Append(PG.Get<object>(proc, "aSecur", DataTypeEnum.adInteger, 4, aSecur));
            proc.Parameters.Append(PG.Get<int>(proc, "aLockFlag", DataTypeEnum.adInteger, 4, lockFlag));
            proc.Parameters.Append(PG.Get<int>(proc, "aFileSize", DataTypeEnum.adInteger, 4, fileSize));
            proc.Parameters.Append(PG.Get<object>(proc, "aFileAccessDues", DataTypeEnum.adVarChar, 8000, aFileAccessDues));
            // aDontDelFlag is always 0, and aFileSize is always 0 from the local above.
            proc.Parameters.Append(PG.Get<int>(proc, "aDontDelFlag", DataTypeEnum.adInteger, 4, 0));
            
            // aApply_eds = 1 is appended only when the caller says the server is newer. Otherwise
            // the parameter is left out entirely, and the list ends at aDontDelFlag.
            if (isGreater172)
                proc.Parameters.Append(PG.Get<int>(proc, "aApply_eds", DataTypeEnum.adInteger, 4, 1));
            

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

        }

        /// <summary>
        /// Процедура добавления/исправления/удаления информации о контакте
        /// </summary>
        public static void SAVE_CONTACT_WEB(
            string as_oper,
            ref int al_isn_contact,
            string as_due,
            string as_due_organiz,
            string as_surname,
            string as_surname_dp,
            string as_duty,
            string as_department,
            string aPhoneLocal,
            string aPhone,
            string aFax,
            string aEmail,
            string aNote)
        {

            // The operation code, contact ISN, contact code and the surname_dp field are in/out.
            // Only the contact ISN is copied back to the caller.
            Command proc = HeadWrapper.HeadLink.GetProc("SAVE_CONTACT_WEB");
            // as_oper is sized to 3 characters and is also read below to detect an update.
            proc.Parameters.Append(PG.Get<string>(proc, "as_oper", DataTypeEnum.adVarChar, 3, as_oper, ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<int>(proc, "al_isn_contact", DataTypeEnum.adInteger, 4, al_isn_contact, ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<string>(proc, "as_due", DataTypeEnum.adVarChar, 48, as_due, ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<string>(proc, "as_due_organiz", DataTypeEnum.adVarChar, 48, as_due_organiz));
            proc.Parameters.Append(PG.Get<string>(proc, "as_surname", DataTypeEnum.adVarChar, 64, as_surname));
            proc.Parameters.Append(PG.Get<string>(proc, "as_surname_dp", DataTypeEnum.adVarChar, 64, as_surname_dp, ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<string>(proc, "as_duty", DataTypeEnum.adVarChar, 255, as_duty));
            proc.Parameters.Append(PG.Get<string>(proc, "as_department", DataTypeEnum.adVarChar, 255, as_department));
            proc.Parameters.Append(PG.Get<string>(proc, "aPhoneLocal", DataTypeEnum.adVarChar, 24, aPhoneLocal));
            proc.Parameters.Append(PG.Get<string>(proc, "aPhone", DataTypeEnum.adVarChar, 24, aPhone));
            proc.Parameters.Append(PG.Get<string>(proc, "aFax", DataTypeEnum.adVarChar, 24, aFax));
            proc.Parameters.Append(PG.Get<string>(proc, "aEmail", DataTypeEnum.adVarChar, 64, aEmail));
            proc.Parameters.Append(PG.Get<string>(proc, "aNote", DataTypeEnum.adVarChar, 2000, aNote));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

            // The ISN is copied back before the update check, so even if that check throws, the
            // ref argument already holds the procedure's value.
            al_isn_contact = Convert.ToInt32(proc.Parameters["al_isn_contact"].Value);

            // ProcessEx has already thrown on a nonzero ErrCode, so in practice this runs for
            // every successful call whose operation upper-cases to "U". A lower-case "u" also
            // qualifies.
            if (HeadWrapper.HeadLink.ErrCode == 0 && as_oper.ToUpper() == "U")
            {
                // The contact is read back through a separate query to confirm that the update
                // really reached the database. A null result skips the check and returns normally.
                var updatedContact = SqlQueries.GetContact(al_isn_contact);
                if (updatedContact != null)
                {
                    // Both comparisons ignore case: "abc" against "ABC" counts as equal. A null
                    // Post and a null or empty duty both become an empty string, so they match.
                    if (updatedContact.Surname.ToLower() != as_surname.ToLower() ||
                        (updatedContact.Post ?? string.Empty).ToLower() != (as_duty ?? string.Empty).ToLower())
                    {
                        // The message says the database did not change and asks the user to check
                        // their permissions in the document system. It is raised even though the
                        // procedure itself reported no error.
                        throw new Exception(
                            "При выполнении хранимой процедуры \"SAVE_CONTACT_WEB\" БД не притерпела изменений. Проверьте наличие прав в СЭД Дело для выполнения операции.");
                    }
                }
            }
        }
        
        /// <summary>
        /// Generic file operation whose action comes from SaveFileWfAction. Unlike
        /// ChangeFileLockFlag, it passes the file name instead of an extension, sends the caller's
        /// category, security level and access list, and returns the file ISN through the ref
        /// argument.
        /// </summary>
        public static void SAVE_FILE_WF(
            ref int? fileIsn,
            int rcIsn,
            int aKind_Doc,
            string description,
            string category,
            int? securLevel,
            int? lockFlag,
            string accessDues,
            int? dontDelFlag,
            string fileName,
            SaveFileWfAction action,
            bool isGreater172)
        {
            // The enum is cast to its underlying int, which is what the action parameter receives.
            var actionSql = (int)action;
            Command proc = HeadWrapper.HeadLink.GetProc("SAVE_FILE_WF");
            proc.Parameters.Append(PG.Get<int>(proc, "action", DataTypeEnum.adInteger, 4, actionSql));
            // aISN_REF_FILE is in/out. A null fileIsn can go in, and the procedure's output is
            // read back below.
            proc.Parameters.Append(PG.Get<int?>(proc, "aISN_REF_FILE", DataTypeEnum.adInteger, 4, fileIsn, ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<int>(proc, "aISN_RC", DataTypeEnum.adInteger, 4, rcIsn));
            proc.Parameters.Append(PG.Get<int>(proc, "aKind_Doc", DataTypeEnum.adInteger, 4, aKind_Doc));
            proc.Parameters.Append(PG.Get<string>(proc, "aDescription", DataTypeEnum.adVarChar, 255, description));

            proc.Parameters.Append(PG.Get<string>(proc, "aCategory", DataTypeEnum.adVarChar, 64, category));
            proc.Parameters.Append(PG.Get<int?>(proc, "aSecur", DataTypeEnum.adInteger, 4, securLevel));
            proc.Parameters.Append(PG.Get<int?>(proc, "aLockFlag", DataTypeEnum.adInteger, 4, lockFlag));
            proc.Parameters.Append(PG.Get<string>(proc, "aFileAccessDues", DataTypeEnum.adVarChar, 8000, accessDues));
            proc.Parameters.Append(PG.Get<int?>(proc, "aDontDelFlag", DataTypeEnum.adInteger, 4, dontDelFlag));
            // The file name can be up to 2000 characters. The lock, security and do-not-delete
            // flags stay nullable, so null values are passed on as they are.
            proc.Parameters.Append(PG.Get<string>(proc, "aFilename", DataTypeEnum.adVarChar, 2000, fileName));
            if (isGreater172)
                proc.Parameters.Append(PG.Get<int>(proc, "aApply_eds", DataTypeEnum.adInteger, 4, 1));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

            // The output is read only after ProcessEx, so a failed call leaves fileIsn as the
            // caller passed it.
            var outFileIsn = proc.Parameters["aISN_REF_FILE"].Value;
            // When the output is null or DBNull, a second query fetches the ISN of the card's last
            // attached file, and that can itself be null. Otherwise the output is converted to
            // int. This fallback is how a call without a returned ISN still yields one.
            fileIsn = outFileIsn == null || outFileIsn == DBNull.Value ? GetLastFileIsn(rcIsn) : Convert.ToInt32(outFileIsn);


        }

        /// <summary>
        /// Процедура загрузки блоба электронной цифровой подписи
        /// </summary>
        public static void IMPORT_FILE_EDS(
            int fileIsn,
            string edsData,
            int? signKindIsn,
            string signer,
            DateTime? signDate,
            string signText)
        {
            // The byte count and the byte array come from the same Encoding.Default, so the binary
            // parameter's size matches the array length. A null edsData makes GetByteCount throw
            // ArgumentNullException before any procedure call.
            var a_eds_body_length = Encoding.Default.GetByteCount(edsData);
            // The signature text is sent as bytes through a_eds_body_blob and not as text.
            var a_eds_body_blob_file = Encoding.Default.GetBytes(edsData);

            Command proc = HeadWrapper.HeadLink.GetProc("import_file_eds");
            proc.Parameters.Append(PG.Get<int>(proc, "aIsnRefFile", DataTypeEnum.adInteger, 4, fileIsn));
            // The text body parameter is always DBNull with size 1; the data travels only in the
            // binary parameter that follows.
            proc.Parameters.Append(PG.Get<object>(proc, "aEdsBody", DataTypeEnum.adLongVarChar, 1, DBNull.Value));
            // The size argument is the exact byte count from above, so an empty string gives a
            // zero-length binary parameter.
            proc.Parameters.Append(PG.Get<byte[]>(proc, "a_eds_body_blob", DataTypeEnum.adLongVarBinary, a_eds_body_length, a_eds_body_blob_file));
            proc.Parameters.Append(PG.Get<int?>(proc, "a_isn_sign_kind", DataTypeEnum.adInteger, 4, signKindIsn));
            proc.Parameters.Append(PG.Get<string>(proc, "a_certificate_owner", DataTypeEnum.adVarChar, 255, signer));
            // The signing date goes as an adDBTimeStamp input and not as formatted text, unlike
            // the varchar dates elsewhere in this class.
            proc.Parameters.Append(PG.Get<DateTime?>(proc, "a_signing_date", DataTypeEnum.adDBTimeStamp, 7, signDate, ParameterDirectionEnum.adParamInput));
            proc.Parameters.Append(PG.Get<string>(proc, "a_sign_text", DataTypeEnum.adVarChar, 255, signText));
            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();
        }

        /// <summary>
        /// Процедура добавления/исправления/удаления информации о контактной организации
        /// </summary>
        public static void SAVE_ORGANIZ_WEB(
            string aOper,
            ref int aIsn,
            ref string aDue,
            object aHighNode,
            object aClassifName,
            object zipCode,
            object city,
            object address,
            object aFullname,
            object aOkpo,
            object inn,
            object aDue_region,
            object email,
            object aMailForAll,
            object aIsnAddrCategory,
            object note)
        {
            // The check is case-sensitive: only "I", "G" and "GU" reset the ISN to 0 and the code
            // to an empty string before sending. Any other code, such as "i", keeps the caller's
            // values.
            if (aOper == "I" || aOper == "G" || aOper == "GU")
            {
                // The caller's ref variables are overwritten here, before the procedure runs. If
                // the call then fails, they stay 0 and empty and do not revert.
                aIsn = 0;
                aDue = "";
            }

            Command proc = HeadWrapper.HeadLink.GetProc("SAVE_ORGANIZ_WEB");

            // aOper, aIsn and aDue are in/out. The ISN and code that come back are copied to the
            // ref arguments below; the returned operation code is not read.
            proc.Parameters.Append(PG.Get<string>(proc, "aOper", DataTypeEnum.adVarChar, 3, aOper,
                ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<int>(proc, "aIsn", DataTypeEnum.adInteger, 4, aIsn,
                ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<string>(proc, "aDue", DataTypeEnum.adVarChar, 48, aDue,
                ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<object>(proc, "aHighNode", DataTypeEnum.adVarChar, 48, aHighNode));
            proc.Parameters.Append(PG.Get<object>(proc, "aClassifName", DataTypeEnum.adVarChar, 255, aClassifName));
            proc.Parameters.Append(PG.Get<object>(proc, "aZipCode", DataTypeEnum.adChar, 12, zipCode));
            proc.Parameters.Append(PG.Get<object>(proc, "aCity", DataTypeEnum.adVarChar, 255, city));
            proc.Parameters.Append(PG.Get<object>(proc, "aAddress", DataTypeEnum.adVarChar, 255, address));
            proc.Parameters.Append(PG.Get<object>(proc, "aFullname", DataTypeEnum.adVarChar, 255, aFullname));
            proc.Parameters.Append(PG.Get<object>(proc, "aOkpo", DataTypeEnum.adVarChar, 8, aOkpo));
            proc.Parameters.Append(PG.Get<object>(proc, "aInn", DataTypeEnum.adVarChar, 64, inn));
            proc.Parameters.Append(PG.Get<object>(proc, "aDue_region", DataTypeEnum.adVarChar, 48, aDue_region));
            proc.Parameters.Append(PG.Get<object>(proc, "aEmail", DataTypeEnum.adVarChar, 64, email));
            proc.Parameters.Append(PG.Get<object>(proc, "aMailForAll", DataTypeEnum.adInteger, 4, aMailForAll));
            proc.Parameters.Append(PG.Get<object>(proc, "aIsnAddrCategory", DataTypeEnum.adInteger, 4,
                aIsnAddrCategory));
            proc.Parameters.Append(PG.Get<object>(proc, "aNote", DataTypeEnum.adVarChar, 255, note));


            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

            // Both values are read only after ProcessEx. A null code Value becomes an empty string
            // through Convert.ToString.
            aIsn = Convert.ToInt32(proc.Parameters["aIsn"].Value);
            aDue = Convert.ToString(proc.Parameters["aDue"].Value);
        }

        /// <summary>
        /// Процедура добавления сопроводительного письма в регистрационно-контрольную карточку входящего/исходящего/внутреннего документа
        /// </summary>
        public static void ADD_COVER_DOC(
            int aIsnDoc,
            string aCodes,
            string aCorrespNums,
            string aCorrespDates,
            string aIsnsContact,
            string aCorrespSigns,
            string aAnnotats,
            string aNotes)
        {
            // The card id, cabinet and paper-composition fields are always sent as null; the
            // method has no arguments for them.
            string aCard = null;
            int? aCab = null;
            string aConsists = null;

            Command proc = HeadWrapper.HeadLink.GetProc("add_cover_doc");
            proc.Parameters.Append(PG.Get<int>(proc, "aIsnDoc", DataTypeEnum.adInteger, 4, aIsnDoc));
            proc.Parameters.Append(PG.Get<string>(proc, "aCard", DataTypeEnum.adVarChar, 48, aCard));
            proc.Parameters.Append(PG.Get<int?>(proc, "aCab", DataTypeEnum.adInteger, 4, aCab));
            proc.Parameters.Append(PG.Get<string>(proc, "aCodes", DataTypeEnum.adVarChar, 8000, aCodes));
            proc.Parameters.Append(PG.Get<string>(proc, "aCorrespNums", DataTypeEnum.adVarChar, 8000, aCorrespNums));
            proc.Parameters.Append(PG.Get<string>(proc, "aCorrespDates", DataTypeEnum.adVarChar, 8000, aCorrespDates));
            proc.Parameters.Append(PG.Get<string>(proc, "aCorrespSigns", DataTypeEnum.adVarChar, 8000, aCorrespSigns));
            proc.Parameters.Append(PG.Get<string>(proc, "aAnnotats", DataTypeEnum.adVarChar, 2000, aAnnotats));
            proc.Parameters.Append(PG.Get<string>(proc, "aConsists", DataTypeEnum.adVarChar, 2000, aConsists));
            proc.Parameters.Append(PG.Get<string>(proc, "aNotes", DataTypeEnum.adVarChar, 2000, aNotes));
            // aIsnsContact is appended last, after aNotes, even though it is the fifth argument of
            // the method. The append order follows the procedure's parameter names, not the
            // signature.
            proc.Parameters.Append(PG.Get<string>(proc, "aIsnsContact", DataTypeEnum.adVarChar, 8000, aIsnsContact));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

        }

        /// <summary>
        /// Sends the card ISN, card id, cabinet, codes, nomenclature ISN, the original and copy
        /// lists, and two integer flags to add_journal. No output is read back.
        /// </summary>
        public static void ADD_JOURNAL(
            int aIsnDoc,
            string aCard,
            int aCab,
            string aCodes,
            int? aIsnNomenc,
            object aDates,
            string aFlagsOriginal,
            string aOrigNums,
            string aCopyNums,
            int aClearFldr6,
            int aDescructFlag)
        {
            Command proc = HeadWrapper.HeadLink.GetProc("add_journal");

            proc.Parameters.Append(PG.Get<int>(proc, "aIsnDoc", DataTypeEnum.adInteger, 4, aIsnDoc));
            proc.Parameters.Append(PG.Get<string>(proc, "aCard", DataTypeEnum.adVarChar, 48, aCard));
            proc.Parameters.Append(PG.Get<int>(proc, "aCab", DataTypeEnum.adInteger, 4, aCab));
            proc.Parameters.Append(PG.Get<string>(proc, "aCodes", DataTypeEnum.adVarChar, 2000, aCodes));
            proc.Parameters.Append(PG.Get<int?>(proc, "aIsnNomenc", DataTypeEnum.adInteger, 4, aIsnNomenc));
            // aDates is typed object and sent as a 20-character varchar with the "yyyyMMdd
            // HH:mm:ss" pattern. That pattern needs 17 characters, so it fits within the size.
            proc.Parameters.Append(PG.Get<object>(proc, "aDates", DataTypeEnum.adVarChar, 20, aDates, "yyyyMMdd HH:mm:ss"));
            proc.Parameters.Append(PG.Get<string>(proc, "aFlagsOriginal", DataTypeEnum.adVarChar, 2000, aFlagsOriginal));
            proc.Parameters.Append(PG.Get<string>(proc, "aOrigNums", DataTypeEnum.adVarChar, 2000, aOrigNums));
            proc.Parameters.Append(PG.Get<string>(proc, "aCopyNums", DataTypeEnum.adVarChar, 2000, aCopyNums));
            proc.Parameters.Append(PG.Get<int>(proc, "aClearFldr6", DataTypeEnum.adInteger, 4, aClearFldr6));
            proc.Parameters.Append(PG.Get<int>(proc, "aDescructFlag", DataTypeEnum.adInteger, 4, aDescructFlag));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

        }

        /// <summary>
        /// Процедура добавления/исправления/удаления информации о физическом лице в справочнике контактных организаций
        /// </summary>
        public static void SAVE_CITIZEN_WEB(
            string aOper,
            ref int aIsn,
            string aSurname,
            string aZipCode,
            string aCity,
            string aAddress,
            string aDue_region,
            string aIsn_Addr_Category,
            string aCitstatusCl_Due,
            string aEmail,
            string aPhone,
            string aNote,
            string aInn,
            string aSnils,
            int? aSex,
            string aSeries,
            string aNPasport,
            string aGiven)
        {
 
            // The command is created before logging, but no parameters are appended until the log
            // entry is written.
            Command proc = HeadWrapper.HeadLink.GetProc( "save_citizen_web");
            // Writes every argument under the tag "SAVE_CITIZEN_WEB", including the ref aIsn value
            // as it stands before the call.
            ExternalLogger.Write(
                "save_citizen_web:\r\n" +
                "aOper: " + aOper + "\r\n" +
                $"aIsn: {aIsn}\r\n" +
                "aSurname: " + aSurname + "\r\n" +
                "aZipCode: " + aZipCode + "\r\n" +
                "aCity: " + aCity + "\r\n" +
                "aAddress: " + aAddress + "\r\n" +
                "aDue_region: " + aDue_region + "\r\n" +
                "aIsn_Addr_Category: " + aIsn_Addr_Category + "\r\n" +
                "aCitstatusCl_Due: " + aCitstatusCl_Due + "\r\n" +
                "aEmail: " + aEmail + "\r\n" +
                "aPhone: " + aPhone + "\r\n" +
                "aNote: " + aNote + "\r\n" +
                "aInn: " + aInn + "\r\n" +
                "aSnils: " + aSnils + "\r\n" +
                $"aSex: {aSex}\r\n" +
                "aSeries: " + aSeries + "\r\n" +
                "aNPasport: " + aNPasport + "\r\n" +
                "aGiven: " + aGiven,

                "SAVE_CITIZEN_WEB");

            proc.Parameters.Append(PG.Get<string>(proc, "aOper", DataTypeEnum.adVarChar, 3, aOper, ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<int>(proc, "aIsn", DataTypeEnum.adInteger, 4, aIsn,  ParameterDirectionEnum.adParamInputOutput));
            proc.Parameters.Append(PG.Get<string>(proc, "aSurname", DataTypeEnum.adVarChar, 64, aSurname));
            proc.Parameters.Append(PG.Get<string>(proc, "aZipCode", DataTypeEnum.adChar, 12, aZipCode));
            proc.Parameters.Append(PG.Get<string>(proc, "aCity", DataTypeEnum.adVarChar, 255, aCity));
            proc.Parameters.Append(PG.Get<string>(proc, "aAddress", DataTypeEnum.adVarChar, 255, aAddress));
            proc.Parameters.Append(PG.Get<string>(proc, "aDue_region", DataTypeEnum.adVarChar, 48, aDue_region));

            // The address category arrives as a string but is sent as a nullable integer. Text
            // that does not parse leaves the parameter null.
            int? aIsnAddrCategory = null;
            int num;
            // int.TryParse accepts surrounding whitespace and a sign, so " 7 " gives 7. Null, an
            // empty string or "7a" give false, and the parameter stays null.
            if (int.TryParse(aIsn_Addr_Category, out num))
            {
                aIsnAddrCategory = num;
            }

            proc.Parameters.Append(PG.Get<int?>(proc, "aIsn_Addr_Category", DataTypeEnum.adInteger, 4, aIsnAddrCategory));

            proc.Parameters.Append(PG.Get<string>(proc, "aCitstatusCl_Due", DataTypeEnum.adVarChar, 48, aCitstatusCl_Due));
            proc.Parameters.Append(PG.Get<string>(proc, "aEmail", DataTypeEnum.adVarChar, 64, aEmail));
            proc.Parameters.Append(PG.Get<string>(proc, "aPhone", DataTypeEnum.adVarChar, 64, aPhone));
            proc.Parameters.Append(PG.Get<string>(proc, "aNote", DataTypeEnum.adVarChar, 255, aNote));
            proc.Parameters.Append(PG.Get<string>(proc, "aInn", DataTypeEnum.adVarChar, 64, aInn));
            proc.Parameters.Append(PG.Get<string>(proc, "aSnils", DataTypeEnum.adVarChar, 14, aSnils));
            proc.Parameters.Append(PG.Get<int?>(proc, "aSex", DataTypeEnum.adSmallInt, 4, aSex));
            proc.Parameters.Append(PG.Get<string>(proc, "aSeries", DataTypeEnum.adVarChar, 64, aSeries));
            proc.Parameters.Append(PG.Get<string>(proc, "aNPasport", DataTypeEnum.adVarChar, 64, aNPasport));
            proc.Parameters.Append(PG.Get<string>(proc, "aGiven", DataTypeEnum.adVarChar, 255, aGiven));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

            // Only aIsn is read back, after ProcessEx. The in/out aOper output is ignored.
            aIsn = Convert.ToInt32(proc.Parameters["aIsn"].Value);
        }

        /// <summary>
        /// Logs all arguments under the tag "ADD_SEND", then sends them to add_send. Most
        /// list-valued arguments are strings of up to 8000 characters, and the procedure returns
        /// nothing.
        /// </summary>
        public static void ADD_SEND(
            int rcIsn,
            string cardDue,
            int? cab,
            ClassifKind classif,
            string adrCodes,
            string flagsOriginal,
            string origNums,
            string copyNums,
            string dateSent,
            string sendPerson,
            string deliveryIsn,
            int? sendingType,
            string contactsIsns,
            string notes,
            string consist)
        {
            // Logging comes before the procedure call, so the input is recorded even when add_send
            // fails.
            ExternalLogger.Write(
                "add_send:\r\n" +
                $"rcIsn: {rcIsn}\r\n" +
                "cardDue: " + cardDue + "\r\n" +
                $"cab: {cab}\r\n" +
                $"classif: {classif}\r\n" +
                $"adrCodes: {adrCodes}\r\n" +
                $"flagsOriginal: {flagsOriginal}\r\n" +
                $"origNums: {origNums}\r\n" +
                $"copyNums: {copyNums}\r\n" +
                $"dateSent: {dateSent}\r\n" +
                $"sendPerson: {sendPerson}\r\n" +
                $"deliveryIsn: {deliveryIsn}\r\n" +
                $"sendingType: {sendingType}\r\n" +
                $"contactsIsns: {contactsIsns}\r\n" +
                $"notes: {notes}\r\n" +
                $"consist: {consist}",
                "ADD_SEND");


            // The enum value is sent by its member name. Enum.GetName returns null for a value
            // that has no defined member, and that null is then passed as aClassif.
            var classifString =
                Enum.GetName(typeof(ClassifKind),classif);
            Command proc = HeadWrapper.HeadLink.GetProc("add_send");
            proc.Parameters.Append(PG.Get<int>(proc, "aIsnDoc", DataTypeEnum.adInteger, 4, rcIsn));
            proc.Parameters.Append(PG.Get<string>(proc, "aCardDue", DataTypeEnum.adVarChar, 48, cardDue));
            proc.Parameters.Append(PG.Get<int?>(proc, "aCab", DataTypeEnum.adInteger, 4, cab));
            // The classifier name must fit in 20 characters of varchar.
            proc.Parameters.Append(PG.Get<string>(proc, "aClassif", DataTypeEnum.adVarChar, 20, classifString));
            proc.Parameters.Append(PG.Get<string>(proc, "codes", DataTypeEnum.adVarChar, 8000, adrCodes));
            proc.Parameters.Append(PG.Get<string>(proc, "aFlagsOriginal", DataTypeEnum.adVarChar, 8000, flagsOriginal));
            proc.Parameters.Append(PG.Get<string>(proc, "aOrigNums", DataTypeEnum.adVarChar, 8000, origNums));
            proc.Parameters.Append(PG.Get<string>(proc, "aCopyNums", DataTypeEnum.adVarChar, 8000, copyNums));
            proc.Parameters.Append(PG.Get<string>(proc, "aDate", DataTypeEnum.adVarChar, 8000, dateSent));
            proc.Parameters.Append(PG.Get<string>(proc, "aSend_Person", DataTypeEnum.adVarChar, 8000, sendPerson));
            proc.Parameters.Append(PG.Get<string>(proc, "aIsn_Delivery", DataTypeEnum.adVarChar, 8000, deliveryIsn));
            proc.Parameters.Append(PG.Get<int?>(proc, "aSendingType", DataTypeEnum.adInteger, 4, sendingType));
            proc.Parameters.Append(PG.Get<string>(proc, "aIsnsContact", DataTypeEnum.adVarChar, 8000, contactsIsns));
            proc.Parameters.Append(PG.Get<string>(proc, "aNotes", DataTypeEnum.adVarChar, 8000, notes));
            proc.Parameters.Append(PG.Get<string>(proc, "aConsist", DataTypeEnum.adVarChar, 8000, consist));


            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();

        }

        /// <summary>
        /// Deletes a file by calling SAVE_FILE_WF with the action SaveFileWfAction.Удалить. All
        /// other arguments are passed through unchanged.
        /// </summary>
        public static void DeleteFileFromRc(
            int fileIsn,
            int rcIsn,
            int aKind_Doc,
            string description,
            string category,
            int? securLevel,
            int? lockFlag,
            string accessDues,
            int? dontDelFlag,
            string fileName,
            bool isGreater172)
        {
            // A ref argument must be a variable of the exact parameter type, so the int is copied
            // into an int? local.
            int? fileIsn2 = fileIsn;
            // The ISN that SAVE_FILE_WF writes back to fileIsn2 is discarded. If the procedure
            // returns no ISN, SAVE_FILE_WF still runs its follow-up last-file query before this
            // method returns.
            SAVE_FILE_WF(
                ref fileIsn2,
                rcIsn,
                aKind_Doc,
                description,
                category,
                securLevel,
                lockFlag,
                accessDues,
                dontDelFlag,
                fileName,
                SaveFileWfAction.Удалить,
                isGreater172);
        }

        /// <summary>
        /// Passes a table id, operation and sub-operation codes, a description code, the referenced
        /// ISN and a comment to WRITE_PROT. The fixed-width adChar sizes are 1 or 3.
        /// </summary>
        public static void WriteToProt(
            int isn, 
            string tableId, 
            string operId, 
            string suboperId, 
            string operDescribe, 
            string operComment)
        {

            Command proc = HeadWrapper.HeadLink.GetProc("WRITE_PROT");
            proc.Parameters.Append(PG.Get<string>(proc, "aTable_Id", DataTypeEnum.adVarChar, 3, tableId));
            proc.Parameters.Append(PG.Get<string>(proc, "aOper_Id", DataTypeEnum.adChar, 1, operId));
            proc.Parameters.Append(PG.Get<string>(proc, "aSuboper_Id", DataTypeEnum.adChar, 1, suboperId));
            proc.Parameters.Append(PG.Get<string>(proc, "aOper_Describe", DataTypeEnum.adChar, 3, operDescribe));
            // The record ISN is appended fifth, after the descriptive codes, although it is the
            // method's first argument.
            proc.Parameters.Append(PG.Get<int>(proc, "aRef_Isn", DataTypeEnum.adInteger, 4, isn));
            proc.Parameters.Append(PG.Get<string>(proc, "aOper_Comment", DataTypeEnum.adVarChar, 255, operComment));

            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();
        }

        /// <summary>
        /// Sends only the card ISN to del_rc. The card id and year are always null, and the
        /// return-number flag is always 1.
        /// </summary>
        public static void DEL_RC(int rcIsn)
        {
            // No card id or year is taken from the caller, so both parameters are always sent as
            // null.
            string aCard = null;
            int? aYear = null;
            

            Command proc = HeadWrapper.HeadLink.GetProc("del_rc");
            proc.Parameters.Append(PG.Get<int>(proc, "aisndoc", DataTypeEnum.adInteger, 4, rcIsn));
            proc.Parameters.Append(PG.Get<string>(proc, "acard", DataTypeEnum.adVarChar, 48, aCard));
            // aretnum is fixed at 1 for every deletion.
            proc.Parameters.Append(PG.Get<int>(proc, "aretnum", DataTypeEnum.adInteger, 4, 1));
            proc.Parameters.Append(PG.Get<int?>(proc, "ayear", DataTypeEnum.adInteger, 4, aYear));
            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();
        }

        /// <summary>
        /// Marks a folder item as read by its ISN and document kind. There is no output, and
        /// failures surface through ProcessEx.
        /// </summary>
        public static void MARK_FI_AS_READ(int folderItemIsn, int docKind)
        {
            Command proc = HeadWrapper.HeadLink.GetProc("MARK_FI_AS_READ");

            proc.Parameters.Append(PG.Get<int>(proc, "an_isn_folder_item", DataTypeEnum.adInteger, 4, folderItemIsn));
            // The document kind is sent as adInteger, like the folder item ISN, with the size
            // argument given as 1.
            proc.Parameters.Append(PG.Get<int>(proc, "an_kind_doc", DataTypeEnum.adInteger, 1, docKind));
            HeadWrapper.HeadLink.ExecuteProc(proc);
            ProcessEx();
        }
    }
}
