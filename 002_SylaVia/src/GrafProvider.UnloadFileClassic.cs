using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;



using BraroRa;



namespace SylaVia
{
    /// <summary>
    /// Провайдер работы с графическими файлами РК.
    /// </summary>
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task UnloadFileClassicAsync(int rcIsn, int fileIsn, string path)
        {
            // Doubled braces in the interpolated parts become literal GraphQL braces, so the
            // filter reads isnRefFile equal to fileIsn.
            dynamic data = await ExecuteDynamicAsync("{" +
                $"getDocRc(isnDoc:{rcIsn})" + "{" +
                    $"refFilesPg(first:{2000.ToString()},filter:{{isnRefFile:{{equal:{{value:{fileIsn}}}}}}})" + "{" +
                        "items{isnRefFile,description,contents,name}" +
                    "}" +
                "}" +
            "}");

            if (data.data.getDocRc == null)
                throw new Exception($"РК (isn:{rcIsn}) не найдена/нет доступа.");

            if (data.data.getDocRc.refFilesPg.items.Count != 1)
                throw new FileAccessDenyException($"Файл (isn:{fileIsn}) не найден.");

            dynamic file = data.data.getDocRc.refFilesPg.items[0];
            // The name is the card ISN followed by the stored name; for example, 15 and a.pdf give
            // 15a.pdf.
            string fileName = $"{rcIsn}{file.name}";
            dynamic filePath = await CoreHost.GetFileEPAsync(path, file.contents, fileName);
            // The returned path is checked on disk, and a file that is not there becomes a
            // FileNotFoundException.
            if (File.Exists(filePath) == false)
                throw new FileNotFoundException(filePath);
        }
    }
}
