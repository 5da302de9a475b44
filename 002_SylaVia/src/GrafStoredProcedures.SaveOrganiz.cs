namespace SylaVia
{
    using Newtonsoft.Json;
    using System;
    using System.Data.Common;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    public sealed partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures
    {
        public async Task<Tuple<int, string>> SaveOrganizWebAsync(string oper, int isn, string due, object highNode, string classifName, object zipCode, string city, string address, string fullname, string okpo, string unp, string regionDue, string email, int mailForAll, int? isnAddrCategory, string note)
        {
            classifName = classifName.FixForGrafSubquery();
            string isnHighNodeStr = Convert.ToString(highNode);
            //Надо проверять вершину  если пришел код а не isn, то по коду надо найти isnNode
            if (isnHighNodeStr.Contains("."))
            {
                string highNodeCode = isnHighNodeStr;
                isnHighNodeStr = await this.Owner.ExecuteScalarAsync<string>($"{{getOrganizCl(due:\"{isnHighNodeStr.FixForGrafSubquery()}\"){{isnNode}}}}");
                if (String.IsNullOrEmpty(isnHighNodeStr))
                    throw new Exception($"В справочнике организаций не найдена вершина с кодом \"{highNodeCode}\"");
            }
            if (!String.IsNullOrEmpty(isnHighNodeStr) && !int.TryParse(isnHighNodeStr, out _))
                throw new FormatException($"Некорректный isn вершины \"{isnHighNodeStr}\"");
            city = city?.FixForGrafSubquery();
            okpo = okpo?.FixForGrafSubquery();
            unp = unp?.FixForGrafSubquery();
            due = due?.FixForGrafSubquery();
            regionDue = regionDue?.FixForGrafSubquery();
            string zipCodeStr = (zipCode != null) ? zipCode.ToString()?.FixForGrafSubquery() : null;
            switch (oper)
            {
                case "I":
                    //проверим есть ли в таблице организаций организация мойкласснейм
                    dynamic organiz = await Owner.ExecuteDynamicAsync("{organizClsPg(first:" + 2000 + ",filter:{classifName:{equal:{value:\"" + classifName + "\"}}}){items{isnNode,due}}}");
                    if (organiz.data.organizClsPg.items.Count == 0)
                    {
                        string req = "mutation{createOrganizCl(input:{clientMutationId:\"createOrganizCl\", data:{isNode:1,isnHighNode: " + isnHighNodeStr + ",classifName: \"" + classifName + "\",zipcode: \"" + zipCodeStr + "\",city: \"" + city + "\",address: \"" + address?.FixForGrafSubquery() + "\",fullname: \"" + fullname?.FixForGrafSubquery() + "\",okpo: \"" + okpo + "\",inn: \"" + unp + "\"," + ((string.IsNullOrEmpty(regionDue)) ? string.Empty : "regionCl:{attachRegionCl:{due:\"" + regionDue + "\"}} ") + ((string.IsNullOrEmpty(email)) ? string.Empty : "contacts:{createContact:{eMail:\"" + email.FixForGrafSubquery() + "\" ordernum:0}} ") + "mailForAll:" + mailForAll + "," + ((isnAddrCategory != null) ? "isnAddrCategory:" + isnAddrCategory + "," : "") + "note:\"" + note?.FixForGrafSubquery() + "\" }}){success,clientMutationId,message,messageCode,systemMessage,data{isnNode,due}}}";

                        dynamic result = await Owner.ExecuteDynamicAsync(req);
                        ErrorsProcessor.ProcessRequestErrors(result);
                        ErrorsProcessor.ProcessObjErrors(result.data.createOrganizCl);

                        int newisn = Convert.ToInt32(result.data.createOrganizCl.data.isnNode);
                        string newdue = Convert.ToString(result.data.createOrganizCl.data.due);

                        var saveResult = new Tuple<int, string>(newisn, newdue);
                        return saveResult;
                    }
                    else
                        throw new Exception("Организация уже есть в справочнике организаций");
                case "U":
                    //email организации 
                    string emailIsnContact = string.Empty;
                    if (!string.IsNullOrEmpty(email))
                    {
                        emailIsnContact = await Owner.ExecuteScalarAsync<string>("{contactsPg(first:" + 2000 + ",filter:{and:[{isnOrganiz:{equal:{value:" + isn + "}}}{ordernum:{equal:{value:0}}}]}){items{isnContact}}}");
                    }
                    string requpd = "mutation{updateOrganizCl(input:{clientMutationId:\"updateOrganizCl\", data:{due:\"" + due + "\",isnHighNode: " + isnHighNodeStr + ",classifName: \"" + classifName?.FixForGrafSubquery() + "\",zipcode: \"" + zipCodeStr + "\",city: \"" + city + "\",address: \"" + address?.FixForGrafSubquery() + "\",fullname: \"" + fullname?.FixForGrafSubquery() + "\",okpo: \"" + okpo + "\",inn: \"" + unp + "\"," + ((string.IsNullOrEmpty(regionDue)) ? string.Empty : "regionCl:{attachRegionCl:{due:\"" + regionDue + "\"}} ") + ((string.IsNullOrEmpty(email)) ? string.Empty : "contacts:{" + (string.IsNullOrEmpty(emailIsnContact) ? "createContact:{ordernum:0" : "updateContact:{isnContact:" + emailIsnContact) + " eMail:\"" + email.FixForGrafSubquery() + "\"}}") + "mailForAll:" + mailForAll + "," + ((isnAddrCategory != null) ? "isnAddrCategory:" + isnAddrCategory + "," : "") + "note:\"" + note?.FixForGrafSubquery() + "\" }}){success,clientMutationId,message,messageCode,systemMessage,data{isnNode,due}}}";
                    dynamic resultupd = await Owner.ExecuteDynamicAsync(requpd);
                    ErrorsProcessor.ProcessRequestErrors(resultupd);
                    ErrorsProcessor.ProcessObjErrors(resultupd.data.updateOrganizCl);

                    int isnUpd = Convert.ToInt32(resultupd.data.updateOrganizCl.data.isnNode);
                    string dueUpd = Convert.ToString(resultupd.data.updateOrganizCl.data.due);
                    var updResult = new Tuple<int, string>(isnUpd, dueUpd);
                    return updResult;
                default:
                    throw new NotSupportedException();
            }

        }
    }
}
