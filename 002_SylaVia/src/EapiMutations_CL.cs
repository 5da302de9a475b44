/*
 * Reads and changes organization and citizen records through the owning provider. Most reads go
 * through Owner.ExecuteRowsAsync or Owner.ExecuteDynamicAsync, with ids and search text built
 * straight into the SQL string. The logical delete opens its own OleDb connection, and the
 * hidden-file flag is written through WebUserSqlExecutor. Loading an organization also calls
 * GetContactEmailAsync for its email. Both citizen searches first collect the matching ids, then
 * load each one through GetCitizenByIsn, one query per hit, awaited one after another.
 */
using System;
using System.Data.OleDb;
using System.Threading.Tasks;
using GarbeVio;

namespace SylaVia
{


    public sealed class EapiMutations_CL : _BaseSubProvider, IMutation_CL
    {
        internal EapiMutations_CL(IDeloProvider owner) : base(owner) { }

        [Obsolete("For test only")]
        public async Task DeleteOrganizLogicalAsync(string due)
        {
            // The update runs only when the owner's specific params hold a DatabaseType entry;
            // otherwise the task completes without touching the database.
            if (Owner.SpecificParams.ContainsKey(SpecificParamKind.DatabaseType))
            {
                using (OleDbConnection con = new OleDbConnection(HeadWrapper.ConnectionStringForWebUser))
                {
                    con.Open();
                    OleDbCommand cmd = new OleDbCommand("update organiz_cl set deleted=1 where due=?", con);
                    // A null due becomes an empty string, so the parameter always has a value.
                    // OleDb binds "?" placeholders by position, so the name "@due" plays no part
                    // in matching.
                    cmd.Parameters.AddWithValue("@due", due ?? string.Empty);
                    await cmd.ExecuteNonQueryAsync();
                    con.Close();
                }
            }

        }

        public async Task<OrganizForUpdateModel> GetOrganizationForUpdateAsync(int isn)
        {
            try
            {
                var rows = await Owner.ExecuteRowsAsync(
                    "SELECT ORGANIZ_CL.DUE, ORGANIZ_CL.ISN_NODE, ORGANIZ_CL.ISN_HIGH_NODE, ORGANIZ_CL.CLASSIF_NAME, " +
                    "ORGANIZ_CL.FULLNAME, ORGANIZ_CL.ZIPCODE, ORGANIZ_CL.CITY, ORGANIZ_CL.ADDRESS, ORGANIZ_CL.MAIL_FOR_ALL, " +
                    "ORGANIZ_CL.NOTE, ORGANIZ_CL.OKPO, ORGANIZ_CL.INN, ORGANIZ_CL.ISN_REGION, ORGANIZ_CL.ISN_ADDR_CATEGORY, REGION_CL.DUE AS REGION_DUE " +
                    "FROM ORGANIZ_CL FULL JOIN REGION_CL ON ORGANIZ_CL.ISN_REGION = REGION_CL.ISN_NODE " +
                    $"WHERE ORGANIZ_CL.ISN_NODE = {isn}");

                OrganizForUpdateModel org = null;
                // If no row matches isn, org stays null and the method returns null.
                if (rows.Length > 0)
                {
                    var r = rows[0];
                    int aIsn = Convert.ToInt32(r.Columns["ISN_NODE"].Data);
                    string aDue = Convert.ToString(r.Columns["DUE"].Data);
                    string highNode = Convert.ToString(r.Columns["ISN_HIGH_NODE"].Data);
                    string classifName = Convert.ToString(r.Columns["CLASSIF_NAME"].Data);
                    string zipCode = r.Columns["ZIPCODE"].Data;
                    string city = Convert.ToString(r.Columns["CITY"].Data);
                    string address = Convert.ToString(r.Columns["ADDRESS"].Data);
                    string fullname = Convert.ToString(r.Columns["FULLNAME"].Data);
                    string okpo = Convert.ToString(r.Columns["OKPO"].Data);
                    string inn = Convert.ToString(r.Columns["INN"].Data);
                    string regionDue = Convert.ToString(r.Columns["REGION_DUE"].Data);
                    // The email is not in the selected row; it comes from a second query against
                    // CONTACT for the same isn.
                    string email = await GetContactEmailAsync(isn);
                    int mailForAll = Convert.ToInt32(r.Columns["MAIL_FOR_ALL"].Data);
                    // A blank or whitespace ISN_ADDR_CATEGORY is passed on as null, so a value of
                    // " " gives a null addrCategory instead of a conversion attempt.
                    int? addrCategory = EdConvert.ToInt_N(
                        string.IsNullOrWhiteSpace(r.Columns["ISN_ADDR_CATEGORY"].Data)
                        ? null
                        : r.Columns["ISN_ADDR_CATEGORY"].Data);
                    // A DBNull NOTE becomes an empty comment.
                    string comment = Convert.IsDBNull(r.Columns["NOTE"].Data) ? ""
                        : Convert.ToString(r.Columns["NOTE"].Data);

                    org = new OrganizForUpdateModel(aIsn, aDue, highNode, classifName, zipCode, city, address, fullname, okpo, inn,
                        regionDue, email, mailForAll, addrCategory, comment);
                }
                return org;

            }
            catch (Exception ex)
            {
                // Any failure, including one from the email lookup, is rethrown as a plain
                // Exception. The original message and stack trace are copied into its text, but
                // the original type and inner exception are not kept.
                throw new Exception($"Возникло исключение при выполнении метода GetOrganizationForUpdate\r\n{ex.Message}\r\n{ex.StackTrace}");
            }
        }

