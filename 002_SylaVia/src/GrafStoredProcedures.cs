/*
 * Reads a card's identifiers and sets an additional attribute value on it, by sending query and
 * mutation text through the owning provider. To edit an attribute, the code can first check that
 * the attribute exists, then picks a create or update mutation and formats the value by its data
 * type. It then fetches the card and cabinet parameter string, sends it with the mutation, and
 * checks the result for errors.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using GarbeVio;

namespace SylaVia
{
    public sealed partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures
    {
        internal GrafStoredProcedures(IDeloProvider owner) : base(owner) { }

        /// <summary>
        /// Возвращает строку с параметрами адреса веб-клиента Граф [card_id=101&cabinet_id=1].
        /// </summary>
        /// <param name="rcIsn">Значение ISN РК.</param>
        /// <returns>Строку с параметрами адреса.</returns>
        public async Task<string> GetCardCabUrlParameterAsync(int rcIsn)
        {
            var query = @"{getDocRc(isnDoc:" + rcIsn + "){isnCabinetReg cardReg{due}}}";
            dynamic result = await Owner.ExecuteDynamicAsync(query);
            string cardId = Convert.ToString(result.data.getDocRc.cardReg.due);
            string cabId = Convert.ToString(result.data.getDocRc.isnCabinetReg);
            // For example, a due of 0.1 and a cabinet of 1 give "card_id=0.1&cabinet_id=1".
            return "card_id=" + cardId + "&cabinet_id=" + cabId;
        }

        public async Task EditArAsync(int rcIsn, string arName, string arValue, DataTypeKind dataType, bool checkExistance = true)
        {
            // The method defaults to an update and switches to a create only when the check finds
            // the card lacks the attribute. With checkExistance false, it always updates.
            string meth = "updateArRcValue";
            if (checkExistance)
            {
                int docGroupIsn = await Owner.ExecuteScalarAsync<int>(@"{getDocRc(isnDoc:" + rcIsn + "){docgroupCl{isnNode}}}");
                if (!await Owner.IsDocGroupContainsArAsync(docGroupIsn, arName))
                {
                    // Throws when the card's document group does not define the attribute at all.
                    throw new Exception($"В РК isn:{rcIsn} отсутствует доп. реквизит {arName}.");
                }
                if (!await Owner.IsRcContainsArAsync(rcIsn, arName))
                {
                    meth = "createArRcValue";
                }
            }
            // For any data type other than numeric or string, this stays empty and the mutation
            // carries only isnRc.
            string arNameValue = string.Empty;
            if (dataType == DataTypeKind.Числовой)
            {
                arNameValue = arName + ":" + arValue.FixForGrafSubquery();
            }
            if (dataType == DataTypeKind.Строковый)
            {
                if(arValue.Length > 2000)
                {
                    // A 2100-character value becomes its first 1950 characters before escaping and
                    // quoting.
                    arValue = arValue.TakeFirst(1950);
                }
                arNameValue = arName + ":\"" + arValue.FixForGrafSubquery() + "\"";
            }
            // The alias meth lets the last line read the result at data.meth whichever mutation
            // was chosen.
            var requestQuery = @"mutation{meth:" + meth + @"(input:{clientMutationId: ""createOrUpdateArRcValue"",data:{isnRc: " + rcIsn + ", " + arNameValue + @"}}){success,clientMutationId,message,messageCode,systemMessage}}";
            string cardCabUrlParameter = await GetCardCabUrlParameterAsync(rcIsn);
            dynamic newTaskResult = await Owner.ExecuteDynamicAsync(requestQuery, cardCabUrlParameter);
            ErrorsProcessor.ProcessRequestErrors(newTaskResult);
            // Request-level errors are checked first, then the mutation's own result object.
            ErrorsProcessor.ProcessObjErrors(newTaskResult.data.meth);
        }
    }
}
