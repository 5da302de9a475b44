/*
 * Loads the authors of a registration card by sending one query that filters reference letters on
 * the card number, then maps each returned item's citizen into a DpAuthor. Nested classifier
 * objects become region, category and status values.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SylaVia {
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider {

		/// <summary>
		/// Получает инициаторов обращения граждан
		/// </summary>
		public async Task<DpAuthor[]> GetRcAuthorsAsync(int rcIsn) {
			// The card number is placed directly into the filter, and the alias result means the
			// response is read under data.result.items.
			String query = "{result:refLettersPg(filter:{isnDocInp:{equal:{value:" + rcIsn.ToString() + "}}}){items{citizen{citizenSurname,eMail,snils,regionCl{isnNode,due,classifName,codOkato},addresses{zipcode,addres,settlement},phone,note,inn,addrCategoryCl{classifName}citizenStatuses{citstatusCl{isnNode,due,classifName,note}}}}}}";
			dynamic obj = await ExecuteDynamicAsync(query);

			int cn = obj.data.result.items.Count;
			var ret = new DpAuthor[cn];
			for (int i =0;i<cn;i++) {
				dynamic r = obj.data.result.items[i];
				DpAuthor ri = new DpAuthor();

				// Items without a citizen still yield an empty DpAuthor, so the array keeps one
				// entry per item.
				if (r.citizen != null) { 
					ri.SignerFIO = Convert.ToString(r.citizen.citizenSurname); // ЯВЛЯЕТСЯ ПОЭЛЕМЕНТОМ citizen
					ri.Email = GarbeVio.EdConvert.EmpStrToNull(r.citizen.eMail); // ЯВЛЯЕТСЯ ПОЭЛЕМЕНТОМ citizen
					ri.PIN = Convert.ToString(r.citizen.snils); // ЯВЛЯЕТСЯ ПОЭЛЕМЕНТОМ citizen
					if (r.citizen.regionCl != null) ri.Region = new DpRegion(r.citizen.regionCl.isnNode, r.citizen.regionCl.due, r.citizen.regionCl.classifName, r.citizen.regionCl.codOkato);
					if (r.citizen.addresses != null) {
						try {
							// Only the first address is used; if indexing fails, the catch leaves
							// Address, PIndex and City unset.
							var fa = r.citizen.addresses[0];
							ri.Address = Convert.ToString(fa.addres);
							ri.PIndex = Convert.ToString(fa.zipcode);
							ri.City = Convert.ToString(fa.settlement);
						} catch {
						}
					}
					ri.Phone = GarbeVio.EdConvert.EmpStrToNull(r.citizen.phone);
					ri.Note = Convert.ToString(r.citizen.note);
					ri.UNP = Convert.ToString(r.citizen.inn);
					if (r.citizen.addrCategoryCl != null) ri.Category = Convert.ToString(r.citizen.addrCategoryCl.classifName);

					int n = r.citizen.citizenStatuses.Count;
					ri.Statuses = new CitizenStatus[n];
					// Statuses keep the response order, and each is built from its citstatusCl
					// classifier with isnNode converted to int.
					for (int j=0;j< n;j++ ) {
						var rj = r.citizen.citizenStatuses[j];
						int ik = Convert.ToInt32(rj.citstatusCl.isnNode);
						string dsu = Convert.ToString(rj.citstatusCl.due);
						string cs = Convert.ToString(rj.citstatusCl.classifName);
						string nt = Convert.ToString(rj.citstatusCl.note);
						ri.Statuses[j] = new CitizenStatus(ik, dsu, cs, nt);
					}
				}
				ret[i] = ri;
			}

			return ret;
		}
	}
}
