using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using EdModels;
using BraroRa;
using Newtonsoft.Json;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        /// Фоновые списки, находящие на сервере, по списку (массиву) значений их полей "code"
        /// Заполняется в [SedListsEmulatorPage].OnLoaded
        /// </summary>
        public async Task FillSedListItemsAsync(IEnumerable<string> cardsDues)
        {
            // Отчистка перед заполнением!
            SedListItems = new List<SedListItem>();

            // Принцип выборки:
            //     Фоновые списки, по переданным значением их полей "code"
            //     AKA
            // userListsPg(filter:{
            //                    and:[
            //                      {isnLclassif:{equal:{value:20}}}
            //                      {name:{in:["SETID"]}}
            //                    ]}
            IEnumerable<string> stringedValues = cardsDues.Select(x => "{value:\"" + x?.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}");
            string cardsDuesStr = string.Join(string.Empty, stringedValues);
            int iAfter = -1;

            while (true)
            {
                // Получили 500 записей
                dynamic res = await ExecuteDynamicAsync("{userListsPg(after:\"" + iAfter + "\"" + ",first: " + 500
                                                        + ",filter:{and:[{isnLclassif:{equal:{value:" + ActiveUser.Isn + "}}}{name:{in:["
                                                        + cardsDuesStr + "]}}]}){items{name,refIsnList,listItems{refIsn,weight}}}}");
                iAfter += 500;

                // Пока не будет получен пустой массив данных, цикл будет выполняться
                if (res.data.userListsPg.items.Count == 0)
                    break;

                foreach (dynamic list in res.data.userListsPg.items)
                {
                    foreach (dynamic item in list.listItems)
                    {
                        int refIsn = Convert.ToInt32(item.refIsn);
                        int weight = Convert.ToInt32(item.weight);
                        SedListItems.Add(new SedListItem((string)list.name, refIsn, weight));
                    }
                }
            }
        }
        /// <summary>
        /// Парсинг id прав пользователя IGR.
        /// </summary>
        /// <param name="funclist">Id прав. Из запроса формы:</br>
        /// {docflow(id:"<ДЛЯ SQL/SYBASE ❗ config.conf ENGINE-ENCODING-DATE-THESAURUS для fmt graf❗"){numdoc,funclist}}
        /// </param>
        /// <returns>Словарь значений FuncList с переменными флагами.</returns>
        public static Dictionary<FuncList, bool> ParseFuncList(string funclist)
        {
            Dictionary<FuncList, bool> result = new Dictionary<FuncList, bool>();

            // Парсинг строеки funclist (28 символов - флагов). 
            // FuncList.fShowNote = (byte)2 - не является строковым.Поэтому стартовый id = 1
            for (int i = 1; i <= funclist.Length; i++)
            {
                char temp = funclist[i - 1];

                // Возник фатальный вывод доступа по причине измения структуры funclist (возможно введено в какой-то сервис-пак 15.5)
                // 1   0   1   0   1  1  1  1   1   0  0  0     1  1  0   0   1  0   0  1  1   1   1  0  0  0  0
                //                 ^                  ^        ^                 ^       ^   ^   ^ 
                // ВРЕМЕННОЕ ПРИМЕЧАНИЕ УСТРАНИВАЮЩЕЕ ПРОБЛЕМУ (СБИВ ИНДЕКСОВ).
                switch (i)
                {
                    case 3:
                    case 13:
                    case 19:
                    case 20:
                    case 21:
                        result.Add((FuncList)(byte)i, temp == '1' || temp == '2'); // Temporal result as bool
                        break;
                    default:
                        result.Add((FuncList)(byte)i, temp == '1');
                        break;
                }
            }

            return result;
        }


        /// <summary>
        /// Список карточек для регистрации (грифы и журналы отчеств)
        /// </summary>
        public List<CardFullModel> CardsForRegistration { get; internal set; }

        /// <summary>
        /// Вход в приложение, используя WebGrafQL
        /// </summary>
        /// <param name="values">0: параметры подключения (серв,прт,потр), 1: имя пользователя, 2: пароль</param>
        public async Task LoginAsync(params string[] values)
        {
            _values = values;
            AuthKind = AuthKindEnum.WebGrafQL;
            CheckLoginParamsCount(3, values);
            await LoginInternalAsync(values);

        }

        /// <summary>
        /// Вход в приложение, используя EAPIGRBD
        /// </summary>
        /// <param name="values">0: путь к файлу office.ini, 1: имя пользователя, 2: пароль</param>
        /// <remarks>Работает только для EAPI</remarks>
        public Task LoginWithOfficeIniAsync(string path, string user, string password) { throw new Exception("Только для EAPI."); }

        /// <summary>
        /// Выход из приложения.
        /// </summary>
        public async Task DisconnectAsync()
        {
            await CoreHost.LogoutAsync();

            ConnectedAs = String.Empty;
        }

        /// <summary>
        /// Диалог регистрации.
        /// </summary>
        public async Task<RegDialogResult> ShowRegistrationDialogAsync(GroupsToShow gts = GroupsToShow.Все)
        {
            await Task.Delay(10);
            RegistrationDialogV2 dlg = new RegistrationDialogV2(this, gts);
            return dlg.ShowDialog() == true ? dlg.Result : null;
        }

        /// <summary>
        /// Диалог регистрации. Перегрузка для открытия диалога из кваки [\Docflow\AddDocsJournal.qvt]
        /// </summary>
        public async Task<RegDialogResult> ShowRegistrationDialogAsync(bool setEDoc, int flag, string numCopy, GroupsToShow gts = GroupsToShow.Все)
        {
            await GetCardsForRegAsync();

            bool isDBVersionsGreaterThan_15_3 = IsDBVerIsGreaterThan15_3(DB_VERSION);

            RegistrationDialogV2 dlg = new RegistrationDialogV2(this, setEDoc, flag, numCopy, isDBVersionsGreaterThan_15_3, gts);
            return dlg.ShowDialog() == true ? dlg.Result : null;
        }

        #region RC
        /// <summary>
        /// Существует ли КК?
        /// </summary>
        public async Task<bool> IsRcExistsAsync(int isn)
        {
            // Выполнение запроса getDocRc для получения kindDoc заполн. НСИ.
            dynamic res = await ExecuteDynamicAsync("{getDocRc(isnDoc:" + isn + "){kindDoc}}");
            return res.data.getDocRc != null;
        }

