/*
 * Fetches a card's refSends records and maps each one, in response order, into an AddrModel.
 */
using System;
using System.Linq;
using EdModels;
using GarbeVio;
using System.Threading.Tasks;

namespace SylaVia {
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider {

		public async Task<AddrModel[]> GetRcAddrsAsync(int rcIsn) {
			string query = "{getDocRc(isnDoc:" + rcIsn.ToString() + "){refSends{isnRefSend isnRefDoc sendPerson isnDelivery sendDate isnContact note regN regDate}}}";
            dynamic response = await ExecuteDynamicAsync(query);
            // The array is sized from Count, so a card with no refSends entries gives an empty
            // array.
            AddrModel[] addrs = new AddrModel[Convert.ToInt32(response.data.getDocRc.refSends.Count)];
            int i = 0;
            while (i < addrs.Length) {
                var row = response.data.getDocRc.refSends[i];
                // The dynamic fields are passed without casts, so the constructor overload is
                // chosen and converted at runtime.
                addrs[i] = new AddrModel(
                    row.isnRefSend,
                    row.isnRefDoc,
                    row.sendPerson,
                    row.isnDelivery,
                    row.sendDate,
                    row.isnContact,
                    row.note,
                    row.regN,
                    row.regDate);
                i++;
            }
            return addrs;
		}
	}
}
