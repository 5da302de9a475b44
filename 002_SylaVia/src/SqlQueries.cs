/*
 * Runs raw SQL text over the ADO link held in HeadWrapper.HeadLink and copies each result into a
 * System.Data DataTable. It then builds department, nomenclature, contact, organization and
 * document-group models from those tables. Every query helper goes through ExecQueryInternal: the
 * synchronous ones call it directly, and the async ones run it on the thread pool with Task.Run.
 * When HeadLink is null every query yields an empty table, so callers return empty collections,
 * null models or fallback values. Organization searches build a WHERE fragment from a
 * SearchCondition, with single quotes doubled in embedded values, and group joined contact rows by
 * relying on the query's ORDER BY.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using ADODB;

using EApi;


namespace SylaVia
{
  using GarbeVio;

  /// <summary>
  /// The class holds no state of its own; every call reads HeadWrapper.HeadLink at that moment, so
  /// the only precondition is that the link has been set.
  /// </summary>
  [Obsolete("use dp")]
  public static class SqlQueries
  {
    /// <summary>
    /// CallerMemberName fills caller with the calling member's name, so callers normally pass just
    /// the SQL, and that name is handed on to VerifySqlQuery.
    /// </summary>
    [Obsolete("use dp")]
    public static DataTable ExecQuery(string query, [CallerMemberName]string caller = "")
    {
      return ExecQueryInternal(query, caller);
    }

    [Obsolete("use dp")]
    public static async Task<DataTable> ExecQueryAsync(string query, [CallerMemberName]string caller = "")
    {
      // Task.Run only moves the blocking ADO call onto a thread-pool thread, so HeadLink is used
      // from that thread rather than the caller's.
      return await Task.Run(() => ExecQueryInternal(query, caller));
    }

    [Obsolete("use dp")]
    private static DataTable ExecQueryInternal(string query, string caller)
    {
      // ★ Verify SQL Query
      VerifySqlQuery(query, caller);
      // This empty table is what callers get when no link is set, so they see zero rows rather
      // than an exception.
      var titlesTable = new DataTable();
      if (HeadWrapper.HeadLink != null)
      {
        var dtResult = new DataTable();
        ResultSet resultSet = HeadWrapper.HeadLink.GetResultSet();
        // The value is dynamic, and only an ADODB Recordset or Record is copied; any other result,
        // including null, leaves dtResult with no rows.
        dynamic recordSet = resultSet.GetRecordset(query);
        if (recordSet is Recordset || recordSet is Record)
        {
          var dta = new System.Data.OleDb.OleDbDataAdapter();
          // OleDbDataAdapter.Fill accepts an ADO Recordset or Record and copies its columns and
          // rows into dtResult. The recordset is closed once the copy is done.
          dta.Fill(dtResult, recordSet);
          recordSet.Close();
        }
        return dtResult;
      }
      return titlesTable;
    }

    internal static void VerifySqlQuery(string sql, string caller)
    {
    }

    /// <summary>
    /// Doubles each single quote so the value stays inside a SQL string literal: it's becomes
    /// it''s. Null stays null, which the callers' string concatenation then turns into empty text.
    /// </summary>
    private static string EscapeSqlLiteral(string value)
    {
      return value?.Replace("'", "''");
    }

    [Obsolete]
    public static object ExecuteScalar(string query, [CallerMemberName]string callerMemberName = "")
    {
      var dataTable = ExecQuery(query, callerMemberName);
      // Returns the first column of the first row, which is DBNull.Value when that cell is NULL.
      // With no rows it returns string.Empty, so an empty result looks the same as an empty-string
      // value.
      return dataTable.Rows.Count > 0 ? dataTable.Rows[0][0] : string.Empty;
    }

    [Obsolete("use dp")]
    internal static async Task<object> ExecuteScalarAsync(string query, [CallerMemberName]string callerMemberName = "")
    {
      var d = await ExecQueryAsync(query, callerMemberName);
      // Same rule as ExecuteScalar: string.Empty when there are no rows.
      return d.Rows.Count > 0 ? d.Rows[0][0] : string.Empty;
    }

    [Obsolete("use dp")]
    public static T ExecuteScalar<T>(string query, [CallerMemberName]string callerMemberName = "")
    {
      var dataTable = ExecQuery(query, callerMemberName);
      // With no rows, null is passed to EdConvert.TryConvertTo, so the value returned for an empty
      // result is whatever that converter gives for null.
      return EdConvert.TryConvertTo<T>(dataTable.Rows.Count > 0 ? dataTable.Rows[0][0] : null);
    }

    public static async Task<T> ExecuteScalarAsync<T>(string query, [CallerMemberName]string callerMemberName = "")
    {
      var d = await ExecQueryAsync(query, callerMemberName);
      return EdConvert.TryConvertTo<T>(d.Rows.Count > 0 ? d.Rows[0][0] : null);
    }

    /// <summary>
    /// Obsolete with error set to true makes any call to this method a compile error.
    /// </summary>
    [Obsolete("commented", true)]
    public static void ExecuteNonQuery(string query, [CallerMemberName]string callerMemberName = "")
    {
    }

    [Obsolete("use dp")]
    public static bool HasRows(string query, [CallerMemberName]string callerMemberName = "")
    {
      // The whole result set is loaded into memory just to test whether it has at least one row.
      var dataTable = ExecQuery(query, callerMemberName);
      return dataTable.Rows.Count > 0;
    }

    [Obsolete("use dp")]
    public static async Task<bool> HasRowsAsync(string query, [CallerMemberName]string callerMemberName = "")
    {
      var dataTable = await ExecQueryAsync(query, callerMemberName);
      return dataTable.Rows.Count > 0;
    }

    /// <summary>
    /// Climbs the department tree from depIsn and returns the DCode of the first ancestor whose
    /// CardFlag is "1" or whose DCode is "0."; the starting department's own fields are never
    /// tested. For example, take 15 → 7 (CardFlag "0") → 3 (CardFlag "1", DCode "X"). The walk
    /// skips 15, rejects 7 and returns "X". It returns "0." when depIsn is unknown or when a root
    /// is reached without a match.
    /// </summary>
    public static async Task<string> GetKartDepByChildDepAsync(int depIsn)
    {
      // "0." serves both as the fallback result and as one of the stop values in the walk.
      var centralCartDue = "0.";
      var departments = await GetAllDepartmentsAsync();
      var targetNode = departments.FirstOrDefault(x => x.Isn.Equals(depIsn));
      if (targetNode == null)
      {
        return centralCartDue;
      }
      // The starting department's name is captured now because targetNode is replaced on each
      // step, and the error message needs it.
      var name = targetNode.Name?.ToString();
      while (true)
      {
        var parentIsn = targetNode.ParentIsn;
        // parentIsn is kept in a local so that it can also be reported in the exception when no
        // department carries that ISN.
        targetNode = departments.FirstOrDefault(x => x.Isn.Equals(parentIsn));
        if (targetNode == null)
        {
          // Thrown when a ParentIsn points at a department missing from the loaded table. The
          // message names the starting department, depIsn and the missing parent ISN.
          throw new Exception("Нарушена целостность БД СЭД: в таблице [DEPARTMENT] для должностного лица " + name + " " +
                              string.Format("(ISN = {0}) не найдено подразделение с ISN = {1}.\r\n", depIsn, parentIsn) +
                              "Сообщите об ошибке администратору СЭД.");
        }
        if (targetNode.CardFlag == "1" || targetNode.DCode == "0.")
        {
          return targetNode.DCode;
        }
        // A node whose ParentIsn is null or 0 is treated as the root, and the walk ends with the
        // fallback.
        if (targetNode.ParentIsn == null || targetNode.ParentIsn == 0)
        {
          break;
        }
      }
      return centralCartDue;
    }

    /// <summary>
    /// Reads the whole department table on every call, with no caching, and builds one
    /// Department_CL per row in query order.
    /// </summary>
    internal static async Task<List<Department_CL>> GetAllDepartmentsAsync()
    {
      var result = new List<Department_CL>();
      foreach (DataRow dr in (await ExecQueryAsync(
        @"select ISN_NODE, IS_NODE, ISN_HIGH_NODE, CARD_FLAG, CLASSIF_NAME, DUE, weight from department", "GetAllDepartmentsAsync")).Rows)
      {

        // ISN_NODE and weight go through Convert.ToInt32, which throws on DBNull, so those columns
        // must never be NULL.
        var isnNode = Convert.ToInt32(dr["ISN_NODE"]);
        var isNode = Convert.ToBoolean(dr["IS_NODE"]);
        // Convert.ToString turns DBNull into an empty string, which fails int.TryParse, so a NULL
        // ISN_HIGH_NODE becomes a null parent ISN instead of throwing.
        var isnHighnode = Convert.ToString(dr["ISN_HIGH_NODE"]);
        int? i_isnHighNode = null;
        if (int.TryParse(isnHighnode, out var parse))
        {
          i_isnHighNode = parse;
        }
        var cardFlag = Convert.ToString(dr["CARD_FLAG"]);
        var clasfName = Convert.ToString(dr["CLASSIF_NAME"]);
        var dUE = Convert.ToString(dr["DUE"]);
        var weight = Convert.ToInt32(dr["weight"]);
        var item = new Department_CL(isnNode, dUE, i_isnHighNode, isNode, cardFlag, clasfName, weight);
        result.Add(item);
      }
      return result;
    }

    public static async Task<DepartmentModelSS[]> GetDepsForNomenclSelectorAsync()
    {
      // Only rows with is_node = 0 and a non-null isn_high_node are loaded, ordered by weight,
      // which gives the array its order.
      var deps = await ExecQueryAsync("select classif_name, isn_node, isn_high_node, deleted, due from " +
                   "department  where is_node = 0 and isn_high_node is not null " +
                                                 "order by weight", "GetDepsForNomenclSelectorAsync");
      var depsRes = new DepartmentModelSS[deps.Rows.Count];
      for (int i = 0; i < deps.Rows.Count; i++)
      {
        DataRow row = deps.Rows[i];
        var ISN_NODE = Convert.ToInt32(row["ISN_NODE"]);
        var CLASSIF_NAME = Convert.ToString(row["CLASSIF_NAME"]);
        // The WHERE clause excludes a NULL isn_high_node, so this conversion never sees DBNull.
        var ISN_HIGH_NODE = Convert.ToInt32(row["ISN_HIGH_NODE"]);
        var DUE = Convert.ToString(row["DUE"]);
        var DELETED = Convert.ToBoolean(row["DELETED"]);
        depsRes[i] = new DepartmentModelSS(CLASSIF_NAME, ISN_NODE, ISN_HIGH_NODE, DUE, DELETED);
      }
      foreach (var dep in depsRes)
      {
        // Scans the whole array for each entry, so this is quadratic. If rows 2 and 3 both have
        // ISN_HIGH_NODE equal to row 1's ISN_NODE, only row 1 gets HasChild set to true.
        dep.HasChild = depsRes.Any(x => x.ISN_HIGH_NODE == dep.ISN_NODE);
      }
      return depsRes;
    }

    /// <summary>
    /// Loads every nomenclature row with closed=0, ordered by DUE, and appends each one to the
    /// NomenclList of the first department in deps with the same DUE. Rows with no matching
    /// department are dropped. Departments in the list are changed in place.
    /// </summary>
    public static void RegFillNomenkls(ref List<DepartmentModelSS> deps)
    {
      // Holds the CLASSIF_NAME last read. If a row fails before its own name is read, the error
      // message shows the previous row's name.
      var cname = string.Empty;
      try
      {
        foreach (DataRow nomByDepsDat in ExecQuery(@"SELECT * FROM NOMENKL_CL where closed=0 ORDER BY DUE", "RegFillNomenkls").Rows)
        {
          int? endYear = null;
          try
          {
            // A NULL END_YEAR stays null, and a conversion failure is swallowed, which also leaves
            // null.
            if (!(nomByDepsDat["END_YEAR"] is DBNull))
            {
              endYear = Convert.ToInt32(nomByDepsDat["END_YEAR"]);
            }
          }
          catch { }

          int? eDocument = null;
          try
          {
            // Convert.ToInt32 throws on DBNull, and the empty catch turns both NULL and
            // unconvertible values into null.
            eDocument = Convert.ToInt32(nomByDepsDat["E_DOCUMENT"]);
          }
          catch
          {

          }

          // These conversions are not guarded, so any failure here goes to the outer catch and
          // ends the whole load.
          var isnLclassif = Convert.ToInt32(nomByDepsDat["ISN_LCLASSIF"]);
          cname = Convert.ToString(nomByDepsDat["CLASSIF_NAME"]);
          int yearNumber = Convert.ToInt32(nomByDepsDat["YEAR_NUMBER"]);
          string due = Convert.ToString(nomByDepsDat["DUE"]);
          string nomNumber = Convert.ToString(nomByDepsDat["NOM_NUMBER"]);
          string security = Convert.ToString(nomByDepsDat["SECURITY"]);
          NomenclModel nom = new NomenclModel(isnLclassif, cname, yearNumber, endYear, due, nomNumber, security, eDocument);
          foreach (var a in deps)
          {
            if (a.DUE == nom.DUE)
            {
              a.NomenclList.Add(nom);
              // The break attaches each nomenclature to a single department, even when several
              // departments share the same DUE.
              break;
            }
          }
        }
      }
      catch (Exception e)
      {
        // Rethrows as a plain Exception carrying the original message plus the nomenclature name.
        // The original exception is not kept as an inner exception.
        throw new Exception(e.Message + "; Номенкатура: '" + cname + "'");
      }
    }

    /// <summary>
    /// Sets HasChild to true on every department whose ISN_NODE is the parent of another entry in
    /// the list. It never sets it back to false, and it is quadratic in the list size.
    /// </summary>
    public static void ProcessNomenkls(ref List<DepartmentModelSS> deps)
    {
      foreach (var row in deps)
      {
        foreach (var cj in deps)
        {
          if (row.ISN_NODE == cj.ISN_HIGH_NODE)
          { row.HasChild = true; break; }
        }
      }
    }

    /// <summary>
    /// Performs the same per-row conversion as RegFillNomenkls but returns a flat array in DUE
    /// order. It does not match rows to departments, and conversion errors are not wrapped.
    /// </summary>
    public static async Task<NomenclModel[]> RegFillNomenklsAsync()
    {
      string cname = string.Empty;
      DataTable nomByDeps = await ExecQueryAsync(@"SELECT * FROM NOMENKL_CL where closed=0 ORDER BY DUE", "RegFillNomenklsAsync");
      var noms = new NomenclModel[nomByDeps.Rows.Count];
      for (int i = 0; i < nomByDeps.Rows.Count; i++)
      {
        DataRow nomByDepsDat = nomByDeps.Rows[i];
        int? endYear = null;
        try
        {
          if (!(nomByDepsDat["END_YEAR"] is DBNull))
          {
            endYear = Convert.ToInt32(nomByDepsDat["END_YEAR"]);
          }
        }
        catch { }

        int? eDocument = null;
        try
        {
          eDocument = Convert.ToInt32(nomByDepsDat["E_DOCUMENT"]);
        }
        catch
        {

        }

        var isnLclassif = Convert.ToInt32(nomByDepsDat["ISN_LCLASSIF"]);
        cname = Convert.ToString(nomByDepsDat["CLASSIF_NAME"]);
        int yearNumber = Convert.ToInt32(nomByDepsDat["YEAR_NUMBER"]);
        string due = Convert.ToString(nomByDepsDat["DUE"]);
        string nomNumber = Convert.ToString(nomByDepsDat["NOM_NUMBER"]);
        string security = Convert.ToString(nomByDepsDat["SECURITY"]);
        noms[i] = new NomenclModel(isnLclassif, cname, yearNumber, endYear, due, nomNumber, security, eDocument);
      }
      return noms;
    }

    public static ContactModel GetContact(int isn)
    {
      // isn is an int, so formatting it into the SQL needs no quoting.
      var dataSet = ExecQuery(string.Format("SELECT * FROM CONTACT where ISN_CONTACT = {0}", isn), "GetContact");
      if (dataSet.Rows.Count > 0)
      {
        // Only the first matching row is used, and null is returned when nothing matches.
        var ISN_CONTACT = Convert.ToInt32(dataSet.Rows[0]["ISN_CONTACT"]);
        var deleted = Convert.ToBoolean(dataSet.Rows[0]["DELETED"]);
        var surname = Convert.ToString(dataSet.Rows[0]["SURNAME"]);
        var duty = Convert.ToString(dataSet.Rows[0]["DUTY"]);
        var contact = new ContactModel(ISN_CONTACT, deleted, surname, duty);

        return contact;
      }
      return null;
    }

    /// <summary>
    /// Перегрущен метод с передачей в него условия поиска
    /// </summary>
    /// <param name="condition"></param>
    /// <param name="searchText"></param>
    /// <returns></returns>
    [Obsolete("Реализован в интерфейсе")]
    public static async Task<List<OrganizModel>> GetOrganizationListAsync(SearchCondition condition, string searchText, bool ignoreContacts = false)
    {
      var result = new List<OrganizModel>();
      // A null searchText returns an empty list without querying. An unrecognised condition adds
      // no filter, so every organization node is returned.
      if (searchText == null)
      {
        return result;
      }

      var conditionString = string.Empty;

      switch (condition)
      {

        case SearchCondition.Name:
          string orgNameWithoutNonActivePrefix = GarbeVio.Exts_String.GetOrgNameWithoutNonActivePrefix(searchText.DeleteQuotes().ToUpper());
          // Matches CLASSIF_NAME_SEARCH, with straight quotes and «» removed, exactly against
          // either the upper-cased quote-free text or the value returned by
          // GetOrgNameWithoutNonActivePrefix for it.
          conditionString = " AND ((REPLACE(REPLACE(REPLACE(ORGANIZ_CL.CLASSIF_NAME_SEARCH, '\"', ''), '«', ''), '»', '')='" + EscapeSqlLiteral(searchText.DeleteQuotes().ToUpper()) + "') OR (REPLACE(REPLACE(REPLACE(ORGANIZ_CL.CLASSIF_NAME_SEARCH, '\"', ''), '«', ''), '»', '')='" + EscapeSqlLiteral(orgNameWithoutNonActivePrefix) + "'))";
          break;

        case SearchCondition.NamePart:
          // The text is embedded between % signs, and any % or _ inside it keeps its LIKE wildcard
          // meaning.
          conditionString = " AND REPLACE(REPLACE(REPLACE(ORGANIZ_CL.CLASSIF_NAME_SEARCH, '\"', ''), '«', ''), '»', '') LIKE '%" + EscapeSqlLiteral(searchText.DeleteQuotes().ToUpper()) + "%'";

          break;

        case SearchCondition.SmdoCode:
          // In this overload the DUTY test runs in a subquery, so an organization qualifies if any
          // of its contacts has that DUTY, while the joined row's SURNAME must still be 'СМДО'.
          conditionString = " AND UPPER(LTRIM(RTRIM(CONTACT.SURNAME)))='СМДО'" +
                                " AND ISN_ORGANIZ IN (select ISN_ORGANIZ from CONTACT where UPPER(LTRIM(RTRIM(CONTACT.DUTY)))='" + EscapeSqlLiteral(searchText.Trim().ToUpper()) + "')";
          break;

        case SearchCondition.Unp:
          conditionString = " AND LTRIM(RTRIM(ORGANIZ_CL.INN))='" + EscapeSqlLiteral(searchText.Trim()) + "'";
          break;

        case SearchCondition.AdminProcNumber:
          conditionString = " AND UPPER(LTRIM(RTRIM(ORGANIZ_CL.FULLNAME)))='" + EscapeSqlLiteral(searchText.Trim().ToUpper()) + "'";
          break;

        default:
          break;
      }

      OrganizModel currentOrganiz = null;

      // With ignoreContacts set, a left join keeps organizations that have no contacts, and their
      // CONTACT columns come back as DBNull. The SmdoCode filter on CONTACT.SURNAME still removes
      // those rows.
      var joinType = (ignoreContacts) ? " left join " : " join ";
      foreach (DataRow dataRow in (await ExecQueryAsync(@"SELECT ORGANIZ_CL.DUE, ORGANIZ_CL.ISN_NODE, ORGANIZ_CL.IS_NODE," +
        @" ORGANIZ_CL.ISN_HIGH_NODE, ORGANIZ_CL.CLASSIF_NAME, ORGANIZ_CL.DELETED AS O_DELETED, ORGANIZ_CL.FULLNAME, ORGANIZ_CL.INN, " +
        @"ORGANIZ_CL.ADDRESS, CONTACT.ISN_CONTACT, CONTACT.DELETED AS C_DELETED, CONTACT.ORDERNUM, " +
        @"CONTACT.SURNAME, CONTACT.DUTY FROM ORGANIZ_CL " + joinType + @" CONTACT ON ORGANIZ_CL.ISN_NODE=CONTACT.ISN_ORGANIZ WHERE ORGANIZ_CL.IS_NODE=1" +
        conditionString + " ORDER BY ORGANIZ_CL.ISN_NODE",
        "GetOrganizationListAsync")).Rows)
      {
        var isnNode = Convert.ToInt32(dataRow["ISN_NODE"]);

        // Rows are sorted by ISN_NODE, so all rows for one organization are adjacent, and a new
        // model starts whenever the ISN changes. For example, rows with ISN_NODE 5, 5, 8 give two
        // organizations.
        if (currentOrganiz == null || currentOrganiz.Isn != isnNode)
        {
          // ISN_HIGH_NODE is passed raw and may be DBNull. CLASSIF_NAME and FULLNAME are trimmed,
          // but INN and ADDRESS are not.
          currentOrganiz = new OrganizModel(Convert.ToString(dataRow["DUE"]), isnNode, dataRow["ISN_HIGH_NODE"],
            Convert.ToBoolean(dataRow["IS_NODE"]), Convert.ToString(dataRow["CLASSIF_NAME"]).Trim(),
            Convert.ToBoolean(dataRow["O_DELETED"]), Convert.ToString(dataRow["FULLNAME"]).Trim(), Convert.ToString(dataRow["INN"]),
            Convert.ToString(dataRow["ADDRESS"]));
          result.Add(currentOrganiz);
        }
        // Only contacts with a non-null ORDERNUM greater than 0 are added. An organization whose
        // rows all fail this test is still returned with an empty ContactList.
        if (!Convert.IsDBNull(dataRow["ORDERNUM"]) && Convert.ToInt32(dataRow["ORDERNUM"]) > 0)
        {
          currentOrganiz.ContactList.Add(new ContactModel(Convert.ToInt32(dataRow["ISN_CONTACT"]),
            Convert.ToBoolean(dataRow["C_DELETED"]),
            Convert.ToString(dataRow["SURNAME"]).Trim(),
            Convert.ToString(dataRow["DUTY"]).Trim()));
        }
      }
      return result;
    }



    /// <summary>
    /// Перегрущен метод с передачей в него условия поиска
    /// </summary>
    /// <param name="condition"></param>
    /// <param name="searchText"></param>
    /// <returns></returns>
    [Obsolete("Реализован в интерфейсе")]
    public static async Task<List<OrganizModel>> GetOrganizationListAsync(SearchCondition condition, string searchText)
    {
      // A call with only two arguments binds to this overload rather than the one with an optional
      // parameter. Its inner join means organizations without contacts are never returned.
      var result = new List<OrganizModel>();
      if (searchText == null)
      {
        return result;
      }

      var conditionString = string.Empty;

      switch (condition)
      {

        case SearchCondition.Name:
          var orgNameWithoutNonActivePrefix = GarbeVio.Exts_String.GetOrgNameWithoutNonActivePrefix(searchText.DeleteQuotes().ToUpper());
          conditionString = " AND ((REPLACE(REPLACE(REPLACE(ORGANIZ_CL.CLASSIF_NAME_SEARCH, '\"', ''), '«', ''), '»', '')='" + EscapeSqlLiteral(searchText.DeleteQuotes().ToUpper()) + "')"
          + " OR (REPLACE(REPLACE(REPLACE(ORGANIZ_CL.CLASSIF_NAME_SEARCH, '\"', ''), '«', ''), '»', '')='" + EscapeSqlLiteral(orgNameWithoutNonActivePrefix) + "'))";
          break;

        case SearchCondition.NamePart:
          conditionString = " AND REPLACE(REPLACE(REPLACE(ORGANIZ_CL.CLASSIF_NAME_SEARCH, '\"', ''), '«', ''), '»', '') LIKE '%" + EscapeSqlLiteral(searchText.DeleteQuotes().ToUpper()) + "%'";
          break;

        case SearchCondition.SmdoCode:
          // Unlike the three-argument overload, SURNAME and DUTY must match on the same joined
          // contact row.
          conditionString = " AND UPPER(LTRIM(RTRIM(CONTACT.SURNAME)))='СМДО'" +
                  " AND UPPER(LTRIM(RTRIM(CONTACT.DUTY)))='" + EscapeSqlLiteral(searchText.Trim().ToUpper()) + "'";
          break;

        case SearchCondition.Unp:
          conditionString = " AND LTRIM(RTRIM(ORGANIZ_CL.INN))='" + EscapeSqlLiteral(searchText.Trim()) + "'";
          break;

        case SearchCondition.AdminProcNumber:
          conditionString = " AND UPPER(LTRIM(RTRIM(ORGANIZ_CL.FULLNAME)))='" + EscapeSqlLiteral(searchText.Trim().ToUpper()) + "'";
          break;

        default:
          break;
      }

      OrganizModel currentOrganiz = null;

      foreach (DataRow dr in (await ExecQueryAsync(@"SELECT ORGANIZ_CL.DUE, ORGANIZ_CL.ISN_NODE, ORGANIZ_CL.IS_NODE," +
        @" ORGANIZ_CL.ISN_HIGH_NODE, ORGANIZ_CL.CLASSIF_NAME, ORGANIZ_CL.DELETED AS O_DELETED, ORGANIZ_CL.FULLNAME, ORGANIZ_CL.INN, " +
        @"ORGANIZ_CL.ADDRESS, CONTACT.ISN_CONTACT, CONTACT.DELETED AS C_DELETED, CONTACT.ORDERNUM, " +
        @"CONTACT.SURNAME, CONTACT.DUTY FROM ORGANIZ_CL JOIN " +
        @"CONTACT ON ORGANIZ_CL.ISN_NODE=CONTACT.ISN_ORGANIZ WHERE ORGANIZ_CL.IS_NODE=1" +
        conditionString + " ORDER BY ORGANIZ_CL.ISN_NODE", "GetOrganizationListAsync")).Rows)
      {
        var isnNode = Convert.ToInt32(dr["ISN_NODE"]);
        // Uses the same adjacency grouping by ISN_NODE as the overload above.
        if (currentOrganiz == null || currentOrganiz.Isn != isnNode)
        {
          currentOrganiz = new OrganizModel(Convert.ToString(dr["DUE"]), isnNode, dr["ISN_HIGH_NODE"],
            Convert.ToBoolean(dr["IS_NODE"]), Convert.ToString(dr["CLASSIF_NAME"]).Trim(),
            Convert.ToBoolean(dr["O_DELETED"]), Convert.ToString(dr["FULLNAME"]).Trim(), Convert.ToString(dr["INN"]),
            Convert.ToString(dr["ADDRESS"]));
          result.Add(currentOrganiz);
        }
        if (!Convert.IsDBNull(dr["ORDERNUM"]) && Convert.ToInt32(dr["ORDERNUM"]) > 0)
        {
          currentOrganiz.ContactList.Add(new ContactModel(Convert.ToInt32(dr["ISN_CONTACT"]),
            Convert.ToBoolean(dr["C_DELETED"]),
            Convert.ToString(dr["SURNAME"]).Trim(),
            Convert.ToString(dr["DUTY"]).Trim()));
        }
      }
      return result;
    }

    /// <summary>
    /// Перегрущен метод с передачей в него условия поиска
    /// </summary>
    /// <param name="condition"></param>
    /// <param name="searchText"></param>
    /// <returns></returns>
    [Obsolete("Use async")]
    public static List<OrganizModel> GetOrganizationList(SearchCondition condition, string searchText)
    {
      // This is the synchronous counterpart of the two-argument async search, with the same
      // filters, join and grouping, run through ExecQuery.
      var result = new List<OrganizModel>();
      if (searchText == null)
      {
        return result;
      }

      var conditionString = string.Empty;
      string orgNameWithoutNonActivePrefix;
      switch (condition)
      {

        case SearchCondition.Name:
          orgNameWithoutNonActivePrefix = GarbeVio.Exts_String.GetOrgNameWithoutNonActivePrefix(searchText.DeleteQuotes().ToUpper());
          conditionString = " AND ((REPLACE(REPLACE(REPLACE(ORGANIZ_CL.CLASSIF_NAME_SEARCH, '\"', ''), '«', ''), '»', '')='" + EscapeSqlLiteral(searchText.DeleteQuotes().ToUpper()) + "')"
          + " OR (REPLACE(REPLACE(REPLACE(ORGANIZ_CL.CLASSIF_NAME_SEARCH, '\"', ''), '«', ''), '»', '')='" + EscapeSqlLiteral(orgNameWithoutNonActivePrefix) + "'))";
          break;

        case SearchCondition.NamePart:
          conditionString = " AND REPLACE(REPLACE(REPLACE(ORGANIZ_CL.CLASSIF_NAME_SEARCH, '\"', ''), '«', ''), '»', '') LIKE '%"
                                  + EscapeSqlLiteral(searchText.DeleteQuotes().ToUpper()) + "%'";

          break;

        case SearchCondition.SmdoCode:
          conditionString = " AND UPPER(LTRIM(RTRIM(CONTACT.SURNAME)))='СМДО'" +
                                " AND UPPER(LTRIM(RTRIM(CONTACT.DUTY)))='" + EscapeSqlLiteral(searchText.Trim().ToUpper()) + "'";
          break;

        case SearchCondition.Unp:
          conditionString = " AND LTRIM(RTRIM(ORGANIZ_CL.INN))='" + EscapeSqlLiteral(searchText.Trim()) + "'";
          break;

        case SearchCondition.AdminProcNumber:
          conditionString = " AND UPPER(LTRIM(RTRIM(ORGANIZ_CL.FULLNAME)))='" + EscapeSqlLiteral(searchText.Trim().ToUpper()) + "'";
          break;

        default:
          break;
      }

      OrganizModel currentOrganiz = null;

      foreach (DataRow dr in ExecQuery(@"SELECT ORGANIZ_CL.DUE, ORGANIZ_CL.ISN_NODE, ORGANIZ_CL.IS_NODE," +
@" ORGANIZ_CL.ISN_HIGH_NODE, ORGANIZ_CL.CLASSIF_NAME, ORGANIZ_CL.DELETED AS O_DELETED, ORGANIZ_CL.FULLNAME, ORGANIZ_CL.INN, " +
@"ORGANIZ_CL.ADDRESS, CONTACT.ISN_CONTACT, CONTACT.DELETED AS C_DELETED, CONTACT.ORDERNUM, " +
@"CONTACT.SURNAME, CONTACT.DUTY FROM ORGANIZ_CL JOIN " +
@"CONTACT ON ORGANIZ_CL.ISN_NODE=CONTACT.ISN_ORGANIZ WHERE ORGANIZ_CL.IS_NODE=1" +
conditionString + " ORDER BY ORGANIZ_CL.ISN_NODE", "GetOrganizationList").Rows)
      {
        var isnNode = Convert.ToInt32(dr["ISN_NODE"]);
        // Relies on the ORDER BY ISN_NODE so that each organization's contact rows are
        // consecutive.
        if (currentOrganiz == null || currentOrganiz.Isn != isnNode)
        {
          currentOrganiz = new OrganizModel(Convert.ToString(dr["DUE"]), isnNode, dr["ISN_HIGH_NODE"],
            Convert.ToBoolean(dr["IS_NODE"]), Convert.ToString(dr["CLASSIF_NAME"]).Trim(),
            Convert.ToBoolean(dr["O_DELETED"]), Convert.ToString(dr["FULLNAME"]).Trim(), Convert.ToString(dr["INN"]),
            Convert.ToString(dr["ADDRESS"]));
          result.Add(currentOrganiz);
        }
        if (!Convert.IsDBNull(dr["ORDERNUM"]) && Convert.ToInt32(dr["ORDERNUM"]) > 0)
        {
          currentOrganiz.ContactList.Add(new ContactModel(Convert.ToInt32(dr["ISN_CONTACT"]),
            Convert.ToBoolean(dr["C_DELETED"]),
            Convert.ToString(dr["SURNAME"]).Trim(),
            Convert.ToString(dr["DUTY"]).Trim()));
        }
      }
      return result;
    }




    [Obsolete("use in provider")]
    public static async Task<EdDocGroupModel> GetDocGroupAsync(string due, bool goodDbVersion)
    {
      string query;
      // goodDbVersion decides whether E_DOCUMENT is selected. When it is false the column is
      // absent and the model gets 0 for it.
      if (goodDbVersion)
      {
        query = "SELECT ISN_NODE, DUE, IS_NODE, CLASSIF_NAME, layer, SHABLON, RC_TYPE, E_DOCUMENT FROM DOCGROUP_CL WHERE DUE='" + EscapeSqlLiteral(due) + "' AND DELETED=0";
      }
      else
      {
        query = "SELECT ISN_NODE, DUE, IS_NODE, CLASSIF_NAME, layer, SHABLON, RC_TYPE FROM DOCGROUP_CL WHERE DUE='" + EscapeSqlLiteral(due) + "' AND DELETED=0";
      }
      DataTable dataTable = await ExecQueryAsync(query, "GetDocGroupAsync");
      EdDocGroupModel result = null;
      // Only the first row with a matching DUE and DELETED=0 is used, and null is returned when
      // there is none.
      if (dataTable.Rows.Count > 0)
      {
        int isnNode = Convert.ToInt32(dataTable.Rows[0]["ISN_NODE"]);
        string dUE = Convert.ToString(dataTable.Rows[0]["DUE"]);
        string cLASSIF_NAME = Convert.ToString(dataTable.Rows[0]["CLASSIF_NAME"]);
        string shablon = Convert.ToString(dataTable.Rows[0]["SHABLON"]);
        // IS_NODE, RC_TYPE and layer go through Convert.ToInt32, which throws on DBNull, so these
        // columns must be set.
        int isNode = Convert.ToInt32(dataTable.Rows[0]["IS_NODE"]);
        var tempRcType = Convert.ToInt32(dataTable.Rows[0]["RC_TYPE"]);
        var docLayer = Convert.ToInt32(dataTable.Rows[0]["layer"]);
        // The cast does not check the range, so any integer in RC_TYPE becomes an RcType value,
        // defined or not.
        RcType rcType = (RcType)tempRcType;
        int e_document = (goodDbVersion) ? Convert.ToInt32(dataTable.Rows[0]["E_DOCUMENT"]) : 0;
        result = new EdDocGroupModel(isnNode, dUE, cLASSIF_NAME, shablon, isNode, rcType, e_document, docLayer);
      }
      return result;
    }
  }
}
