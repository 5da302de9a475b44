/*
 * Builds an author organization and its signers from an EdRcOut, choosing the source by rc.Kind.
 * For the Входящий kind, the organization string and the single signer both come from the
 * correspondent at correspNumber. For the Исходящий kind, the caller's organization name is used
 * and every entry of PersonSigns becomes a signer. Any other kind yields an empty string and an
 * empty signer list.
 */
using SylaVia;

using SelleVex.Extensions;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;

namespace SelleVex.FormatSmdo
{
    public sealed class OrganizationWithSign30
    {
        public OrganizationWithSign30()
        {
        }

        public OrganizationWithSign30(EdRcOut rc, string currentOrganizName, int correspNumber)
        {
            // Both helpers read the same correspNumber, so the organization and its signer refer
            // to one correspondent. FullName, ShortName, Ownership, Address and Econtact stay
            // null.
            OrganizationString = CreateOrganizationString(rc, currentOrganizName, correspNumber);
            OfficialPersonWithSign = CreateOfficialPersonWithSign(rc, correspNumber);
        }

        [JsonProperty("organization_string")]
        public string OrganizationString { get; set; }

        [JsonProperty("fullname")]
        public string FullName { get; set; }

        [JsonProperty("shortname")]
        public string ShortName { get; set; }

        [JsonProperty("ownership")]
        public string Ownership { get; set; }

        [JsonProperty("address")]
        public OutAddress30 Address { get; set; }

        [JsonProperty("econtact")]
        public List<Econtact30> Econtact { get; set; }

        [JsonProperty("officialPersonWithSign")]
        public List<OfficialPersonWithSign30> OfficialPersonWithSign { get; set; }

        /// <summary>
        /// For kinds other than Входящий and Исходящий, this returns string.Empty rather than null.
        /// </summary>
        private string CreateOrganizationString(EdRcOut rc, string currentOrganizName, int correspNumber)
        {
            string result = string.Empty;
            switch (rc.Kind)
            {
                case RcType.Входящий:
                    result = rc.Corresps[correspNumber].Organiz.Name;
                    break;
                case RcType.Исходящий:
                    result = currentOrganizName;
                    break;
                default:
                    break;
            }
            return result;
        }

        private List<OfficialPersonWithSign30> CreateOfficialPersonWithSign(EdRcOut rc, int i = 0)
        {
            List<OfficialPersonWithSign30> officialPersonWithSigns = new List<OfficialPersonWithSign30>();

            switch (rc.Kind)
            {
                case RcType.Входящий:
                    // A null or empty Sign stops the whole construction with a CustomException
                    // that names the correspondent's organization.
                    var name = rc.Corresps[i].Sign;
                    if (string.IsNullOrEmpty(name))
                        throw new CustomException($"в РК документа отсутствует значение в поле \"Подписал\" у корреспондента \"{rc.Corresps[i].Organiz.Name}\".");

                    officialPersonWithSigns.Add(new OfficialPersonWithSign30(name));

                    break;
                case RcType.Исходящий:
                    // With no signers, the constructor throws. Otherwise each entry adds one
                    // official whose Name value is that signer's Surname, so three signers give
                    // three entries.
                    if (rc.PersonSigns.Count == 0)
                        throw new CustomException($"в РК документа отсутствует значение в поле \"Подписали\".");
                    foreach (var rcPersonsign in rc.PersonSigns)
                    {
                        officialPersonWithSigns.Add(new OfficialPersonWithSign30(rcPersonsign.Who_sign.Surname));
                    }
                    break;
                default:
                    break;
            }

            return officialPersonWithSigns;
        }
    }
}
