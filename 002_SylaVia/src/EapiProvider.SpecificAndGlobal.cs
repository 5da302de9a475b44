/*
 * Gathers provider operations over the shared EosLogic and HeadWrapper objects: SQL lookups of
 * access cards, departments, delivery kinds and document-group defaults; file and signature
 * unloading through EosLogic; direct OleDb reads and updates of a card's note; and version checks.
 * The note editors work as a pair, the four-argument overload reading the current note and handing
 * the combined text to the two-argument one that writes it. CheckVersions compares the desktop
 * client version with DB_VERSION and records it in _SpecificParams. Lookups that find nothing
 * return null, false or an empty array, while failed unloads and note edits throw.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Threading.Tasks;
using GarbeVio;
using EdModels;

namespace SylaVia
{
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {
        #region Specific version of the provider

        #region Вариант 1 — адаптировать упрощённые методы под вызовы Eapi 'ы

        /// <summary>
        /// Получить DUE картотек, на которые ссылается документ
        /// </summary>
        public async Task<string[]> GetRcRefAccessCard(int isn)
        {
            // Any failure returns an empty array rather than throwing.
            try
            {
                string q1 = $"SELECT DUE FROM REF_ACCESS_CARD where ISN_REF_DOC = {isn}";
                dynamic q1Res01 = await ExecuteDynamicAsync(q1);
                string[] res = new string[q1Res01.Rows.Count];

                foreach (DataRow r1 in q1Res01.Rows)
                {
                    string card = Convert.ToString(r1["DUE"]).Trim();
                    // IndexOf gives the row's position, so each trimmed DUE lands in the slot
                    // matching its row.
                    res[q1Res01.Rows.IndexOf(r1)] = card;
                }
                return res;
            }
            catch
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Получить упрощённые данные сотрудника по DUE
        /// </summary>
        public async Task<SimpleCard> GetSimpleCardAsync(string due)
        {
            // Single quotes in the DUE are doubled; a null DUE makes the query compare against an
            // empty string.
            string query = "select isn_node, card_name from department " +
                $"where due='{due?.Replace("'", "''")}'";
            EdDataRow[] res = await ExecuteRowsAsync(query);

            // Only the first row is used and isn_node goes through int.Parse, so a non-numeric
            // value throws; no matching department returns null.
            if (res.Length > 0)
            {
                SimpleCard result = new SimpleCard(
                        isn: int.Parse(res[0].Columns[0].Data),
                        due: due,
                        cardName: res[0].Columns[1].Data
                    );

                return result;
            }

            return null;
        }

        /// <summary>
        /// Возвращает, есть ли запись для дефолтного параметра ПЕРЕАДРЕСОВАВАТЬ ПОЛУЧАТЕЛЮ для заданного типа регистрационной карточки
        /// </summary>
        /// <param name="isn">Внутренний номер классификационной записи типа РК</param>
        /// <returns>True, если DOC_DEFAULT.DEFAULT_ID='FORWARD_WHO_W' и DOC_DEFAULT_VALUE.VALUE=1</returns>
        public async Task<bool> DocGroupIsForwardWhom(int isn)
        {
            string query = "select count(doc_default.description) " +
                           "from doc_default " +
                           "join   doc_default_value " +
                           "on   doc_default.default_id = doc_default_value.default_id " +
                           "where " +
                $"  doc_default_value.isn_docgroup = {isn} and " +
                           "  doc_default_value.value  = 1 " +
                           "and   doc_default_value.default_id = 'FORWARD_WHO_W'";
            // Any matching row makes the count non-zero and the result true.
            return await ExecuteScalarAsync<int>(query) != 0;
        }

        #endregion Вариант 1 — адаптировать упрощённые методы под вызовы Eapi 'ы


        #region Вариант 2 — реализовать требуемые методы прямым вызовом Eapi 'ы

        /// <summary>
        /// Выполняет процедуру выгрузки файла (предпочтительнее использование асинхронного варианта сей процедуры)
        /// </summary>
        /// <param name="rcIsn">ИД карточки регистрации</param>
        /// <param name="fileIsn">ИД файла на сервере</param>
        /// <param name="path">Путь для выгрузки файла на клиенте</param>
        /// <returns>
        /// Для совместимости, эта процедура является неявонго асинхронной, но внутри делает await Task.Delay
        /// </returns>
        public async Task UnloadFileClassicAsync(int rcIsn, int fileIsn, string path)
        {
            await Task.Delay(10);
            // Denial comes back as an out flag rather than an exception and is turned into
            // FileAccessDenyException here.
            EosLogic.UnloadFile(rcIsn, fileIsn, path, out bool isDenied);
            if (isDenied)
            {
                throw new FileAccessDenyException();
            }
        }

        /// <summary>
        /// Выгружает файл средствами IS-ДЕЛО и возрвращает его локальное имя
        /// </summary>
        /// <param name="rcIsn">Номер обрабтываемой карточки</param>
        /// <param name="fileIsn">Номер файла</param>
        /// <param name="path">Локальное имя файла</param>
        /// <returns>Задачу, результатом которой является локальное имя выгруженного файла</returns>
        /// <remarks>
        /// Вместо этого можно использовать функцию <see cref="UnloadFileClassicAsync"></see>
        /// </remarks>
        public async Task<string> UnloadFileV2Async(int rcIsn, int fileIsn, string path)
        {
            return await EosLogic.UnloadFileV2InternalAsync(rcIsn, fileIsn, path);
        }

        public void CheckVersions()
        {
            // A null or empty client version skips both the recording and the comparison.
            string clientVersion = EosLogic.GetFatClientVersion();
            if (!string.IsNullOrEmpty(clientVersion))
            {
                // The version is stored under ClientVersion, replacing an earlier value instead of
                // adding a duplicate key.
                if (_SpecificParams.ContainsKey(SpecificParamKind.ClientVersion))
                {
                    _SpecificParams[SpecificParamKind.ClientVersion] = clientVersion;
                }
                else
                {
                    _SpecificParams.Add(SpecificParamKind.ClientVersion, clientVersion);
                }
                string[] clientVers = clientVersion.Split(new char[] { '.' });
                string[] dbVers = DB_VERSION.Split(new char[] { '.' });
                // Only the first two dot-separated parts are compared, so both strings need at
                // least two. Example: client 15.3.1 against database 15.3.0 passes, while 15.2.0
                // against 15.3.0 throws unless HideSedVersionIncompatibility is set.
                bool equalMajorsAndMinors = clientVers[0] == dbVers[0] && clientVers[1] == dbVers[1];
                if (!equalMajorsAndMinors)
                {
                    if (!CustomStorageFlags.HideSedVersionIncompatibility)
                    {
						throw new Exception("Версия клиента СЭД ("
												+ clientVersion
												+ ") отличается от версии БД СЭД ("
												+ DB_VERSION
												+ ").\r\nВозможна нестабильная работа приложения.");
					}
                }
            }
        }

        /// <summary>
        /// Выгружает ЭЦП во временный файл и возвращает её содержимое в Base64
        /// </summary>
        /// <param name="rcIsn">ИСН РК</param>
        public async Task<string> GetEdsContentAsync(int rcIsn, int fileIsn, int edsIsn)
        {
            await Task.Delay(10);

            // GetTempFileName creates an empty temp file that UnloadEds then writes the signature
            // into.
            string filePath = Path.GetTempFileName();
            EosLogic.UnloadEds(rcIsn,
                fileIsn, edsIsn, filePath,
                out bool accessDeniedToFile);
            // The temp file is deleted only after its Base64 content has been read; if the file is
            // gone, FileNotFoundException is thrown.
            if (File.Exists(filePath))
            {
                string content = GarbeVio.Base64Helper.GetSigInBase64(filePath);
                File.Delete(filePath);
                return content;
            }
            else
            {
                throw new FileNotFoundException("ЭЦП не выгружена.");
            }
        }

        #endregion Вариант 2 — реализовать требуемые методы прямым вызовом Eapi 'ы

        #endregion Specific version of the provider

        #region Global Version of the provider

        #region Коллекции справочников 


        #region NodePrintCl


        /// <summary>
        /// Закрывает текущее подключение к БД ИС ДЕЛО (используется, чтобы заставить платформу или БД разорвать зависшие подключения)
        /// </summary>
        public async Task ReconnectAsync()
        {
            await Task.Delay(100);
            HeadWrapper.Reconnect();
        }

        public async Task<bool> CheckDeliveryKindExistanceAsync(int isn)
        {
            // True only for exactly one matching row; zero or several rows give false.
            int cnt = await ExecuteScalarAsync<int>($"select count (ISN_LCLASSIF) from DELIVERY_CL where ISN_LCLASSIF={isn}");
            return cnt == 1;
        }
        #endregion
        #endregion
        /// <summary>
        /// Заменяет примечание РК на новое
        /// </summary>
        public async Task EditRcNoteAsync(int rcIsn, string newNote)
        {
			try
            {
				using (OleDbConnection userCon
								= new OleDbConnection(HeadWrapper.ConnectionStringForWebUser))
				{
					userCon.Open();

					// OleDb binds the ? placeholders by position, so the parameters must be added
					// note first, then isn_doc; their names play no part in binding.
					OleDbCommand cmd2 = new OleDbCommand(
							"update doc_rc set note=? where isn_doc=?",
						userCon);
					// A null note is written as an empty string.
					cmd2.Parameters.AddWithValue("note", newNote ?? string.Empty);
					cmd2.Parameters.AddWithValue("isn_doc", rcIsn);
					await cmd2.ExecuteNonQueryAsync();

					userCon.Close();
				}
			}
			catch (Exception ex)
            {
                // Any failure, including opening the connection, is rethrown with the card ISN,
                // the note and the root message.
                throw new Exception(
                        $"Ошибка при редактировании примечания РК {rcIsn} ({newNote}): {ex.GetRootMessage()}");
            }
        }

        /// <summary>
        /// Добавляет новый текст в начало или в конец примечания РК
        /// </summary>
        public async Task EditRcNoteAsync(int rcIsn, string newNote, EditNodeKind editKind, string separator)
        {
            // A null or empty separator is rejected before any database access.
            if (string.IsNullOrEmpty(separator))
            {
                throw new ArgumentNullException(nameof(separator));
            }
            string oldNote = "";

			try
			{
                using (OleDbConnection con = new OleDbConnection(HeadWrapper.ConnectionStringForWebUser))
                {
                    con.Open();
                    OleDbCommand x = new OleDbCommand(
                            $"select note from doc_rc where isn_doc={rcIsn}",
                        con);
                    // A NULL note in the database converts to an empty string, so the separator is
                    // still added. Example: old note A, new note B and separator '; ' give 'B; A'
                    // for InsertAtStart and 'A; B' for InsertAtEnd.
                    oldNote = Convert.ToString(await x.ExecuteScalarAsync());
                    con.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(
                        $"Ошибка при выборке данных для редактировании примечания РК {rcIsn} ({newNote}): {ex.GetRootMessage()}");
            }
            string resNote = "";
            // Any other editKind leaves resNote empty, and that empty text then replaces the note.
            switch (editKind)
            {
                case EditNodeKind.InsertAtStart:
                    resNote = $"{newNote}{separator}{oldNote}";
                    break;
                case EditNodeKind.InsertAtEnd:
                    resNote = $"{oldNote}{separator}{newNote}";
                    break;
            }

            // The combined text is written through the two-argument overload on a new connection.
            await EditRcNoteAsync(rcIsn, resNote);
        }

		/// <summary>
		/// Возвращает, является ли версия БД не ниже 15.3
		/// </summary>
		private bool CalcIsDBVerGreaterThan15_3()
		{
			AppVersionInfo appVersion15_3 = new AppVersionInfo(15, 3);

			// Empty parts are dropped, a part that fails to parse counts as 0, and fewer than two
			// parts return false. Example: 15.10 gives 15 and 10, which AppVersionInfo then
			// compares against 15.3.
			string[] dbVersFrags = DB_VERSION.Split(new char[] { '.' },
				StringSplitOptions.RemoveEmptyEntries);
			if (dbVersFrags.Length >= 2)
			{
				int.TryParse(dbVersFrags[0], out int dbMajorVers);
				int.TryParse(dbVersFrags[1], out int dbMinorVers);

				return (new AppVersionInfo(dbMajorVers, dbMinorVers))
						.IsNewerThanOrEqual(appVersion15_3);
			}
			return false;
		}
		public async Task<string> GetDeloDbVersionAsync()
        {
            await Task.Delay(10);
            return EosLogic.GetSysVersion();
        }

        #region MY CUSTOM STUFF
        /// <summary>
        /// Выгружает отдел по его DUE
        /// </summary>
        public async Task<Department_CL> GetDepartmentByDueAsync(string due)
        {
            string q = "select ISN_NODE, IS_NODE, ISN_HIGH_NODE, CARD_FLAG, " +
                "CLASSIF_NAME, DUE, weight from department " +
                "where due='" + due?.Replace("'", "''") + "'";
			DataTable res = await ExecuteDynamicAsync(q);

			// No department with this DUE returns null; otherwise only the first row is used.
			if (res.Rows.Count == 0)
			{
				return null;
			}
			DataRow r = res.Rows[0];
			int isn = Convert.ToInt32(r["ISN_NODE"]);
			bool isLeaf = Convert.ToBoolean(r["IS_NODE"]);
			string isnHighNodeStr = Convert.ToString(r["ISN_HIGH_NODE"]);
			int? dupISNHighNode = null;
			#region Parse ISN_HIGH_NODE
			// ISN_HIGH_NODE goes through a string, so a database NULL, which converts to an empty
			// string, ends as a null parent ISN instead of throwing.
			if (int.TryParse(isnHighNodeStr, out int isnHighNode))
			{
				dupISNHighNode = isnHighNode;
			}
			#endregion
			string cardFlag = Convert.ToString(r["CARD_FLAG"]);
			string name = Convert.ToString(r["CLASSIF_NAME"]);
			int weight = Convert.ToInt32(r["weight"]);

			return new Department_CL(isn,
										due,
										dupISNHighNode,
										isLeaf,
										cardFlag,
										name,
										weight);
		}
		#endregion
		#endregion
		public async Task<string> GetSecurityNoteAsync(int rcIsn)
        {
			await Task.Delay(10);

			dynamic rc = EosLogic.GetRc(rcIsn);
			if (rc != null)
			{
				// The card being null, or its Security member not being an EApi.Security, gives an
				// empty string.
				EApi.Security security = rc.Security as EApi.Security;
				if (security != null)
				{
					return Convert.ToString(security.Note);
				}
			}
            return string.Empty;
		}

		/// <summary>
		/// Возвращает ссылку на головной объект Eapi
		/// </summary>
		public object GetEapiHead()
		{
			return HeadWrapper.HeadLink;
		}
    }
}
