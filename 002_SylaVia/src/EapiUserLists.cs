/*
 * Reads department lists from the database through the owner's dynamic query call and turns each
 * row into a DpUserListItem. List headers come from USER_LISTS, either for the active user or for
 * rows with a negative ISN_LCLASSIF. Each header's REF_ISN_LIST then drives a second query over
 * LIST_ITEMS joined to DEPARTMENT, and its results fill that header's Childs. Only the DEPARTMENT
 * kind is handled and other kinds throw. The per-header queries are awaited one after another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia
{
    public sealed class EapiUserLists : _BaseSubProvider, IUserLists
    {
        internal EapiUserLists(IDeloProvider owner) : base (owner)
        { }

        /// <summary>
        /// Joins LIST_ITEMS to DEPARTMENT on REF_ISN = ISN_NODE, keeps only non-deleted departments
        /// of list isnList, and orders them by WEIGHT. Each row becomes an item built with the
        /// overload that takes the department name last. A list with no matching rows yields an
        /// empty array.
        /// </summary>
        private async Task<DpUserListItem[]> GetUserList_104_DEPARTMENT_ItemsAsync(int isnList)
        {
            List<DpUserListItem> result = new List<DpUserListItem>();
            string q =
                " SELECT LIST.ISN_LIST, CLASSIF.ISN_NODE, CLASSIF.DUE, LIST.WEIGHT, CLASSIF.CLASSIF_NAME, "
                + " CLASSIF.IS_NODE, CLASSIF.DELETED, LIST.NOTE FROM DEPARTMENT CLASSIF, LIST_ITEMS LIST "
                + string.Format(" WHERE CLASSIF.Deleted = 0 AND CLASSIF.ISN_NODE = LIST.REF_ISN AND LIST.ISN_LIST = {0} ORDER BY LIST.WEIGHT ASC", isnList);
            // The dynamic result must expose Rows as DataRow objects; Convert.ToInt32 on a DBNull
            // column would throw.
            dynamic dbres = await Owner.ExecuteDynamicAsync(q);
            foreach (DataRow row in dbres.Rows)
            {
                int ISN_LIST = Convert.ToInt32(row["ISN_LIST"]);
                int ISN_NODE = Convert.ToInt32(row["ISN_NODE"]);
                string DUE = Convert.ToString(row["DUE"]).Trim().Trim();
                int WEIGHT = Convert.ToInt32(row["WEIGHT"]);
                string CLASSIF_NAME = Convert.ToString(row["CLASSIF_NAME"]).Trim();
                int IS_NODE = Convert.ToInt32(row["IS_NODE"]);
                DpUserListItem item = new DpUserListItem(ISN_LIST, ISN_NODE, DUE, WEIGHT, CLASSIF_NAME);
                result.Add(item);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Headers are queried before listKind is checked, so a kind other than DEPARTMENT still
        /// runs this query and then throws at the check below.
        /// </summary>
        public async Task<List<DpUserListItem>> GetUserListsAsync(UserListKind listKind)
        {
            List<DpUserListItem> result = new List<DpUserListItem>();
            string q = string.Format("SELECT * FROM USER_LISTS WHERE CLASSIF_ID = {0} AND ISN_LCLASSIF={1} ORDER BY WEIGHT ASC", (int)UserListKind.DEPARTMENT, Owner.ActiveUser.Isn);
            dynamic dbres = await Owner.ExecuteDynamicAsync(q);
            foreach (DataRow row in dbres.Rows)
            {
                int ISN_LIST = Convert.ToInt32(row["ISN_LIST"]);
                int ISN_LCLASSIF = Convert.ToInt32(row["ISN_LCLASSIF"]);
                string NAME = Convert.ToString(row["NAME"]).Trim();
                int WEIGHT = Convert.ToInt32(row["WEIGHT"]);
                int REF_ISN_LIST = Convert.ToInt32(row["REF_ISN_LIST"]);
                // This overload takes REF_ISN_LIST last; that value later selects the header's
                // entries in LIST_ITEMS.
                DpUserListItem item = new DpUserListItem(ISN_LIST, ISN_LCLASSIF, NAME, WEIGHT, REF_ISN_LIST);
                result.Add(item);
            }

            if (listKind == UserListKind.DEPARTMENT)
            {
                foreach (var ulist in result)
                {
                    // One awaited query per header, in header order, so the total time grows with
                    // the number of lists.
                    var xx = await this.GetUserList_104_DEPARTMENT_ItemsAsync(ulist.REF_ISN_LIST);
                    // Repeats the SQL ordering by WEIGHT; OrderBy is stable, so equal weights keep
                    // the order the query returned.
                    ulist.Childs = xx.OrderBy(x => x.WEIGHT).ToArray();
                }
            }
            else
            {
                throw new Exception("not realized");
            }
            return result;
        }

        /// <summary>
        /// Returns one list's entries without a header; isnList is a LIST_ITEMS list id, such as a
        /// header's REF_ISN_LIST.
        /// </summary>
        public async Task<DpUserListItem[]> GetUserListItemsAsync(UserListKind listKind, int isnList)
        {
            if (listKind == UserListKind.DEPARTMENT)
            {
                return await GetUserList_104_DEPARTMENT_ItemsAsync(isnList);
            }
            else
            {
                throw new Exception("not realized");
            }
        }

        /// <summary>
        /// Follows the same steps as GetUserListsAsync for DEPARTMENT, but selects headers whose
        /// ISN_LCLASSIF is negative instead of equal to the active user's Isn, so the result does
        /// not depend on ActiveUser.
        /// </summary>
        public async Task<List<DpUserListItem>> GetGeneralDepsUserListItemsAsync()
        {
            List<DpUserListItem> result = new List<DpUserListItem>();
            string q = string.Format("SELECT * FROM USER_LISTS WHERE CLASSIF_ID = {0} AND ISN_LCLASSIF<0 ORDER BY WEIGHT ASC", (int)UserListKind.DEPARTMENT);
            dynamic dbres = await Owner.ExecuteDynamicAsync(q);
            foreach (DataRow row in dbres.Rows)
            {
                int ISN_LIST = Convert.ToInt32(row["ISN_LIST"]);
                int ISN_LCLASSIF = Convert.ToInt32(row["ISN_LCLASSIF"]);
                string NAME = Convert.ToString(row["NAME"]).Trim();
                int WEIGHT = Convert.ToInt32(row["WEIGHT"]);
                int REF_ISN_LIST = Convert.ToInt32(row["REF_ISN_LIST"]);
                DpUserListItem item = new DpUserListItem(ISN_LIST, ISN_LCLASSIF, NAME, WEIGHT, REF_ISN_LIST);
                result.Add(item);
            }
            // Fills each header's Childs from its REF_ISN_LIST, exactly as in GetUserListsAsync.
            foreach (var ulist in result)
            {
                var xx = await this.GetUserList_104_DEPARTMENT_ItemsAsync(ulist.REF_ISN_LIST);
                ulist.Childs = xx.OrderBy(x => x.WEIGHT).ToArray();
            }
            return result;
        }
    }
}
