/*
 * Loads the correspondents of a registration card with one GraphQL query and maps each item to a
 * DpCorresp. The signer's name comes from correspSign. When an organization is attached, its name,
 * tax number, postal code, note, address, region and up to 100 contacts are copied into an
 * Organiz_CL. The first contact's e-mail becomes the organization's e-mail, and every contact
 * becomes a representative.
 */
using GarbeVio;
using EdModels;
using BraroRa;
using System;
using System.Threading.Tasks;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<DpCorresp[]> GetRcCorrespsAsync(int rcIsn)
        {
            // The card ISN is inserted into the filter as a number, so only correspondents whose
            // isnDocInp equals it are returned. contactsPg is limited to the first 100 contacts.
            var gql = "{result:refCorrespsPg(filter:{isnDocInp:{equal:{value:" + rcIsn.ToString() + "}}}){items{"
                + "correspNum,correspDate,correspSign,"
                + "organizCl{classifName,inn,zipcode,"
                + "contactsPg(first:100){items{eMail,surname,phone,duty,eMail}}"
                + "note,address,regionCl{isnNode,due,classifName,codOkato}}}}}";
            var j = await ExecuteDynamicAsync(gql);
            int itemsCount = j.data.result.items.Count;
            // The result array has one slot per returned item, and index i of the response fills
            // index i here. Zero items give an empty array.
            var items = new DpCorresp[itemsCount];

            for (int i = 0; i < itemsCount; i++)
            {
                var item = j.data.result.items[i];
                var dpCorresp = new DpCorresp();

                dpCorresp.SignerFIO = Convert.ToString(item.correspSign);

                // Without an organization, Organiz stays unset and only SignerFIO is filled.
                if (item.organizCl != null)
                {
                    dpCorresp.Organiz = new Organiz_CL();
                    var dpOrganiz = dpCorresp.Organiz;
                    dpOrganiz.Name = Convert.ToString(item.organizCl.classifName);
                    dpOrganiz.UNP = Convert.ToString(item.organizCl.inn);
                    dpOrganiz.PIndex = Convert.ToString(item.organizCl.zipcode);

                    // Only the first contact supplies the e-mail. With no contacts, Email is left
                    // unset.
                    if (item.organizCl.contactsPg.items.Count > 0)
                        dpOrganiz.Email = Convert.ToString(item.organizCl.contactsPg.items[0].eMail);

                    dpOrganiz.Note = Convert.ToString(item.organizCl.note);

                    dpOrganiz.Address = Convert.ToString(item.organizCl.address);

                    int repsCount = item.organizCl.contactsPg.items.Count;
                    // The array is created even with no contacts, so an organization without
                    // contacts gets an empty _Representatives array rather than an unset one.
                    dpCorresp.Organiz._Representatives = new DpRepresentative[repsCount];
                    if (repsCount > 0)
                    {
                        for (int j2 = 0; j2 < repsCount; j2++)
                        {
                            var rep = item.organizCl.contactsPg.items[j2];
                            dpCorresp.Organiz._Representatives[j2] = new DpRepresentative(rep.surname, rep.duty, rep.phone);
                        }
                    }
                    // Region is set only when the region classifier is present. It takes isnNode,
                    // due, classifName and codOkato, in that order.
                    if (item.organizCl.regionCl != null)
                    {
                        dpOrganiz.Region = new DpRegion(item.organizCl.regionCl.isnNode, item.organizCl.regionCl.due, item.organizCl.regionCl.classifName, item.organizCl.regionCl.codOkato);
                    }
                }
                items[i] = dpCorresp;
            }
            return items;
        }
    }
}
