/*
 * Copies the journal entries of a РК into a DpJournal array, one element per entry in index order,
 * converting ISN, kind, flags and notes.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using HttpMethod = System.Net.Http.HttpMethod;
using BraroRa;
using DravoLio;
using EdModels;
namespace SylaVia
{
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {
        public async Task<DpJournal[]> GetJournalsAsync(int rcIsn)
        {
            await Task.Delay(10);
            var rcRow = EosLogic.GetRc(rcIsn);

            var journalCnt = Convert.ToInt32(rcRow.JournalCnt);
            // The array length equals JournalCnt, so a РК with no journal entries yields an empty
            // array.
            var jRows = new DpJournal[journalCnt];

            for (int jIdx = 0; jIdx < journalCnt; jIdx++)
            {
                var jRow = rcRow.Journal[jIdx];
                var jRowTyped = new DpJournal
                {
                    Isn         = Convert.ToInt32(jRow.Isn),
                    RecType     = (JournalRecType)Convert.ToInt32(jRow.Kind),
                };

                // EDocument is read only when DB_VERSION does not start with "17"; for those
                // versions it keeps its default value.
                if(!DB_VERSION.StartsWith("17"))
                    jRowTyped.EDocument = Convert.ToBoolean(jRow.EDocument);

                jRowTyped.OrigFlag      = Convert.ToBoolean(jRow.OrigFlag);
                jRowTyped.OwnerFlag     = Convert.ToBoolean(jRow.OwnerFlag);
                jRowTyped.Notes         = Convert.ToString(jRow.Notes);

                jRows[jIdx] = jRowTyped;
            }

            return jRows;
        }
    }
}
