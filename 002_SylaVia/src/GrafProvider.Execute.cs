/*
 * Sends query text to CoreHost.ExecuteAsync wrapped in a QueryContainer, then returns the response
 * object in one of three shapes. It can come back as is (dynamic), as the result of
 * JsonProcessor.FindFirstValue converted to T, or as EdDataRow arrays found at a fixed JSON depth.
 * IsDocGroupContainsArAsync builds its check on ExecuteDynamicAsync.
 */
using GarbeVio;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia
{
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider
	{
		#region Temp
		public async Task<T> ExecuteScalarAsync<T>(string query)
		{
			QueryExecutionResponse resp = await CoreHost.ExecuteAsync(new QueryContainer(query));
			// resp.Obj is turned into text with Convert.ToString first, so the lookup works on the
			// response's string form.
			return EdConvert.TryConvertToUnsafe<T>(JsonProcessor.FindFirstValue(System.Convert.ToString(resp.Obj)));
		}

		public async Task<dynamic> ExecuteDynamicAsync(string query)
		{
			QueryExecutionResponse resp = await CoreHost.ExecuteAsync(new QueryContainer(query));
			return resp.Obj;
		}

		/// <summary>
		/// Same as the single-argument overload, but also passes urlParameters on to
		/// CoreHost.ExecuteAsync.
		/// </summary>
		public async Task<dynamic> ExecuteDynamicAsync(string query, string urlParameters)
		{
			QueryExecutionResponse resp = await CoreHost.ExecuteAsync(new QueryContainer(query), urlParameters);
			return resp.Obj;
		}

		[Obsolete("use dynamic foo")]
		public async Task<EdDataRow[]> ExecuteRowsAsync(string query)
		{
			var resp = await CoreHost.ExecuteAsync(new QueryContainer(query));
			string json = System.Convert.ToString(resp.Obj);
			return ToCustomRows(json);
		}

		EdDataRow[] ToCustomRows(string source)
		{
			// Each Children() step flattens every child of the previous level, so rows are found
			// by nesting depth (six levels down) rather than by property name. JToken.Parse throws
			// on text that is not JSON.
			IJEnumerable<JToken> json = JToken.Parse(source).Children().Children().Children().Children().Children().Children();
			int total = json.Children().Count();
			EdDataRow[] res = new EdDataRow[total];

			if (total == 0)
				return new EdDataRow[0];

			for (int i = 0; i < json.Children().Count(); i++)
			{
				JToken row = json.Children().ElementAt(i);
				res[i] = new EdDataRow();
				res[i].Columns = new EdColunmCollection();
				for (int ii = 0; ii < row.Children().Count(); ii++)
				{
					// Only JProperty children become columns; any other token kind in a row is
					// skipped.
					JProperty jcell = row.Children().ElementAt(ii) as JProperty;
					if (jcell != null)
					{
						EdDataColumn edCol = new EdDataColumn();
						// Column names are lower-cased, so callers must look columns up by
						// lower-case name.
						edCol.Name = jcell.Name.ToLower();
						if (jcell.HasValues)
						{
							edCol.Data = jcell.Value.ToString();
						}
						res[i].Columns.Add(edCol);
					}
				}
			}
			return res;
		}
		#endregion

		public async Task<bool> IsDocGroupContainsArAsync(int dgIsn, string apiName)
		{
			if (string.IsNullOrEmpty(apiName))
				throw new ArgumentNullException("apiName");

			// Doubled braces in the interpolated part become literal braces, e.g. dgIsn 5 gives
			// docgroupClsPg(filter:{isnNode:{equal:{value:5}}}).
			string query = "{"+
				$"docgroupClsPg(filter:{{isnNode:{{equal:{{value:{dgIsn}}}}}}})"+
				"{items{arDocgroups{arDescript{gqlApiName}}}}}";

			dynamic container = await ExecuteDynamicAsync(query);
			// Returns true at the first arDocgroups entry whose gqlApiName matches apiName
			// ignoring case; no items or no match gives false.
			foreach (var item in container.data.docgroupClsPg.items)
				foreach (var ardg in item.arDocgroups)
					if (apiName.EqualsIgnoreCase((string)System.Convert.ToString(ardg.arDescript.gqlApiName)))
						return true;			
			return false;
		}
	}
}
