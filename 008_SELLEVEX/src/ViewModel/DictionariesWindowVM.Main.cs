/*
 * The dictionaries window: shows the NCES dictionaries kept locally (organizations, administrative
 * procedures, document kinds, file types) with their files, downloads each of them again from the
 * router (DictionaryLogic.Download_*), shows beside a selected organization or procedure the SED
 * organizations that carry its SMDO code, beside the document kinds the SED rubrics "СМДО_<kind>",
 * and marks the SED organizations of NCES subscribers working in "Электронное дело" (PartTwoAsync).
 * While an operation runs the window is disabled; closing it cancels the operation.
 */
using DravoLio;
using GarbeVio;
using SylaVia;
using SelleVex.Delo;
using SelleVex.Dictionaries;
using SelleVex.jalneLio;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SELLEVEX.ViewModel
{
    internal sealed partial class DictionariesWindowVM
    {
        /// <summary>
        /// The window is disabled while an operation runs, so a second command cannot start until
        /// the first one finishes.
        /// </summary>
        private readonly Window _owner;
        /// <summary>
        /// The token source exists only while RunAsync runs; at other times it is null, and
        /// CanselOperation does nothing.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private string _statusBarText = string.Empty;
        private Subscriber _selectedOrganization;
        private AdministrativeProcedure _selectedAdminProc;
        private DocumentType _sprSelectedDocumentType;

        /// <param name="owner">Окно справочников</param>
        /// <param name="isInitializationMode">Окно открыто при запуске, т.к. не хватает справочников</param>
        public DictionariesWindowVM(Window owner, bool isInitializationMode)
        {
            _owner = owner;

            // The async lambdas hand their work to RunAsync, which catches and reports the errors.
            UpdateOrganizationsCommand = new EdRelayCommand(async x => await RunAsync("обновления справочника организаций", UpdateOrganizationsAsync));
            UpdateAdminProcsCommand = new EdRelayCommand(async x => await RunAsync("обновления справочника административных процедур", UpdateAdminProcsAsync));
            UpdateDocKindsCommand = new EdRelayCommand(async x => await RunAsync("обновления справочника видов документов", UpdateDocKindsAsync));
            UpdateFileTypesCommand = new EdRelayCommand(async x => await RunAsync("обновления справочника типов файлов", UpdateFileTypesAsync));
            // Marking SED organizations is possible only once the organizations dictionary is
            // loaded.
            SyncOrganizationsCommand = new EdRelayCommand(async x => await RunAsync("отметки организаций в СЭД", SyncOrganizationsAsync),
                x => DictionaryLogic.IsLoaded_Organizations);
        }

        #region Commands
        public ICommand UpdateOrganizationsCommand { get; }
        public ICommand UpdateAdminProcsCommand { get; }
        public ICommand UpdateDocKindsCommand { get; }
        public ICommand UpdateFileTypesCommand { get; }
        public ICommand SyncOrganizationsCommand { get; }
        #endregion

        #region Bindings

        /// <summary>
        /// Название выполняемой операции (для вопроса при закрытии окна)
        /// </summary>
        public string MessagePart { get; private set; } = string.Empty;

        public string StatusBarText
        {
            get => _statusBarText;
            set => SetPropertyCustom(ref _statusBarText, value);
        }

        public List<DictionaryNcesInfoView> DictionaryInfos { get; private set; }

        public List<Subscriber> Organizations { get; private set; }

        public Subscriber SelectedOrganization
        {
            get => _selectedOrganization;
            set
            {
                SetPropertyCustom(ref _selectedOrganization, value);
                // Fire and forget. FillSedOrganizationsAsync catches its own errors, and a null
                // selection yields an empty list.
                _ = FillSedOrganizationsAsync(value?.smdoCode, false);
            }
        }

        /// <summary>
        /// Организации СЭД с кодом СМДО выбранной организации НЦЭУ
        /// </summary>
        public List<OrganizModelView> SedOrganizations { get; private set; }

        public List<AdministrativeProcedure> AdminProcs { get; private set; }

        public AdministrativeProcedure SelectedAdminProc
        {
            get => _selectedAdminProc;
            set
            {
                SetPropertyCustom(ref _selectedAdminProc, value);
                // Same lookup as for organizations, but with forAdminProc true the result goes to
                // ApsInSed.
                _ = FillSedOrganizationsAsync(value?.SmdoCode, true);
            }
        }

        /// <summary>
        /// Организации СЭД с кодом СМДО выбранной АП
        /// </summary>
        public List<OrganizModelView> ApsInSed { get; private set; }

        public List<DocumentType> DocKinds { get; private set; }

        public DocumentType SprSelectedDocumentType
        {
            get => _sprSelectedDocumentType;
            set => SetPropertyCustom(ref _sprSelectedDocumentType, value);
        }

        /// <summary>
        /// Рубрики СЭД "СМДО_..." вершины "СМДО_Виды документов"
        /// </summary>
        public List<RubricModel> SedDocKinds { get; private set; }

        public List<FileType> FileTypes { get; private set; }

        #endregion

        public async Task InitAsync()
        {
            // Dictionaries are filled first. On this call MarkDocKindsInSed returns early because
            // SedDocKinds is still null, and FillSedDocKindsAsync marks DocKinds once the rubrics
            // are read.
            FillFromDictionaries();
            await RunAsync("чтения видов документов СЭД", FillSedDocKindsAsync);
        }

        /// <summary>
        /// Очистка строки состояния
        /// </summary>
        public void ClearSbt()
        {
            StatusBarText = string.Empty;
        }

        public void CanselOperation()
        {
            _tokenSource?.Cancel();
        }

        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // If another handler has already cancelled the closing, the running operation keeps
            // going.
            if (!e.Cancel)
                CanselOperation();
        }

        private void FillFromDictionaries()
        {
            // The lists are re-read from DictionaryLogic after every download. Change
            // notifications are raised once at the end, after all of them are set.
            Organizations = DictionaryLogic.NcesOrganizationsList.ToList();
            AdminProcs = DictionaryLogic.NcesAPList.ToList();
            DocKinds = DictionaryLogic.NcesDocKindList.ToList();
            FileTypes = DictionaryLogic.NcesFileTypeList.ToList();
            // Reapplies the SED marks to the list just read. It does nothing until the SED rubrics
            // have been loaded.
            MarkDocKindsInSed();

            DictionaryInfos = new List<DictionaryNcesInfoView>
            {
                InfoOf("Организации", DictionaryTypeKind.Organizations, DictionaryLogic.IsLoaded_Organizations, DictionaryLogic.OrgDictionaryDate),
                InfoOf("Административные процедуры", DictionaryTypeKind.UsvcService, DictionaryLogic.IsLoaded_Usvc, DictionaryLogic.ApDictionaryDate),
                InfoOf("Виды документов", DictionaryTypeKind.DocTypes, DictionaryLogic.IsLoaded_DocTypes, DictionaryLogic.DocKindDictionaryDate),
                InfoOf("Типы файлов", DictionaryTypeKind.FileTypes, DictionaryLogic.IsLoaded_FileTypes, DictionaryLogic.FileTypeDictionaryDate)
            };

            OnPropertyChanged(nameof(Organizations));
            OnPropertyChanged(nameof(AdminProcs));
            OnPropertyChanged(nameof(DocKinds));
            OnPropertyChanged(nameof(FileTypes));
            OnPropertyChanged(nameof(DictionaryInfos));
        }

        private static DictionaryNcesInfoView InfoOf(string kind, DictionaryTypeKind dtk, bool isLoaded, string date)
        {
            string path = DictionaryHelper.GetFullPath(dtk);
            // A missing file gives a null size, while the path and the load state are still shown.
            long? size = File.Exists(path) ? new FileInfo(path).Length : null;
            return new DictionaryNcesInfoView(kind, path, isLoaded ? "Загружен " + date : "Не загружен", size);
        }

        private void MarkDocKindsInSed()
        {
            if (SedDocKinds == null)
                return;

            foreach (var dk in DocKinds)
                dk.IsExistInSed = SedDocKinds.Any(r => r.Name.EqualsIgnoreCase("СМДО_" + dk.name));
        }

        /// <summary>
        /// Запуск операции: окно недоступно, пока она выполняется; ошибка - в сообщение
        /// </summary>
        private async Task RunAsync(string messagePart, Func<CancellationToken, Task> operation)
        {
            // MessagePart keeps the name of the last operation after it finishes, because nothing
            // resets it.
            MessagePart = messagePart;
            // A new token source is created for each run. Overlapping runs cannot happen because
            // the owner window is disabled below.
            _tokenSource = new CancellationTokenSource();
            _owner.IsEnabled = false;
            StatusBarText = "Выполняется операция " + messagePart + "...";
            try
            {
                await operation(_tokenSource.Token);
            }
            catch (Exception ex)
            {
                StatusBarText = string.Empty;
                DictionaryLogger.Instance.Write($"Ошибка {messagePart}: {ex.GetRootMessage()}", nameof(RunAsync));
                // The error is logged and shown, and the "in progress" status text is cleared. A
                // cancellation that surfaces as an exception is reported here as well.
                DialogFactory.ShowMessage($"Ошибка {messagePart}: {ex.GetRootMessage()}", MelviliaMsgBoxFlags.Error);
            }
            finally
            {
                // Cleared in finally, so a cancel request after the operation has ended does
                // nothing.
                _tokenSource = null;
                _owner.IsEnabled = true;
            }
        }

        private async Task UpdateOrganizationsAsync(CancellationToken ct)
        {
            bool ok = await DictionaryLogic.Download_OrgsAsync(_tokenSource);
            // The lists are refreshed whether or not the download succeeded, so the window shows
            // whatever is now on disk.
            FillFromDictionaries();
            StatusBarText = ok ? $"Справочник организаций обновлён: {Organizations.Count}" : "Справочник организаций не обновлён";
        }

        private async Task UpdateAdminProcsAsync(CancellationToken ct)
        {
            bool ok = await DictionaryLogic.Download_UsvcAsync();
            FillFromDictionaries();
            StatusBarText = ok ? $"Справочник административных процедур обновлён: {AdminProcs.Count}" : "Справочник административных процедур не обновлён";
        }

        private async Task UpdateDocKindsAsync(CancellationToken ct)
        {
            // The synchronous download runs on the thread pool so the window stays responsive.
            bool ok = await Task.Run(() => DictionaryLogic.Download_DocTypes());
            FillFromDictionaries();
            StatusBarText = ok ? $"Справочник видов документов обновлён: {DocKinds.Count}" : "Справочник видов документов не обновлён";
        }

        private async Task UpdateFileTypesAsync(CancellationToken ct)
        {
            bool ok = await Task.Run(() => DictionaryLogic.Download_FileTypes());
            FillFromDictionaries();
            StatusBarText = ok ? $"Справочник типов файлов обновлён: {FileTypes.Count}" : "Справочник типов файлов не обновлён";
        }

        private async Task SyncOrganizationsAsync(CancellationToken ct)
        {
            int count = await PartTwoAsync(0, _tokenSource);
            // After a cancellation the status shows that the operation was interrupted instead of
            // the count.
            StatusBarText = ct.IsCancellationRequested
                ? "Операция прервана пользователем"
                : $"Изменено организаций в СЭД: {count}";
        }

        private async Task FillSedDocKindsAsync(CancellationToken ct)
        {
            // Only rubrics whose names start with "СМДО_" are kept, and these are what
            // MarkDocKindsInSed compares against.
            SedDocKinds = (await SqlQueriesCustom.GetRubricListAsync("СМДО_Виды документов"))
                .Where(x => x.Name.StartsWith("СМДО_")).ToList();
            MarkDocKindsInSed();
            OnPropertyChanged(nameof(SedDocKinds));
            OnPropertyChanged(nameof(DocKinds));
            // Clears the "in progress" text that RunAsync set, since this operation has no result
            // message of its own.
            StatusBarText = string.Empty;
        }

        private async Task FillSedOrganizationsAsync(string smdoCode, bool forAdminProc)
        {
            // Starts empty, so an empty code or a failed query clears the grid instead of leaving
            // the previous selection's organizations.
            List<OrganizModelView> list = new List<OrganizModelView>();
            try
            {
                if (!string.IsNullOrEmpty(smdoCode))
                    list = (await Hatiko.CurrentProvider.GetOrganizationListAsync(SearchCondition.SmdoCode, smdoCode))
                        .Select(x => new OrganizModelView(x)).ToList();
            }
            catch (Exception ex)
            {
                StatusBarText = "Ошибка чтения организаций СЭД: " + ex.GetRootMessage();
            }

            // The flag decides which list and which binding receive the result.
            if (forAdminProc)
            {
                ApsInSed = list;
                OnPropertyChanged(nameof(ApsInSed));
            }
            else
            {
                SedOrganizations = list;
                OnPropertyChanged(nameof(SedOrganizations));
            }
        }
    }
}
