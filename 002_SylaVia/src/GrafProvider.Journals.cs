/*
 * Fetches a card's journal entries with one query and maps each, in response order, into a
 * DpJournal array.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia {
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider {



		public async Task<DpJournal[]> GetJournalsAsync(int rcIsn) {
			// The card id is spliced into the query text, and the response is read dynamically.
			var o = await ExecuteDynamicAsync("{getDocRc(isnDoc:" + rcIsn + "){journals{isnJournal recType origFlag ownerFlag notes}}}");
			// Count sizes the array, so a card with no journals yields an empty array.
			int count = Convert.ToInt32(o.data.getDocRc.journals.Count);
			var results = new DpJournal[count];
			for (int i = 0; i < count; i++) {
				dynamic jo = o.data.getDocRc.journals[i];
				results[i] = new DpJournal() {
					Isn = Convert.ToInt32(jo.isnJournal),
					RecType = jo.recType,
					OrigFlag = Convert.ToBoolean(jo.origFlag),
					OwnerFlag = Convert.ToBoolean(jo.ownerFlag),
					Notes = Convert.ToString(jo.notes),
				};
			}
			return results;
		}
	}
}
