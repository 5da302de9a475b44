/*
 * Connects the provider to the SED through HeadWrapper and then fills its in-memory caches.
 * LoginInternalAsync checks the login values against the parsed office ini settings, picks the
 * auth kind, connects, and records the server date, connected identity and DB version. It then
 * calls UpdateCacheAsync, which runs the main-cabinet lookup, GetAvailableCards and
 * GetCardsForRegAsync in that order. The state they share includes _SpecificParams,
 * _AvailableCards, _userPermissions and DB_VERSION. A success message lists the cards the user may
 * work with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace SylaVia
{
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        /// Each sub-object is built with a reference to this provider, so it can reach the
        /// connection and caches that login fills later.
        /// </summary>
        internal EapiProvider(AppTag appTag)
        {
            MutationsCL = new EapiMutations_CL(this);
            StoredProcedures = new EapiStoredProcedures(this);
            Vocabularies = new EapiVocabularies(this);
            UserLists = new EapiUserLists(this);
            this.AppTag = appTag;
        }
        public AppTag AppTag { get; }
        #region Общее имя провайдера
        public IMutation_CL MutationsCL { get; }
        
        public IStoredProcedures StoredProcedures { get; }
        
        public IVocabularies Vocabularies { get; }
        
        public IUserLists UserLists { get;}
        #endregion

        /// <summary>
        /// values must hold at least five items: a boolean flag string at 0, then server, database
        /// owner, login and password at 1 to 4.
        /// </summary>
        private async Task LoginInternalAsync(string[] values)
        {
            _SpecificParams.Clear();
            string srv = values[1];
            string dbn = values[2];
            string lng = values[3];
            string paswd = values[4];

            ParsedOfficeIni of = EapiStatiko.Offi;

            // _SpecificParams was just cleared, so in practice the Add branch is the one that
            // records DBMSType.
            if (this._SpecificParams.ContainsKey(SpecificParamKind.DatabaseType))
            {
                this._SpecificParams[SpecificParamKind.DatabaseType] = of.DBMSType.ToString();
            }
            else
            {
                this._SpecificParams.Add(SpecificParamKind.DatabaseType, of.DBMSType.ToString());
            }

            // When the flag is true, server and owner come from the ini file rather than from
            // values. A Classic login then needs only a login and password, and a domain login
            // needs none.
            if (Convert.ToBoolean(values[0]))
            {
                srv = of.ServerName;
                dbn = of.Owner;
                if (of.LoginType == LoginKind.Classic)
                {
                    this.AuthKind = AuthKindEnum.EapiClassic;
                    if(string.IsNullOrEmpty(lng) || string.IsNullOrEmpty(paswd))
                    {
                        throw new Exception("Не заполнено имя пользователя/пароль.");
                    }
                }
                else
                {
                    this.AuthKind = AuthKindEnum.EapiDomain;
                }
            }
            else
            {

                // Without the flag, a Classic login must supply all four values itself. For
                // example, an empty server with a filled login and password still throws.
                if (of.LoginType == LoginKind.Classic)
                {
                    this.AuthKind = AuthKindEnum.EapiClassic;
                    if (String.IsNullOrEmpty(lng) || String.IsNullOrEmpty(paswd))
                    {
                        throw new Exception("Не заполнено имя пользователя/пароль.");
                    }
                    if (String.IsNullOrEmpty(srv) || String.IsNullOrEmpty(dbn))
                    {
                        throw new Exception("Не заполнено сервер/владелец БД.");
                    }
                }
                else
                {
                    this.AuthKind = AuthKindEnum.EapiDomain;
                }
            }

            // Connect receives the raw values[1] and values[2], not srv and dbn. The ini overrides
            // only reach SetConnectedAs.
            if (HeadWrapper.Connect(Convert.ToBoolean(values[0]), values[1], values[2], values[3], values[4]))
            {
                this.SetServerToDay();
                

                SetConnectedAs(HeadWrapper.ActiveUser.Isn.ToString(),
                    HeadWrapper.ActiveUser.Login,
                    HeadWrapper.ActiveUser.Name,
                    HeadWrapper.ActiveUser.Depart,
                    srv, dbn);

                this.DB_VERSION = await GetDeloDbVersionAsync();
                // The flag is derived from the DB_VERSION read on the previous line, so these two
                // lines must stay in this order.
                _IsDBVerGreaterThan15_3 = CalcIsDBVerGreaterThan15_3();
                
                await this.UpdateCacheAsync();

                // Фикс для ПМО - показывать доступные карточки согласно карточкам, доступным для изменения (карты из ПФ "Изменять").
                List<string> consoleOutput;
                // For MELVILIA_AIS the listed cards are those with DEPOSIT permission; for any
                // other tag they are those with W_DELO. Each name is prefixed with a tab for the
                // console list.
                if (this.AppTag == AppTag.MELVILIA_AIS)
                {
                    consoleOutput = _AvailableCards.Where(a => a.Permissions.Contains(CardPermission.DEPOSIT)).Select(a => "\t" + a.Name)
                        .ToList();
                }
                else
                {
                   consoleOutput = _AvailableCards.Where(a => a.Permissions.Contains(CardPermission.W_DELO)).Select(a => "\t" + a.Name)
                        .ToList();
                }

                

                ShowSuccessConnectionMessage(this.AppTag, "Подключение к СЭД",
                HeadWrapper.ActiveUser.Login, HeadWrapper.ActiveUser.Name, HeadWrapper.ActiveUser.Depart, 
                HeadWrapper.ActiveUserMainCard.Name, consoleOutput.ToList());

            }
            else
            {
                // A failed connect surfaces the head object's error text as the exception message.
                throw new Exception(HeadWrapper.HeadLink.ErrText);
            }
        }

        /// <summary>
        /// If ServerToDay cannot be read or converted for any reason, the local clock is used
        /// instead, so _ServerToDay is always set.
        /// </summary>
        private void SetServerToDay()
        {
            try
            {
                dynamic cnv = HeadWrapper.HeadLink.ServerToDay;
                _ServerToDay = (DateTime)Convert.ToDateTime(cnv);
            }
            catch
            {
                _ServerToDay = DateTime.Now;
            }
        }

        /// <summary>
        /// Cards must be loaded before GetCardsForRegAsync runs. DB_VERSION is read again here so
        /// the version flag is correct even when this is called outside login.
        /// </summary>
        public async Task UpdateCacheAsync()
        {
            ExternalLogger.Write("UpdateCacheAsync ...", "UpdateCacheAsync");
            await GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync();
            GetAvailableCards();


            // Доступные группы документов для регистрации
            this.DB_VERSION = await GetDeloDbVersionAsync();
            var goodSedVer = BaseProvider.IsDBVerIsGreaterThan15_3(DB_VERSION);
            await GetCardsForRegAsync(goodSedVer);
            
            ExternalLogger.Write("UpdateCacheAsync ok", "UpdateCacheAsync");
        }

        /// <summary>
        /// Returns after a 10 ms delay and does not use obj.
        /// </summary>
        public async Task UpdateCacheAsync(object obj)
        {
            await Task.Delay(10);
        }

        /// <summary>
        /// Fills _AvailableCards and _userPermissions from the session's UserInfo object.
        /// </summary>
        private void GetAvailableCards()
        {
            ExternalLogger.Write("GetAvailableCards ...", "GetAvailableCards");
            dynamic uInfo = HeadWrapper.HeadLink.UserInfo;
            List<CardModel> cms = new List<CardModel>();
            int i = 0;
            // A CardCnt of 0 gives an empty _AvailableCards array.
            while (i < uInfo.CardCnt)
            {
                dynamic uc = uInfo.Card[i];
                CardModel cardModel = new CardModel(uc.CardIndex, Convert.ToBoolean(uc.Main));
                List<CardPermission> lperm = new List<CardPermission>();
                string[] arrPermissions = Enum.GetNames(typeof(CardPermission));
                foreach (var item in arrPermissions)
                {
                    // Each CardPermission member name is used as an indexer key on the card
                    // object, so enum names must match the card's flag names. If only W_DELO is
                    // true, the card ends up with the permissions [W_DELO].
                    if (Convert.ToBoolean(uc[item]))
                    {
                        // Parsing ignores case, so the name read back maps to the same member
                        // whatever its casing.
                        CardPermission cp = (CardPermission)Enum.Parse(typeof(CardPermission), item, true);
                        lperm.Add(cp);
                    }
                }
                cardModel._permissions = lperm.ToArray();
                cms.Add(cardModel);
                i++;
            }
            _AvailableCards = cms.ToArray();


            List<UserPermission> uperm = new List<UserPermission>();
            string[] arrUPermissions = Enum.GetNames(typeof(UserPermission));
            foreach (var item in arrUPermissions)
            {
                // User-level permissions follow the same name-as-key rule, read from the FuncList
                // object instead of a card.
                if (Convert.ToBoolean(uInfo.FuncList[item]))
                {
                    UserPermission up = (UserPermission)Enum.Parse(typeof(UserPermission), item, true);
                    uperm.Add(up);
                }
            }
            _userPermissions = uperm.ToArray();
            ExternalLogger.Write("GetAvailableCards ok", "GetAvailableCards");
        }


        /// <summary>
        /// Loads the registration cards. When weight sorting is enabled, it also gives every
        /// document group a weight.
        /// </summary>
        private async Task GetCardsForRegAsync(bool goodSedDbVer)
        {
            
            ExternalLogger.Write("GetCardsForRegAsync ... ", "GetCardsForRegAsync");
            await this.FillCardsForRegAsync(goodSedDbVer);

            // Проверяем включена ли сортировка по Весу для групп документов
            if (this.SortDocGroupsBySedWeight)
            {
                ExternalLogger.Write("Сортировка групп документов по весу включена", "GetCardsForRegAsync");

                // присваиваем весовые коэффиценты для групп документов
                this.FillSedListItems(this.CardsForRegistration.Select(x => x.Card.DCode).ToArray());
                ExternalLogger.Write("Присвоение весов ...", "GetCardsForRegAsync");
                foreach (var card in this.CardsForRegistration)
                {
                    // This query is deferred, so SedListItems is scanned again for each document
                    // group below.
                    var slis = this.SedListItems.Where(x => x.ListName == card.Card.DCode);
                    foreach (var item in card.DocGroups)
                    {
                        var slItem = slis.FirstOrDefault(x => x.ListName == card.Card.DCode && x.ItemIsn == item.Isn);
                        // A group with no matching list item gets weight 0. For example, a group
                        // with Isn 5 and no entry for its card and 5 ends up at 0.
                        item.Weight = slItem?.ItemWeight ?? 0;
                    }
                }
                ExternalLogger.Write("Присвоение весов ок", "GetCardsForRegAsync");
            }
            
            ExternalLogger.Write("GetCardsForRegAsync ок ", "GetCardsForRegAsync");
        }
    }
}
