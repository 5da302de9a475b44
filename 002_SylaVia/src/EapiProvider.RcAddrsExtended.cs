/*
 * Reads every address of a РК through EosLogic into an RcAddr array. Each element gets the dates,
 * note, registration number and addressee name. Organizations also get their code, Inn and
 * category, and the delivery method is added when it can be read.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarbeVio;

namespace SylaVia
{
	public sealed partial class EapiProvider : BaseProvider, IDeloProvider
	{
		#region Методы: Получить адреса РК.

		public async Task<RcAddr[]> GetRcAddrsExtendedAsync(int rcIsn)
		{
			await Task.Delay(10);

			dynamic rc = EosLogic.GetRc(rcIsn);

			// rc is dynamic, so AddrCnt and Addr are resolved at runtime; the array length equals
			// AddrCnt.
			var ret = new RcAddr[rc.AddrCnt];

			for (var i = 0; i < rc.AddrCnt; i++)
			{
				EApi.Addr addr = rc.Addr[i];

				var r = new RcAddr();
				r.Isn = Convert.ToInt32(addr.Isn);
				r.RcIsn = rcIsn;
				r.SendDat = EdConvert.ToDateTime_N(addr.SendDate);
				r.Note = Convert.ToString(addr.Note);
				r.RegNum = Convert.ToString(addr.REG_N);
				r.RegDat = EdConvert.ToDateTime_N(addr.REG_DATE);
				string kindAddr = Convert.ToString(addr.KindAddr);
				r.IsOrg = kindAddr.EqualsIgnoreCase("organiz");
				
				r.OrgName = addr.Addressee.Name;
				if (r.IsOrg)
				{
					r.OrgDue = Convert.ToString(addr.Addressee.DCode);
					r.OrgUnp = Convert.ToString(addr.Addressee.Inn);
					EApi.Category cat = addr.Addressee.Category as EApi.Category;
					// The category ISN is taken only when a Category object is present and its
					// ErrCode is 0.
					if (cat!=null && cat.ErrCode==0)
                    {
						r.CategoryIsn = Convert.ToInt32(cat.Isn);
					}
				}

				// Any failure while reading the delivery is swallowed, leaving DelivIsn and
				// DelivName at their defaults while the loop continues.
				try
				{
					EApi.Delivery deliv = addr.Delivery as EApi.Delivery;
					if (deliv!=null && deliv.ErrCode==0)
					{
						r.DelivIsn = Convert.ToInt32(deliv.Isn);
						r.DelivName = Convert.ToString(deliv.Name);
					}
				}
				catch
				{
				}

				// The final IsOrg needs both KindAddr "organiz" and a non-empty DCode. An
				// organization with an empty DCode ends as false, and so does any other kind.
				r.IsOrg = !String.IsNullOrEmpty(r.OrgDue);

				ret[i] = r;
			}

			return ret ?? Enumerable.Empty<RcAddr>().ToArray();
		}

		#endregion
	}
}
