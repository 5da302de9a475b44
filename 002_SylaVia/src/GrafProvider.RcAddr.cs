/*
 * Fetches up to 1000 send records for one document identifier through ExecuteDynamicAsync and maps
 * each returned item into an RcAddr, reading the dynamic result via data.result.items.
 * Organization and delivery fields are filled only when their nested objects are present.
 */
using System;
using System.Threading.Tasks;

namespace SylaVia {
  public sealed partial class GrafProvider : BaseProvider, IDeloProvider {

    public async Task<RcAddr[]> GetRcAddrsExtendedAsync( int rcIsn ) {
      // Doubled braces are literal braces in the interpolated string, so only rcIsn is
      // substituted.
      var query = $"{{result:refSendsPg(first:1000,filter:{{isnRefDoc:{{equal:{{value:{rcIsn}}}}}}}){{items{{isnRefSend,sendDate,note,regN,regDate,organizCl{{due,classifName,inn,addrCategoryCl{{isnLclassif}}}}deliveryCl{{classifName,isnLclassif}}}}}}}}";
      var qres = await ExecuteDynamicAsync(query);
      DateTime dt;
      // The array is sized to the item count and filled by index.
      var res = new RcAddr[ qres.data.result.items.Count ];
      for (int i = 0; i < qres.data.result.items.Count; i++) {
        var item = qres.data.result.items[i];
        var addr=new RcAddr();
        addr.Isn = Convert.ToInt32(item.isnRefSend);
        addr.RcIsn = rcIsn;
        // A missing or unparseable date leaves SendDat at its default; dt is reused for RegDat
        // below.
        if(DateTime.TryParse(Convert.ToString(item.sendDate), out dt)) {
          addr.SendDat = dt;
        }
        addr.Note=Convert.ToString(item.note);
        addr.RegNum=Convert.ToString(item.regN);
        if (DateTime.TryParse(Convert.ToString(item.regDate), out dt)) {
          addr.RegDat = dt;
        }
        // A present organizCl marks the address as an organization.
        if(item.organizCl != null) {
          addr.IsOrg=true;
          addr.OrgName=Convert.ToString(item.organizCl.classifName);
          addr.OrgDue=Convert.ToString(item.organizCl.due);
          addr.OrgUnp=Convert.ToString(item.organizCl.inn);
          if(item.organizCl.addrCategoryCl!=null) {
            addr.CategoryIsn = Convert.ToInt32(item.organizCl.addrCategoryCl.isnLclassif); ;
          }


        }
        // Without deliveryCl, DelivIsn and DelivName keep their defaults.
        if(item.deliveryCl!=null) {
          addr.DelivIsn=Convert.ToInt32(item.deliveryCl.isnLclassif);
          addr.DelivName=Convert.ToString(item.deliveryCl.classifName);
        }
        res[i]= addr;
      }
      return res??new RcAddr[0];
    }

  }
}
