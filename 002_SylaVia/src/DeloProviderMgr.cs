/*
 * Builds providers by API kind and offers quick login checks. GetProvider returns EapiProvider
 * only for EAPI and GrafProvider for every other kind. Each check creates a TEST_APP provider and
 * awaits LoginAsync with positional strings; the EAPI form passes useIni as "True" or "False".
 */
using EdModels;
using System;
using System.Threading.Tasks;

namespace SylaVia
{
	///<summary>Менеджер поставщиков (DB/EAPI|Web/GrafQl)</summary>
	public static class DeloProviderMgr
	{
		///<summary>Получить поставщик по типу подключения</summary>
		public static IDeloProvider GetProvider(DeloApiKind api, AppTag appTag)
		{
			if (api == DeloApiKind.EAPI)
				return new EapiProvider(appTag);
			else
				return new GrafProvider(appTag);
		}

		/// <summary>
		/// Простейший коннект а-ля тест коннекта
		/// </summary>
		public static async Task SimpleCheckEapi(bool useIni, string srv, string db, string usr, string pwd)
		{
			EapiProvider dp = new EapiProvider(AppTag.TEST_APP);
			await dp.LoginAsync(new string[] { useIni.ToString(), srv, db, usr, pwd });
		}

		public static async Task SimpleCheckGraf(string srv, string usr, string pwd)
		{
			GrafProvider dp = new GrafProvider(AppTag.TEST_APP);
			await dp.LoginAsync(new string[] { srv, usr, pwd });
		}
	}
}
