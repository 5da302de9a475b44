using System;
using System.Data;
using System.Data.OleDb;
using System.Threading.Tasks;

namespace SylaVia
{
    /// <summary>
    /// encapsulates quite low-level ADO.Net methods
    /// </summary>
    public static class MelviliaSqlExecutor
    {
        /// <summary>
        /// Executes the query and returns the scalar result asynchronously.
        /// </summary>
        /// <param name="cs">The cs.</param>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        public static async Task<object> EdExecuteScalarAsync(string cs, string query)
        {
            using (OleDbConnection con = new OleDbConnection(cs))
            {
                await con.OpenAsync();
                using (OleDbCommand cmd = new OleDbCommand(query, con))
                    return await cmd.ExecuteScalarAsync();
            }
        }

        /// <summary>
        /// Executes the query and reads the result into a table
        /// </summary>
        /// <param name="cs">The cs.</param>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        public static async Task<DataTable> EdExecuteReaderAsync(string cs, string query)
        {
            using (OleDbConnection con = new OleDbConnection(cs))
            {
                await con.OpenAsync();
                using (OleDbCommand cmd = new OleDbCommand(query, con))
                using (OleDbDataAdapter adt = new OleDbDataAdapter(cmd))
                {
                    DataTable answer = new DataTable();
                    adt.Fill(answer);
                    return answer;
                }
            }
        }
    }
}
