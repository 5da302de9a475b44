/*
 * Downloads a reply file and its signatures into a new temporary folder and returns the folder
 * holding the file. The file is looked up as refFileType 3 by its own ISN; the other two ISNs
 * appear only in the error text. Nothing here deletes the folder afterwards.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using VellaDor;
using EdModels;
using Newtonsoft.Json;

namespace SylaVia
{
    /// <summary>
    ///     Поставщик данных для типа электронного дела "GRAF"
    /// </summary>
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        ///     Получить файл и его подписи.
        /// </summary>
        /// <param name="resolIsn">Идентификатор резолюции</param>
        /// <param name="replyIsn">Идентификатор ответа</param>
        /// <param name="fileIsn">Идентификатор файла</param>
        /// <returns>Папка с полученным файлом</returns>
        public async Task<string> UnloadReplyFileAndSigAsync(int resolIsn, int replyIsn, int fileIsn)
        {
            var query = "{getRefFile(isnRefFile:" + fileIsn +
                        ",refFileType:3){description,contents,refFileEds{isnRefFileEds,edsData}}}";
            dynamic refFile = await ExecuteDynamicAsync(query);

            if (refFile.data.getRefFile == null) {
                throw new Exception($"Не удалось найти файл (resol:{resolIsn};reply:{replyIsn};file{fileIsn}).");
            }
            // A new GUID names the folder, so separate calls get separate folders.
            var tempPath = Path.GetTempPath();
            var tempFolder = Path.Combine(tempPath, Guid.NewGuid().ToString());

            string result = await CoreHost.GetFileAsync(tempFolder, refFile.data.getRefFile.contents, refFile.data.getRefFile.description, false);
            // The returned folder is taken from the path of the written file.
            var localPath = Path.GetDirectoryName(result);

            // файлы подписи
            if (refFile.data.getRefFile.refFileEds != null)
            {
                // Signatures are numbered from 1 in response order, as sig_1.p7s, sig_2.p7s and so
                // on. Each is written into tempFolder as text from edsData.
                var i = 1;
                foreach (var item in refFile.data.getRefFile.refFileEds)
                {
                    File.WriteAllText(Path.Combine(tempFolder, string.Format("sig_{0}.p7s", i)), item.edsData);
                    i++;
                }
            }
            return localPath;
        }
    }
}
