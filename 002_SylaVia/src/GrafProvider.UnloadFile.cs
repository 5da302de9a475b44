/*
 * Writes one file of a registration card into a target folder and returns the path produced by
 * CoreHost.GetFileAsync. The card must be found and the filter must return exactly one file;
 * otherwise an exception names the missing card or file. addGuidFolder is passed through
 * unchanged.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<string> UnloadFileAsync(int rcIsn, int fileIsn, string targetFolder, bool addGuidFolder = true)
        {
            string query = "{getDocRc(isnDoc:" + rcIsn + "){refFilesPg(first:" + 2000 + ",filter:{isnRefFile:{equal:{value:" + fileIsn + "}}}){items{isnRefFile,description,contents,name}}}}";
            var json = await ExecuteDynamicAsync(query);

            if (json.data.getDocRc == null) throw new Exception($"РК (isn:{rcIsn}) не найдена/нет доступа.");
            if (json.data.getDocRc.refFilesPg.items.Count != 1) throw new Exception($"Файл (isn:{fileIsn}) не найден.");

            var file = json.data.getDocRc.refFilesPg.items[0];
            return await CoreHost.GetFileAsync(targetFolder, file.contents, file.description, addGuidFolder);
        }
    }
}
