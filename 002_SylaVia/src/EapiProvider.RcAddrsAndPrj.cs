using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Threading.Tasks;

namespace SylaVia
{
	///<summary>Класс реализующий работу с поставщиком ECOM-методов EAPI</summary>
	public sealed partial class EapiProvider : BaseProvider, IDeloProvider
	{
		/// <summary>
		/// Адресаты (отправки) РК из REF_SEND
		/// </summary>
		public async Task<AddrModel[]> GetRcAddrsAsync(int rcIsn)
		{
			var result = new List<AddrModel>();
			using (var con = new OleDbConnection(HeadWrapper.ConnectionStringForWebUser))
			{
				await con.OpenAsync();
				var cmd = new OleDbCommand("SELECT ISN_REF_SEND, ISN_REF_DOC, SEND_PERSON, ISN_DELIVERY, SEND_DATE, ISN_CONTACT, NOTE, REG_N, REG_DATE " +
					"FROM REF_SEND WHERE ISN_REF_DOC=?", con);
				cmd.Parameters.AddWithValue("isn_ref_doc", rcIsn);
				using (var r = await cmd.ExecuteReaderAsync())
				{
					while (await r.ReadAsync())
					{
						result.Add(new AddrModel(Convert.ToInt32(r["ISN_REF_SEND"]), Convert.ToInt32(r["ISN_REF_DOC"]),
							r["SEND_PERSON"], r["ISN_DELIVERY"], r["SEND_DATE"], r["ISN_CONTACT"], r["NOTE"], r["REG_N"], r["REG_DATE"]));
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Плоская РК: в EAPI те же данные, что и GetFlatRcAsync (без доп. реквизитов)
		/// </summary>
		public Task<DpFlatRc> GetFlatRcSqlAsync(int rcIsn)
		{
			return GetFlatRcAsync(rcIsn);
		}

		/// <summary>
		/// Проекты документов через EAPI не поддерживаются (см. UploadPrjFileAsync)
		/// </summary>
		public Task<RcFileInfo[]> GetPrjFilesAsync(int prjIsn)
		{
			throw new NotSupportedException();
		}

		public Task ViewPrjAsync(int isn)
		{
			throw new NotSupportedException();
		}
	}
}
