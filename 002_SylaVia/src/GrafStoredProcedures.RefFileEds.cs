/*
 * Attaches a signature to a stored file record by posting a GraphQL createRefFileEds mutation as
 * multipart form data. The mutation text goes in the "GraphQL" part, and the signature text goes
 * as UTF-8 bytes in a file part. The mutation's edsData value names that file part. The response
 * is checked for request-level and then mutation-level errors before the new record's ISN is
 * returned.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace SylaVia {
    public sealed partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures {

        #region "IStoredProcedures"
        public async Task<int> CreateRefFileEds(int fileIsn, 
                                            int? kindIsn, 
                                            string sigContent, 
                                            DateTime? signTime, 
                                            string certOwner) 
        {
            // The same value is used as the edsData reference inside the mutation and as the form
            // part name and file name, so the server can match the file part to the mutation; all
            // three must stay equal.
            const string idFile = "uniqueId1";

            // When kindIsn is null, the isnSignKind field is left out of the data object entirely.
            string certKindQ = kindIsn.HasValue ? $"isnSignKind:{kindIsn}," : ""; //Vid na echa q

            // The time is converted to UTC and written month first. The triple backslashes produce
            // an escaped quote, because the GraphQL text is itself embedded in a JSON string
            // literal.
            string signTimeQ = signTime.HasValue
                ? $"signingDate:\\\"{signTime.Value.ToUniversalTime().ToString("MM.dd.yyyy HH:mm:ss")}\\\","
                : string.Empty;

            // A null signature is sent as an empty file part rather than failing here.
            var sigsBytes = Encoding.UTF8.GetBytes(sigContent ?? "");

            // Double quotes in certOwner become single quotes before FixForGrafSubquery runs.
            // idCertificate is always sent as "-1".
            string strQ = "{\"query\":\"mutation{createRefFileEds(input:{clientMutationId:\\\"id1\\\",data:{isnRefFile:" + fileIsn + ",edsData:\\\"" + idFile + "\\\","
                               + certKindQ + "certificateOwner:\\\"" + certOwner?.Replace("\"", "'").FixForGrafSubquery() + "\\\","
                               + signTimeQ + "idCertificate:\\\"-1\\\",}}){success,message,messageCode,systemMessage,data{isnRefFileEds}}}\"}";

            using (var ms = new MemoryStream(sigsBytes))
            using (var content = new StreamContent(ms))
            {

                var formDataContent = new MultipartFormDataContent
                {
                    { new StringContent(strQ), "GraphQL" },
                    { content, idFile, idFile }
                };


                var sw1 = Stopwatch.StartNew(); // Создаем новый объект и запускаем

                using (formDataContent)
                using (HttpResponseMessage response = await CoreHost.LastSession.PostAsync(CoreHost.QueryUrl, formDataContent)) // Асинхронный запрос
                {
                    // A non-success status throws here, before the body is read or parsed.
                    response.EnsureSuccessStatusCode();
                    string result = await response.Content.ReadAsStringAsync();
                    sw1.Stop();
                    dynamic dataGRAF = JToken.Parse(result);

                    // Request-level errors are checked first, and then the createRefFileEds
                    // object's own errors, so a failed mutation is reported before its data is
                    // read.
                    ErrorsProcessor.ProcessRequestErrors(dataGRAF);
                    ErrorsProcessor.ProcessObjErrors(dataGRAF.data.createRefFileEds);

                    return Convert.ToInt32(dataGRAF.data.createRefFileEds?.data?.isnRefFileEds);
                }
            }
        }
        #endregion
    }
}
