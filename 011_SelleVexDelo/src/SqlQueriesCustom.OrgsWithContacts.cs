/*
 * Collects organizations with IS_NODE = 1 and no address, each with its contact persons, through
 * SQL or a paged graph query depending on Hatiko.ApiKind. The SQL branch reads a join of
 * ORGANIZ_CL and CONTACT sorted by ISN_NODE and folds consecutive rows into one OrganizModel. The
 * graph branch asks for organizations with nested contacts, 500 per page. In both branches only
 * contacts with a positive ORDERNUM go into ContactList. An organization is still added when none
 * of its contacts pass that check, leaving its ContactList empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using SylaVia;

namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {

        /// <summary>
        /// получить список организаций, у которых есть связанные записи в справочнике контактных лиц, и нет адреса
        /// </summary>
        [Obsolete("Untested query")]
        public static async Task<List<OrganizModel>> GetOrganizationsWithContactsAndNoAddressAsync()
        {
            List<OrganizModel> result = new List<OrganizModel>();

            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                // Holds the organization whose rows are being read; the fold below relies on ORDER
                // BY ISN_NODE keeping each organization's rows adjacent.
                OrganizModel currentOrganiz = null;

                string query = @"SELECT
   ORGANIZ_CL.DUE, ORGANIZ_CL.ISN_NODE, ORGANIZ_CL.IS_NODE, ORGANIZ_CL.ISN_HIGH_NODE, ORGANIZ_CL.CLASSIF_NAME,
   ORGANIZ_CL.DELETED AS O_DELETED, ORGANIZ_CL.FULLNAME, ORGANIZ_CL.INN, ORGANIZ_CL.ADDRESS,

   CONTACT.ISN_CONTACT, CONTACT.DELETED AS C_DELETED, CONTACT.ORDERNUM, CONTACT.SURNAME, CONTACT.DUTY
FROM
   ORGANIZ_CL JOIN
   CONTACT ON ORGANIZ_CL.ISN_NODE=CONTACT.ISN_ORGANIZ
WHERE
   ORGANIZ_CL.IS_NODE=1 AND (ORGANIZ_CL.ADDRESS is null or ORGANIZ_CL.ADDRESS = '')
ORDER BY
   ORGANIZ_CL.ISN_NODE";

                dynamic dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                foreach (DataRow row in dt.Rows)
                {
                    Int32 isnOrganiz = Convert.ToInt32(row["ISN_NODE"]);

                    // A new ISN_NODE starts a new model. For example, rows with ISN_NODE 10, 10,
                    // 12 give two entries: the first 10 row creates one, the second 10 row only
                    // adds its contact, and 12 starts the next.
                    if (currentOrganiz == null || currentOrganiz.Isn != isnOrganiz)
                    {
                        // начали читать данные по новой организации
                        currentOrganiz = new OrganizModel(Convert.ToString(row["DUE"]), isnOrganiz, row["ISN_HIGH_NODE"],
                            Convert.ToBoolean(row["IS_NODE"]), Convert.ToString(row["CLASSIF_NAME"]).Trim(),
                            Convert.ToBoolean(row["O_DELETED"]), Convert.ToString(row["FULLNAME"]).Trim(), Convert.ToString(row["INN"]), Convert.ToString(row["ADDRESS"]));

                        // добавляем в результирующий список, первый раз для каждой организации
                        result.Add(currentOrganiz);
                    }

                    // добавляем контактного человека
                    if (!Convert.IsDBNull(row["ORDERNUM"]) && Convert.ToInt32(row["ORDERNUM"]) > 0)
                    {
                        // The enclosing check tests for DBNull first because Convert.ToInt32
                        // cannot convert DBNull. Contacts with a null, zero or negative ORDERNUM
                        // are skipped.
                        currentOrganiz.ContactList.Add(new ContactModel(Convert.ToInt32(row["ISN_CONTACT"]),
                            Convert.ToBoolean(row["C_DELETED"]), Convert.ToString(row["SURNAME"]).Trim(),
                            Convert.ToString(row["DUTY"]).Trim()));
                    }
                }
            }
            else
            {
                // after is sent as text in the cursor argument: -1 for the first page, then 499,
                // 999 and so on as it grows by the page size of 500.
                int after = -1;
                while (true)
                {
                    var query = "{organizClsPg(after:\"" + after.ToString() + "\",first: " + 500.ToString()
                        + ",filter:{and:[{ isNode: { equal: { value: 1} } }{ address: { isNullOrEmpty: true} }]},orderby: { isnNode: Asc}) {"
                        + "items {"
                        + "due,isnNode,isNode,isnHighNode,classifName,deleted,fullname,inn,address,"
                        + "contacts{"
                        + "isnContact,deleted,ordernum,surname,duty"
                        + "}}}}";
                    var organizs = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                    // The cursor advances before the empty check. Only an empty items list ends
                    // the loop, so one extra request follows the last filled page.
                    after += 500;
                    if (organizs.data.organizClsPg.items.Count == 0)
                    {
                        break;
                    }
                    foreach (var item in organizs.data.organizClsPg.items)
                    {
                        OrganizModel org = new OrganizModel(Convert.ToString(item.due), Convert.ToInt32(item.isnNode),
                            item.isnHighNode, Convert.ToBoolean(item.isNode), Convert.ToString(item.classifName).Trim(),
                            Convert.ToBoolean(item.deleted), Convert.ToString(item.fullname).Trim(), Convert.ToString(item.inn),
                            Convert.ToString(item.address));

                        result.Add(org);

                        // ordernum is read as text and parsed. A value that does not parse as an
                        // int is skipped, and so are zero and negative numbers.
                        foreach (var c in item.contacts)
                        {
                            string onum = Convert.ToString(c.ordernum);
                            int onumi;
                            if (int.TryParse(onum, out onumi))
                            {
                                if (onumi > 0)
                                {
                                    org.ContactList.Add(new ContactModel(Convert.ToInt32(c.isnContact), Convert.ToBoolean(c.deleted),
                                        Convert.ToString(c.surname).Trim(), Convert.ToString(c.duty).Trim()));
                                }
                            }
                        }


                    }

                }
                
            }

            // Entries are in the order they were read: ISN_NODE order for SQL, and page order with
            // isnNode ascending for the graph query.
            return result;
        }
    }
}
