/*
 * Builds GraphQL query and mutation strings by concatenation, sends them through the owner's
 * ExecuteDynamicAsync and reads the dynamic responses. Each mutation passes its response to
 * ErrorsProcessor twice: first for request-level errors, then for the payload under the mutation's
 * own field name. Reads map the matched item into a model. The citizen searches fetch only
 * isnCitizen values and then call GetCitizenByIsn for each one, awaiting each call before the
 * next, so N hits cost N+1 round trips. GetOrganizationForUpdateAsync also awaits
 * GetContactEmailAsync to fill in the email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GarbeVio;

using DravoLio;

namespace SylaVia
{
    public sealed class GrafMutations_CL : _BaseSubProvider, IMutation_CL
    {
        internal GrafMutations_CL(IDeloProvider owner) : base(owner) { }

        /// <summary>
        /// Does a logical delete: it sends updateOrganizCl with deleted:1 for the given due, and
        /// the value is placed between the quotes exactly as passed.
        /// </summary>
        public async Task DeleteOrganizLogicalAsync (string due)
        {
            string mut = "mutation{updateOrganizCl(input:{clientMutationId:\"updateOrganizCl\",data:{"
                + "due:\"" + due + 
                "\",deleted:1}}){success clientMutationId message messageCode systemMessage}}";

            dynamic d = await Owner.ExecuteDynamicAsync(mut);
            // Request-level errors are checked before d.data.updateOrganizCl is read, so a failed
            // request is handled before its payload is touched.
            ErrorsProcessor.ProcessRequestErrors(d);
            ErrorsProcessor.ProcessObjErrors(d.data.updateOrganizCl);
        }
        public async Task<OrganizForUpdateModel> GetOrganizationForUpdateAsync(int isn)
        {
            // Stays null when the filter on isnNode matches no item, and callers then receive
            // null.
            OrganizForUpdateModel result = null;
            string query = "{organizClsPg(first: 1000,filter:{isnNode: { equal: { value: "+ isn+"} }})"+
                "{items{due,isnNode,isnHighNode,classifName,zipcode,city,address,fullname," +
                "okpo,inn,mailForAll,isnAddrCategory,note,regionCl{due}}}}";

            dynamic data = await Owner.ExecuteDynamicAsync(query);
            var recordset = data.data.organizClsPg.items.First;            
            if (recordset != null)
            {
                int aIsn = Convert.ToInt32(recordset.isnNode);
                string aDue = Convert.ToString(recordset.due);
                string highNode =Convert.ToString(Convert.ToString(recordset.isnHighNode));
                string classifName = Convert.ToString(Convert.ToString(recordset.classifName));
                dynamic zipCode = recordset.zipcode;
                string city = Convert.ToString(Convert.ToString(recordset.city));
                string address = Convert.ToString(Convert.ToString(recordset.address));
                string fullname = Convert.ToString(Convert.ToString(recordset.fullname));
                string okpo = Convert.ToString(Convert.ToString(recordset.okpo));
                string inn = Convert.ToString(Convert.ToString(recordset.inn));
                string regionDue = null;
                // An organization without a region leaves regionCl null, so regionDue stays null
                // instead of the code reading due from a null object.
                if (recordset.regionCl != null)
                    regionDue = Convert.ToString(Convert.ToString(recordset.regionCl.due));

                // Looks up contacts by the isn argument, not by the aIsn read from the record. The
                // two are equal here because the query filters on isnNode equal to isn.
                string firstEmail =await GetContactEmailAsync(isn);

                int w = Convert.ToInt32(recordset.mailForAll);
                dynamic x = EdConvert.ToInt_N(recordset.isnAddrCategory.Value);
                
                // A DBNull note becomes an empty string. Any other value goes through
                // Convert.ToString.
                string y = Convert.IsDBNull(recordset.note) ? "" : Convert.ToString(Convert.ToString(recordset.note));

                result = new OrganizForUpdateModel(aIsn, aDue,highNode, classifName, zipCode, city, address,
                   fullname, okpo, inn, regionDue, firstEmail, w, x, y);
                
            }
            return result;
        }
        /// <summary>
        /// Scans up to 2000 contacts of the organization in response order and keeps the first
        /// eMail that is not blank after trimming. If none is found, result is still string.Empty
        /// when it is passed to EmptyToNull.
        /// </summary>
        public async Task<string>GetContactEmailAsync(int isn)
        {
            string result = string.Empty;
            string query = "{contactsPg(first:" + 2000 + ",filter:{isnOrganiz:{equal:{value:" + isn + "}}}){items{eMail}}}";            
            dynamic data = await Owner.ExecuteDynamicAsync(query);            
            foreach(var rec in data.data.contactsPg.items)
            {
                string lv = Convert.ToString(rec.eMail)?.Trim();
                if (!string.IsNullOrEmpty(lv))
                {
                    result = lv;
                    break;
                }
            }
            return result?.EmptyToNull();
        }
        public async Task DeleteCitizenAsync(int isn)
        {
            string mut = "mutation{deleteCitizen(input:{clientMutationId:\"deleteCitizen\"," +
                "pk:{isnCitizen:" + isn +
                "}}){success message messageCode systemMessage}}";

            dynamic d = await Owner.ExecuteDynamicAsync(mut);
            ErrorsProcessor.ProcessRequestErrors(d);
            ErrorsProcessor.ProcessObjErrors(d.data.deleteCitizen);
        }
        public async Task<CitizenViewModel> GetCitizenByIsn(int isn)
        {
            string query = "{getCitizen(isnCitizen:" + isn + "){isnCitizen citizenSurname " +
                "addrCategoryCl{isnLclassif,classifName} inn snils sex series nPasport given " +
                "eMail phone note addresses{addres zipcode settlement " +
                "regionCl{isnNode due classifName codOkato}}}}";
            dynamic res = await Owner.ExecuteDynamicAsync(query);
            // Returns null when getCitizen comes back null, so callers must handle a missing
            // citizen.
            if (res.data.getCitizen == null)
                return null;

            var item = res.data.getCitizen;
            CitizenViewModel vm = new CitizenViewModel();
            vm.FillByGraf(item);
            return vm;
        }
        public async Task<CitizenViewModel[]> SearchCitizensByContainsSurnameAsync(string surName)
        {
            // Uppercases the surname before FixForGrafSubquery. The filter requires both the
            // contains match and deleted equal to 0, and returns at most 2000 hits.
            string query = "{citizensPg(first:" + 2000 + ",filter:{and:[{citizenSurname:{contains:{value:\"" + DeloProviderExtensionsP.FixForGrafSubquery(surName.ToUpper()) + "\"}}}{deleted:{equal:{value:0}}}]}){items{isnCitizen}}}";
            var data = await Owner.ExecuteDynamicAsync(query);
            dynamic count = Convert.ToInt32(data.data.citizensPg.items.Count);
            // The array is sized from the returned item count. A slot holds null if
            // GetCitizenByIsn finds nothing for that id.
            CitizenViewModel[] result = new CitizenViewModel[(int)count];
            for (int i = 0; i < count; i++)
            {
                var item = data.data.citizensPg.items[i];
                int isnCit =Convert.ToInt32( item.isnCitizen);

                var vm = await GetCitizenByIsn(isnCit);
                result[i] = vm;
            }

            return result;
        }
        public async Task<CitizenViewModel[]> SearchCitizensByValueInFioOrNoteAsync(string value)
        {
            List<CitizenViewModel> result = new List<CitizenViewModel>();
            // Matches the value against either citizenSurname or note, without uppercasing it, and
            // keeps only rows with deleted equal to 0. It returns up to 10000 hits.
            string query = "{citizensPg(first:10000,filter:{or:[{citizenSurname:{contains:{value:\""+DeloProviderExtensionsP.FixForGrafSubquery(value)
                +"\"}}},{note:{contains:{value:\"" + DeloProviderExtensionsP.FixForGrafSubquery(value)  +"\"}}}],and:{deleted:{equal:{value:0}}}}){items{isnCitizen}}}";
            var data = await Owner.ExecuteDynamicAsync(query);
            foreach (var item in data.data.citizensPg.items)
            {
                int isnCit = Convert.ToInt32(item.isnCitizen);

                var vm = await GetCitizenByIsn(isnCit);
                result.Add(vm);
            }
            return result.ToArray();
        }
        public async Task SetFileIsHiddenAsync(int fileIsn, bool state)
        {
            // The flag is sent as an integer literal, so true is written as 1 and false as 0. For
            // example, SetFileIsHiddenAsync(42, true) sends isnRefFile:42,isHidden:1.
            string isHidden = state ? "1" : "0";
            string mut = "mutation {updateRefFile(input:{clientMutationId:\"setFileIsHidden\",data:{"
             + "isnRefFile:" + fileIsn.ToString()+ ",isHidden:"+
                isHidden+"}}){success,clientMutationId,message,messageCode,systemMessage}}";

            dynamic result =await Owner.ExecuteDynamicAsync(mut);
            ErrorsProcessor.ProcessRequestErrors(result);
            // Checks the updateRefFile payload only after request-level errors have been
            // processed, as in the other mutations.
            ErrorsProcessor.ProcessObjErrors(result.data.updateRefFile);
        }        
    }
}
