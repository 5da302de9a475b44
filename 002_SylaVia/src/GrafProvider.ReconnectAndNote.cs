/*
 * Holds the connection helpers and note editing. Reconnecting closes the session and logs in again
 * with the stored _values. The note editors write the card's note through an updateDocRc mutation.
 * The four-argument form first reads the current note and puts the new text before or after it.
 */
using System;
using System.IO.Compression;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarbeVio;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        #region Методы

        #region Подключение
        public async System.Threading.Tasks.Task ReconnectAsync()
        {
            // The disconnect finishes before the login starts, so the new session replaces the old
            // one instead of overlapping it.
            await DisconnectAsync();
            await LoginAsync(_values);
        }

        public async System.Threading.Tasks.Task<bool> CheckDeliveryKindExistanceAsync(int isn)
        {
            dynamic res = await ExecuteDynamicAsync("{deliveryClsPg(filter:{isnLclassif:{equal:{value:" + isn.ToString() + "}}}){totalCount}}");
            // Returns true when at least one delivery classifier has the given ISN. A totalCount
            // of zero means false.
            return ((int)res.data.deliveryClsPg.totalCount) != 0;
        }
        #endregion

        public async System.Threading.Tasks.Task EditRcNoteAsync(int rcIsn, string newNote)
        {
            // JsonConvert.ToString quotes and escapes the note, so quotes or backslashes in the
            // text stay inside the string value. A null note is sent as an empty string.
            string raw = "mutation{updateDocRc(input:{clientMutationId:\"updateDocRc\",data:{isnDoc:" + rcIsn.ToString() + ",note:" + JsonConvert.ToString(newNote ?? string.Empty) + "}}){success,clientMutationId,message,messageCode,systemMessage}}";
            dynamic res = await ExecuteDynamicAsync(raw);

            // Request-level errors are checked first, then the mutation's own success and message
            // fields.
            ErrorsProcessor.ProcessRequestErrors(res);
            ErrorsProcessor.ProcessObjErrors(res.data.updateDocRc);
        }

        public async System.Threading.Tasks.Task EditRcNoteAsync(int rcIsn, string newNote, EditNodeKind editKind, string separator) 
        {
            if (string.IsNullOrEmpty(separator))
            {
                throw new ArgumentNullException("separator");
            }

            string oldNote = await ExecuteScalarAsync<string>("{getDocRc(isnDoc:" + rcIsn.ToString() + "){note}}");
            string editedNote = "";

            switch (editKind) 
            {
                case EditNodeKind.InsertAtStart:
                    // Example: old note "A", new "B" and separator "; " give "B; A", while
                    // InsertAtEnd gives "A; B". A null old note concatenates as empty, giving "B;
                    // ".
                    editedNote = newNote + separator + oldNote;
                    break;
                case EditNodeKind.InsertAtEnd:
                    editedNote = oldNote + separator + newNote;
                    break;
            }

            await EditRcNoteAsync(rcIsn, editedNote);
        }

        #endregion        
    }
}
