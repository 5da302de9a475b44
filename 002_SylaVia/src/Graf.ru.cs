using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {

#if false // другая версия (схема prjPg/rcRelationshipPg/rcPg): GetPrjFilesAsync собран из GrafProvider.PrjFiles.cs
        public async Task<RcFileInfo[]> GetPrjFilesAsync(int prjIsn)
        {
            List<RcFileInfo> result = new List<RcFileInfo>();
            try
            {
                string isn = null;
                string prjFilter = "{isn:{eq:" + prjIsn.ToString() + "}}";
                string query1 = "{prjPg(first:1,filter: " + prjFilter + "){items{projectCode}}}";
                dynamic exec1 = await ExecuteDynamicAsync(query1);
                foreach (dynamic dl1 in exec1.data.prjPg.items)
                {
                    isn = dl1.projectCode;
                    break;
                }
                if (string.IsNullOrEmpty(isn)) { return result.ToArray(); }
                string filter = "{contentLinkIsn:{eq:\"" + isn.Replace("'", string.Empty) + "\"}}";
                string query2 = "{rcRelationshipPg(first:10000,filter: " + filter + "){items{rcIsn}}}";
                dynamic exec2 = await ExecuteDynamicAsync(query2);
                List<string> rsns = new List<string>();
                foreach (dynamic dl2 in exec2.data.rcRelationshipPg.items)
                {
                    rsns.Add(((object)dl2.rcIsn).ToString());
                }
                if (rsns.Count == 0) { return result.ToArray(); }

                string filter3 = "{isn:{in:[";
                for(int n=0;n<rsns.Count;n++)
                {
                    if (n > 0) { filter3 = filter3 + ","; }
                    filter3 = filter3 + rsns[n];
                }
                filter3 = filter3 + "]}}";
                string query3 = "{rcPg(first:10000,filter: " + filter3 + "){items{isn,fileLocalPath,description}}}";
                this.LastQuery = query3;
                dynamic exec3 = await ExecuteDynamicAsync(query3);
                foreach (dynamic dl3 in exec3.data.rcPg.items)
                {
                    RcFileInfo ri = new RcFileInfo();
                    ri.RcIsn = (int)dl3.isn;
                    ri.FileLocalPath = dl3.fileLocalPath;
                    ri.Description = dl3.description;
                    result.Add(ri);
                    if (result.Count >= 200)
                    {
                        break;
                    }
                }
            }
            catch
            {
                throw;
            }
            return result.ToArray();
        }
#endif

        public async Task<string[]> GetRubricsDuesByCodesAsync(List<string> codes)
        {
            List<string> result = new List<string>();
            try
            {
                List<string> cs = new List<string>();
                foreach (var source0 in codes)
                {
                    cs.Add("{value:\"" + source0.Replace("'", string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}");
                }
                string codesFilter = string.Join("", cs);
                string query3 = "{rubricClsPg(first:10000,filter:{rubricCode:{in:[" + codesFilter + "]}}){items{due}}}";
                dynamic exec3 = await ExecuteDynamicAsync(query3);
                foreach (dynamic dl3 in exec3.data.rubricClsPg.items)
                {
                    result.Add(Convert.ToString(dl3.due));
                }
            }
            catch
            {
                throw;
            }
            return result.ToArray();
        }


    }
}
