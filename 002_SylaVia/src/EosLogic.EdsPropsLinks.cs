/*
 * Provides small EosLogic helpers that each read one piece of a card. Through the COM object from
 * GetRc they export one signature file and list additional properties and links. Through
 * SqlQueries.ExecQuery they read single values from the ar_rc_value and rubric_cl tables. The
 * single-value SQL helpers return null unless exactly one row comes back. CheckObj turns a nonzero
 * EApi error code into an exception.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SylaVia
{
    /// <summary>
    /// Модуль для работы с 5EOS (работает через COM интерфейс - Interop.EApi)
    /// </summary>
    public static partial class EosLogic
    {
        /// <summary>
        /// Метод выгружает двоичный файл ЭОС из БД в указанный путь
        /// </summary>
        public static void UnloadEds(int rcIsn, int fileIsn, int edsIsn, string filePath, out bool success)
        {
            // Any file already at filePath is deleted first, so a search that finds nothing leaves
            // no file at that path and success stays false.
            if (System.IO.File.Exists(filePath)) { System.IO.File.Delete(filePath); }
            success = false;

            // The nested loops walk the card's files to the one with fileIsn, then that file's
            // signatures to the one with edsIsn. The first match is saved and the method returns
            // at once; with no match success stays false.
            dynamic rc = GetRc(rcIsn);

            foreach (EApi.Files file in rc.Files)
            {
                if (file.Isn == fileIsn)
                { // Изъятие нужного файла из карточки
                    foreach (EApi.FileEDS eds in file.EDS)
                    { // Поиск ЭОС из этого файла
                        if (eds.Isn == edsIsn)
                        { // Выгрузка ЭОС и запись в указанный путь
                            eds.SaveToFile(filePath);
                            success = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Метод возвращает список дополнительных реквизитов карточки документа
        /// </summary>
        [Obsolete("Method to slow. Use GetAddPropValue")]
        public static List<EdAddProp> GetAddProps(int rcIsn)
        {
            // The catch below only rethrows, so an error from GetRc or from any EdAddProp reaches
            // the caller and no partial list is returned.
            var createModels = new List<EdAddProp>();
            try
            {
                dynamic rc = EosLogic.GetRc(rcIsn);

                foreach (EApi.AddProp addProp in rc.AddProps)
                {
                    createModels.Add(new EdAddProp(rc, addProp));
                }
            }
            catch
            {
                throw;
            }
            return createModels;
        }

        /// <summary>
        /// Вернуть значение api для пользователя
        /// </summary>
        public static string GetAddPropValue(int rcIsn, string apiName)
        {
            string apiValue = null;
            try
            {
                // apiName is pasted into the SQL as a column name, so it is accepted only if it is
                // shaped like an identifier: a letter or underscore first, then letters, digits,
                // _, $ or #. For example "ap_1" is queried, while "1ap" or "ap 1" returns null
                // without any query.
                if (string.IsNullOrEmpty(apiName) || !Regex.IsMatch(apiName, @"^[A-Za-z_][A-Za-z0-9_$#]*$"))
                {
                    return apiValue;
                }
                var dt = SqlQueries.ExecQuery($"select {apiName} from ar_rc_value where isn_rc={rcIsn}",
                    "GetAddPropValue");
                // A value is returned only for exactly one row. Zero rows or several rows give
                // null, and the empty catch turns any error, such as an unknown column, into null
                // as well.
                if (dt.Rows.Count == 1)
                {
                    apiValue = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch
            {
            }
            return apiValue;
        }

        /// <summary>
        /// Метод возвращает список ссылок на документы карточки
        /// </summary>
        [Obsolete("код группы документов убрать в отдельный метод")]
        public static List<EdLinkCard> GetLinkRefs(int rcIsn, out string docGroupDcode)
        {
            var createModels = new List<EdLinkCard>();
            // docGroupDcode is set to null before the try, so the out parameter already has a
            // value if GetRc throws.
            docGroupDcode = null;
            try
            {
                dynamic rc = GetRc(rcIsn);

                docGroupDcode = Convert.ToString(rc.docGroup.DCode);
                var linksCollection = rc.LinkRef as EApi.LinksCollection;
                if (linksCollection != null)
                    foreach (EApi.LinkRef linkRef in linksCollection)
                    {
                        // The first argument here is the link record's own Isn. GetEdRcOut, by
                        // contrast, passes the card's Isn in that position.
                        var edLink = new EdLinkCard(linkRef.Isn, linkRef.RcLink.Isn);
                        var tlinks = linkRef.TypeLink as EApi.Link;
                        if (tlinks != null)
                        {
                            edLink.TypeLink = new EdLink(tlinks.Isn);
                        }
                        edLink.RcKind = Convert.ToString(linkRef.RcKind);
                        createModels.Add(edLink);
                    }
            }
            catch
            {
                throw;
            }
            return createModels;
        }

        /// <summary>
        /// This int overload turns the code into its decimal string and delegates to the string
        /// overload.
        /// </summary>
        public static string GetRubricDueByCode(int code) => GetRubricDueByCode(code.ToString());
        public static string GetRubricDueByCode(string code)
        {
            string due = null;
            try
            {
                // The code is placed inside a quoted SQL literal with single quotes doubled, so
                // O'K becomes 'O''K'. A null code becomes an empty literal, so the query searches
                // for rubric_code=''.
                var dt = SqlQueries.ExecQuery("select due from rubric_cl where rubric_code='" + code?.Replace("'", "''") + "'", "GetRubricDueByCode");
                // A due is returned only for exactly one row; any other count gives null.
                if (dt.Rows.Count == 1)
                {
                    due = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch
            {
                throw;
            }
            return due;
        }

        /// <summary>
        /// Возвращает строку с расшифровкой кода/кодов, разделенных запятой
        /// </summary>
        public static string GetRubricsDuesByCodes(List<string> codes)
        {
            string due = null;
            try
            {
                // An empty list returns null without running a query. A null list throws at Count,
                // and the catch rethrows that to the caller.
                if (codes.Count == 0)
                {
                    return due;
                }
                // Each code is quoted and escaped the same way as in GetRubricDueByCode. For
                // example, ["01","A'B"] becomes '01','A''B' inside the IN list.
                var quotedCodes = codes.Select(c => "'" + c?.Replace("'", "''") + "'");
                var dt = SqlQueries.ExecQuery("select due from rubric_cl where rubric_code in (" + string.Join(",", quotedCodes) + ")", "GetRubricsDuesByCodes");
                if (dt.Rows.Count == 0)
                {
                    return due;
                }
                var strs = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    strs[i] = Convert.ToString(dt.Rows[i][0]);
                }
                // The dues are joined with "|" in the row order the database returns. For example,
                // rows "0.1." and "0.2." give "0.1.|0.2.".
                due = string.Join("|", strs);
            }
            catch
            {
                throw;
            }
            return due;
        }

        #region вспомогательный метод

        /// <summary>
        /// Throws an Exception carrying ErrText when obj is an EApi.Base whose ErrCode is not 0.
        /// Any other object, and null, passes without a check.
        /// </summary>
        internal static void CheckObj(object obj)
        {
            var apiBase = obj as EApi.Base;
            if (apiBase != null && apiBase.ErrCode != 0) throw new Exception(apiBase.ErrText);
        }
        #endregion
    }
}
