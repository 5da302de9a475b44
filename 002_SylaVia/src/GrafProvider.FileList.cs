/*
 * Builds an RcFileInfo array for a card's attached files from one query, mapping each file's
 * signatures to RkFileSign. When fillSigContent is set, it also fetches each signature's content
 * through CoreHost.GetEdsByBlobAsync. A failure on one signature is logged and only that signature
 * is dropped; the file stays in the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EdModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarbeVio;
using System.Threading.Tasks;

namespace SylaVia
{
    /// <summary>
    /// Провайдер работы с РК по протоколу GraphQL.
    /// </summary>
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        /// Асинхронно возвращает список файлов вложения рассылки
        /// </summary>
        public async Task<RcFileInfo[]> GetFileListAsync(int rcIsn, bool fillSigContent)
        {
            string graf = "{getDocRc(isnDoc:"
                + rcIsn.ToString()
                + "){refFiles{isnRefFile,description,insDate,name,filesize,refFileEds{isnRefFileEds,isnSignKind,certificateOwner,edsData,signingDate, signKindCl{classifName}}}}}";
            dynamic rsp = await ExecuteDynamicAsync(graf);
            // The null-conditional chain turns a missing response, data or card into an empty
            // array.
            if (rsp?.data?.getDocRc == null)
                return new RcFileInfo[] { };
            else
            {
                RcFileInfo[] docs = new RcFileInfo[rsp.data.getDocRc.refFiles.Count];
                for (int i = 0; i < rsp.data.getDocRc.refFiles.Count; i++)
                {
                    string dsc = Convert.ToString(rsp.data.getDocRc.refFiles[i].description);
                    // The extension is taken from description, not from the name field.
                    string fExt = Exts_String.GetExtension(dsc);
                    long fsz = 0;
                    // A missing or non-numeric filesize leaves the size at 0.
                    if (long.TryParse(Convert.ToString(rsp.data.getDocRc.refFiles[i].filesize), out long t_fsz))
                        fsz = t_fsz;

                    docs[i] = new RcFileInfo(rsp.data.getDocRc.refFiles[i].isnRefFile, rsp.data.getDocRc.refFiles[i].description, rsp.data.getDocRc.refFiles[i].insDate,
                            fExt, fsz, false);
                    // Files without refFileEds keep this empty array, so Sigs is never left null
                    // here.
                    docs[i].Sigs = new RkFileSign[] { };
                    if (rsp.data.getDocRc.refFiles[i].refFileEds != null)
                    {
                        List<RkFileSign> lsigs = new List<RkFileSign>();
                        foreach (var rsig in rsp.data.getDocRc.refFiles[i].refFileEds)
                        {
                            try
                            {
                                string _sigKind = null;
                                if (rsig.signKindCl != null)
                                    _sigKind = Convert.ToString(rsig.signKindCl.classifName);
                                DateTime _dt;
                                DateTime? genDate = null;
                                // An unparseable signingDate leaves the signature date null.
                                if (DateTime.TryParse(Convert.ToString(rsig.signingDate), out _dt))
                                    genDate = _dt;
                                var sgn = new RkFileSign(rsig.isnRefFileEds, rsp.data.getDocRc.refFiles[i].isnRefFile,
                                    rsig.isnSignKind, _sigKind, (string)rsig.certificateOwner, genDate);
                                if (fillSigContent)
                                {
                                    // One awaited request per signature, run in sequence; with
                                    // fillSigContent false, no blob requests are made.
                                    var r = await CoreHost.GetEdsByBlobAsync(rsig.edsData);
                                    GrafEds blb = r;
                                    sgn.Content = blb.SigContent;
                                    sgn.ContentRaw = blb.SigContentRaw;
                                }
                                lsigs.Add(sgn);
                            }
                            catch (Exception ex)
                            {
                                // Logging is wrapped in its own try so an error while writing the
                                // log cannot escape; the loop continues with the next signature.
                                try
                                {
                                    ExternalLogger.WriteWithIgnore(string.Format("Получение списка файлов РК:{0}, файл:{1}, ЭЦП:{2}, ошибка:{3}",
                                        rcIsn, rsp.data.getDocRc.refFiles[i].isnRefFile, rsig.isnRefFileEds, ex.GetRootMessage()),
                                        "GetFileListAsync");
                                }
                                catch { }
                            }
                        }
                        // Holds only the signatures that were built without an exception.
                        docs[i].Sigs = lsigs.ToArray();
                    }
                }
                return docs;
            }
        }
    }
}
