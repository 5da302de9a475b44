using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EdModels;
using System.Windows.Forms;
using System.IO;
using System.Net.Http.Headers;
using System.Data;
using GarbeVio;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using BraroRa;

namespace SylaVia
{
	/// <summary>
	/// GraphQl хранимые процедуры.
	/// </summary>
	public sealed partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures
	{
		#region IStoredProcedures Members

		public async Task<int> UploadFileAsync(int rcIsn, string pathToFile, string description = null)
		{
			// Данные документа.
			string fileId = "uniqueId1";
			string title = Path.GetFileName(pathToFile);
			string fileDescription = string.IsNullOrEmpty(description) ? title : description;
			// Тело запроса.
			string query = "mutation{updateDocRc(input:{clientMutationId:\"id1\",data:{isnDoc:"
				+ rcIsn + ",refFiles:["
				+ "{createRefFile:{contents:\""+fileId+"\",description:" + ToGraphQlString(fileDescription)
				+ ",refFileType:1,applyEds:1"//1,4 - подписанные
				+ "}}]}}){success,message,messageCode,systemMessage}}";
			string dataUrl = "{\"query\":" + JsonConvert.ToString(query) + "}";

            string urlParam = await GetCardCabUrlParameterAsync(rcIsn);

			// Загрузка файла.
			using (var fs = System.IO.File.OpenRead(pathToFile))
			using (var streamContent = new StreamContent(fs))
			{
				// Коробка под файл.
				var multiForm = new MultipartFormDataContent();
				multiForm.Add(new StringContent(dataUrl), "GraphQL");
				multiForm.Add(streamContent, fileId, fileId);
				// Запрос.
				var request = await CoreHost.LastSession.PostAsync(CoreHost.QueryUrl+"/?"+urlParam, multiForm);
				request.EnsureSuccessStatusCode();
				// Читаем ответ сервера.
				dynamic response = JToken.Parse(await request.Content.ReadAsStringAsync());
				// Обрабатываем ответ сервера.
				ErrorsProcessor.ProcessRequestErrors(response);
				ErrorsProcessor.ProcessObjErrors(response.data.updateDocRc);
			}


			// Документ может быть подписан несколько раз, но нам нужен последний.
			// При этом будут дубликаты в базе, но нам подходит только самая последняя запись.
			var fileList = await Owner.GetFileListAsync(rcIsn, false);
			var firstOrDefault = fileList.OrderByDescending(x => x.InsDate).First().Isn;
			return firstOrDefault;
		}

		public async Task<int> UploadSigAsync(int fileIsn, string sigContent, int? kindIsn, string certOwner, DateTime? signTime)
		{
			return await this.CreateRefFileEds(fileIsn, kindIsn, sigContent, signTime, certOwner);
		}

		public async Task WriteToProtocolAsync(int isn, ProtocolOperationType protocolOperationType, string comment = "")
		{

			// tableId A тип документа, suboperId - табельный номер (U-текущий пользователь)
			// operComment - комментарий, например,
			//    {"DRCDD": {"dd_new" : null, "dd_old" : "256363533"},"DRCDUE_SKIP_WKDY": {"due_skip_wkdy_new" : 1,"due_skip_wkdy_old" : null}}
			// ничего не указываем

			string tableId = protocolOperationType == ProtocolOperationType.ChangeOrganizName ? "Z" : "A";

			string operDescribe = protocolOperationType.GetOperationType();

			var request = $"mutation{{writeProt(input:{{tableId: \"{tableId}\",operId: \"U\",suboperId: \"U\",operDescribe: \"{operDescribe}\",refIsn: {isn},operComment: {ToGraphQlString(comment)}}}){{success,message,messageCode,systemMessage}}}}";
			var r = await Owner.ExecuteDynamicAsync(request);
			ErrorsProcessor.ProcessRequestErrors(r);
			ErrorsProcessor.ProcessObjErrors(r.data.writeProt);
		}

		public async Task DeleteFileFromRcAsync(int fileIsn, int rcIsn)
		{
			string request = $"mutation{{deleteRefFile(input:{{clientMutationId: \"deleteRefFile\",pk:{{isnRefFile:{fileIsn}}}}}){{success,message,messageCode,messageData}}}}";

			var r = await Owner.ExecuteDynamicAsync(request);
			ErrorsProcessor.ProcessRequestErrors(r);
			ErrorsProcessor.ProcessObjErrors(r.data.deleteRefFile);
		}

		public async Task ChangeFileLockFlagAsync(int? fileIsn, int rcIsn, int kind, string ext, string name, bool locked, bool isGreater172)
		{
			if (fileIsn == null)
			{
				return;
			}
			var fileLocked = locked ? "1" : "0";
			string request = $"mutation{{updateRefFile(input:{{clientMutationId:\"updateRefFile\",data:{{isnRefFile:{fileIsn.Value},dontdelFlag:{fileLocked},lockFlag:{fileLocked}}}}}){{success,message,messageCode,messageData}}}}";

			var r = await Owner.ExecuteDynamicAsync(request);
			ErrorsProcessor.ProcessRequestErrors(r);
			ErrorsProcessor.ProcessObjErrors(r.data.updateRefFile);
		}

		#endregion

		private static string ToGraphQlString(string value)
		{
			return JsonConvert.ToString(value ?? string.Empty);
		}
	}
}
