/*
 * Saves one card file into a folder, creating the folder first if needed, and returns the saved
 * path. A missing card, or anything other than exactly one matching file, is raised as
 * FileNotFoundException.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VellaDor;
using GarbeVio;
using EdModels;
using LinqKit;

namespace SylaVia {
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider {
        public async Task<string> UnloadFileV2Async(int rcIsn, int fileIsn, string path) {
            // Directory.CreateDirectory also creates missing parent folders, so a nested path
            // works.
            var isDir = Directory.Exists(path);
            if (!isDir) {
                Directory.CreateDirectory(path);
            }
            string q = "{getDocRc(isnDoc:" + rcIsn + "){refFilesPg(first:" + 2000 + ",filter:{isnRefFile:{equal:{value:" + fileIsn + "}}}){items{isnRefFile,description,contents,name}}}}";
            dynamic result = await ExecuteDynamicAsync(q);
            if (result.data.getDocRc == null) throw new FileNotFoundException($"РК isn:{rcIsn} удалена или нет доступа");
            // refFilesPg is checked for null before its count is read. Zero or several items fall
            // through to the exception below.
            if (result.data.getDocRc.refFilesPg != null && result.data.getDocRc.refFilesPg.items.Count == 1) {
                var item = result.data.getDocRc.refFilesPg.items[0];
                // The file name is the card ISN prefixed to the stored name; for example, 15 and
                // a.pdf give 15a.pdf.
                var name = $"{rcIsn}{item.name}";
                return await CoreHost.GetFileEPAsync(path, item.contents, name);
            }
            throw new FileNotFoundException($"Не удалось выгрузить из РК:{rcIsn} файл:{fileIsn}, удалён или нет доступа");
        }
    }
}
