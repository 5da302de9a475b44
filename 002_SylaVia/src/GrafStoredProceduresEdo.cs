using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace SylaVia
{
	sealed public partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures
	{
		public async Task<int> UploadPrjFileAsync(int prjIsn, string pathToFile, string description = null)
		{
			var uniqueId1 = "uniqueId1";
			var fileName = Path.GetFileName(pathToFile);
			var desc = string.IsNullOrEmpty(description) ? fileName : description;
			var descEscaped = desc?.Replace("\\", "\\\\\\\\").Replace("\"", "\\\\\\\"").Replace("\r", "\\\\r").Replace("\n", "\\\\n");

			string fgGraph = $"{{\"query\":\"mutation{{updatePrjRc(input:{{clientMutationId:\\\"id1\\\",data:{{isnPrj:{prjIsn},refFiles:[{{createRefFile:{{contents:\\\"{uniqueId1}\\\",description:\\\"{descEscaped}\\\",refFileType:1,applyEds:1}}}}]}}}}){{success,message,messageCode,systemMessage}}}}\"}}";

			using (var multi = File.OpenRead(pathToFile))
			using (var fsc = new StreamContent(multi))
			{
				var content = new MultipartFormDataContent();
				content.Add(new StringContent(fgGraph), "GraphQL");
				content.Add(fsc, uniqueId1, uniqueId1);

				var watch = System.Diagnostics.Stopwatch.StartNew();
				var response = await CoreHost.LastSession.PostAsync(CoreHost.QueryUrl, content);
				response.EnsureSuccessStatusCode();
				var resp = await response.Content.ReadAsStringAsync();
				watch.Stop();
				dynamic jtResp = JToken.Parse(resp);
				ErrorsProcessor.ProcessRequestErrors(jtResp);
				ErrorsProcessor.ProcessObjErrors(jtResp.data.updatePrjRc);
			} // multiPart

			return (await Owner.GetPrjFilesAsync(prjIsn)).OrderByDescending((x) => x.InsDate).First().Isn;
		} // UploadPrjFileAsync

	} // end of class


} // end of namespace
