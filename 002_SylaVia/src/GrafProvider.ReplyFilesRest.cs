/*
 * Works with reply files through the REST API instead of GraphQL. One method reads a reply file's
 * full text and signature data and builds a PDF signature table from them. The other asks the user
 * for a save location and downloads the reply's signature file next to that path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SylaVia.Controls;
using GarbeVio;
using EdModels;
using EdModels.Files;
using EdModels.Serializable;
using EdModels.Users;
using BraroRa;
using Newtonsoft.Json.Linq;

namespace SylaVia
    {
        public sealed partial class GrafProvider : BaseProvider, IDeloProvider
        {
            public async Task<Tuple<string, string>> GetReplyFileTextAndEdsAsync(int resolIsn, int replyIsn, int fileIsn)
            {
                var url = $"resolutions/{resolIsn}/replies/{replyIsn}/repfiles/{fileIsn}/fulltext";
                dynamic data = RefitProvider.GetRestApiObjectResult<dynamic>(RequestMethodType.Get, url);
                var currentSign = new VisaModel(data["Sign"], ZipExtensions.UnZipText);
                var visasSign = new List<VisaModel>((IEnumerable<VisaModel>)data["VisasSign"].ToObject<List<VisaModel>>());
                // The start date is the current signature's file date only when PerformerChecked
                // is set; otherwise null is passed. FileDate.Value is read below regardless, so a
                // missing file date throws InvalidOperationException.
                DateTime? start = this.PerformerChecked ? currentSign.FileDate : new DateTime?();
                var path = this.GetFilePath("Files", resolIsn, replyIsn, fileIsn, ".pdf");

                var file = await this.GetEdsTableAsync(path, visasSign, start, currentSign.FileDate.Value);

                // The first item is the generated table as Base64 data, and the second is the
                // server's Text field.
                return new Tuple<string, string>(file.Base64EncodedData, (string)data["Text"]);
            }

            public async Task<string> UnloadReplyFileAndSigAsync(int resolIsn, int replyIsn, int fileIsn)
            {
                var path = this.GetFilePathWithDialog("Files", resolIsn, replyIsn, fileIsn, ".pdf");
                // Example: a chosen path C:\out\a.pdf gives C:\out\Sig_a.pdf before special
                // symbols are stripped.
                var sigPath = EncodingDetector.GetPathWithoutSpecSymbols(Path.Combine(Path.GetDirectoryName(path), "Sig_" + Path.GetFileName(path)));
                // The request model takes resolIsn as idRes, replyIsn as isnfile and fileIsn as
                // isnvisafile.
                var result = await base.RestApi.DownloadReplySig(new RepsFilesModel() { idRes = resolIsn, isnfile = replyIsn, isnvisafile = fileIsn });

                if (result.Ok)
                {
                    result.SaveFile(sigPath);
                }
                else
                {
                    // On failure the error is shown to the user and an empty string is returned
                    // instead of a path, so callers must check for it.
                    result.ShowError();
                    return "";
                }

                return sigPath;
            }
        }
    }
