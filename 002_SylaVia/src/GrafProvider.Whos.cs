/*
 * Loads the addressees of one registration card and turns them into department models, one per
 * docWho entry. The server's order is kept. A card the server does not return gives an empty array
 * instead of an error.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;

using BraroRa;
using GarbeVio;
using EdModels;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<EdDepartment[]> GetWhosAsync(int rcIsn)
        {
            var query = "{getDocRc(isnDoc:" + rcIsn.ToString() + "){docWho{insWho,person{duty,surname,cbPrintInfos{surname,name,patron}}}}}";
            dynamic data = await ExecuteDynamicAsync(query);
            // An unknown isnDoc gives a null getDocRc, which is answered with an empty array
            // before docWho is touched.
            if (data.data.getDocRc == null) 
                return new EdDepartment[] { };

            var res = data.data.getDocRc.docWho;
            // The array is sized from the response count and filled by the running index i, so
            // results keep the server's order.
            var result = new EdDepartment[res.Count];

            int i = 0;
            foreach (var item in res)
            {
                var api = new EdDepartment(Convert.ToInt32(item.insWho))
                {
                    Surname = Convert.ToString(item.person.surname),
                    Position = Convert.ToString(item.person.duty),
                };

                // Only the first print-info entry supplies the name parts. With none, LastName,
                // FirstName and MiddleName keep their defaults while Surname and Position are
                // still set.
                if (item.person.cbPrintInfos != null && item.person.cbPrintInfos.Count > 0)
                {
                    api.LastName = Convert.ToString(item.person.cbPrintInfos[0].surname);
                    api.FirstName = Convert.ToString(item.person.cbPrintInfos[0].name);
                    api.MiddleName = Convert.ToString(item.person.cbPrintInfos[0].patron);
                }

                result[i] = api;
                i++;
            }

            return result;
        }
    }
}
