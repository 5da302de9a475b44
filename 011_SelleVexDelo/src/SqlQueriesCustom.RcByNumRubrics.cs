/*
 * Holds two lookups. One finds registration cards of kind 3 with a given free number on a given
 * day; the other lists child rubrics under a named parent rubric. Each picks SQL or a graph query
 * by Hatiko.ApiKind. Caller text is passed through EscapeSql or EscapeGraphQl before it is spliced
 * into the query.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using SylaVia;

namespace SelleVex.Delo
{
  public static partial class SqlQueriesCustom
  {
    [System.Obsolete("Untested query")]
    public static async Task<List<int>> GetRcByNumAndDatAsync(string num, System.DateTime dat)
    {

      List<int> result = new List<int>();
      if (Hatiko.ApiKind == DeloApiKind.EAPI)
      {
        // The date is not part of the query; every card with the number is fetched and filtered by
        // day below.
        var query = "select isn_doc, doc_date from doc_rc where kind_doc=3 and free_num='" + EscapeSql(num) + "'";
        var dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
        foreach (DataRow row in dt.Rows)
        {
          int rc_isn = System.Convert.ToInt32(row["isn_doc"]);
          System.DateTime rc_dat = System.Convert.ToDateTime(row["doc_date"]);
          // Year, month and day are compared so the time of day is ignored. For example, a card
          // stamped 15:30 matches a dat at midnight of the same day.
          if (dat.Year == rc_dat.Year && dat.Month == rc_dat.Month && dat.Day == rc_dat.Day)
            result.Add(rc_isn);
        }
      }
      else
      {
        // This branch reads at most 1000 items in a single request and asks for no further pages.
        var query = "{"
          + "docRcsPg(first:1000,filter: {and:[{kindDoc:{equal:{value:3}}}"
          + "{freeNum:{equal:{value:\"" + EscapeGraphQl(num) + "\"}}}]})"
          + "{items {isnDoc,docDate}}}";
        var dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
        foreach (var row in dt.data.docRcsPg.items)
        {
          int rc_isn = System.Convert.ToInt32(row.isnDoc);
          System.DateTime rc_dat = System.Convert.ToDateTime(row.docDate);
          if (dat.Year == rc_dat.Year && dat.Month == rc_dat.Month && dat.Day == rc_dat.Day)
            result.Add(rc_isn);
        }
      }
      return result;
    }

    [System.Obsolete("Untested query")]
    public static async Task<List<RubricModel>> GetRubricListAsync(string parentName)
    {
      List<RubricModel> result = new List<RubricModel>();
      string query = string.Empty;
      if (Hatiko.ApiKind == DeloApiKind.EAPI)
      {
        // The subquery finds the parent by name with both sides upper-cased, so the match ignores
        // case, and it considers only rubrics that are not deleted.
        query = "SELECT   CLASSIF_NAME as classifName, rubric_code as rubricCode "
          + "FROM   RUBRIC_CL "
          + "WHERE   ISN_HIGH_NODE=(SELECT ISN_NODE FROM RUBRIC_CL WHERE UPPER(CLASSIF_NAME)='" + EscapeSql(parentName.ToUpper()) + "' AND DELETED=0) "
          + "AND   DELETED=0 order by CLASSIF_NAME";
        DataTable dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
        foreach (DataRow row in dt.Rows)
        {
          string strRubricName = System.Convert.ToString(row[0]);
          string strRubricCode = System.Convert.ToString(row[1]);
          // Strips the five-character "СМДО_" prefix from the display name.
          if (strRubricName.StartsWith("СМДО_")) strRubricName = strRubricName.Substring(5);
          // Only codes ending in -0, -1 or -2 are kept. For example, a code ending -1 is added and
          // one ending -3 is dropped.
          if (strRubricCode.EndsWith("-0") || strRubricCode.EndsWith("-1") || strRubricCode.EndsWith("-2"))
            result.Add(new RubricModel(strRubricName, strRubricCode));
        }
      }
      else
      {
        // The parent's isnNode is read as a scalar. The name match here is exact, unlike the
        // upper-cased SQL comparison. A null or empty result means no parent was found, and the
        // empty list is returned.
        var parentIsn = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(
          "{rubricClsPg(first:5000,filter: {and: [{classifName: {equal: {value: \"" + EscapeGraphQl(parentName) + "\"}}}, {deleted: {equal: {value: 0}}}]}){items{isnNode}}}");
        if (string.IsNullOrEmpty(parentIsn))
          return result;
        query = "{rubricClsPg(first:5000,filter:{and:[{isnHighNode:{equal:{value:" + parentIsn + "}}},{deleted:{equal:{value:0}}}]}){items{classifName rubricCode }}}";
        var dt = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
        foreach (EdDataRow row in dt)
        {
          // Name and code are trimmed in this branch, so the prefix and ending checks see trimmed
          // values.
          string strRubricName = row.Columns["classifName"].Data?.Trim();
          string strRubricCode = row.Columns["rubricCode"].Data?.Trim();
          if (strRubricName.StartsWith("СМДО_")) strRubricName = strRubricName.Substring(5);
          if (strRubricCode.EndsWith("-0") || strRubricCode.EndsWith("-1") || strRubricCode.EndsWith("-2"))
            result.Add(new RubricModel(strRubricName, strRubricCode));
        }
      }
      return result;
    }
  }
}
