/*
 * Looks up the registration card and document group for one document by its number, sends a query
 * text through ExecuteDynamicAsync and reads the dynamic reply into a RcCardDocGroupModel; an
 * absent result or any exception yields an empty model instead.
 */
using EdModels;
using DravoLio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<RcCardDocGroupModel> GetRcCardAndDocGroupAsync(int rcIsn)
        {
            try
            {
                // For rcIsn 5 this builds
                // "{getDocRc(isnDoc:5){cardReg{isnNode,cardName,due},docgroupCl{isnNode,due,classifName}}}".
                string stringQuery = "{getDocRc(isnDoc:" + rcIsn.ToString() + "){" +
                                        "cardReg{isnNode,cardName,due}," +
                                        "docgroupCl{isnNode,due,classifName}}}";

                dynamic dynamicResult = await ExecuteDynamicAsync(stringQuery);

                // A null getDocRc means no matching document, so the parameterless model is
                // returned.
                if (dynamicResult.data.getDocRc != null)
                {
                    var getDocRc = dynamicResult.data.getDocRc;
                    // If docgroupCl or cardReg is null these reads throw, and the catch below
                    // turns that into an empty model.
                    int docGroupIsn = (int)getDocRc.docgroupCl.isnNode;
                    string docGroupDue = (string)getDocRc.docgroupCl.due;
                    string docGroupClassif = (string)getDocRc.docgroupCl.classifName;
                    int cardRegIsn = (int)getDocRc.cardReg.isnNode;
                    string cardRegDue = (string)getDocRc.cardReg.due;
                    string cardRegName = (string)getDocRc.cardReg.cardName;
                    return new RcCardDocGroupModel(docGroupIsn, docGroupDue, docGroupClassif, cardRegIsn, cardRegDue, cardRegName);
                }
                else
                {
                    return new RcCardDocGroupModel();
                }
            }
            catch
            {
                // Callers get the same empty model for a query failure as for a missing document.
                return new RcCardDocGroupModel();
            }
        }
    }
}
