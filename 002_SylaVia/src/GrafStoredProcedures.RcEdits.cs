/*
 * Edits existing registration cards through GraphQL mutations: links, rubrics, send records and
 * deletion. Most edits send the card and cabinet parameter from GetCardCabUrlParameterAsync along
 * with the mutation, and then check the response at request and object level. Number reservation
 * and return keep no server state here. Several interface members throw, so callers must use the
 * GraphQL-specific paths instead.
 */
using System;
using System.Threading.Tasks;
using EdModels;
using System.Net.Http;
using Microsoft.Win32;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Dynamic;
using DravoLio;

namespace SylaVia
{
    public sealed partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures
    {
        /// <summary>
        /// The linked card's kind is read first because the link mutation needs kindLinkedDoc. The
        /// value is inserted unquoted.
        /// </summary>
        public async Task AddRefLinkAsync(int rcIsn, int linkedRcIsn, int linkClIsn)
        {
            var linkedRcKind = await this.Owner.ExecuteScalarAsync<string>("{getDocRc(isnDoc:" + linkedRcIsn + "){kindDoc}}");

            var requestQuery =
                "mutation{updateDocRc(input:{clientMutationId:\"updateDocRc\",data:{isnDoc:"+ rcIsn + ",refLinks:{createRefLink:{isnRefDoc:"+ rcIsn + ",isnLinkedDoc:" + linkedRcIsn + ",isnCllink:"
                + linkClIsn + ",kindLinkedDoc:" +linkedRcKind+ "}}}}){success,clientMutationId,message,messageCode,systemMessage}}";

            var urlParam = await this.GetCardCabUrlParameterAsync(rcIsn);
            dynamic qRes = await this.Owner.ExecuteDynamicAsync(requestQuery, urlParam);

            ErrorsProcessor.ProcessRequestErrors(qRes);
            ErrorsProcessor.ProcessObjErrors(qRes.data.updateDocRc);
        }

        /// <summary>
        /// Attaches one rubric by due code to the card. The due is passed through
        /// FixForGrafSubquery before quoting.
        /// </summary>
        public async Task  AddRubricAsync (int rcIsn, string rubricDue)
        {
            var requestQuery =
				"mutation{updateDocRc(input:{clientMutationId:\"updateDocRc\",data:{isnDoc:" + rcIsn + ",refRubrics:{createRefRubric:{isnRefDoc:" + rcIsn + ",dueRubric:\"" + rubricDue.FixForGrafSubquery() + "\"}}}}){success,clientMutationId,message,messageCode,systemMessage}}";

			var urlParam = await this.GetCardCabUrlParameterAsync(rcIsn);
			dynamic qRes = await this.Owner.ExecuteDynamicAsync(requestQuery, urlParam);

            ErrorsProcessor.ProcessRequestErrors(qRes);
			ErrorsProcessor.ProcessObjErrors(qRes.data.updateDocRc);
		}
		/// <summary>
		/// Always throws, naming CreateDocRcInGrafAsync as the method to call for card creation.
		/// </summary>
		public Task<int> CreateDocRcInEapiAsync(string aDueCard, string aDueDocgroup, int? aOrderNum, string aFreeNum
            , DateTime aDocDate, int? aSecurlevel, string aConsists, string aSpecimen, DateTime? aPlanDate
            , DateTime? aFactDate, int? aControlState, string aAnnotat, string aNote, string aDuePersonWhos, int? aIsnDelivery, string aDueOrganiz, int? aIsnContact, string aCorrespNum
            , DateTime? aCorrespDate, string aCorrespSign, int? aIsnCitizen, int? aIsCollective, int? aIsAnonim, string aSigns, string aDuePersonExe, int? aIsnNomenc, int? aNothardcopy,
            int? aCito, int? aIsnLinkingDoc, int? aIsnLinkingPrj, int? aIsnClLink, string aCopyShablon, string aVisas, short? aEDocument, string aSends
            , string askipcopy_ref_file_isns
            , short? aIsnLinkTranparent
            , short? aIsnLinkTranparentPare
            , string aTelNum, short? aAccessMode 
            )
        {
            throw new Exception("Надо вызывать CreateDocRcInGrafAsync");
        }

        /// <summary>
        /// Deletes the card by primary key. Unlike the other edits here, no card or cabinet
        /// parameter is sent with the request.
        /// </summary>
        public async Task DeleteRcAsync(int rcIsn)
        {
            var deleteDocRcQuery = "mutation{deleteDocRc(input:{clientMutationId:\"deleteDocRc\",pk:{isnDoc:" +
                                   rcIsn + "}}){success,message,messageCode,messageData,systemMessage}}";

            dynamic qRes = await this.Owner.ExecuteDynamicAsync(deleteDocRcQuery);
            ErrorsProcessor.ProcessRequestErrors(qRes);
            ErrorsProcessor.ProcessObjErrors(qRes.data.deleteDocRc);
        }



        /// <summary>
        /// Makes no server call. After a 10 ms delay it returns a ReservedNum with both values null
        /// and ReserverFromDelo set to true.
        /// </summary>
        public async Task<ReservedNum> ReserveNumAsync(string docGroupDue, string cartDue)
        {
            await Task.Delay(10);
			return new ReservedNum(null, null) {ReserverFromDelo = true};
		}

		/// <summary>
		/// Has an empty body, so returning a number has no effect.
		/// </summary>
		public void ReturnNum(string docDue, int? orderNum)
        {
        }

        public async Task UpdateRefSendAsync(int rcIsn, int refSendIsn, int? contactIsn, DateTime? sendDate, string sendPerson,
            int? deliveryIsn, string note, string regN, DateTime? regDate, int answer)
        {
			// Notes longer than 2000 characters are cut to the first 2000 before being placed in
			// the mutation.
			if (note?.Length > 2000)
				note = note?.Substring(0, 2000);

			// Fields are separated by spaces. A null contactIsn, deliveryIsn or regDate leaves its
			// field out, while a null sendDate is sent as an explicit null. A given sendDate is
			// converted to UTC with its time, but regDate is written as a date only, without
			// conversion.
			var query = "mutation{updateRefSend(input:{clientMutationId:\"updateRefSend\",data:{isnRefDoc:" + rcIsn + " isnRefSend:" + refSendIsn + " " +
                	(contactIsn == null ? "" : "isnContact:" + contactIsn + " ") +
                    (sendDate == null ? "sendDate:null " : "sendDate:\"" + ((DateTime)sendDate).ToUniversalTime().ToString("MM.dd.yyyy HH:mm:ss") + "\" ") +
                    "sendPerson:\"" + sendPerson.FixForGrafSubquery() + "\" " +
                    (deliveryIsn == null ? " " : "isnDelivery:" + deliveryIsn + " ") +
                    "note:\"" + note.FixForGrafSubquery() + "\" regN:\"" + regN.FixForGrafSubquery() + "\" " +
                    (regDate == null ? "" : "regDate:\"" + ((DateTime)regDate).ToString("MM.dd.yyyy") + "\" ") +
                    "answer:" + answer + " "
                   + "}}) {success,clientMutationId,message,messageCode,systemMessage}}";

            var getUrlStr = await this.GetCardCabUrlParameterAsync(rcIsn);
            dynamic qRes = await this.Owner.ExecuteDynamicAsync(query, getUrlStr);

            ErrorsProcessor.ProcessRequestErrors(qRes);
            ErrorsProcessor.ProcessObjErrors(qRes.data.updateRefSend);
        }

        // Для графа контакты и отправки заносятся своими мутациями; хранимых процедур СЭД здесь нет
        public Task<int> SaveContactWebAsync(string oper, int contactIsn, string depDue, string orgDue, string surname, string surnameDp, string duty, string dep,
            string phoneLocal, string phone, string fax, string email, string note)
        {
            throw new NotSupportedException();
        }

        public Task AddSentAsync(int rcIsn, string cardDue, int? cab, ClassifKind classif, string adrCodes, string flagsOriginal, string origNums, string copyNums,
            string dateSent, string sendPerson, string deliveryIsn, int? sendingType, string contactsIsns, string notes, string consist)
        {
            // Always throws NotSupportedException; nothing is sent.
            throw new NotSupportedException();
        }

        public Task AddSentV2Async(int rcIsn, string cardDue, int? cab, ClassifKind classif, string adrCodes, string flagsOriginal, string origNums, string copyNums,
            DateTime? dateSent, string sendPerson, string deliveryIsn, int? sendingType, string contactsIsns, string notes, string consist)
        {
            // Always throws NotSupportedException, the same as the non-V2 overload, whatever the
            // dateSent type.
            throw new NotSupportedException();
        }
    }
}
