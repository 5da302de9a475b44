using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Linq;
using System.Security.Cryptography;
using static SylaVia.DeloProviderExtensions;

namespace SylaVia
{
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider
	{
		public async Task<List<OrganizModel>> GetOrganizationListAsync(SearchCondition condition, string searchText, bool ignoreContacts = false)
		{
			var result = new List<OrganizModel>();

			//Simple filters
			if (searchText == null)
				return result;
			searchText = searchText.FixForGrafSubquery();
			string mainFilter = string.Empty;
			string contFilter = string.Empty;

			switch (condition)
			{
				case SearchCondition.Name:
					while (searchText.Contains("  "))//avoid errors cause we have more than 1 space in name
					{
						searchText = searchText.Replace("  ", " ");
					}
					mainFilter = $"{{classifName:{{equal:{{value:\"{searchText}\"}}}}}}";
					break;
				case SearchCondition.NamePart:
					while (searchText.Contains("  "))//avoid errors cause we have more than 1 space in name
					{
						searchText = searchText.Replace("  ", " ");
					}
					mainFilter = $"{{classifName:{{contains:{{value:\"{searchText}\"}}}}}}";
					break;
				case SearchCondition.SmdoCode:
					mainFilter = $"{{contacts:{{any:{{and:[{{surname:{{equal:{{value:\"СМДО\"}}}}}}{{duty:{{equal:{{value:\"{searchText}\"}}}}}}]}}}}}}";
					contFilter = $"(filter:{{and:[{{surname:{{equal:{{value:\"СМДО\"}}}}}}{{duty:{{equal:{{value:\"{searchText}\"}}}}}}]}})";
					break;
				case SearchCondition.Unp:
					mainFilter = $"{{inn:{{equal:{{value:\"{searchText.Trim()}\"}}}}}}";
					break;
				case SearchCondition.AdminProcNumber:
					mainFilter = $"{{fullname:{{equal:{{value:\"{searchText.Trim()}\"}}}}}}";
					break;
				default:
					break;
			}

			int after = -1;

			while (true)
			{
				var query = "{organizClsPg" +
					"(after:\"" + after + "\"," +
					"first: " + 500 + "," +
					"filter:{and:[{isNode:{equal:{value:1}}}" +
					mainFilter +
					"]})" +
					"{items" +
					"{due isnNode isNode isnHighNode classifName deleted fullname inn address contactsPg" +
					contFilter +
					"{items" +
					"{isnContact deleted ordernum surname duty}}}}}";

				var r = await ExecuteDynamicAsync(query);
				after += 500;
				if (r.data.organizClsPg.items.Count == 0) break;
				foreach (var a in r.data.organizClsPg.items)
				{
					int isnNode = Convert.ToInt32(a.isnNode);

					var model = new OrganizModel
					(
						(string)a.due,
						Convert.ToInt32(a.isnNode),
						a.isnHighNode,
						Convert.ToBoolean(a.isNode),
						(string)a.classifName,
						Convert.ToBoolean(a.deleted),
						(string)a.fullname,
						(string)a.inn,
						(string)a.address
					);

					result.Add(model);

					if (a.contactsPg.items != null)
					{
						foreach (var b in a.contactsPg.items)
						{
							int orderNum;

							if (int.TryParse((string)b.ordernum, out orderNum) && orderNum > 0)
							{
								var contModel = new ContactModel(Convert.ToInt32(b.isnContact), Convert.ToBoolean(b.deleted), ((string)b.surname)?.Trim(), ((string)b.duty)?.Trim());
								model.ContactList.Add(contModel);
							}
						}
					}
				}
			}
			return result;
		}
	}

}
