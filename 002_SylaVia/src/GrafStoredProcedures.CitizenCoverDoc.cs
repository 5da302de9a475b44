/*
 * Builds GraphQL mutations by string concatenation to create a citizen record and to attach an
 * accompanying correspondent entry to a registration card. Text values pass through
 * FixForGrafSubquery before being quoted. Numeric and optional values are written as bare literals
 * or the word null. Each mutation's response is checked first for request errors and then for
 * errors on the mutation object, so a failure surfaces as an exception rather than a bad return
 * value.
 */
using EdModels;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace SylaVia
{    
    public sealed partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures
    {        
        public async Task<int> SaveCitizenWebAsync(
            string aOper,
            int aIsn,
            string aSurname,
            string aZipCode,
            string aCity,
            string aAddress,
            string aDue_region,
            string aIsn_Addr_Category,
            string aCitstatusCl_Due,
            string aEmail,
            string aPhone,
            string aNote,
            string aInn,
            string aSnils,
            int? aSex,
            string aSeries,
            string aNPasport,
            string aGiven
        )
        {
            // The region is given as a due code, but the mutation needs its node id, so a separate
            // scalar query resolves it first. An empty result becomes the literal null through
            // FormatIntLiteral.
            string regIsn = await Owner.ExecuteScalarAsync<string>(@"{getRegionCl(due:""" + aDue_region.FixForGrafSubquery() + @"""){isnNode}}");
            string fxRegn = FormatIntLiteral(regIsn);

            string fxCatIsn = FormatIntLiteral(aIsn_Addr_Category);

            // A missing sex becomes the bare GraphQL null. A value is written unquoted, for
            // example 2 becomes sex:2.
            string fxSex = aSex.HasValue ? aSex.Value.ToString() : "null";

            // The address is nested as its own createAddress object inside addresses. Region and
            // category go in unquoted, as the integer literals built above.
            string createQuery = @"" +
                "mutation{createCitizen(input:{clientMutationId:\"createCitizen\",data:{citizenSurname:\"" + aSurname.FixForGrafSubquery() + "\",isnAddrCategory:" + fxCatIsn + ",eMail:\"" + aEmail.FixForGrafSubquery() + "\",phone:\"" + aPhone.FixForGrafSubquery() + "\",addresses:{createAddress:{isnRegion:" + fxRegn + ",addres:\"" + aAddress.FixForGrafSubquery() + "\",zipcode:\"" + aZipCode.FixForGrafSubquery() + "\",settlement:\"" + aCity.FixForGrafSubquery() + "\",}}" +
                "note:\"" + aNote.FixForGrafSubquery() + "\",inn:\"" + aInn.FixForGrafSubquery() + "\",snils:\"" + aSnils.FixForGrafSubquery() + "\"," +
                "sex:" + fxSex + ",";
            createQuery += "series:\"" + aSeries.FixForGrafSubquery() + "\",nPasport:\"" + aNPasport.FixForGrafSubquery() + "\",given:\"" + aGiven.FixForGrafSubquery() + "\"}}){" + 
                "success,clientMutationId,message,messageCode,systemMessage data{isnCitizen}}}";

            dynamic dResponse = await Owner.ExecuteDynamicAsync(createQuery);
            ErrorsProcessor.ProcessRequestErrors(dResponse);
            ErrorsProcessor.ProcessObjErrors(dResponse.data.createCitizen);

            // The new citizen's id is read from the mutation's data block. The dynamic value is
            // converted to the int return type.
            return dResponse.data.createCitizen.data.isnCitizen;
        }

        /// <summary>
        /// Turns optional numeric text into a GraphQL literal. Null or empty gives "null".
        /// Otherwise the text is parsed with invariant culture and written back, so " -7 " becomes
        /// "-7", while "1.5" throws FormatException and a value beyond int range throws
        /// OverflowException.
        /// </summary>
        private static string FormatIntLiteral(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "null";
            return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds a correspondent link of kind AccompanyingDocument to the card rcIsn. correspDate is
        /// left out entirely when outDate is null, and otherwise is written month first as
        /// MM.dd.yyyy.
        /// </summary>
        public async Task AddCoverDocAsync(int rcIsn, string orgDue, string outNum, DateTime? outDate, int contactIsn, string sign, string annotat, string note)
        {
            string createQuery = @"" +
                "mutation{createRefCorresp(input:{clientMutationId:\"createRefCorresp\",data:{isnDocInp:" + rcIsn.ToString() + 
                    ",dueOrganiz:\""+ orgDue.FixForGrafSubquery() +"\""+
                    ",correspNum:\"" + outNum.FixForGrafSubquery() + "\"," +
                    (outDate.HasValue ? "correspDate:\"" + outDate.Value.ToString("MM.dd.yyyy") + "\"," : string.Empty) +
                    "isnContact:" + contactIsn.ToString() + "," +
                    "correspSign:\"" + sign.FixForGrafSubquery() + "\"," +
                    "annotat:\"" + annotat.FixForGrafSubquery() + "\"," +
                    "note:\"" + note.FixForGrafSubquery() + "\"," +
                    "correspKind:AccompanyingDocument"+
                "}}){" +
                "success,clientMutationId,message,messageCode,systemMessage" +
                "}}";

            // The card and cabinet parameter for rcIsn is fetched and sent with the mutation's
            // request. The mutation string itself is already complete at this point.
            string cardCabUrlParam = await GetCardCabUrlParameterAsync(rcIsn);

            dynamic dResponse = await Owner.ExecuteDynamicAsync(createQuery, cardCabUrlParam);
            ErrorsProcessor.ProcessRequestErrors(dResponse);
            ErrorsProcessor.ProcessObjErrors(dResponse.data.createRefCorresp);
        }
    }
}
