/*
 * Updates an organization classifier node from an OrganizForUpdateModel and returns the node's ISN
 * and DUE. A parent given as a dotted code is first resolved to its ISN. When an email is
 * supplied, the organization's contact with ordernum 0 is looked up, so the mutation either
 * updates that contact or creates one. Everything is then sent in a single updateOrganizCl
 * mutation. The passed model is modified in place: ClassifName and possibly HighNode.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BraroRa;
using EdModels;
using LinqKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using System.Data.SqlClient;
using System.Net.Http;
using GarbeVio;
using System.Net.Http.Headers;

namespace SylaVia
{
    public sealed partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures
    {
		#region "OrganizClFolder"
		public async Task<Tuple<int, string>> UpdateOrganizWebAsync(OrganizForUpdateModel organization)
		{
			// This overwrites the caller's model value with the escaped form.
			organization.ClassifName = organization.ClassifName.FixForGrafSubquery();
			// HighNode must not be null here. A value containing "." is treated as a DUE code and
			// replaced by the isnNode the lookup returns.
			if (organization.HighNode.Contains("."))
			{
				organization.HighNode = await Owner.ExecuteScalarAsync<string>("{getOrganizCl(due:\"" + organization.HighNode.FixForGrafSubquery() + "\"){isnNode}}");
			}

			string contactIsn = string.Empty;
			if (!string.IsNullOrEmpty(organization.Email))
			{
				// Finds the isnContact of the organization's contact with ordernum 0. An empty
				// result later makes the mutation create a contact instead of updating one.
				contactIsn = await Owner.ExecuteScalarAsync<string>("{contactsPg(first:" + 2000.ToString() + ",filter:{and:[{isnOrganiz:{equal:{value:" + organization.Isn.ToString() + "}}}{ordernum:{equal:{value:0}}}]}){items{isnContact}}}");
			}
			// An empty HighNode is sent as a bare null. Otherwise it must parse as an integer, so
			// an unresolved code left in HighNode throws FormatException. With contactIsn "12" the
			// email block becomes contacts:{updateContact:{isnContact:12 eMail:"..."}}; without
			// it, it becomes createContact:{ordernum:0 eMail:"..."}.
			var qj = "mutation{updateOrganizCl(input:{clientMutationId:\"updateOrganizCl\", data:{" +
					"due:\"" + organization.Due?.FixForGrafSubquery() + "\"," +
					"isnHighNode: " + (string.IsNullOrEmpty(organization.HighNode) ? "null" : int.Parse(organization.HighNode, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture)) + "," +
					"classifName: \"" + organization.ClassifName + "\"," +
					"zipcode: \"" + organization.ZipCode?.ToString().FixForGrafSubquery() + "\"," +
					"city: \"" + organization.City.FixForGrafSubquery() + "\"," +
					"address: \"" + organization.Address?.FixForGrafSubquery() + "\"," +
					"fullname: \"" + organization.Fullname?.FixForGrafSubquery() + "\"," +
					"okpo: \"" + organization.Okpo?.FixForGrafSubquery() + "\"," +
					"inn: \"" + organization.Inn?.FixForGrafSubquery() + "\"," +
					(string.IsNullOrEmpty(organization.RegionDue) ? string.Empty : ("regionCl:{attachRegionCl:{due:\"" + organization.RegionDue.FixForGrafSubquery() + "\"}} ")) +
					(string.IsNullOrEmpty(organization.Email) ? string.Empty : ("contacts:{" + (string.IsNullOrEmpty(contactIsn) ? "createContact:{ordernum:0" : "updateContact:{isnContact:" + contactIsn) + " eMail:\"" + organization.Email.FixForGrafSubquery() + "\"}}")) +
					"mailForAll:" + organization.MailForAll.ToString() + "," +
					(organization.IsnAddrCat.HasValue ? "isnAddrCategory:" + organization.IsnAddrCat.ToString() + "," : "") +
					"note:\"" + organization.Note?.FixForGrafSubquery() + "\"" +
					" }}){success,clientMutationId,message,messageCode,systemMessage,data{isnNode,due}}}";
			dynamic response = await Owner.ExecuteDynamicAsync(qj);
			// Request-level errors are checked before the updateOrganizCl object's errors, and
			// both checks run before its data is read.
			ErrorsProcessor.ProcessRequestErrors(response);
			ErrorsProcessor.ProcessObjErrors(response.data.updateOrganizCl);

			return new Tuple<int, string>(Convert.ToInt32(response.data.updateOrganizCl.data.isnNode), (string)response.data.updateOrganizCl.data.due);
		}
		#endregion
	}
}