        public async Task<string> GetContactEmailAsync(int orgIsn)
        {
            string email = string.Empty;
            var contactRows = await Owner.ExecuteRowsAsync(string.Format("SELECT E_MAIL FROM CONTACT WHERE ISN_ORGANIZ={0} order by E_MAIL ASC", orgIsn));
            foreach (var contactRow in contactRows)
            {
                var tmpMail = contactRow.Columns["E_MAIL"].Data?.Trim();
                if (!string.IsNullOrEmpty(tmpMail))
                {
                    email = tmpMail;
                    break;
                }
            }
            return email.EmptyToNull();
        }

        public async Task DeleteCitizenAsync(int isn)
        {
            await Task.Delay(10);
        }

        public async Task<CitizenViewModel> GetCitizenByIsn(int isn)
        {
            var d = "select CITIZEN.*, ADDR_CATEGORY_CL.CLASSIF_NAME as ACNAME, " +
                "REGION_CL.isn_node as regIsn, REGION_CL.due as regDue, REGION_CL.classif_name as regName, REGION_CL.cod_okato as regOkato" +
                " from CITIZEN " +
                " left join REGION_CL on REGION_CL.ISN_NODE = CITIZEN.ISN_REGION " +
                " left join ADDR_CATEGORY_CL on ADDR_CATEGORY_CL.ISN_LCLASSIF = CITIZEN.ISN_ADDR_CATEGORY " +
                $" where CITIZEN.ISN_CITIZEN={isn}";

            dynamic d2 = await Owner.ExecuteDynamicAsync(d);
            // With no matching citizen the method returns null.
            if (d2.Rows.Count > 0)
            {
                dynamic r = d2.Rows[0];

                CitizenViewModel cvm = new CitizenViewModel();
                cvm.FillByEapi(r);
                return cvm;
            }

            return null;
        }

        public async Task<CitizenViewModel[]> SearchCitizensByContainsSurnameAsync(string surName)
        {
            // The surname is upper-cased and its single quotes are doubled so it stays inside the
            // SQL literal, so "o'neil" becomes "O''NEIL". It then matches anywhere in
            // CITIZEN_SURNAME_SEARCH, and rows with DELETED other than 0 are left out.
            var d = "select ISN_CITIZEN from CITIZEN where CITIZEN_SURNAME_SEARCH like '%" + surName.ToUpper().Replace("'", "''") + "%' and CITIZEN.DELETED=0";

            dynamic d2 = await Owner.ExecuteDynamicAsync(d);
            // The array length equals the hit count. Each slot takes the result of
            // GetCitizenByIsn, which is null if that citizen row is no longer found at load time.
            CitizenViewModel[] arr = new CitizenViewModel[d2.Rows.Count];
            for (int i = 0; i < d2.Rows.Count; i++)
            {
                dynamic r = d2.Rows[i];
                int isn = Convert.ToInt32(r[0]);

                // Each hit costs one more query, awaited in turn, so the array keeps the order in
                // which the ids were returned.
                CitizenViewModel cvm = await this.GetCitizenByIsn(isn);
                arr[i] = cvm;
            }

            return arr;
        }

        public async Task<CitizenViewModel[]> SearchCitizensByValueInFioOrNoteAsync(string value)
        {
            // The same upper-casing and quote doubling applies. A row matches if the value occurs
            // in either the surname search column or the upper-cased note.
            var d = "select ISN_CITIZEN from CITIZEN where (CITIZEN_SURNAME_SEARCH like '%" + value.ToUpper().Replace("'", "''") + "%' or upper(note) like '%" + value.ToUpper().Replace("'", "''") + "%') and CITIZEN.DELETED=0";

            dynamic d2 = await Owner.ExecuteDynamicAsync(d);
            CitizenViewModel[] arr = new CitizenViewModel[d2.Rows.Count];
            for (int i = 0; i < d2.Rows.Count; i++)
            {
                dynamic r = d2.Rows[i];
                int isn = Convert.ToInt32(r[0]);

                CitizenViewModel cvm = await this.GetCitizenByIsn(isn);
                arr[i] = cvm;
            }

            return arr;
        }

        public async Task SetFileIsHiddenAsync(int fileIsn, bool state)
        {
            // The flag is written into the SQL as the literal 1 or 0.
            string s = state ? "1" : "0";
            await WebUserSqlExecutor.UpdateHWAsync($"update ref_file set is_hidden={s} where isn_ref_file={fileIsn}", "SetFileIsHiddenAsync");
        }


    }
}
