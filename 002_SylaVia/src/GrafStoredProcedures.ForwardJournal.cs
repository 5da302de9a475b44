/*
 * Adds forwarding entries and journal copies to an existing registration card. Each method builds
 * one updateDocRc mutation that carries every addressee as an array element, so all entries go in
 * a single request. Forwarding first checks the document group and the addressee list and may
 * return without any request. Journal copies read the card and cabinet parameter through
 * GetCardCabUrlParameterAsync. Both methods run the response through the request-level and then
 * the object-level error checks.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia
{
    /// <summary>
    /// Представляет провайдер хранимых процедур.
    /// </summary>
    public sealed partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures
    {
        /// <summary>
        /// Добавляет резолюцию к документу.
        /// </summary>
        /// <param name="rcIsn"><see cref="int"/>,isn документа.</param>
        /// <param name="cardDue"><see cref="string"/>,Индекс-дата-номер документа из карточки документа который добавляется как резолюция.</param>
        /// <param name="departmentDues"><see cref="string[]"/>,Адресаты.</param>
        /// <remarks><see cref="Task"/>,Ассинхронная операция.</remarks>
        public async Task AddForwardAsync(int rcIsn, String cardDue, String[] departmentDues)
        {
            // Resolves the document's group node id, which is needed for the forward-whom check
            // that follows.
            var isnGroup = await Owner.ExecuteScalarAsync<int>("{getDocRc(isnDoc:" + rcIsn + "){docgroupCl{isnNode}}}");

            var isForward = await Owner.DocGroupIsForwardWhom(isnGroup);

            // Пропускаем если входящий документ поддерживает резолюцию.
            if (isForward) return;

            // Пропускаем если адресаты не указаны.
            if (departmentDues == null) return;
            // An empty array returns here too, after the group lookups but before any card details
            // are read.
            if (departmentDues.Length == 0) return;

            // Fetches the registration card's due and registration cabinet. The cabinet id goes
            // into every createForward element, and both values form the query parameters.
            var query2 = "{getDocRc(isnDoc:" + rcIsn.ToString() + "){kindDoc isnCabinetReg cardReg{due}}}";
            var data = await this.Owner.ExecuteDynamicAsync(query2);

            string card_id = Convert.ToString(data.data.getDocRc.cardReg.due);
            string cabinet_id = Convert.ToString(data.data.getDocRc.isnCabinetReg);

            var forwards = new string[departmentDues.Length];
            // One createForward per addressee, all under the active user's isn and the card's
            // registration cabinet. Addressee dues are escaped before quoting.
            for (int i = 0; i < departmentDues.Length; i++)
                forwards[i] = "{createForward:{isnUser: "+Owner.ActiveUser.Isn+",isnDoc: " + rcIsn.ToString() + ",isnCabinet: " + cabinet_id + ",dueAdresat: \"" + EscapeGraphString(departmentDues[i]) + "\"}}";

            var request_query = "mutation{updateDocRc(input:{clientMutationId: \"updateDocRc\",data:{isnDoc: " + rcIsn.ToString() +",forwards:["+String.Join(",", forwards)+"]}}){success,clientMutationId,message,messageCode,systemMessage,data{isnDoc}}}";
            // The query parameters are assembled here from the values just fetched, in the form
            // card_id=<due>&cabinet_id=<cabinet>.
            string request_data = "card_id=" + card_id + "&cabinet_id=" + cabinet_id;

            var response = await Owner.ExecuteDynamicAsync(request_query, request_data);

            ErrorsProcessor.ProcessRequestErrors(response);
            ErrorsProcessor.ProcessObjErrors(response.data.updateDocRc);
        }

        /// <summary>
        /// Adds one DocumentTransfer journal entry per department due, all under the same
        /// correspondent aCard. A null or empty list returns before any request is made.
        /// </summary>
        public async Task AddJournalCopyAsync(int rcIsn, String aCard, String[] depDues)
        {
            if (depDues == null || depDues.Length == 0) return;
            if (depDues.Length == 0) return;

            // One UTC timestamp, with time to the second, is shared by every entry in this batch.
            var send_date = System.DateTime.UtcNow.ToString("MM.dd.yyyy HH:mm:ss");

            var journals = new String[depDues.Length];
            // Every entry gets origFlag 3 and ownerFlag 1. aCard and each due are escaped before
            // being placed in quotes.
            for (var i = 0; i < depDues.Length; i++)
                journals[i] = "{createJournal:{dueCorresp: \"" + EscapeGraphString(aCard) + "\",dueAdresat: \"" + EscapeGraphString(depDues[i]) + "\",recType: DocumentTransfer,sendDate:\"" + send_date + "\",origFlag:3,ownerFlag:1}}";

            var request_query = "mutation{updateDocRc(input:{clientMutationId: \"add_journal\",data:{isnDoc: " + rcIsn.ToString() + ",journals:[" + String.Join(",", journals) + "]}}){success,clientMutationId,message,messageCode,systemMessage,data{isnDoc}}}";

            var request_data = await GetCardCabUrlParameterAsync(rcIsn);

            var response = await Owner.ExecuteDynamicAsync(request_query, request_data);

            ErrorsProcessor.ProcessRequestErrors(response);
            ErrorsProcessor.ProcessObjErrors(response.data.updateDocRc);
        }

        /// <summary>
        /// Escapes a value for a quoted GraphQL string. Null or empty comes back unchanged.
        /// Backslashes are doubled before quotes are escaped, so a"b\ becomes a\"b\\ and the
        /// backslash added for the quote is not doubled again.
        /// </summary>
        private static string EscapeGraphString(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
