/*
 * Loads a registration card by number through EosLogic and turns each of its author entries into a
 * DpAuthor. Contact fields, region, category and statuses are copied from the author's citizen
 * record.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using GarbeVio;

namespace SylaVia
{
    /// <summary>
    /// Провайдер EAPI
    /// </summary>
	public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        /// Получить список авторов РКО
        /// </summary>
        public async Task<DpAuthor[]> GetRcAuthorsAsync(int rcIsn)
        {
            // Waits about 10 ms before the synchronous lookup below, so the method always finishes
            // asynchronously.
            await Task.Delay(10);

            dynamic doc = EosLogic.GetRc(rcIsn);

            // A missing card yields an empty array rather than null.
            if (doc == null)
                return new DpAuthor[0];

            int authorCnt = Convert.ToInt32(doc.AuthorCnt);
            // The dynamic AuthorCnt sizes the result, so every slot is filled exactly once by the
            // loop.
            DpAuthor[] res = new DpAuthor[authorCnt];
            for (int n = 0; n < authorCnt; n++)
            {
                EApi.Author author = doc.Author[n];
                DpAuthor item = new DpAuthor();

                // An author without a Citizen record still gets an entry, with every field left at
                // its default.
                if (author.Citizen is EApi.Citizen query)
                {
                    item.SignerFIO = EdConvert.EmpStrToNull(query.Name);
                    item.Email = EdConvert.EmpStrToNull(query.EMAIL);
                    item.PIN = EdConvert.EmpStrToNull(query.SNILS);

                    // Region is set only when present and its ErrCode is zero; otherwise it stays
                    // unset.
                    if (query.Region is EApi.Regions reg && reg.ErrCode == 0)
                        item.Region = new DpRegion(reg.Isn, reg.DCode, reg.Name, reg.OKATO);

                    item.PIndex = EdConvert.EmpStrToNull(query.PostIndex);
                    item.City = EdConvert.EmpStrToNull(query.City);
                    item.Address = EdConvert.EmpStrToNull(query.Address);
                    item.Phone = EdConvert.EmpStrToNull(query.Phone);
                    item.Note = EdConvert.EmpStrToNull(query.Note);
                    item.UNP = EdConvert.EmpStrToNull(query.INN);
                    if (query.Category != null)
                        item.Category = EdConvert.EmpStrToNull(query.Category.Name);

                    int statusCnt = Convert.ToInt32(query.StatusCnt);
                    // Citizen authors always get a Statuses array; a StatusCnt of zero gives an
                    // empty one.
                    item.Statuses = new CitizenStatus[statusCnt];
                    for (int m = 0; m < statusCnt; m++)
                    {
                        dynamic status = query.Status[m];
                        item.Statuses[m] = new CitizenStatus(status);
                    }
                }
                res[n] = item;
            }

            return res;
        }
    }
}
