/*
 * Checks whether a card has a file with the given id by requesting up to 2000 of its files,
 * filtered on that id, and returning true on the first item whose isnRefFile equals fileIsn.
 */
using GarbeVio;
using EdModels;
using BraroRa;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<bool> FileContentExistsAsync(int rcIsn, int fileIsn)
        {
            dynamic d = await ExecuteDynamicAsync("{getDocRc(isnDoc:" + rcIsn + "){refFilesPg(first:" + 2000 + ",filter:{isnRefFile:{equal:{value:" + fileIsn + "}}}){items{isnRefFile}}}}");
            // A missing card or null item list gives false instead of an exception.
            if (d.data.getDocRc == null)
                return false;
            if (d.data.getDocRc.refFilesPg.items == null)
                return false;
            foreach (var w in d.data.getDocRc.refFilesPg.items)
            {
                if (w.isnRefFile == fileIsn)
                    return true;
            }
            return false;
        }
    }
}
