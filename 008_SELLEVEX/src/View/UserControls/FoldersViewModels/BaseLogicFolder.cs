/*
 * Forms the shared base for folder view models. It holds bindable count titles, a filter over a
 * collection view, and helpers that remember the selected document by id and find it again after
 * the view changes. The save helpers write currentDocumentId and nextDocumentId, and the restore
 * helpers read currentDocumentId, so a save call must come before a restore call on the same view.
 * Setting DocumentListFilter runs save, view refresh and restore in that order through virtual
 * hooks. BaseFolderOut adds an outgoing document list and a signature check that compares a
 * fetched file and its signatures with hashes stored in the database, then displays them.
 */
using GarbeVio;
using SELLEVEX.View.Windows;
using SelleVex.Delo;
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    /// <summary>
    /// Derived folders must implement RefreshDocuments and may override the update, verify and
    /// selection hooks, whose base bodies do little or nothing.
    /// </summary>
    public abstract class BaseLogicFolder : BaseBindableViewModel
    {
        #region Command name = UpdateDocDetailsCommand

        /// <summary>
        /// Команда обновления данных документов при их отправке/получении
        /// </summary>
        public ICommand UpdateDocDetailsCommand { get; protected set; }

        /// <summary>
        /// Обновление данных документа
        /// </summary>
        public virtual void UpdateDocDetails()
        {
            // The base body only shows a message box and changes no data.
            MessageBox.Show("Метод не реализован.");
        }

        /// <summary>
        /// Команда проверки ЭЦП файла
        /// </summary>
        public ICommand VerifySigCommand { get; protected set; }

        /// <summary>
        /// Проверка ЭЦП выбранного файла
        /// </summary>
        public virtual Task VerifySigAsync()
        {
            // The base body is a no-op that finishes at once, so awaiting it on a folder that does
            // not override it does nothing.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Обновление списка документов папки из кэша
        /// </summary>
        public abstract void RefreshDocuments(FolderKinds folderKind);

        #endregion

        #region Binding TopDocsTitle

        /// <summary>
        /// Every title starts from its format with a count of 0. The formats with a single
        /// placeholder ignore the second argument, so "ДОКУМЕНТЫ [0]" is the initial text.
        /// </summary>
        private string _TopDocsTitle = string.Format(_topDocsTitleFormat, 0, 0);
        public string TopDocsTitle
        {
            get { return _TopDocsTitle; }
            set { SetPropertyCustom(ref _TopDocsTitle, value, nameof(TopDocsTitle)); }
        }

        #endregion

        #region Binding TopAcksTitle

        private string _TopAcksTitle = string.Format(_topAcksTitleFormat, 0, 0);
        public string TopAcksTitle
        {
            get { return _TopAcksTitle; }
            set { SetPropertyCustom(ref _TopAcksTitle, value, nameof(TopAcksTitle)); }
        }

        #endregion

        #region Binding TopDocsTitleS

        private string _TopDocsTitleS = string.Format(_topDocsTitleFormatS, 0, 0);
        public string TopDocsTitleS
        {
            get { return _TopDocsTitleS; }
            set { SetPropertyCustom(ref _TopDocsTitleS, value, nameof(TopDocsTitleS)); }
        }

        #endregion

        #region Binding TopAcksTitleS

        private string _TopAcksTitleS = string.Format(_topAcksTitleFormatS, 0, 0);
        public string TopAcksTitleS
        {
            get { return _TopAcksTitleS; }
            set { SetPropertyCustom(ref _TopAcksTitleS, value, nameof(TopAcksTitleS)); }
        }

        #endregion

        #region Binding FilesTitle

        private string _FilesTitle = string.Format(_filesTitleFormat, 0, 0);
        public virtual string FilesTitle
        {
            get { return _FilesTitle; }
            set { SetPropertyCustom(ref _FilesTitle, value, nameof(FilesTitle)); }
        }

        #endregion

        #region Binding DocReceiptsTitle

        private string _DocReceiptsTitle = string.Format(_docReceiptsTitleFormat, 0, 0);
        public string DocReceiptsTitle
        {
            get { return _DocReceiptsTitle; }
            set { SetPropertyCustom(ref _DocReceiptsTitle, value, nameof(DocReceiptsTitle)); }
        }

        #endregion

        /// <summary>
        /// These formats are protected so derived folders can rebuild the titles with real counts.
        /// The ones ending in S take a second count for hidden items.
        /// </summary>
        protected const string _topDocsTitleFormat = "ДОКУМЕНТЫ [{0}]";
        protected const string _topAcksTitleFormat = "КВИТАНЦИИ [{0}]";
        protected const string _topDocsTitleFormatS = "ДОКУМЕНТЫ [{0}] СКРЫТЫЕ [{1}]";
        protected const string _topAcksTitleFormatS = "КВИТАНЦИИ [{0}] СКРЫТЫЕ [{1}]";
        protected const string _filesTitleFormat = "ФАЙЛЫ [{0}]";
        protected const string _docReceiptsTitleFormat = "КВИТАНЦИИ [{0}]";

        /// <summary>
        /// Текущий документ
        /// </summary>
        protected int currentDocumentId = 0;

        /// <summary>
        /// Установка следующего документа
        /// </summary>
        protected int nextDocumentId = 0;

        /// <summary>
        /// Кол-во документов
        /// </summary>
        public string DocCount { get; private set; } = "[0]";

        /// <summary>
        /// Must be assigned before DocumentListFilter is set, because the filter setter calls
        /// Refresh on it without a null check.
        /// </summary>
        public ICollectionView _DocumentListICollView { get; set; }

        #region DocumentListFilter
        private string _documentListFilter;
        public string DocumentListFilter
        {
            get { return _documentListFilter; }
            set
            {
                // The selection is captured before the filter changes, while the view still shows
                // the old set of items.
                SaveSelectedItemBeforeFiltration();

                SetPropertyCustom(ref _documentListFilter, value, nameof(DocumentListFilter));
                // Refresh reapplies the view's filter, which is how the new filter text takes
                // effect.
                _DocumentListICollView.Refresh();

                TryRestoreLastSelectedItemAfterFiltration();
            }
        }
        #endregion

        #region Методы установки концевых заголовков

        /// <summary>
        /// Gives "[x / y]", for example SetDocCount(3, 10) yields "[3 / 10]". The one-argument
        /// overload gives "[x]".
        /// </summary>
        protected void SetDocCount(int x, int y)
        {
            DocCount = string.Format("[{0} / {1}]", x, y);
        }

        protected void SetDocCount(int x)
        {
            DocCount = string.Format("[{0}]", x);
        }

        #endregion

        #region SaveSelectedItemBeforeFiltration
        /// <summary>
        /// Hook called by the filter setter. The base does nothing; derived folders can call
        /// SaveSelectedItemIdBeforeFiltration here.
        /// </summary>
        protected virtual void SaveSelectedItemBeforeFiltration()
        {
        }
        #endregion

        #region TryRestoreLastSelectedItemAfterFiltration
        /// <summary>
        /// Hook called after the view refresh. Derived folders can use
        /// TryRestoreSelectedIdAfterFiltration here to reselect the remembered item.
        /// </summary>
        protected virtual void TryRestoreLastSelectedItemAfterFiltration()
        {
        }
        #endregion


        #region Методы "перебора документов"

        /// <summary>
        /// Records the selected id and the id that follows it in view order. For view ids 5, 7, 9
        /// and selected 7, current becomes 7 and next becomes 9. Selecting 9 gives current 9 and
        /// next 0. A null selection resets both to 0.
        /// </summary>
        protected void SaveSelectedItemId<T>(T selectedItem, ICollectionView view) where T : class, IIdentityContainer
        {
            if (selectedItem == null)
            {
                currentDocumentId = 0;
                nextDocumentId = 0;
            }
            else
            {
                var flag = false;

                // Iteration follows the view's filtered and sorted order, not the order of the
                // underlying collection.
                foreach (T t in view)
                {
                    if (t.Id == selectedItem.Id)
                    {
                        currentDocumentId = t.Id;
                        flag = true;
                    }
                    else if (flag)
                    {
                        nextDocumentId = t.Id;
                        return;
                    }
                }

                // Reached when the selected item is last or absent from the view. If it is absent,
                // currentDocumentId keeps its previous value.
                nextDocumentId = 0;
            }
        }

        /// <summary>
        /// Same walk as SaveSelectedItemId, except that a null selection leaves both stored ids
        /// untouched. A selection lost during filtering therefore does not erase the remembered id.
        /// </summary>
        protected void SaveSelectedItemIdBeforeFiltration<T>(T selectedItem, ICollectionView view) where T : class, IIdentityContainer
        {
            if (selectedItem == null)
            { }
            else
            {
                var flag = false;

                foreach (T t in view)
                {
                    if (t.Id == selectedItem.Id)
                    {
                        currentDocumentId = t.Id;
                        flag = true;
                    }
                    else if (flag)
                    {
                        nextDocumentId = t.Id;
                        return;
                    }
                }

                nextDocumentId = 0;
            }
        }

        /// <summary>
        /// Returns the item whose id matches currentDocumentId, taken from items rather than the
        /// view. It returns null if the view is empty or no view item matches.
        /// </summary>
        protected T TryRestoreSelectedId<T>
            (ObservableCollection<T> items, ICollectionView itemsCollectionView) where T : class, IIdentityContainer
        {
            T item = null;
            foreach (T cvi in itemsCollectionView)
            {
                if (currentDocumentId == 0)
                {
                    // With no remembered id, the last item of the whole collection is returned,
                    // even if the filter hides it. This happens only when the view has at least
                    // one item.
                    item = items.LastOrDefault();
                    break;
                }
                else if (cvi.Id == currentDocumentId)
                {
                    // The object is looked up again in items by id, so the returned instance is
                    // the one held in the observable collection.
                    item = items.FirstOrDefault(x => x.Id == cvi.Id);
                    break;
                }
            }

            return item;
        }

        /// <summary>
        /// Like TryRestoreSelectedId, but with no remembered id it moves the view's current
        /// position to its first item and returns that. An empty view yields null.
        /// </summary>
        protected T TryRestoreSelectedLastSelected<T>
            (ObservableCollection<T> obsColl, ICollectionView iCollView) where T : class, IIdentityContainer
        {
            T item = null;

            if (currentDocumentId == 0)
            {
                iCollView.MoveCurrentToFirst();
                item = iCollView.CurrentItem as T;
            }
            else
            {
                foreach (T cvi in iCollView)
                {
                    if (cvi.Id == currentDocumentId)
                    {
                        item = obsColl.FirstOrDefault(x => x.Id == cvi.Id);
                        break;
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Lookup only, with no fallback. Null means the remembered item did not survive the
        /// filter.
        /// </summary>
        protected T TryRestoreSelectedIdAfterFiltration<T>
            (ObservableCollection<T> items, ICollectionView itemsCollectionView) where T : class, IIdentityContainer
        {
            T item = null;
            foreach (T cvi in itemsCollectionView)
            {
                if (cvi.Id == currentDocumentId)
                {
                    item = items.FirstOrDefault(x => x.Id == cvi.Id);
                    break;
                }
            }

            return item;
        }

        /// <summary>
        /// Returns the position of selectedItem in view order. If the item is not found, it returns
        /// the number of items in the view, one past the end. selectedItem must not be null when
        /// the view has items.
        /// </summary>
        public int GetSelectedIndex<T>(T selectedItem, ICollectionView view) where T : class, IIdentityContainer
        {
            var index = 0;
            foreach (T t in view)
            {
                if (t.Id == selectedItem.Id)
                {
                    break;
                }

                index++;
            }

            return index;
        }

        /// <summary>
        /// Moves the view's current position as a side effect. It falls back to the last item when
        /// index is past the end, so for a 3-item view, index 3 or 10 both give the third item.
        /// </summary>
        public T GetByIndex<T>(int index, ICollectionView view) where T : class, IIdentityContainer
        {
            try
            {
                view.MoveCurrentToPosition(index);
                // A position equal to the count moves past the last item and leaves CurrentItem
                // null, so the last item is used instead.
                if (view.CurrentItem == null) view.MoveCurrentToLast();
            }
            catch
            {
                // Positions below -1 or above the count throw, and they end up on the last item
                // too.
                view.MoveCurrentToLast();
            }

            // On an empty view CurrentItem stays null and null is returned.
            return ((T)view.CurrentItem);
        }

        #endregion
    }

    public abstract class BaseFolderOut : BaseLogicFolder
    {
        /// <summary>
        /// Коллекция всех отображаемых документов в папке
        /// </summary>
        public ObservableCollection<DocOut> DocumentList { get; set; }

        /// <summary>
        /// fileId keys the local database records, while fileIsn and rcIsn identify the file and
        /// its owner at the provider. A hash mismatch only warns; the signatures are displayed
        /// either way.
        /// </summary>
        protected async Task VerifySigInternalAsync(int fileId, int fileIsn, int rcIsn)
        {
            MainWindow.Instance.ProgressBarView.SetText("Ожидайте...");
            // The UI is locked here and always unlocked in finally, even when a step throws.
            MainWindow.Instance.ChangeUiForUpdateData(true);

            try
            {
                //загрузка данных кв из БД
                var db_out_file = Out_File_Repository.SelectFileById(fileId);
                var db_out_edses = Out_Eds_Repository.SelectEdsesByFileId(fileId);

                //получение информации по документу
                var files = await Hatiko.CurrentProvider.GetFileListAsync(rcIsn, true);
                // A missing fileIsn leaves file null, and the later file.Sigs access throws into
                // the catch below.
                var file = files.FirstOrDefault(x => x.Isn == fileIsn);

                //выгрузка файла
                var fPath = await Hatiko.CurrentProvider.UnloadFileAsync(
                    rcIsn, fileIsn, SharedSettings.FolderTemp, true);

                var dataChangedRate = 0;

                //выполнение проверок целостности (файл)
                var fileHash = VellaDor.BeltCalculator.CalcBeltOfFile(fPath);
                // The stored hash is compared ignoring case. Each failed check adds 1, so the rate
                // ranges from 0 to 2.
                if (!fileHash.EqualsIgnoreCase(db_out_file.Hash)) dataChangedRate += 1;

                //выполнение проверок целостности (эцп)
                var edsHashesFromDB = db_out_edses
                    .Select(x => x.Hash)
                    .OrderBy(x => x)
                    .ToArray();

                var dbIsns = db_out_edses.Select(x => x.Isn).ToArray();

                // Only signatures whose Isn is recorded locally are compared. A signature added
                // remotely after sending is ignored, while a stored one that is missing or changed
                // makes the sorted sequences differ.
                var edsHashesFromRC1 = file.Sigs
                    .Where(x => dbIsns.Contains(x.Isn))
                    .Select(x => x.Content)
                    .ToArray();

                var edsHashesFromRC = new List<string>();
                foreach (var edsContent in edsHashesFromRC1)
                {
                    var beltHash = VellaDor.BeltCalculator.CalcBeltOfContent(edsContent);
                    edsHashesFromRC.Add(beltHash);
                }

                //если не совпали массивы => данные были изменены
                var equals = edsHashesFromRC.OrderBy(x => x).SequenceEqual(edsHashesFromDB);
                // Both sides were sorted, so the comparison does not depend on signature order.
                if (!equals) dataChangedRate += 1;

                // The warning is shown once whether the file hash, the signature set or both
                // changed.
                if (dataChangedRate != 0)
                {
                    ("Отправленные файл/ЭЦП были изменены в СЭД после отправки.").ShowWarning("Внимание");
                }

                //формирование эцп в файлах
                var sigs = new string[file.Sigs.Length];
                // Every remote signature is written out, including ones absent from the database.
                // Each gets a new Guid-named .p7s file in the temp folder, and its Base64 content
                // is decoded to bytes.
                for (int i = 0; i < file.Sigs.Length; i++)
                {
                    var sigBytesPath = Path.Combine(SharedSettings.FolderTemp, string.Format("{0}.p7s", Guid.NewGuid()));
                    sigs[i] = sigBytesPath;
                    File.WriteAllBytes(sigBytesPath, Convert.FromBase64String(file.Sigs[i].Content));
                }

                //просмотр эцп
                VellaDor.CryptAPI.Avest.WindowHelper.ShowPkcsMessageInfo(
                    MainWindow.Instance, fPath, file.DescriptFull, sigs,
                     VellaDor.AvCmVerifySignFlag.DEFAULT
                     );
            }
            catch (Exception ex)
            {
                // Any failure in fetching, hashing, decoding or display is reported through the
                // root exception message.
                ex.GetRootMessage().ShowError("Ошибка");
            }
            finally
            {
                // Restores the UI in reverse order of the setup at the start.
                MainWindow.Instance.ChangeUiForUpdateData(false);
                MainWindow.Instance.ProgressBarView.RestoreText();
            }
        }
    }
}
