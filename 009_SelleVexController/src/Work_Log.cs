/*
 * Verifies that the two databases the controller uses can be reached and logs the outcome.
 * NewMelviliaDbChecker resolves connection settings from shared settings or from the passed
 * parameters, opens the context, reads the licence table, clears stale user activity and registers
 * a stream owner if none exists. It then runs a size check once through a separate OLE DB
 * connection. NewSedDbChecker resolves the SED server, owner and credentials the same way, can
 * take server and owner from the office ini file, and hands the check to Delo.Hatiko. Failures
 * while opening or querying reach the caller, except in the size check.
 */
using GarbeVio;
using SelleVex.Loggers;
using SelleVex.Parameters;
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    public sealed class NewMelviliaDbChecker
    {
        public async Task TestConnectionAsync(MelviliaConnectionParams cp)
        {
            var exactServer = cp.UseIniSettings ? SharedSettings.Current.MelviliaDatabaseServer : cp.Server;

            await TestConnectionInternalAsync(cp);
        }

        /// <summary>
        /// Throws on any connection or query failure. CheckSize runs only after the licence read
        /// has succeeded and the context is disposed.
        /// </summary>
        public async Task TestConnectionInternalAsync(MelviliaConnectionParams cp)
        {
            var exactServer = cp.UseIniSettings ? SharedSettings.Current.MelviliaDatabaseServer : cp.Server;
            var exactDatabase = cp.UseIniSettings ? SharedSettings.Current.MelviliaDatabaseName : cp.Database;
            var conectionString = cp.UseIniSettings ? MelviliaDatabase.MelviliaDatabaseMaster.GetConnectionString() : MelviliaDatabase.MelviliaDatabaseMaster.GetConnectionString(cp);

            using (var db = new MelviliaDatabase.MelviliaDatabaseContext(null,null,conectionString))
            {
                await db.Database.Connection.OpenAsync();
                var licenses = await db.Melvilia_Licences.ToArrayAsync();
                if (licenses != null)
                {
                    GeneralViewModels.Melvilia_User_Activity_Repository.KillDeadUsers(db); //запускается здесь, для того, чтобы не было конфликтов при работе
                    TraceLogger.Instance.Write("Успешное подключение к БД ИПО: " + exactServer + "/" + exactDatabase, "TestConnectionInternalAsync");

                    // Uses the same connection string as the check, so the owner is added to the
                    // database that was just verified.
                    GeneralViewModels.StreamOwnerRepo.AddNextOwnerIfEmpty(conectionString);
                }
                else throw new Exception("БД не найдена.");



            }
            CheckSize(conectionString);
        }

        /// <summary>
        /// Runs sp_spaceused, whose first result set holds the database name and its size as text
        /// such as 12000.00 MB. The number before the first space is parsed as megabytes and
        /// compared with MelviliaDbOverSizeWarning gigabytes times 1024. With a setting of 10 the
        /// limit is 10240, so 12000.00 MB shows the warning.
        /// </summary>
        private void CheckSize(string conectionString)
        {            
            // Once the flag is set, later connection tests skip the size query.
            if (SizeFlagChecker.SizeChecked) return;
            try
            {
                // The ADO connection string is reused for OLE DB by appending the SQLOLEDB
                // provider.
                using (var connection = new System.Data.OleDb.OleDbConnection(conectionString + ";Provider=SQLOLEDB;"))
                {
                    connection.Open();
                    var command = new System.Data.OleDb.OleDbCommand($"exec sp_spaceused", connection);
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var name = Convert.ToString(reader[0]);
                        var size = Convert.ToString(reader[1]);
                        // A comma decimal separator becomes a dot, so invariant-culture parsing
                        // accepts either form.
                        var sSize = size.Substring(0, size.IndexOf(" "))?.Replace(',', '.');
                        var dSize = decimal.Parse(sSize, System.Globalization.CultureInfo.InvariantCulture);
                        TraceLogger.Instance.Write("Размер БД ИПО: " + size, "CheckSize");
                        // A setting of zero or less skips the comparison, but the size is still
                        // logged.
                        if (SharedSettings.Current.MelviliaDbOverSizeWarning > 0)
                        {
                            var maxDbSize = SharedSettings.Current.MelviliaDbOverSizeWarning * 1024.00m;
                            if (dSize > maxDbSize)
                            {
                                var msg = $"Размер БД ИПО ({name}) превышает {SharedSettings.Current.MelviliaDbOverSizeWarning} ГБ ({size}), рекомендуется в оснастке \"Администрирование\" выполнить очистку БД ИПО.";
                                TraceLogger.Instance.Write(msg, "CheckSize");
                                EdMessageBox.ShowInfo(msg, "Информация");
                                reader.Close();
                                connection.Close();
                                break;
                            }
                            // When the size is within the limit, the method returns here without
                            // setting the flag, so the query runs again on the next connection
                            // test.
                            return;
                        }
                    }
                }
            } catch { }
            // Reached after the warning, after a swallowed exception, or when no comparison was
            // made.
            SizeFlagChecker.SizeChecked = true;
        }
    }

    public sealed class NewSedDbChecker
    {
        public static async Task TestConnectionAsync(SedConnectionParams cp, bool fullCheck)
        {
            // The ini path uses the graf API setting; otherwise the flag comes from the
            // parameters.
            var useGrafApi = SharedSettings.Current.SedIsGrafApi == SylaVia.DbApi.graf;
            var isGraf = cp.UseIniSettings ? useGrafApi : cp.IsGraf;
            var useOffice = cp.UseIniSettings ? SharedSettings.Current.UseOfficeIni : cp.UseOfficeIni;
            var server = cp.UseIniSettings ? SharedSettings.Current.SedDatabaseServer : cp.Server;
            var owner = cp.UseIniSettings ? SharedSettings.Current.SedDatabaseOwner : cp.Database;
            var login = cp.UseIniSettings ? SharedSettings.Current.SedDatabaseLogin : cp.Login;
            var password = cp.UseIniSettings ? SharedSettings.Current.GetSedDatabasePassword() : cp.Password;

            // The office ini supplies server and owner only for the non-graf API. Login and
            // password stay as resolved above.
            if (useOffice && !isGraf)
            {
                var parsedIni = SylaVia.OfficeIniParser.Parse(null);
                server = parsedIni.ServerName;
                owner = parsedIni.Owner;
            }

            // For graf connections the owner is left out of the logged source.
            var source = !isGraf
                ? server + "\\" + owner + " (" + login + ")"
                : server + " (" + login + ")";
            var msg = "Данные для подключения к БД СЭД: " + source;
            TraceLogger.Instance.Write(msg, "TestConnectionAsync");

            // fullCheck chooses the full check, which is not passed the isGraf flag, over the
            // simple one.
            if (fullCheck)
                await Delo.Hatiko.CheckConnectionAsync(useOffice, server, owner, login, password);
            else
                await Delo.Hatiko.SimpleCheckConnectionAsync(isGraf, useOffice, server, owner, login, password);

            // The licence kind only appears in the log line and does not affect the check.
            var licenseKind = LicenseChecker.Contains_MELVILIA_KL ? "КЛ" : "не КЛ";
            TraceLogger.Instance.Write("Успешное подключение к БД СЭД [" + Delo.Hatiko.CurrentProvider.DB_VERSION + "]: " + source + " " + licenseKind, "TestConnectionAsync");
        }
    }
}
