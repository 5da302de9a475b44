/*
 * Turns the dynamic object returned by EosLogic.GetRc into an array of DpCorresp, copying each
 * correspondent's signer, organization fields, contacts and region. The awaited delay is the only
 * asynchronous step; everything else runs synchronously.
 */
namespace SylaVia {
    using EdModels;
    using BraroRa;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Data.SqlClient;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Threading.Tasks;
    using System.Windows;    using GarbeVio;

    public sealed partial class EapiProvider : BaseProvider, IDeloProvider {

        public async Task<DpCorresp[]> GetRcCorrespsAsync(int rcIsn) {
            await Task.Delay(10);
            dynamic aEosRc = EosLogic.GetRc(rcIsn);
            // A missing result yields an empty array rather than null, so callers can loop without
            // a null check.
            if (aEosRc == null) { return new DpCorresp[] { }; }
            // CorrespCnt sets the array length, and entries 0 to CorrespCnt-1 are read from
            // Corresp, so Corresp must hold at least that many.
            int aCnt = Convert.ToInt32(aEosRc.CorrespCnt);
            DpCorresp[] rz = new DpCorresp[aCnt];
            for (int i = 0; i < aCnt; i++) {
                EApi.Correspondent aCorresp = aEosRc.Corresp[i];
                DpCorresp oCorresp = new DpCorresp() {
                    SignerFIO = Convert.ToString(aCorresp.Sign),
                };
                if (aCorresp.Organiz != null) {
                    EApi.Organiz aOrg = aCorresp.Organiz;
                    oCorresp.Organiz = new Organiz_CL() {
                        Name = Convert.ToString(aOrg.Name),
                        UNP = Convert.ToString(aOrg.INN),
                        PIndex = Convert.ToString(aOrg.PostIndex),
                        Email = Convert.ToString(aOrg.EMAIL),
                        Note = Convert.ToString(aOrg.Note),
                        Address = Convert.ToString(aOrg.Address)
                    };
                    int aPersonsCnt = Convert.ToInt32(aOrg.New_ContCnt);
                    // This array is allocated even for zero contacts, so _Representatives is
                    // empty, never null, whenever Organiz is set.
                    oCorresp.Organiz._Representatives = new DpRepresentative[aPersonsCnt];
                    if (aPersonsCnt > 0) {
                        for (int j = 0; j < aPersonsCnt; j++) {
                            EApi.Contacts aContact = aOrg.New_Contact[j];
                            oCorresp.Organiz._Representatives[j] = new DpRepresentative(aContact.Surname, aContact.Post, aContact.Phone);
                        }
                    }
                    // Region is filled only for an EApi.Regions with ErrCode 0; otherwise it keeps
                    // its default.
                    if (aOrg.Region is EApi.Regions aReg && aReg.ErrCode == 0) {
                        oCorresp.Organiz.Region = new DpRegion(aReg.Isn, aReg.DCode, aReg.Name, aReg.OKATO);
                    }
                }
                rz[i] = oCorresp;
            }
            return rz;
        }

    }
}
