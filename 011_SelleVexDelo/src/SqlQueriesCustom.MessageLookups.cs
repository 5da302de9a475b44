/*
 * Independent lookups in the document database through Hatiko.CurrentProvider. Most methods build
 * SQL text for the EAPI API kind and a GraphQL-style query otherwise, then read rows, a scalar or
 * dynamic pages. They share no state beyond the provider and the link and group settings read from
 * SharedSettings.Current. The paged WebApi reads request 500 items at a time and stop at the first
 * empty page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SylaVia;
using SelleVex.Enumerates;
using GarbeVio;
using SelleVex.Loggers;
using SelleVex.Parameters;

namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {
        /// <summary>
        /// Получить список подписантов по документу РК
        /// </summary>
        [Obsolete("Untested query")]
        public static async Task<List<String>> GetSignersOutAsync(int rcIsn)
        {
            List<String> result = new List<string>();
            string query;
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                // Gives one name per DOC_SIGN row of the document, with the person resolved
                // through DEPARTMENT by DUE; duplicates are kept.
                query = string.Format(@"SELECT DEPARTMENT.CLASSIF_NAME FROM DOC_SIGN JOIN DEPARTMENT ON DOC_SIGN.DUE_PERSON=DEPARTMENT.DUE WHERE DOC_SIGN.ISN_DOC={0}", rcIsn);
                System.Data.DataTable dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    result.Add(Convert.ToString(dr["CLASSIF_NAME"]));
                }
            }
            else
            {
                const int pageSize = 500;
                int after = -1;
                while (true)
                {
                    // The after cursor goes "-1", "499", "999"; after the last full page, one more
                    // request returns no items and ends the loop.
                    query = @"{docSignsPg(after:""" + after + @""",first: " + pageSize + @",filter:{isnDoc:{equal:{value:" + rcIsn + @"}}}){items{person{classifName}}}}";
                    dynamic dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                    after += pageSize;
                    if (dt.data.docSignsPg.items.Count == 0)
                        break;
                    foreach (var row in dt.data.docSignsPg.items)
                    {
                        result.Add(Convert.ToString(row.person.classifName));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Определить тип всходящего сообщения
        /// </summary>
        [Obsolete("Untested query")]
        public static async Task<MessageType> DetermineMessageTypeAsync(bool findSmdoDocParent, int rcIsn)
        {
            // Starts as Document and becomes DocumentAnswer only when findSmdoDocParent is true
            // and the SMDO_DOCPARENT attribute is not empty.
            MessageType result = MessageType.Document;

            if (findSmdoDocParent)
            {
                string addPropValue = await Hatiko.CurrentProvider.GetRcArValueAsync(rcIsn, ArNames.SMDO_DOCPARENT);
                if (!String.IsNullOrEmpty(addPropValue))
                    result = MessageType.DocumentAnswer;
            }
            
            string query;
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                // Counts links of this RC when it is in the configured additional-documents group
                // and is linked by the configured link ISN with a kind other than Original (4).
                // Any match turns the result into AddDocuments, which overrides DocumentAnswer.
                query = @"SELECT count (DOC_RC.ISN_DOC) FROM DOC_RC JOIN REF_LINK ON DOC_RC.ISN_DOC = REF_LINK.ISN_REF_DOC WHERE "
                            + string.Format(@"  DOC_RC.ISN_DOC={0} AND ", rcIsn)
                            + @"  DOC_RC.DUE_DOCGROUP='" + SharedSettings.Current.CurrentAdditionalDocGroupDCode + "' AND "
                            + string.Format(@"  REF_LINK.ISN_CLLINK={0} AND ", SharedSettings.Current.CurrentAdditionalDocLinkIsn)
                            + @"  REF_LINK.KIND_LINKED_DOC<>4";
                int cnt = await Hatiko.CurrentProvider.ExecuteScalarAsync<int>(query);
                if (cnt > 0)
                    result = MessageType.AddDocuments;
            }
            else
            {
                // The same conditions written as a filter: one matching RC row is enough for
                // AddDocuments.
                query = @"{docRcsPg(filter:{and:{isnDoc:{equal:{value:" + rcIsn + @"}}"
                                  + @"dueDocgroup:{equal:{value:""" + SharedSettings.Current.CurrentAdditionalDocGroupDCode + @"""}}"
                                  + @"refLinks:{any:{isnCllink:{equal:{value:" + SharedSettings.Current.CurrentAdditionalDocLinkIsn + @"}}"
                                  + @"kindLinkedDoc:{notEqual:{value:4}}}}}}){items{isnDoc}}}";
                EdDataRow[] rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
                if (rows.Length > 0)
                    result = MessageType.AddDocuments;
            }
            return result;
        }

        /// <summary>
        /// Получить электронную почту контакта, привязанную к переданному ISN_ORGANIZ 
        /// </summary>
        /// <param name="isn">ISN_ORGANIZ контрагента</param>
        [Obsolete("Untested query")]
        public static async Task<String> GetContactEmail(int isn)
        {
            string result;
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
                result = await Hatiko.CurrentProvider.ExecuteScalarAsync<String>(string.Format("SELECT E_MAIL FROM CONTACT WHERE ISN_ORGANIZ={0} AND ORDERNUM=0", isn));
            else
                result = await Hatiko.CurrentProvider.ExecuteScalarAsync<String>(@"{contactsPg(first:1000,filter:{isnOrganiz:{equal:{value:" + isn + @"}}}){items{eMail}}}");
            return result?.EmptyToNull();
        }

        /// <summary>
        /// Получить DUE рубрики по её наименованию
        /// </summary>
        /// <param name="rubricName">Наименование рубрики</param>
        [Obsolete("Untested query")]
        public static async Task<String> GetRubricDueAsync(string rubricName)
        {
            string result;
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
                result = await Hatiko.CurrentProvider.ExecuteScalarAsync<String>(String.Format("SELECT due FROM RUBRIC_CL where upper(CLASSIF_NAME) = '{0}'", rubricName.Replace("'", "''").ToUpper()));
            else
                result = await Hatiko.CurrentProvider.ExecuteScalarAsync<String>(@"{rubricClsPg(filter:{classifName:{equal:{value:""" + rubricName.FixForGrafSubquery() + @"""}}}){items{due}}}");
            return result;
        }

        /// <summary>
        /// Получить уровень допуска по краткой записи
        /// </summary>
        /// <param name="grifName">Краткая запись допуска</param>
        [Obsolete("Untested query")]
        public static async Task<int?> GetSecurityIsnAsync(string grifName)
        {
            // Returns null for a null or empty name without any query.
            if (string.IsNullOrEmpty(grifName)) return null;

            string result;
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
                result = await Hatiko.CurrentProvider.ExecuteScalarAsync<String>(String.Format("SELECT SECURLEVEL FROM SECURITY_CL where upper(GRIF_NAME) = '{0}'", grifName.Replace("'", "''").ToUpper()));
            else
                result = await Hatiko.CurrentProvider.ExecuteScalarAsync<String>(@"{securityClsPg(filter:{grifName:{equal:{value:""" + grifName.FixForGrafSubquery() + @"""}}}){items{securlevel}}}");
            // A blank result gives null; any other value goes through Convert.ToInt32, which
            // throws if the value is not numeric.
            return String.IsNullOrWhiteSpace(result) ? null : Convert.ToInt32(result);
        }

        /// <summary>
        /// Проверить существование вх. РК
        /// </summary>
        /// <param name="corrNum">Номер ув доставки</param>
        /// <param name="corrDate">Дата ув о доставке</param>
        /// <param name="orgDue">Организация-отправитель</param>
        [Obsolete("Untested query")]
        public static async Task<bool> CheckDocumentExistanceAsync(string corrNum, DateTime corrDate, string orgDue)
        {
            TraceLogger.Instance.Write("CDE: Проверка наличия документа в СЭД...");

            // An empty number returns false without a query; the trace line above is still
            // written.
            if (String.IsNullOrEmpty(corrNum))
                return false;

            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {

                // The date is not part of the SQL: rows are matched on the uppercased number in
                // CORRESP_NUM_SEARCH and on the organisation DUE, and dates are compared below.
                string sql = @"select CORRESP_DATE, ISN_REF_CORRESP from REF_CORRESP where CORRESP_NUM_SEARCH = '" + corrNum?.Replace("'", "''")?.ToUpper() + @"' and DUE_ORGANIZ='" + orgDue?.Replace("'", "''") + @"'";
                TraceLogger.Instance.Write("CDE: Выполнение sql: " + sql);

                object dynTable = await Hatiko.CurrentProvider.ExecuteDynamicAsync(sql);

                // When the provider does not return a DataTable, execution falls through to the
                // final false.
                if (dynTable is DataTable dataTable)
                {
                    TraceLogger.Instance.Write(String.Format("CDE: Выполнение sql: найдено записей без учёта даты: {0}", dataTable.Rows.Count));
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        var rawDat = Convert.ToString(dr[0]);
                        TraceLogger.Instance.Write(String.Format("CDE: сравнение даты из запроса: '{0}' с искомой '{1}'", rawDat, corrDate.Date));
                        var isn = Convert.ToString(dr[1]);
                        // Rows whose date text does not parse are skipped; otherwise only the date
                        // part is compared, so the time of day does not matter.
                        if (DateTime.TryParse(rawDat, out DateTime dt))
                        {
                            if (dt.Date == corrDate.Date)
                            {
                                TraceLogger.Instance.Write("CDE: Найдено совпадение записи с isn " + isn);
                                return true;
                            }
                        }
                    }
                    TraceLogger.Instance.Write("CDE: Записей не найдено");
                }

            }
            else
            {
                // WebApi matches on correspNum and on the date written as MM.dd.yyyy, entirely
                // inside the query.
                string corrDateStr = corrDate.ToString("MM.dd.yyyy");

                string query = @"{refCorrespsPg(filter:{and:{correspNum:{equal:{value:""" + corrNum.FixForGrafSubquery() + @"""}},"
                                  + @"correspDate:{equal:{value:""" + corrDateStr + @"""}},"
                                  + @"dueOrganiz:{equal:{value:""" + orgDue?.FixForGrafSubquery() + @"""}}}}){items{isnRefCorresp}}}";

                EdDataRow[] rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
                return rows.Length > 0;
            }
            // Reached on EAPI when no row has a matching date.
            return false;
        }

        /// <summary>
        /// Находит ИСНы РК по ограничениям.
        /// Это все документы, которые должны быть доступны при вх отправлении ув
        ///   о первичной доставке или о результате исполнения
        /// </summary>
        /// <param name="senderDue">DUE организации-отправителя</param>
        /// <param name="corrNum">Номер входящего</param>
        /// <param name="corrDate">Дата регистрации входящего</param>
        /// <param name="messageType">Тип сообщения</param>
        /// <returns></returns>
        [Obsolete("Untested query")]
        public static async Task<int[]> GetIsnListOfLinkedRcAsync(string senderDue, string corrNum, DateTime corrDate, MessageType messageType)
        {
            int[] result;

            int copyCondition = SharedSettings.Current.CurrentAdditionalDocLinkIsn;
            // First step: RCs having a link with the configured link ISN and a kind other than
            // Original. This query uses the GraphQL-style syntax whatever the API kind.
            EdDataRow[] copies = await Hatiko.CurrentProvider.ExecuteRowsAsync(@"{docRcsPg(filter:{and:{" +
                                                                        "refLinks:{any:{kindLinkedDoc:{notEqual:{value:" + (int) LinkType.Original + @"}}"
                                                                                                                                      + @"isnCllink:{equal:{value:" + copyCondition + @"}}}}}}){items{isnDoc}}}");
            if (copies.Length > 0)
            {
                // Each ISN is wrapped for the in filter; for example, ISNs 15 and 22 give
                // {value:15},{value:22}.
                var copyLinks =
                    copies.Select(x => "{value:" + x.Columns[0].Data + "}")
                        .ToList();
                // Returns RCs having an Original link whose isnCllink is one of the ISNs found
                // above.
                EdDataRow[] copyLinkedParents = await Hatiko.CurrentProvider.ExecuteRowsAsync(@"{	docRcsPg(filter:{refLinks:{any:{and:{" +
                                                                                            @"isnCllink:{in:[" + string.Join(",", copyLinks) + @"]}"
                                                                                                                          + @"kindLinkedDoc:{equal:{value:" + (int)LinkType.Original + @"}}}}}}){items{isnDoc}}}");
                // On this path senderDue, corrNum, corrDate and messageType are not used.
                result = copyLinkedParents.Select(x => Convert.ToInt32(x.Columns[0].Data)).ToArray();
            }
            else
            {
                MessageType signMessageType;
                // The signature kind searched is AddDocuments for Acknowledgement and
                // DocumentAnswer otherwise; only Acknowledgement reaches a query, because the
                // default case returns no ISNs.
                if (messageType == MessageType.Acknowledgement)
                    signMessageType = MessageType.AddDocuments;
                else
                    signMessageType = MessageType.DocumentAnswer;

                switch (messageType)
                {
                    case MessageType.Acknowledgement:
                        EdDataRow[] results;

                        if (Hatiko.ApiKind == DeloApiKind.EAPI)
                        {
                            // Finds RCs with an external reference of the uppercased number and
                            // the given date that are also signed by the sender DUE with that
                            // signature kind.
                            results = await Hatiko.CurrentProvider.ExecuteRowsAsync(@"SELECT doc_rc.isn_doc FROM doc_rc"
                                                                        + @" JOIN ref_ext on doc_rc.isn_doc=ref_ext.isnrefdoc"
                                                                        + @" JOIN doc_sign on doc_rc.isn_doc=doc_sign.isn_doc"
                                                                        + @" WHERE doc_sign.due_person='" + senderDue?.Replace("'", "''") + @"'"
                                                                            + @" AND ref_ext.num='" + corrNum.FixForSelect()?.ToUpper() + @"'"
                                                                            + @" AND ref_ext.extdate='" + corrDate.ToString("MM/dd/yyyy") + @"'"
                                                                            + @" AND doc_sign.kind_sign=" + (int)signMessageType);
                        }
                        else
                        {
                            results = await Hatiko.CurrentProvider.ExecuteRowsAsync(@"{docRcsPg(filter:{and:{refExts:{any:{num:{equal:{value:""" + corrNum.FixForGrafSubquery() + @"""}}"
                                                                    + @"extdate:{equal:{value:""" + corrDate.ToString("MM.dd.yyyy") + @"""}}}}"
                                                                    + @"docSigns:{any:{duePerson:{equal:{value:""" + senderDue?.FixForGrafSubquery() + @"""}}"
                                                                    + @"kindSign:{equal:{value:" + (int)signMessageType + @"}}}}}}){items{isnDoc}}}");
                        }
                        // Reads column 0 of each row as the RC ISN.
                        result = results.Select(x => Convert.ToInt32(x.Columns[0].Data)).ToArray();
                        break;
                    default:
                        // Every message type other than Acknowledgement gives an empty array.
                        result = new int[] {};
                        break;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Получить список организаций по шаблону
        /// </summary>
        /// <param name="st">Шаблон...</param>
        public static async Task<List<OrganizModel>> GetOrganizationListAsync(SearchCondition sc, string st)
        {
            // Passes sc and st straight to the provider's GetOrganizationListAsync.
            var result = await Hatiko.CurrentProvider.GetOrganizationListAsync(sc, st, false);
            return result;
        }
    }
}
