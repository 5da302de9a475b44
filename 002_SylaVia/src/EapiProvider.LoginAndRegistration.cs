/*
 * Groups the provider's login, registration and lookup helpers. Login parses an office ini, from
 * the default location or a given path, before calling LoginInternalAsync. The registration
 * dialogs load registrable cards before they are shown. Short lookups run SQL through SqlQueries:
 * whether a РК exists, its kind, document-group defaults and requisites. ExecuteRowsAsync flattens
 * a DataTable into EdDataRow objects with string values. FillCardsForRegAsync builds
 * CardsForRegistration by applying each card's allow/deny rules from USER_CARD_DOCGROUP to the
 * document-group tree, and FillSedListItems loads the user's list items for the given list names
 * into SedListItems.
 */
using GarbeVio;
using EdModels;
using BraroRa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace SylaVia
{
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {

        #region login

        public async Task LoginAsync(params string[] values)
        {
            // Offi is set before the login so that LoginInternalAsync runs with the parsed
            // settings. The values are checked against a count of 5 before use.
            EapiStatiko.Offi = OfficeIniParser.Parse();
            CheckLoginParamsCount(5, values);
            await LoginInternalAsync(values);
        }

        public async Task LoginWithOfficeIniAsync(string path, string user, string password)
        {
            // Parsing must come first, because the array below reads ServerName and Owner from
            // Offi.
            EapiStatiko.Offi = OfficeIniParser.Parse(path);
            // Builds the same five-slot array that LoginAsync passes on: "false", server name and
            // owner from the ini, then user and password.
            await LoginInternalAsync(new string[] { "false",
                                                    EapiStatiko.Offi.ServerName,
                                                    EapiStatiko.Offi.Owner,
                                                    user,
                                                    password });
        }

        public async Task DisconnectAsync()
        {
            await Task.Delay(10);
            HeadWrapper.Disconnect();
            // After Disconnect, ConnectedAs is reset to empty, so the provider no longer reports a
            // connected user.
            ConnectedAs = string.Empty;
        }

        #endregion

        public async Task<RegDialogResult> ShowRegistrationDialogAsync(GroupsToShow gts = GroupsToShow.Все)
        {
            // The version flag is computed once and passed both to the card loading and, in the
            // overload below, to the dialog.
            bool goodSedDbVer = IsDBVerIsGreaterThan15_3(DB_VERSION);
            // Cards for registration are loaded before the dialog is created with this provider.
            await GetCardsForRegAsync(goodSedDbVer);

            RegistrationDialogV2 dialog = new RegistrationDialogV2(this, gts);
            var dialogShowed = dialog.ShowDialog();
            // Yields null unless ShowDialog returns true.
            return dialogShowed == true ? dialog.Result : null;
        }

        public async Task<RegDialogResult> ShowRegistrationDialogAsync(bool setEDoc, int flag, string numCopy,
                                                                GroupsToShow gts = GroupsToShow.Все)
        {
            bool goodSedDbVer = IsDBVerIsGreaterThan15_3(DB_VERSION);
            await GetCardsForRegAsync(goodSedDbVer);

            // Same flow as the overload above, but setEDoc, flag, numCopy and the version flag are
            // also handed to the dialog.
            RegistrationDialogV2 dialog = new RegistrationDialogV2(this, setEDoc, flag, numCopy, goodSedDbVer, gts);
            var dialogShowed = dialog.ShowDialog();
            return dialogShowed == true ? dialog.Result : null;
        }

        #region temp bullshit

        public async Task<bool> IsRcExistsAsync(int isn)
        {
            int count = await ExecuteScalarAsync<int>($"select count(isn_doc) from doc_rc where isn_doc = {isn}");
            // True when at least one doc_rc row has this isn_doc.
            return count > 0;
        }

        public async Task<RcType> GetRcTypeAsync(object isn)
        {
            // isn is typed object and is placed into the SQL text through its string form.
            var kk = $"select kind_doc from doc_rc where isn_doc={isn}";
            var kind_doc = await SqlQueries.ExecuteScalarAsync<int>(kk, "GetRcTypeAsync");

            // Maps the kind_doc codes 1, 2, 3 and 7 to the four RcType values. Any other code,
            // e.g. 4, raises an Exception that includes the code.
            switch (kind_doc)
            {
                case 1: return RcType.Входящий;
                case 2: return RcType.Письмо;
                case 3: return RcType.Исходящий;
                case 7: return RcType.Проект;
                default: throw new Exception($"Не удалось определить тип РК: {kind_doc}");
            }
        }

        /// <summary>
        /// IsnDocGroupRequiredWhomAsync
        /// возвращает true, если IsnDocGroupRequiredWhom и false в противном случае
        /// </summary>
        public async Task<bool> IsnDocGroupRequiredWhomAsync(int dgIsn)
        {
            ExternalLogger.Write("IsnDocGroupRequiredWhomAsync ...", "IsnDocGroupRequiredWhomAsync");
            // Counts docwho_m defaults set to 1 for this document group. The id is compared
            // lowercased, so any case in the table matches.
            string sql = "select count(doc_default.description) from doc_default join " +
                         "doc_default_value on doc_default.default_id = doc_default_value.default_id where " +
                        $"doc_default_value.isn_docgroup = {dgIsn} and " +
                         "doc_default_value.value  = 1 and " +
                         "lower(doc_default_value.default_id) = 'docwho_m'";

            ExternalLogger.Write("Выполнение " + sql, "IsnDocGroupRequiredWhomAsync");
            int count = await ExecuteScalarAsync<int>(sql);
            ExternalLogger.Write("Выполнен", "IsnDocGroupRequiredWhomAsync");
            ExternalLogger.Write("IsnDocGroupRequiredWhomAsync ok", "IsnDocGroupRequiredWhomAsync");
            // Any nonzero count gives true.
            return count != 0;
        }

        public async Task CheckDocGroupTermExecSettingsAsync(int dgIsn)
        {
            ExternalLogger.Write("CheckDocGroupTermExecSettingsAsync ...", "CheckDocGroupTermExecSettingsAsync");
            // LIKE '%TERM_EXEC%' also returns ids that merely contain TERM_EXEC. Only the three
            // exact ids below are kept, compared ignoring case.
            var sql = $"select default_id, value from DOC_DEFAULT_VALUE where " +
                $"ISN_DOCGROUP={dgIsn} and upper(DEFAULT_ID) like '%TERM_EXEC%'";
            ExternalLogger.Write("Выполнение " + sql, "CheckDocGroupTermExecSettingsAsync");
            // The dynamic result is assigned to a DataTable, which is the type SqlQueries returns.
            DataTable table = await ExecuteDynamicAsync(sql);
            // Dictionary.Add throws if two rows carry the same id, e.g. TERM_EXEC twice.
            Dictionary<DocDefVal, string> termExecContent = new Dictionary<DocDefVal, string>();

            foreach (DataRow row in table.Rows)
            {
                string id = Convert.ToString(row[0]);
                string val = Convert.ToString(row[1]);

                if (id.EqualsIgnoreCase("TERM_EXEC"))
                    termExecContent.Add(DocDefVal.TERM_EXEC, val);

                if (id.EqualsIgnoreCase("TERM_EXEC_M"))
                    termExecContent.Add(DocDefVal.TERM_EXEC_M, val);

                if (id.EqualsIgnoreCase("TERM_EXEC_TYPE"))
                    termExecContent.Add(DocDefVal.TERM_EXEC_TYPE, val);
            }

            // Первое условие: Если реквизит «Срок исп. (План.дата)» является обязательным
            if (termExecContent.ContainsKey(DocDefVal.TERM_EXEC_M))
            {
                // Второе условие: 
                // если в справочнике документов не заполнено значение срока исполнения,
                // то мы не сможем зарегистрировать документ
                if (!termExecContent.ContainsKey(DocDefVal.TERM_EXEC) ||
                    !termExecContent.ContainsKey(DocDefVal.TERM_EXEC_TYPE))
                {
                    // Only the presence of the ids is checked, not their values. TERM_EXEC_M
                    // together with TERM_EXEC but without TERM_EXEC_TYPE throws. Without
                    // TERM_EXEC_M, the method never throws here.
                    string msgExTerm = "Регистрация в выбранную группу документов невозможна, поскольку реквизит " +
                        "«Срок исп. (План.дата)» является обязательным для заполнения, а его значение по умолчанию в СЭД" +
                        " не установлено. Для устранения этого ограничения обратитесь к системному технологу. Необходимо" +
                        " в справочнике «Группы документов» ввести значение по умолчанию для срока исполнения, либо " +
                        "исключить данный реквизит из перечня обязательных к заполнению для данной группы документов.";
                    throw new Exception(msgExTerm);
                }
            }

            ExternalLogger.Write("CheckDocGroupTermExecSettingsAsync ok", "CheckDocGroupTermExecSettingsAsync");
        }

        public async Task<T> ExecuteScalarAsync<T>(string query)
        {
            // Passes the query on with the tag "ExecuteScalarAsync", which SqlQueries receives as
            // its second argument.
            return await SqlQueries.ExecuteScalarAsync<T>(query, "ExecuteScalarAsync");
        }

        public async Task<dynamic> ExecuteDynamicAsync(string query)
        {
            // The DataTable is returned as dynamic; callers in this class assign it back to
            // DataTable or read .Rows from it.
            var table = await SqlQueries.ExecQueryAsync(query, "ExecuteDynamicAsync");
            return table;
        }

        public async Task<dynamic> ExecuteDynamicAsync(string query, string urlParameters)
        {
            var table = await SqlQueries.ExecQueryAsync(query, "ExecuteDynamicAsync");
            return table;
        }

        public async Task<EdDataRow[]> ExecuteRowsAsync(string query)
        {
            DataTable table = await SqlQueries.ExecQueryAsync(query, "ExecuteRowsAsync");
            return ToCustomRows(table);
        }

        /// <summary>
        /// A null table gives an empty array. Otherwise each row becomes an EdDataRow with one
        /// named column per table column, its value converted to string. For example, a row with
        /// ISN=5 and NAME=DBNull becomes ISN="5" and NAME="".
        /// </summary>
        EdDataRow[] ToCustomRows(DataTable source)
        {
            if (source != null)
            {
                EdDataRow[] intarr = new EdDataRow[source.Rows.Count];

                for (int r = 0; r < source.Rows.Count; r++)
                {
                    DataRow dtr = source.Rows[r];
                    var edm = new EdDataRow();
                    intarr[r] = edm;
                    edm.Columns = new EdColunmCollection();

                    for (int i = 0; i < dtr.Table.Columns.Count; i++)
                    {
                        var dtc = dtr.Table.Columns[i];
                        EdDataColumn column = new EdDataColumn();
                        column.Name = dtc.ColumnName;
                        column.Data = Convert.ToString(dtr[i]);

                        edm.Columns.Add(column);
                    }
                }

                return intarr;
            }
            else
                return new EdDataRow[0];
        }

        public async Task<bool> IsDocGroupContainsArAsync(int dgIsn, string apiName)
        {
            // An empty string also raises ArgumentNullException.
            if (string.IsNullOrEmpty(apiName)) throw new ArgumentNullException(nameof(apiName));

            // apiName is lowercased and compared with lower(API_NAME), so case is ignored. Single
            // quotes are doubled, e.g. "O'K" becomes 'o''k'.
            var query =
                "select count(AR_DOCGROUP.ISN_DOCGROUP) from AR_DOCGROUP join AR_DESCRIPT on " +
                "AR_DESCRIPT.ISN_AR_DESCRIPT = AR_DOCGROUP.ISN_AR_DESCRIPT " +
                $"where AR_DOCGROUP.ISN_DOCGROUP = {dgIsn} and " +
                $"lower(AR_DESCRIPT.API_NAME) = '{apiName.ToLower().Replace("'", "''")}'";

            var result = await SqlQueries.ExecuteScalarAsync<int>(query, "IsDocGroupContainsArAsync");
            // Any positive count means the group has the requisite.
            return result > 0;
        }

        public async Task<EdDocGroupModel> GetDocGroupAsync(string due)
        {
            bool goodSedDbVer = IsDBVerIsGreaterThan15_3(DB_VERSION);
            return await SqlQueries.GetDocGroupAsync(due, goodSedDbVer);
        }
        #endregion

        /// <summary>
        /// null is treated as empty and gives ''; quotes are doubled, e.g. ab'c becomes 'ab''c'. It
        /// is used to build the IN lists below.
        /// </summary>
        private static string QuoteSqlLiteral(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        #region Регистрируемые карточки
        /// <summary>
        /// Set by FillCardsForRegAsync, which replaces the list on every call.
        /// </summary>
        public List<CardFullModel> CardsForRegistration { get; internal set; }

        [Obsolete("Untested")]
        private async Task FillCardsForRegAsync(bool goodSedDbVer)
        {
            ExternalLogger.Write("FillCardsForRegAsync ... ", "FillCardsForRegAsync");

            // Only cards whose permissions include REGDOC take part.
            var sedAvailCards = _AvailableCards.Where(x => x.Permissions.Contains(CardPermission.REGDOC));
            // The list is reset before any early return, so callers see an empty list when no card
            // qualifies.
            CardsForRegistration = new List<CardFullModel>();

            if (sedAvailCards == null)
                return;

            #region заполнение usrCardDocGroups
            List<UserCardDocGroup> usrCardDocGroups = new List<UserCardDocGroup>();
            var codes = sedAvailCards.Select(x => QuoteSqlLiteral(x.DCode));
            // Two cards with codes 0.1. and 0.2. give '0.1.','0.2.'. With no REGDOC card the
            // string is empty and the method stops.
            string due_codes = string.Join(",", codes);

            if (string.IsNullOrEmpty(due_codes))
                return;

            // Reads the rules of the active user only, and only those with FUNC_NUM=1.
            string sql = $"SELECT DUE_CARD, DUE, ALLOWED FROM USER_CARD_DOCGROUP WHERE " +
                $"ISN_LCLASSIF={HeadWrapper.ActiveUser.Isn} AND DUE_CARD IN ({due_codes}) AND FUNC_NUM=1";

            ExternalLogger.Write("Выполнение " + sql, "FillCardsForRegAsync");
            var dynRows = await ExecuteDynamicAsync(sql);
            ExternalLogger.Write("Выполнен", "FillCardsForRegAsync");

            foreach (DataRow row in dynRows.Rows)
            {
                string DUE_CARD = Convert.ToString(row["DUE_CARD"]);
                string DUE = Convert.ToString(row["DUE"]);
                int ALLOWED = Convert.ToInt32(row["ALLOWED"]);

                usrCardDocGroups.Add(new UserCardDocGroup(DUE_CARD, DUE, ALLOWED));
            }
            #endregion

            #region заполнение allDocGroups
            List<EdDocGroupModel> allDocGroups = new List<EdDocGroupModel>();

            // When there are no rule rows, no card is added and CardsForRegistration stays empty.
            if (usrCardDocGroups.Count > 0)
            {
                // E_DOCUMENT is selected only when goodSedDbVer is true; otherwise eDocument is
                // set to 0 below.
                if (goodSedDbVer)
                    sql = "SELECT ISN_NODE, DUE, IS_NODE, CLASSIF_NAME, layer, SHABLON, RC_TYPE, E_DOCUMENT FROM DOCGROUP_CL WHERE " +
                        "(IS_NODE=0 OR (RC_TYPE=1 or RC_TYPE=2)) AND DELETED=0";
                else
                    sql = "SELECT ISN_NODE, DUE, IS_NODE, CLASSIF_NAME, layer, SHABLON, RC_TYPE FROM DOCGROUP_CL WHERE " +
                        "(IS_NODE=0 OR (RC_TYPE=1 or RC_TYPE=2)) AND DELETED=0";

                ExternalLogger.Write("Выполнение " + sql, "FillCardsForRegAsync");
                var dynRows2 = await ExecuteDynamicAsync(sql);
                ExternalLogger.Write("Выполнен", "FillCardsForRegAsync");

                foreach (DataRow row in dynRows2.Rows)
                {
                    var rdg = new EdDocGroupModel(
                        isn: Convert.ToInt32(row["ISN_NODE"]),
                        dCode: Convert.ToString(row["DUE"]),
                        name: Convert.ToString(row["CLASSIF_NAME"]),
                        pattern: Convert.ToString(row["SHABLON"]),
                        isNode: Convert.ToInt32(row["IS_NODE"]),
                        rcKind: (RcType)Convert.ToInt32(row["RC_TYPE"]),
                        eDocument: goodSedDbVer ? Convert.ToInt32(row["E_DOCUMENT"]) : 0,
                        layer: Convert.ToInt32(row["layer"])
                    );

                    allDocGroups.Add(rdg);
                }

                #region заполнение CardsForReg
                foreach (var card in sedAvailCards)
                {
                    ExternalLogger.Write("Картотека: " + card.Name, "FillCardsForRegAsync");

                    // Если карточка - это активный сотрудник,
                    // пользователю доступны все вкладки для регистрации
                    var selectAllGroups = card.Isn == HeadWrapper.ActiveUserMainCard.Isn;
                    // Starts empty for each card, so a card with no rules of its own ends with no
                    // document groups.
                    var regAllowedGroups = new List<EdDocGroupModel>();

                    #region заполнения cardRegAllowedGroups
                    if (allDocGroups.Count > 0)
                    {
                        // UsrCardDocGroup'ы для данной карточки
                        var uCardsDocGroups = usrCardDocGroups.Where(x => x.CardDue == card.DCode)
                                                              .OrderBy(x => x.DocGroupDue.Count(c => c == '.')).ToArray();

                        foreach (UserCardDocGroup kvp in uCardsDocGroups)
                        {
                            switch (kvp.Allowed)
                            {
                                case 0: // Запрещен
                                                            // Удаляем все, что начинается на kvp.DocGroupDue
                                    regAllowedGroups.RemoveAll(x => x.DCode.StartsWith(kvp.DocGroupDue));
                                    break;

                                case 1: // Разрешен
                                        // Выполняем поиск dg'ов, которые начинаются на kvp.DocGroupDue
                                        // Чтобы пользователь мог регистрировать документы
                                        // только в этих группах документов
                                        // Только regAllowedGroups.IsNode==1
                                    EdDocGroupModel[] matchItems = allDocGroups.Where(
                                                    x => x.DCode.StartsWith(kvp.DocGroupDue) && x.IsNode == 1).ToArray();
                                    regAllowedGroups.AddRange(matchItems);
                                    break;
                            }
                        }
                    }
                    #endregion

                    // isMain is true when the card is the active user's main card.
                    var cardFull = new CardFullModel(
                        isMain: selectAllGroups,
                        card: card
                    );

                    if (regAllowedGroups.Any())
                    {
                        foreach (var f in regAllowedGroups)
                        {
                            // Нужно, чтобы для папок-групп документов был свой экземпляр
                            var rcd = new EdDocGroupModel(
                                isn: f.Isn,
                                dCode: f.DCode,
                                name: f.Name,
                                pattern: f.Pattern,
                                isNode: f.IsNode,
                                rcKind: f.RcKind,
                                eDocument: f.EDocument,
                                layer: f.Layer
                            );

                            cardFull.DocGroups.Add(rcd);
                        }
                    }

                    // Every REGDOC card is added, including one whose rules allowed no groups.
                    CardsForRegistration.Add(cardFull);
                }
                #endregion
            }
            #endregion

            ExternalLogger.Write("FillCardsForRegAsync ok ", "FillCardsForRegAsync");
        }

        #endregion

        #region Получение ListItems 

        public void FillSedListItems(string[] cardsDues)
        {
            ExternalLogger.Write("FillSedListItems ... ", "FillSedListItems");
            // SedListItems is replaced on every call; an empty cardsDues array leaves it empty.
            SedListItems = new List<SedListItem>();

            if (cardsDues.Length == 0)
                return;

            // Запрос на получение записей из user_lists
            // с сортировкой по имени и весу
            string user_lists_nmes = string.Join(",", cardsDues.Select(x => QuoteSqlLiteral(x)));

            // The inner join to docgroup_cl keeps only list items whose ref_isn is a
            // document-group node. Ordering by list name then weight fixes the order in which
            // items are appended.
            string sql = "select " +
                "user_lists.name as lst, " +
                "list_items.ref_isn as isn, " +
                "list_items.weight as wei " +
                "from " +
                "user_lists join " +
                "list_items on list_items.isn_list = user_lists.isn_list join " +
                "docgroup_cl on docgroup_cl.isn_node = list_items.ref_isn where " +
                $"user_lists.isn_lclassif = {HeadWrapper.ActiveUser.Isn} and " +
                $"user_lists.name in ({user_lists_nmes}) " +
                "order by user_lists.name, list_items.weight";

            ExternalLogger.Write("Выполнение " + sql, "FillSedListItems");
            // Результат запроса - datatable
            var dt = SqlQueries.ExecQuery(sql, "FillSedListItems");
            ExternalLogger.Write("Выполнен", "FillSedListItems");

            foreach (DataRow dr in dt.Rows)
            {
                string list_name = Convert.ToString(dr["lst"]);
                int isn_node = Convert.ToInt32(dr["isn"]);
                int weigh = Convert.ToInt32(dr["wei"]);

                SedListItem li = new SedListItem(
                    listName: list_name,
                    isn_node: isn_node,
                    weigh: weigh);

                SedListItems.Add(li);
            }
            ExternalLogger.Write("FillSedListItems ok", "FillSedListItems");
        }
        #endregion
    }
}
