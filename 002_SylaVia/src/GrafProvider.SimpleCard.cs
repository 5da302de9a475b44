/*
 * Groups small graph-provider queries: a department card by DUE, one default value of a document
 * group, the DUE list of a document's access cards and the content of one file signature. It also
 * holds members with empty bodies or a null result, and the get-only properties for mutations,
 * stored procedures, vocabularies and user lists.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using GarbeVio;
using System.Data.SqlClient;
using LinqKit;
using System.Linq;
using EdModels;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SylaVia
{
    /// <summary>
    /// Провайдер для приложения ВЭД
    /// </summary>
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        #region SimpleCard Async
        /// <summary>
        /// Получить простую карточку по параметрам карточки
        /// </summary>
        /// <param name="due">Параметры карточки</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<SimpleCard> GetSimpleCardAsync(string due)
        {
            // Быстрый поиск во всяком случае для одной записи
            string safeDue = (due ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
            // Backslashes are escaped before quotes so that the backslashes added for quotes are
            // not doubled. Example: a"b\ becomes a\"b\\. A null DUE is sent as an empty string.
            string gql = @"{getDepartment(due:""" + safeDue + @"""){isnNode,due,cardName}}";

            dynamic execRes = await this.ExecuteDynamicAsync(gql);
            // A DUE with no matching department gives null rather than an exception.
            if (execRes.data.getDepartment == null)
                return null;

            return new SimpleCard(
                execRes.data.getDepartment.isnNode,
                execRes.data.getDepartment.due,
                execRes.data.getDepartment.cardName);
        }


        public async System.Threading.Tasks.Task<bool> DocGroupIsForwardWhom(int isn)
        {
            // Reads the FORWARD_WHO_W default for the given document group, requesting up to 2000
            // values.
            string gql = @"{docDefaultValuesPg(first:" + 2000.ToString() + ",filter:{and:[{isnDocgroup:{equal:{value:" + isn.ToString() + @"}}}{defaultId:{equal:{value:""FORWARD_WHO_W""}}}]}){items{value}}}";
            string res = await this.ExecuteScalarAsync<string>(gql);
            // Only the exact string "1" counts as true; any other result gives false.
            return res == "1";
        }

        #endregion

        /// <summary>
        /// Получить карточки доступа для документа
        /// </summary>
        /// <param name="isn">Isn документа</param>
        /// <returns></returns>
        public async Task<string[]> GetRcRefAccessCard(int isn)
        {
            // Any failure, including a failed request, yields an empty array, so callers cannot
            // tell an error from a document without access cards.
            try
            {
                string gql = @"{refAccessCardsPg(first:" + 2000.ToString() + ",filter:{isnRefDoc:{equal:{value:" + isn.ToString() + @"}}}){items{due}}}";
                dynamic execRes = await this.ExecuteDynamicAsync(gql);
                // Up to 2000 access card DUE values are read, and the array keeps the server's
                // order.
                string[] result = new string[execRes.data.refAccessCardsPg.items.Count];

                for (int i = 0; i < result.Length; i++)
                {
                    string line = (string)execRes.data.refAccessCardsPg.items[i].due;
                    result[i] = line;
                }
                return result;
            }
            catch
            {
                return new string[0];
            }
        }

        public void CheckVersions()
        {
        }

        public void SetCustomOfficeIni(string pathToFile)
        {
        }

        /// <summary>
        /// Головного объекта Eapi в режиме графа нет
        /// </summary>
        public object GetEapiHead()
        {
            return null;
        }

        /// <summary>
        /// Получить содержимое файла эл. подписи
        /// </summary>
        public async Task<string> GetEdsContentAsync(int rcIsn, int fileIsn, int edsIsn)
        {
            // The full file list with signatures is loaded just to pick one signature from it.
            var lst = await this.GetFileListAsync(rcIsn, true);

            // First throws InvalidOperationException when no file, or no signature of that file,
            // has the requested ISN.
            var fi = lst.First(x => x.Isn == fileIsn);
            var sign = fi.Sigs.First(x => x.Isn == edsIsn);
            return sign.Content;
        }

        #region Mutations --------------------------------------------------------
        /// <summary>
        /// Get-only auto-properties like these four can be assigned only in a constructor of this
        /// class.
        /// </summary>
        public IMutation_CL MutationsCL { get; }
        #endregion

        #region StoredProcedures -------------------------------------------------
        public IStoredProcedures StoredProcedures { get; }
        #endregion

        #region Vocabularies -----------------------------------------------------
        public IVocabularies Vocabularies { get; }
        #endregion

        #region UserLists --------------------------------------------------------
        public IUserLists UserLists { get; }
        #endregion
    }
}
