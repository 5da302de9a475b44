using GarbeVio;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace SylaVia
{
    #region Graf

    /// <summary>
    /// GrafStoredProcedures
    /// </summary>
    public sealed partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures
    {
        #region Other

        public async Task<int> CreateDocRcInGrafAsync(EdDocGroupModel dg, int regCardIsn, DateTime docDate, int? securLevel, string consist,
            string speciman, string annotat, string note, string[] whosDues, int corrContactIsn, string corrOrgDue, string corrNum,
            DateTime? corrDate, string corrSigner, int deliveryIsn, int? nomencl, int dgEdoc, bool isAnonim, bool isCollective)
        {
            if (!securLevel.HasValue)
                throw new ArgumentNullException("securLevel");

            string nomenclVal = nomencl?.ToString() ?? "null";

            List<string> tmpDocWho = null,
            tmpGetCorresp = null;

            dynamic rdJson = await Owner.ExecuteDynamicAsync($@"{{buildDocRc(dueDocgroup:""{dg.DCode}"",docDate:""{docDate:MM.dd.yyyy}""){{note,annotat,orderNum,docWho{{duePerson}},refRubrics{{dueRubric}}refSends{{dueDep,flagOriginal,sendDate,sendingType,ordernum}}}}}}");
            string ordernum = string.Empty;
            if (rdJson.data.buildDocRc != null)
            {
                dynamic docRc = rdJson.data.buildDocRc;
                ordernum = (string)("orderNum:" + Convert.ToString(docRc.orderNum) + ",");
                string defaultNote = (string)Convert.ToString(docRc.note);
                note = string.IsNullOrEmpty(note) ? defaultNote : note;
                string defaultAnnotat = (string)Convert.ToString(docRc.annotat);
                annotat = string.IsNullOrEmpty(annotat) ? defaultAnnotat : annotat;

                if (docRc.docWho != null)
                {
                    tmpDocWho = new List<string>();
                    foreach (var x in docRc.docWho)
                    {
                        if (x.duePerson != null)
                        {
                            string dueDepTmp = (string)Convert.ToString(x.duePerson);
                            tmpDocWho.Add(dueDepTmp);
                        }
                    }
                }

                if (docRc.refRubrics != null)
                {
                    tmpGetCorresp = new List<string>();
                    foreach (var x in docRc.refRubrics)
                    {
                        if (x.dueRubric != null)
                        {
                            string dueDepTmp = (string)Convert.ToString(x.dueRubric);
                            tmpGetCorresp.Add(dueDepTmp);
                        }
                    }
                }
            }

            string cardId = await Owner.ExecuteScalarAsync<string>($"{{departmentsPg(filter:{{isnNode:{{equal:{{value:{regCardIsn}}}}}}}){{items{{due}}}}}}");


            string userCardsPgId = "0";
            dynamic cabinetsRequest = $@"{{getCurrentUserCl{{userCardsPg(first:1,filter:{{due:{{equal:{{value:""{cardId}""}}}}}}){{items{{userCabinetsPg(first:1,filter:{{homeCabinet:{{equal:{{value:1}}}}}}){{items{{isnCabinet}}}}}}}}}}}}";
            dynamic cabinetsJson = await Owner.ExecuteDynamicAsync(cabinetsRequest);
            foreach (var userCard in cabinetsJson.data.getCurrentUserCl.userCardsPg.items)
            {
                foreach (var cabinet in userCard.userCabinetsPg.items)
                {
                    userCardsPgId = (string)Convert.ToString(cabinet.isnCabinet);
                    break;
                }
                break;
            }



            string whosDuesStr = string.Empty;
            List<string> whosDuesValues = new List<string>();
            if (tmpDocWho != null)
            {
                whosDuesValues.AddRange(tmpDocWho);
            }
            if (whosDues != null)
            {
                whosDuesValues.AddRange(whosDues);
            }

            string[] docWho = whosDuesValues.Distinct().ToArray();

            var docWhoDueDepArr = new List<string>();
            if (docWho.Any())
            {
                for (int i = 0; i < docWho.Length; i++)
                {
                    string cmd = "{createDocWho:{isnDoc:-1,kindDoc:" + $"{(int)dg.RcKind}" + @",duePerson: """ + $"{DeloProviderExtensionsP.FixForGrafSubquery(docWho[i])}" + @""",ordernum:" + $"{i}" + @"}}";
                    docWhoDueDepArr.Add(cmd);
                }
            }
            whosDuesStr = "docWho:[" + String.Join(",", docWhoDueDepArr) + @"] ";

            string getCorresp = string.Empty;

            if (dg.RcKind == RcType.Входящий)
            {
                getCorresp = "refCorresps:{createRefCorresp:{" +
                            $"    isnDocInp: -1, isnContact: {corrContactIsn}, correspKind: Correspondent, dueOrganiz: \"{DeloProviderExtensionsP.FixForGrafSubquery(corrOrgDue)}\"," +
                            $"    correspNum: \"{DeloProviderExtensionsP.FixForGrafSubquery(corrNum)}\", " +
                            $"{(!corrDate.HasValue ? string.Empty : $"   correspDate: \"{corrDate.Value:MM.dd.yyyy}\",")}" +
                            $"  correspSign: \"{DeloProviderExtensionsP.FixForGrafSubquery(corrSigner)}\"}}}} ";
            }

            string refLetters = string.Empty;
            if (dg.RcKind == RcType.Письмо)
            {
                dynamic correspondent = await Owner.ExecuteDynamicAsync(
                    "{getCitizen(isnCitizen:" + $"{corrContactIsn}" + "){citizenSurname}}");
                if (correspondent.data.getCitizen != null)
                {
                    refLetters = "refLetters: {createRefLetter: {isnDocInp: -1, isnCitizen: " + $"{corrContactIsn}" + "}} ";
                }
            }

            string arRcValueProperties = string.Empty;
            if (await Owner.IsDocGroupContainsArAsync(dg.Isn, ED_ARS.AR_SMDO_SDP_GRAF))
            {
                arRcValueProperties = $@",arRcValue:{{createArRcValue:{{{ED_ARS.AR_SMDO_SDP_GRAF}:"" ""}}}}";
            }

            string arRcValueProperties2 = string.Empty;
            if (string.IsNullOrEmpty(arRcValueProperties))
            {
                if (await Owner.IsDocGroupContainsArAsync(dg.Isn, "soappealstatusipo"))
                {
                    arRcValueProperties2 = @",arRcValue:{createArRcValue:{soappealstatusipo:"" ""}}";
                }
            }

            string addressee = string.IsNullOrEmpty(speciman) ? "1" : speciman;

            string specimen = dgEdoc == 1
                            ? ""
                            : $@"specimen: ""{addressee}"", ";


            string anonim = "";
            string collective = "";

            if (dg.RcKind == RcType.Письмо)
            {
                if (isAnonim)
                {
                    anonim = "anonim:1,";
                }
                if (isCollective)
                {
                    collective = "iscollective:1,";
                }

            }

            string param1 = string.Empty;
            if (Owner.DB_VERSION.StartsWith("24"))
            {
                param1 = $"kindDoc: {(int)dg.RcKind}, isnCardReg: {regCardIsn}, isnCabinetReg: {userCardsPgId}, ";
            }

            string addAccessRubrics = string.Empty;
            if (tmpGetCorresp?.FirstOrDefault() != null)
            {
                string itemStr = string.Join("", tmpGetCorresp.Select(x => $@"{{createRefRubric:{{dueRubric:""{x}""}}}}"));
                addAccessRubrics = $@"refRubrics:[{itemStr}],";
            }

            string request = @"mutation{createDocRc(input:{clientMutationId: ""createDocRc"", data:{ " +
                        $"{param1}dueDocgroup: \"{dg.DCode}\", docDate: \"{docDate.ToString("MM.dd.yyyy")}\",securlevel: {securLevel}, consists: \"{DeloProviderExtensionsP.FixForGrafSubquery(consist)}\", " +
                        $"{ordernum}" +
                        $"{anonim}" +
                        $"{collective}" +
                        $"{specimen}" +
                        $"annotat: \"{DeloProviderExtensionsP.FixForGrafSubquery(annotat)?.TakeFirst(2000)}\", note: \"{DeloProviderExtensionsP.FixForGrafSubquery(note)}\", eDocument: {dgEdoc}, " +
                        $"{whosDuesStr}" +
                        $"{getCorresp}" +
                        $"{refLetters}" +
                        $"{addAccessRubrics}" +
                        $"isnDelivery: {deliveryIsn}, isnNomenc: {nomenclVal}" +
                        $"{arRcValueProperties}" +
                        $"{arRcValueProperties2}" +
                        "}}" +
                        "skipMandatoryRules:{rulesToSkip:[\"TERM_EXEC_M\",\"FILE_M\",\"SND_M\",\"RUB_M\",\"DOCSIGN_M\",\"ISN_PERSON_EXE_M\"]}" +
                        "){success,clientMutationId,message,messageCode,systemMessage,data{isnDoc,isnCabinetReg,cardReg{isnNode,due}}}}";

            string url = $"card_id={cardId}&cabinet_id={userCardsPgId}";

            dynamic jo0 = await Owner.ExecuteDynamicAsync(request, url);
            try
            {
                ErrorsProcessor.ProcessRequestErrors(jo0);
                ErrorsProcessor.ProcessObjErrors(jo0.data.createDocRc);
            }
            catch (Exception ex)
            {
                CoreHost.WriteBadRequest(request, Convert.ToString(jo0));
                throw ex;
            }
            return Convert.ToInt32(jo0.data.createDocRc.data.isnDoc);
        }
        #endregion

    }
    #endregion
}
