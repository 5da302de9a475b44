/*
 * Provides three read operations of the provider: copying one stored file of a РК out to a folder,
 * letting the user pick a nomenclature in a dialog, and reading one send record from REF_SEND.
 * UnloadFileAsync loads the РК through EosLogic and finds the file by ISN. It has the file's
 * contents written into a fresh temporary folder, copies the first file found there to the target,
 * and removes the temporary folder in a finally block. SelectNomenclAsync attaches nomenclatures
 * to departments by DUE before the dialog sees them. GetRefSendByIsnAsync turns the first matching
 * row into an AddrModel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EdModels;
using EApi;
using Newtonsoft.Json;

namespace SylaVia
{
    /// <summary>
    /// провайдер Сервер Приложения
    /// </summary>
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {
        #region File

        /// <summary>
        /// The result is the full path of the copy, named after fileIsn plus the extension of the
        /// stored name. For example, fileIsn 42 and name "report.pdf" give "42.pdf" in
        /// targetFolder, or in a new GUID subfolder of it. Every failure (no РК, no files, no
        /// matching ISN, no access, nothing unloaded) is raised as a plain Exception with a Russian
        /// message.
        /// </summary>
        public async Task<string> UnloadFileAsync(int rcIsn, int fileIsn, string targetFolder,
            bool addGuidFolder = true)
        {
            await Task.Delay(10);

            #region RC check

            var rc = EosLogic.GetRc(rcIsn);
            if (rc == null)
            {
                throw new Exception(string.Format("РК (isn:{0}) не найдена.", rcIsn));
            }

            #endregion

            #region Docs count check

            // Zero files is rejected before the loop, so the "not found" error at the end only
            // means that files exist but none has this ISN.
            if (rc.FilesCnt == 0)
            {
                throw new Exception("РК не содержит файлов");
            }

            #endregion

            #region File find

            // Найти файл файл.
            for (int filesCount = Convert.ToInt32(rc.FilesCnt), docIndex = 0; docIndex < filesCount; docIndex++)
            {
                Files doc = rc.Files[docIndex];

                if (Convert.ToInt32(doc.Isn) == fileIsn)
                {
                    #region Contents check

                    // Both DBNull and null are treated as no access, and DBNull is tested before
                    // the value is taken as a Contents object.
                    if (doc.Contents is DBNull)
                    {
                        // На этом моменте проверяем наличие доступа к содержимому файла.
                        throw new Exception("Нет доступа к содержимому файла.");
                    }

                    Contents content = doc.Contents;

                    if (content == null)
                    {
                        // На этом моменте проверяем наличие доступа к содержимому файла.
                        throw new Exception("Нет доступа к содержимому файла.");
                    }

                    #endregion

                    #region File unload - from bin to temp

                    // A new GUID folder per call means the GetFiles listing below sees only what
                    // this call's Prepare produced.
                    string tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

                    Directory.CreateDirectory(tmp);

                    // Prepare is paired with UnPrepare in the finally block.
                    content.Prepare(tmp);
                    try
                    {

                    string[] resFiles = Directory.GetFiles(tmp);

                    if (resFiles.Length == 0)
                    {
                        var errInfo = content.ErrText;

                        // ErrText is appended after a line break, and Trim removes the trailing
                        // break when ErrText is empty.
                        throw new Exception((@"Не удалось выгрузить файл." + "\r\n" + errInfo).Trim());
                    }

                    #endregion

                    #region Copy - from temp to Target

                    string folderPath = addGuidFolder == true
                        ? Path.Combine(targetFolder, Guid.NewGuid().ToString())
                        : targetFolder;

                    Directory.CreateDirectory(folderPath);

                    // If doc.Name has no extension, the file name is just the ISN, e.g. "42".
                    var filePath = Path.Combine(folderPath, string.Format(@"{0}{1}", fileIsn, (object)Path.GetExtension(doc.Name)));
                    // File.Copy does not overwrite by default, so an existing file of the same
                    // name is deleted first. With a GUID subfolder the folder is new, so this
                    // matters when addGuidFolder is false.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    // Only resFiles[0] is copied, even if Prepare wrote several files.
                    File.Copy(resFiles[0], filePath);

                    #endregion

                    return filePath;
                    }
                    finally
                    {
                        // Cleanup runs after the copy, so the returned path points at the target
                        // copy, which outlives the temporary folder.
                        content.UnPrepare();
                        Directory.Delete(tmp, true);
                    }
                }
            }

            #endregion

            throw new Exception(String.Format("Файл (isn:{0}) не найден.", fileIsn));
        }


        #endregion

        #region Nomencl v2
        public async Task<NomenclModel> SelectNomenclAsync()
        {
            #region Availible Nomenkls

            var deps = await SqlQueries.GetDepsForNomenclSelectorAsync();
            // Departments and nomenclatures come from two separate queries and are joined in
            // memory below.
            var nomenkls = await SqlQueries.RegFillNomenklsAsync();

            foreach (var dep in deps)
            {
                // Each department gets the nomenclatures whose DUE equals its own; a nomenclature
                // whose DUE matches no department is not shown.
                dep.NomenclList.AddRange(nomenkls.Where(x => x.DUE == dep.DUE));
            }

            #endregion

            var n = new NomenklSelectorDialogV2(deps);
            // ShowDialog returns a nullable bool; only true yields the selection, while cancel or
            // close yields null.
            return n.ShowDialog() == true ? n.SelectedNomencl : null;
        }
        #endregion

        #region  REF_SEND

        [Obsolete("rename with GetRefSendByIsnAsync - GetRcAddrsAsync")]
        public async Task<AddrModel> GetRefSendByIsnAsync(Int32 isnRefSend)
        {
            // Filters on the record's own key ISN_REF_SEND, whereas GetRcAddrsAsync filters on
            // ISN_REF_DOC.
            var sql = @"SELECT ISN_REF_SEND, ISN_REF_DOC, SEND_PERSON, ISN_DELIVERY, SEND_DATE, ISN_CONTACT, NOTE, REG_N, REG_DATE " +
                           $"FROM REF_SEND WHERE ISN_REF_SEND={isnRefSend}";

            var tbl = await SqlQueries.ExecQueryAsync(sql, "GetRefSendByIsnAsync");
            if (tbl != null)
            {
                // The method returns on the first row. The result is null when the table is null
                // or has no rows.
                foreach (DataRow tblRow in tbl.Rows)
                {
                    return new AddrModel(Convert.ToInt32(tblRow["ISN_REF_SEND"]),
                        Convert.ToInt32(tblRow["ISN_REF_DOC"]),
                        tblRow["SEND_PERSON"], tblRow["ISN_DELIVERY"],
                        tblRow["SEND_DATE"], tblRow["ISN_CONTACT"], tblRow["NOTE"], tblRow["REG_N"], tblRow["REG_DATE"]);
                }
            }
            return null;
        }

        #endregion

    }
}
