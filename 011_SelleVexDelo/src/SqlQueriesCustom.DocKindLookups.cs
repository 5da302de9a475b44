using System;
using System.Data;
using System.Threading.Tasks;
using SylaVia;
using SelleVex.Enumerates;

namespace SelleVex.Delo
{
    /// <summary>
    /// Собственные запросы к БД (SYLAVIA)
    /// </summary>
    public static partial class SqlQueriesCustom
    {
        /// <summary>
        /// Поиск ISN вида документа по его названию
        /// </summary>
        /// <param name="name">Название "вид документа"</param>
        /// <returns>ISN_NODE</returns>
        [Obsolete("Untested query")]
        public static async Task<int?> SelectDocKindIsnByNameFromRubricsAsync(string name)
        {
            int? result          = null;
            string docKindName = "";
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                try
                {
                    string query = $@"SELECT CLASSIF_NAME,RUBRIC_CODE,IS_NODE,ISN_NODE, ISN_HIGH_NODE, DELETED FROM RUBRIC_CL WHERE lower(CLASSIF_NAME) like '%{EscapeSql(name.ToLower())}%'";
                    dynamic dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                    foreach (DataRow row in dt.Rows)
                    {
                        docKindName = Convert.ToString(row["CLASSIF_NAME"]);
                        docKindName = docKindName.Trim(' ');
                        if (docKindName.ToLower() == name.ToLower())
                        {
                            result = Convert.ToInt32(row["ISN_NODE"]);
                            break;
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
            else
            {
                string query =
                    $@"{{rubricClsPg(first:5000,filter:{{classifName:{{contains:{{value:""{EscapeGraphQl(name)}""}}}}}}){{items{{classifName isnNode}}}}}}";
                var rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
                foreach (var row in rows)
                {
                    docKindName = row.Columns["classifName"].Data;
                    docKindName = docKindName.Trim(' ');
                    if (docKindName.ToLower() == name.ToLower())
                    {
                        result = Convert.ToInt32(row.Columns["isnNode"].Data);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// ISN рубрики (узла) по её наименованию, строкой
        /// </summary>
        /// <param name="rubricName">Наименование рубрики</param>
        public static async Task<string> GetRubrByNameAsync(string rubricName)
        {
            int? isn = await SelectDocKindIsnByNameFromRubricsAsync(rubricName);
            return isn?.ToString();
        }

        /// <summary>
        /// DUE рубрики вида доп. материалов (дочерней к "СМДО_Виды доп.материалов") по коду вида
        /// </summary>
        /// <param name="addType">Вид доп. материалов (код рубрики оканчивается на -addType)</param>
        public static async Task<string> GetRubricDueAddDocumentsAsync(int addType)
        {
            string parentIsn = await GetRubrByNameAsync(Parameters.Constants.AddDocumentsRubricParentName);
            if (string.IsNullOrEmpty(parentIsn))
                return null;
            return await GetDocKindDueByCodeAsync(parentIsn, addType.ToString());
        }

        /// <summary>
        /// Вернет список всех дочерних видов документов
        /// </summary>
        /// <param name="isnHighNode">Предок дерева классификатора</param>
        /// <returns></returns>
        [Obsolete("Untested query")]
        public static async Task<DocKindModel[]> GetDocKindListByISN_HIGH_NODEAsync(int? isnHighNode)
        {
            var result = new DocKindModel[0];
            if (isnHighNode.HasValue)
            {
                string query = string.Empty;
                if (Hatiko.ApiKind == DeloApiKind.EAPI)
                    query =
                        $@"SELECT CLASSIF_NAME as classifName,RUBRIC_CODE as rubricCode, DELETED FROM RUBRIC_CL where ISN_HIGH_NODE={isnHighNode}";
                else
                    query =
                        @"{rubricClsPg(first:5000,filter:{isnHighNode:{equal:{value:" + isnHighNode + @"}}}){items{classifName rubricCode deleted}}}";

                var rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
                result = new DocKindModel[rows.Length];
                for (int i = 0; i < rows.Length; i++)
                {
                    var row = rows[i];
                    int deleted = Convert.ToInt32(row.Columns["deleted"].Data);
                    result[i] = new DocKindModel(row.Columns["classifName"].Data, row.Columns["rubricCode"].Data, Convert.ToBoolean(deleted));
                }
            }
            return result;
        }

        /// <summary>
        /// Возвращает DUE вида документа согласно кода вида документа
        /// </summary>
        /// <param name="isnHighNode">Предок дерева классификатора</param>
        /// <param name="rubricCode">код вида документа</param>
        /// <returns></returns>
        [Obsolete("Untested query")]
        public static async Task<string> GetDocKindDueByCodeAsync(string isnHighNode, string rubricCode)
        {
            string result = "";
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                try
                {
                    string query =
                        $@"SELECT DUE FROM RUBRIC_CL where ISN_HIGH_NODE={int.Parse(isnHighNode)} and RUBRIC_CODE like '%-{EscapeSql(rubricCode)}'";
                    result = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(query);
                }
                catch { throw; }
            }
            else
            {
                string sv = "-" + rubricCode;
                string query =
                    $@"{{rubricClsPg(first:5000,filter:{{and:{{isnHighNode:{{equal:{{value:{isnHighNode}}}}}rubricCode:{{contains:{{value:""{EscapeGraphQl(sv)}""}}}}}}}}){{items{{due}}}}}}";
                result = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(query);
            }
            return result;
        }

        /// <summary>
        /// Возвращает название вида документа согласно его DUE
        /// </summary>
        /// <param name="due">DUE вида документа</param>
        /// <returns></returns>
        [Obsolete("Untested query")]
        public static async Task<string> GetDocKindNameByDueAsync(string due)
        {
            string result;
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
                result = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(
                    $@"SELECT CLASSIF_NAME FROM RUBRIC_CL where DUE='{EscapeSql(due)}'");
            else
                result = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(
                    $@"{{rubricClsPg(filter:{{due:{{equal:{{value:""{EscapeGraphQl(due)}""}}}}}}){{items{{classifName}}}}}}");
            return result;
        }
    }
}
