/*
 * Collects signer names for a set of document ids and the cards this user may send packages for.
 * Each method picks its query path by the API kind: direct SQL rows for EAPI, otherwise a query
 * returning dynamic JSON-like data. GetRCsSendAsync first narrows the provider's available cards
 * by permissions and then passes them to an API-specific helper.
 */
using SylaVia;
using SelleVex.Delo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Delo
{
	public static partial class SqlQueriesCustom
	{

		[Obsolete("Untested query")]
		public static async Task<List<SignerModel>> GetSignersOut(int[] isns)
		{
			var result = new List<SignerModel>();
			if (Hatiko.ApiKind == DeloApiKind.EAPI)
			{
				// Ids are joined into the IN list, so {5,7} becomes "in (5,7)".
				var query = $"SELECT DOC_SIGN.ISN_DOC as isn, DEPARTMENT.CLASSIF_NAME as name FROM DOC_SIGN JOIN DEPARTMENT ON DOC_SIGN.DUE_PERSON=DEPARTMENT.DUE WHERE DOC_SIGN.ISN_DOC in ({string.Join(",", isns)})";
				EdDataRow[] rows = await Hatiko.CurrentProvider.ExecuteRowsAsync(query);
				for (int i = 0; i < rows.Length; i++)
				{
					EdDataRow row = rows[i];
					var isn = Convert.ToInt32(row.Columns["isn"].Data);
					var nam = row.Columns["name"].Data;
					// Rows with a null or empty name are skipped here; the other branch has no
					// such check.
					if(!string.IsNullOrEmpty(nam)) result.Add(new SignerModel(isn, nam.Trim()));
				}
				return result;
			}

			// PAGINATION!!! Default take is 50!!!
			string[] isnArr = isns.Select(x => "{value:" + x + "}").ToArray();
			string isnFilter = string.Join(",", isnArr);
			// Paging cursor: it starts at -1 and grows by 500 per request (-1, 499, 999…). The
			// loop ends only when a page returns no items.
			int after = -1;
			while (true)
			{
				var query = @"{docSignsPg(after:""" + after + @""",first: " + 500 + ",filter:{isnDoc:{in:[" + isnFilter + "]}}){items{isnDoc,person{classifName}}}}";
				dynamic ds = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
				var cnt = ds.data.docSignsPg.items.Count;
				after += 500;
				if (cnt == 0) break;
				foreach (dynamic row in ds.data.docSignsPg.items)
				{
					var isn = Convert.ToInt32(row.isnDoc);
					var nam = Convert.ToString(row.person.classifName);
					result.Add(new SignerModel(isn, nam.Trim()));
				}
			}
			return result;
		}


		/// <summary>
		/// Список РК, по которым ЭТОТ пользователь (АРМ) может формировать пакет
		/// </summary>
		/// <param name="deliveryKindIsn"></param>
		/// <returns></returns>
		public static async Task<List<RcModel>> GetRCsSendAsync(int deliveryKindIsn)
		{
			var result = new List<RcModel>();
			// When there are no available cards, an empty list is returned without querying.
			if (Hatiko.CurrentProvider.AvailableCards == null) return result; // на сервере запускается только пакетный объект

			// Cards with null Permissions are dropped first so the Contains calls below never run
			// on null.
			var cardListWP = Hatiko.CurrentProvider.AvailableCards.Where(x => x.Permissions != null).ToArray();
			// A card qualifies only if it holds both EDITRC and W_DELO.
			var cardList = cardListWP.Where(x => x.Permissions.Contains(CardPermission.EDITRC) && x.Permissions.Contains(CardPermission.W_DELO)).ToArray();
			// если нет ни одной разрешенной РКК, то нет смысла выполнять запрос
			if (cardList.Length == 0) return result;

			if (Hatiko.ApiKind == DeloApiKind.EAPI)
				result = await GetRCsSendForEapiAsync(cardList, deliveryKindIsn);
			else
				result = await GetRCsSendForGrafAsync(cardList, deliveryKindIsn);
			return result;
		}
	}
}
