/*
 * Fetches a card's accompanying documents with one GraphQL query and maps each returned item to a
 * DpCoverDoc, keeping the response order. The filter matches isnDocInp equal to rcIsn and
 * correspKind AccompanyingDocument. The query asks for at most 2000 items and does no paging.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using DravoLio;
using BraroRa;
using EdModels;
using GarbeVio;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
	{
		public async Task<DpCoverDoc[]> GetCoverDocsAsync(int rcIsn)
		{
			// The organization name is passed as null when organizCl is absent. All other fields
			// are passed through as they come from the response.
			var resp = await this.ExecuteDynamicAsync(
				$@"{{refCorrespsPg(first:{2000},filter:{{and:[{{isnDocInp:{{equal:{{value:{rcIsn}}}}}}}{{correspKind:{{equal:{{value:AccompanyingDocument}}}}}}]}}){{items{{isnRefCorresp,annotat,contact{{surname}},organizCl{{classifName}},correspNum,correspDate,correspSign,consists,note}}}}}}");
			var res = new DpCoverDoc[resp.data.refCorrespsPg.items.Count];
			for (int i = 0; i < resp.data.refCorrespsPg.items.Count; i++)
			{
				var data = resp.data.refCorrespsPg.items[i];
				res[i] = new DpCoverDoc(
					data.isnRefCorresp,
					data.annotat, 
					data.organizCl != null ? data.organizCl.classifName : null,
					data.correspNum,
					data.correspDate,
					data.correspSign,
					data.consists,
					data.note);
			}
			return res;
		}
    }
}
