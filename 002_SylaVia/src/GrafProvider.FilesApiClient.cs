/*
 * Reads file lists and file downloads for a record from a web API through ApiClient.
 * GetRegPodFilesAsync maps the returned array to RcFileInfo items. DownloadRcFileAsync gets a
 * link, saves a JSON file named after the first array element, then starts a file download from
 * that link.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EdModels;
using SylaVia.src.Scan;
using System.Net.Http;
using DravoLio;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<RcFileInfo[]> GetRegPodFilesAsync(int regPodIsn)
        {
            string requestUri = $"{apiDir}/GetPodFiles?regPodIsn={regPodIsn}";
            DynamicJson response = await ApiClient.GetData(requestUri);
            // FileGlobalID becomes FileIsn, SubTitle becomes FileName, and IsSigned is false for
            // every item.
            return response.AsArray.Select(b=>new RcFileInfo() {FileSize=b.Size,SGuid=b.SGuid,FileName=b.SubTitle,FileIsn=b.FileGlobalID,IsSigned=false }).ToArray();
        }

        public async Task<string> DownloadRcFileAsync(int rcIsn, int fileIsn, string targetFolder, bool addGuidFolder)
        {
            string requestUri = $"{apiDir}/GetRcFileLink?regPodIsn={rcIsn}&fileGlobalId={fileIsn}";
            DynamicJson response = await ApiClient.GetData(requestUri);
            foreach (dynamic a in response.AsArray)
            {
                string jsonId = $"{a.SGuid}.{response.FileExt}.json";
                JsonDownloader jd = new JsonDownloader();
                jd.FileName = jsonId;
                jd.DstFolder = targetFolder;
                await jd.Run(response.Link.ToString());
                // Because of this break, at most one JSON file is written.
                break;
            }
            // With addGuidFolder, rcIsn 5 and fileIsn 7 give targetFolder\5.7; without it, the
            // path ends in a backslash.
            string folder = targetFolder + "\\" + (addGuidFolder ? $"{rcIsn}.{fileIsn}" : "");
            FileDownloader d = new FileDownloader();
            d.DstFolder = folder;
            d.CryptDstFolder = "";
            d.Run(response.Link.ToString());
            return null;
        }
    }
}
