/*
 * Organization record whose egr0321 fields hold separate address parts. GetFullAddress joins the
 * non-empty parts in a fixed order into one line. Each part that is present is followed by a
 * space, so any non-empty result ends with a trailing space, and an organization with no parts
 * gives an empty string.
 */
using GarbeVio;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelleVex.jalneLio
{
	public class Organization
	{
		public string id { get; set; }

		public string unp { get; set; }

		public string Officialmail { get; set; }

		public NcesAddress address { get; set; }

		public OrganizationType orgType { get; set; }

		public Dictionary<string, string> fullName { get; set; }

		public string egr0321_vnp { get; set; }

		public string phoneNumber { get; set; }

		public string egr0321_vdom { get; set; }

		public string egr0321_vpom { get; set; }

		public string egr0360_vfio { get; set; }

		public string egr0321_vkorp { get; set; }

		public string egr0321_nindex { get; set; }

		public string egr0321_vntulp { get; set; }

		public Dictionary<string, string> abbreviatedName { get; set; }

		public string egr0321_nksoato { get; set; }

		public string egr0321_vnsfull { get; set; }

		public string egr0321_vntpomp { get; set; }

		public string egr0321_vulitsa { get; set; }

		public string GetFullAddress()
		{
			StringBuilder text = new StringBuilder();
			if (!string.IsNullOrEmpty(egr0321_vnsfull))
			{
				text.Append(egr0321_vnsfull + " ");
			}
			if (!string.IsNullOrEmpty(egr0321_vntulp))
			{
				text.Append(egr0321_vntulp + " ");
			}
			if (!string.IsNullOrEmpty(egr0321_vulitsa))
			{
				text.Append(egr0321_vulitsa + " ");
			}
			if (!string.IsNullOrEmpty(egr0321_vdom))
			{
				// House and building numbers get the prefixes д. and корп., and the other parts go
				// in as stored. For example, vnsfull "A", vdom "5" and vkorp "2" with the rest
				// empty give "A д.5 корп.2 ".
				text.Append("д." + egr0321_vdom + " ");
			}
			if (!string.IsNullOrEmpty(egr0321_vkorp))
			{
				text.Append("корп." + egr0321_vkorp + " ");
			}
			if (!string.IsNullOrEmpty(egr0321_vntpomp))
			{
				text.Append(egr0321_vntpomp + " ");
			}
			if (!string.IsNullOrEmpty(egr0321_vpom))
			{
				text.Append(egr0321_vpom + " ");
			}
			return text.ToString();
		}
	}
}