#if false // повтор: GetRcTypeAsync собран из GrafProvider.RcType.cs
        /// <summary>
        /// Получение типа КК.
        /// </summary>
        /// <param name="isn">Идентификатор документа</param>
        public async Task<RcType> GetRcTypeAsync(object isn)
        {
            // Выполнение запроса getDocRc для получения kindDoc заполн. НСИ.
            dynamic res = await ExecuteDynamicAsync("{getDocRc(isnDoc:" + isn.ToString() + "){kindDoc}}");
            return res.data.getDocRc != null ? (RcType)Int32.Parse((string)res.data.getDocRc.kindDoc) : RcType.None;
        }
#endif
        #endregion

        /// <summary>
        /// Проверка, является ли адресат обязательным.
        /// </summary>
        /// <param name="dgIsn">Идентификатор группы документления (ISN_DOCGROUP) </param>
        public async Task<bool> IsnDocGroupRequiredWhomAsync(int dgIsn)
        {
            ExternalLogger.Write("IsnDocGroupRequiredWhomAsync ...", nameof(IsnDocGroupRequiredWhomAsync));

            string whomRqdRequest = "{docDefaultValuesPg(first: " + 2000 + 
                ",filter:{and:[{isnDocgroup:{equal:{value:" + dgIsn + "}}}{defaultId:{equal:{value:\"docwho_m\"}}}]})" +
                "{items{value}}}";

            ExternalLogger.Write($"Выполнение {whomRqdRequest}", nameof(IsnDocGroupRequiredWhomAsync));

            string whomRqd = await ExecuteScalarAsync<string>(whomRqdRequest);

            ExternalLogger.Write("Выполнен", nameof(IsnDocGroupRequiredWhomAsync));

            ExternalLogger.Write("IsnDocGroupRequiredWhomAsync ok", nameof(IsnDocGroupRequiredWhomAsync));

            return whomRqd == "1";
        }

        /// <summary>
        /// Проверка настроек автоматического назначения срока исполнения при регистрации внутренних документов
        /// </summary>
        /// <param name="dgIsn">Идентификатор группы документления (ISN_DOCGROUP) </param>
        public async Task CheckDocGroupTermExecSettingsAsync(int dgIsn)
        {
            await Task.Delay(10);
        }
    }
}
