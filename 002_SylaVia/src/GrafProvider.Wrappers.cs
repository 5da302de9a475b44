using SylaVia;
using GarbeVio;
using EdModels;
using BraroRa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;


namespace SylaVia
{
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider
	{
		#region Обёртки
		#region GetOrganizationListAsync
		/// <summary>
		/// <inheritdoc cref="GetOrganizationListAsync(SearchCondition, string, bool, string)"/>
		/// </summary>
		/// <param name="logger"><inheritdoc cref="IDeloProvider.GetOrganizationListAsync(IEdLogger, SearchCondition, string, bool, string)" path="special/param[@name='logger']"/></param>
		/// <param name="condition"><inheritdoc cref="IDeloProvider.GetOrganizationListAsync(IEdLogger, SearchCondition, string, bool, string)" path="special/param[@name='condition']"/></param>
		/// <param name="searchText"><inheritdoc cref="IDeloProvider.GetOrganizationListAsync(IEdLogger, SearchCondition, string, bool, string)" path="special/param[@name='searchText']"/></param>
		/// <param name="ignoreContacts"><inheritdoc cref="IDeloProvider.GetOrganizationListAsync(IEdLogger, SearchCondition, string, bool, string)" path="special/param[@name='ignoreContacts']"/></param>
		/// <returns><inheritdoc cref="IDeloProvider.GetOrganizationListAsync(IEdLogger,SearchCondition,string,bool,string)" path="special/returns"/></returns>
		public async Task<List<OrganizModel>> GetOrganizationListV2Async(IEdLogger logger, SearchCondition condition, string searchText, bool ignoreContacts, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null)
		{
			logger?.Write($@"{nameof(GetOrganizationListAsync)}/{condition}/'{searchText}'...", callerMemberName);
			var res = await GetOrganizationListAsync(condition, searchText, ignoreContacts);
			logger?.Write($@"{nameof(GetOrganizationListAsync)}/{condition} найдено:
{string.Join("\r\n", res.Select(x => x.GetShortInfo()))}", callerMemberName);
			return res;
		}
		#endregion

		#region GetRightForwardRecord
		/// <summary>
		/// Получить право на пересылку в отдельную группу.
		/// </summary>
		/// <param name="docGroupIsn"></param>
		/// <returns>0 - не определено. &gt;0 - 1. &lt;0 - 2</returns>
		public async Task<int> GetRightForwardRecord(int docGroupIsn)
		{
			try
			{
				var q = "{docDefaultValuesPg(first:" + 2000.ToString() + ",filter:{and:[{isnDocgroup:{equal:{value:" + docGroupIsn + "}}}{defaultId:{equal:{value:\"FORWARD_WHO_W\"}}}]}){items{value}}}";
				var res = await ExecuteDynamicAsync(q);
				return res.data.docDefaultValuesPg.items.Count > 0 ? Convert.ToInt32(res.data.docDefaultValuesPg.items[0].value) : 0;
			}
			catch
			{
			}
			return 0;
		}
		#endregion
		#endregion
	}
}
