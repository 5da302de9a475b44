/*
 * Represents a subscriber record deserialized from JSON; its lower-case members match the payload,
 * and an organization is nested inside. Computed properties turn that organization into display
 * values: names, locality, SOATO, address, type, id and a formatted update time. Most of them fall
 * back to an empty string when data is missing. IsActual treats a subscriber as current unless it
 * has no organization or its first full name begins with "(Отключен)". Setting AbonentStatus also
 * refreshes AbonentStatusStr.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using GarbeVio;
using Newtonsoft.Json;

namespace SelleVex.jalneLio
{
    public sealed class Subscriber : BaseSelectable, IOrganization
    {
        private AbonentStatus _AbonentStatus;

        public string id { get; set; }
        public string status { get; set; }
        public DepartamentKind typeSed { get; set; }
        public string updatedOn { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        public string smdoCode { get; set; }
        public bool? oaisAbonent { get; set; }
        public SubscriberStatusKind? subscriberStatus { get; set; }
        public Organization organization { get; set; }

        [JsonIgnore] 
        public string FullName
        {
            // For orgType code 2, a non-empty egr0360_vfio wins. Any other code tries the first
            // full name, then the first abbreviated name, then egr0360_vfio. A first entry whose
            // Value is null counts as absent. Example: code 2 with an empty egr0360_vfio and full
            // name "X" returns "X".
            get
            {
                if (organization != null)
                {
                    if (organization.orgType?.code == 2)
                    {
                        if (!string.IsNullOrEmpty(organization.egr0360_vfio)) 
                            return organization.egr0360_vfio;
                    }
                    if (organization.orgType?.code == 1)
                    {
                        var str = organization.fullName?.Select(x => x.Value).FirstOrDefault();
                        if (str != null) return str;
                        var shortName = organization.abbreviatedName?.Select(x => x.Value).FirstOrDefault();
                        if (shortName != null) return shortName;
                    }
                    var orgName = organization.fullName?.Select(x => x.Value).FirstOrDefault();
                    if (orgName != null) 
                        return orgName;
                    var orgShortName = organization.abbreviatedName?.Select(x => x.Value).FirstOrDefault();
                    if (orgShortName != null) 
                        return orgShortName;
                    if (!string.IsNullOrEmpty(organization.egr0360_vfio)) 
                        return organization.egr0360_vfio;
                    return "";
                }
                return "";
            }
        }

        [JsonIgnore] 
        public string Locality
        {
            get
            {
                // Only null is replaced; an empty egr0321_vnp is returned as is. SOATO below
                // follows the same rule.
                if (organization != null && organization.egr0321_vnp != null) 
                    return organization.egr0321_vnp;
                return "";
            }
        }

        [JsonIgnore] 
        public string SOATO
        {
            get
            {
                if (organization != null && organization.egr0321_nksoato != null) 
                    return organization.egr0321_nksoato;
                return "";
            }
        }

        public string ShortName
        {
            get
            {
                // A null or empty abbreviatedName list, or a first entry with a null Value, yields
                // an empty string. Without JsonIgnore, this value is also serialized.
                if (organization != null)
                {
                    if (organization.abbreviatedName != null && organization.abbreviatedName.Count > 0)
                    {
                        var shortName = organization.abbreviatedName?.Select(x => x.Value).FirstOrDefault();
                        if(shortName!=null) return shortName;
                    }
                }
                return "";
            }
        }

        public string NsesId
        {
            get
            {
                // organization.id is returned unchanged and may be null, whereas OrgId maps null
                // or empty to an empty string.
                if (organization != null) 
                    return organization.id;
                return "";
            }
        }

        public string SystemVersion
        {
            get
            {
                // typeSed.version is returned unchanged and may be null.
                if (typeSed != null) 
                    return typeSed.version;
                return "";
            }
        }

        /// <summary>
        /// IsReal is a plain stored value and is not derived from the organization.
        /// </summary>
        public bool? IsReal { get; set; }

        public string FullAdress
        {
            get
            {
                if (organization == null)
                    return "";
                // Each non-empty part is appended followed by a space, with "д." before the house
                // and "корп." before the building. Street "Ленина" and house "5" give "Ленина д.5
                // ", trailing space included.
                var str = new StringBuilder();
                if (!string.IsNullOrEmpty(organization.egr0321_vnsfull)) 
                    str.Append(organization.egr0321_vnsfull + " ");
                if (!string.IsNullOrEmpty(organization.egr0321_vntulp)) 
                    str.Append(organization.egr0321_vntulp + " ");
                if (!string.IsNullOrEmpty(organization.egr0321_vulitsa)) 
                    str.Append(organization.egr0321_vulitsa + " ");
                if (!string.IsNullOrEmpty(organization.egr0321_vdom)) 
                    str.Append("д." + organization.egr0321_vdom + " ");
                if (!string.IsNullOrEmpty(organization.egr0321_vkorp)) 
                    str.Append("корп." + organization.egr0321_vkorp + " ");
                if (!string.IsNullOrEmpty(organization.egr0321_vntpomp))
                    str.Append(organization.egr0321_vntpomp + " ");
                if (!string.IsNullOrEmpty(organization.egr0321_vpom))
                    str.Append(organization.egr0321_vpom + " ");

                return str.ToString();
            }
        }

        public bool IsActual()
        {
            if (organization == null)
                return false;
            // Only the first full-name entry is tested, ignoring case. A null fullName list keeps
            // the subscriber actual.
            if(organization.fullName != null && organization.fullName.Select(x => x.Value).FirstOrDefault().StartsWithIgnoreCase("(Отключен)")) 
            return false;
            return true;
        }

        public string OrgTypeName
        {
            get
            {
                if (organization == null)
                    return "";
                var str = organization.orgType?.name;
                if(!string.IsNullOrEmpty(str)) return str;
                else return "";
            }
        }

        public string OrgId
        {
            get
            {
                if (organization == null)
                    return "";
                var str = organization.id;
                if(!string.IsNullOrEmpty(str)) return str;
                else return "";
            }
        }

        public string UpdatedOn
        {
            get
            {
                DateTime dt;
                // updatedOn is parsed with the current culture and rewritten as invariant
                // "yyyy-MM-dd HH:mm:ss". Null or unparsable text gives an empty string.
                var convertResult = DateTime.TryParse(updatedOn, out dt);
                if (convertResult)
                    return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                return "";
            }
        }

        public AbonentStatus AbonentStatus
        {
            get => _AbonentStatus;
            // Until this setter runs, the status is NOT_DETERMINED while AbonentStatusStr stays
            // null. AbonentStatusStr also has its own public setter, so assigning it directly
            // bypasses this sync.
            set
            {
                _AbonentStatus = value;
                AbonentStatusStr = _AbonentStatus.GetDescriptionV2();
            }
        }

        public string AbonentStatusStr { get; set; }

        public override string ToString()
        {
            // With smdoCode "123" and full name "Org", this gives "[123] Org"; a null smdoCode
            // gives "[] Org".
            return $"[{smdoCode}] {FullName}";
        }
    }
}
