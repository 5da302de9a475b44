/*
 * Lists a registration card's files with their signatures. It combines the EApi file objects with
 * rows from ref_file, which supply each file's name extension and size. Each file becomes an
 * RcFileInfo at the same position as in rc.Files, and each signature becomes an RkFileSign. When
 * fillSigContent is set, every signature is saved to a temporary file, read back as Base64, and
 * the file is deleted. A file error that carries text stops the whole call with an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EApi;
using GarbeVio;

namespace SylaVia
{
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {
        public async Task<RcFileInfo[]> GetFileListAsync(int rcIsn, bool fillSigContent)
        {
            dynamic rc = EosLogic.GetRc(rcIsn);
            // A missing card gives an empty array rather than an exception.
            if (rc == null) return new RcFileInfo[] { };
            var frows = await ExecuteRowsAsync("select isn_ref_file, name, filesize from ref_file where isn_ref_doc=" + rcIsn);
            int ttl = Convert.ToInt32(rc.FilesCnt);
            var nf = new RcFileInfo[ttl];
            if (ttl > 0)
            {
                for (int i = 0; i < ttl; i++)
                {
                    Files f = rc.Files[i];
                    if (f != null && f.ErrCode != 0)
                    {
                        string err = Convert.ToString(f.ErrText);
                        if (!string.IsNullOrEmpty(err)) throw new Exception(err);
                    }
                    string fisn = Convert.ToString(f.Isn);
                    // Rows are matched by comparing the file ISN string with the isn_ref_file
                    // column. When no row matches, file is null, so the extension is null and the
                    // size stays 0.
                    var file = frows.FirstOrDefault(x => x.Columns["isn_ref_file"].Data == fisn);
                    string ext = Path.GetExtension(file?.Columns["name"].Data);
                    long fsz = 0;
                    if (long.TryParse(Convert.ToString(file?.Columns["filesize"].Data) ?? "", out long temp))
                        fsz = temp;
                    bool notext = true;
                    try
                    {
                        // If reading Contents throws, the file is still treated as having no
                        // contents.
                        notext = f.Contents is DBNull;
                    }
                    catch
                    {
                    }

                    nf[i] = new RcFileInfo(f.Isn, f.Descript, f.Date_CR, ext, fsz, notext);
                    int cnt = Convert.ToInt32(f.EDScnt); //Кол-во подписей
                    if (cnt > 0)
                    {
                        nf[i].Sigs = new RkFileSign[cnt];
                        for (int j = 0; j < cnt; j++)
                        {
                            FileEDS d = f.EDS[j];
                            string sgnown = Convert.ToString(d.Certificate_Owner);
                            int sgntp = 0;
                            string sgntps = string.Empty;
                            try
                            {
                                // A failure to read the signature kind is ignored, and any value
                                // not yet read stays 0 or empty.
                                sgntp = Convert.ToInt32(d.SignKind.Isn);
                                sgntps = Convert.ToString(d.SignKind.Name);
                            }
                            catch
                            {

                            }

                            DateTime? sdt = null;
                            // A signing date that cannot be parsed leaves the date null.
                            if (DateTime.TryParse(Convert.ToString(d.SignDate), out DateTime parsed))
                                sdt = parsed;

                            nf[i].Sigs[j] = new RkFileSign(d.Isn, f.Isn, sgntp, sgntps, sgnown, sdt);
                            if (fillSigContent)
                            {
                                string tmp = Path.GetTempFileName();
                                try
                                {
                                    d.SaveToFile(tmp);
                                    nf[i].Sigs[j].Content = Base64Helper.GetSigInBase64(tmp);
                                }
                                finally
                                {
                                    // The temporary file is deleted even when saving or encoding
                                    // fails, after which the exception propagates.
                                    File.Delete(tmp);
                                }
                            }
                        }
                    }
                }
            }

            return nf;
        }
    }
}
