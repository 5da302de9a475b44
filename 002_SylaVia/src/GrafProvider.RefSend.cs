/*
 * Fetches one send record by its ISN and returns it as an AddrModel, or null when the server
 * returns no such record.
 */
using System;
using System.Dynamic;
using System.Net.Http;
using System.Threading.Tasks;

using EdModels;


using GarbeVio;

namespace SylaVia {
 public sealed partial class GrafProvider : BaseProvider, IDeloProvider {
  public async Task<AddrModel> GetRefSendByIsnAsync(Int32 isnRefSend) {
   var api = "{getRefSend(isnRefSend:" + isnRefSend + "){isnRefSend,isnRefDoc,sendPerson,isnDelivery,sendDate,isnContact,note,regN,regDate}}";

   var response = await this.ExecuteDynamicAsync(api);

   if(response.data.getRefSend == null) {
    return null;
   }

   var r = response.data.getRefSend;

   // The arguments follow the field order of the query and must match the parameter order of the
   // AddrModel constructor.
   var result = new AddrModel(
    r.isnRefSend,
    r.isnRefDoc,
    r.sendPerson,
    r.isnDelivery,
    r.sendDate,
    r.isnContact,
    r.note,
    r.regN,
    r.regDate
   );

   return result;
  }
 }
}
