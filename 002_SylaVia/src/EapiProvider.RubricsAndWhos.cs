/*
 * Looks up rubric DUE codes for a list of rubric codes through a quoted SQL IN list, and reads the
 * addressees of an incoming registration card into EdDepartment models.
 */
using EApi;
using SylaVia;
using EdModels;
using BraroRa;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Linq.Expressions;
using DravoLio;
using LinqKit;
using System.Windows;
using System.Net.Http;
using System.Windows.Controls;

namespace SylaVia
{
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {
        public async Task<string[]> GetRubricsDuesByCodesAsync(List<string> codes)
        {
            List<string> result = new List<string>();
            // Any failure, including a null codes list, is swallowed and the method returns
            // whatever DUEs were collected, usually none.
            try
            {
                DataTable data = await SqlQueries.ExecQueryAsync($"select due from rubric_cl where rubric_code in ({string.Join(",", codes.Select(ToSqlLiteral))})", nameof(GetRubricsDuesByCodesAsync));
                foreach (DataRow dr in data.Rows)
                {
                    result.Add(Convert.ToString(dr[0]));
                }
            }
            catch { }
            return result.ToArray();
        }

        /// <summary>
        /// Wraps a value in single quotes and doubles inner quotes: O'Neil becomes 'O''Neil' and
        /// null becomes ''.
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        public async Task<EdDepartment[]> GetWhosAsync(int rcIsn)
        {
            await Task.Delay(10);
            var rc = EosLogic.GetRc(rcIsn);
            // Only an RcIn card has addressees; any other card, or a null one, falls through to
            // the exception.
            if (rc is RcIn inc)
            {
                EdDepartment[] result = new EdDepartment[inc.Addressescnt];
                for (int i = 0; i < inc.Addressescnt; i++)
                {
                    EApi.Department dep = inc.Addresses[i];
                    EdDepartment whom = new EdDepartment(Convert.ToInt32(dep.Isn)) { Surname = Convert.ToString(dep.Surname), Position = Convert.ToString(dep.Post) };
                    // When print info exists, its first entry supplies the separate last, first
                    // and middle names.
                    if (dep.CBPrintInfoExist)
                    {
                        EApi.CBPrintInfo cbinfo = dep.CBPrintInfo[0];
                        whom.LastName = Convert.ToString(cbinfo.Surname);
                        whom.FirstName = Convert.ToString(cbinfo.Name);
                        whom.MiddleName = Convert.ToString(cbinfo.Patron);
                    }
                    result[i] = whom;
                }
                return result;
            }
            else throw new Exception("РК не является письмом или входящей РК");

        }
    }
}
