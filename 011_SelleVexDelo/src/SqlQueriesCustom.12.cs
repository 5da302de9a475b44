using SylaVia;
using SylaVia.Data;
using SylaVia.Delo.ConvertFromArray;
using SylaVia.Enumerates;
using SylaVia.Parameters;
using SylaVia.QueryProcs;
using GarbeVio;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Mailer = SelleVex.GeneralViewModels.MailViewModel;

namespace SelleVex.Delo {
    public static partial class SqlQueriesCustom {
        private static async Task<List<AddrModelSimple>> GetAddressesForGrafAsync(int deliveryKindIsn, int[] rcIsns) {
            List<AddrModelSimple> result = null;
            string sentDateFilter = (AppCommandArgs.ShowAllToSend) ? "" : " sendDate:{isNull:true} ";
            string[] fArr = rcIsns.Select(x => @"{value: " + x.ToString() + "}").ToArray();
            string rcValues = String.Join(",", fArr);
            int linksLimit = 500, processed = -1;

            do {
                string q = @"{refSendsPg(after:""" + processed.ToString() + @""",first:" + linksLimit.ToString() + 
                    @",filter:{and:{isnDelivery:{equal:{value:" + deliveryKindIsn.ToString() + @"}} " + sentDateFilter + 
                    @"isnRefDoc:{in:[" + rcValues + @"]}}}){totalCount,items {isnRefDoc,sendDate,sendPerson,isnDelivery,isnRefSend,organizCl {isnNode,contactsPg {items {duty}}classifName}}}}";
                var taskRefSends = await Hatiko.CurrentProvider.ExecuteDynamicAsync(q);
                processed += linksLimit;
                if (taskRefSends.data.refSendsPg.items.Count == 0) {
                    break;
                }
                if (result == null) {
                    int count = Convert.ToInt32(taskRefSends.data.refSendsPg.totalCount);
                    result = new List<AddrModelSimple>(count);
                }
                foreach (var item in taskRefSends.data.refSendsPg.items) {
                    int refSend = Convert.ToInt32(item.isnRefSend);
                    int refDoc = Convert.ToInt32(item.isnRefDoc);
                    string sendTo = Convert.ToString(item.sendPerson);
                    OrganizModel org;
                    if (item.organizCl != null) {
                        int orgIsnNode = Convert.ToInt32(item.organizCl.isnNode);
                        string orgClName = Convert.ToString(item.organizCl.classifName);
                        org = new OrganizModel(orgIsnNode, orgClName);
                    } else {
                        org = new OrganizModel(-1, String.Empty);
                    }
                    result.Add(new AddrModelSimple(refSend, org, refDoc, sendTo));
                }
            } while (true);
            return result ?? new List<AddrModelSimple>();
        }
    }
}
