/*
 * Shows registered incoming documents from the shared BaseDataList<ListInRegistered, DocIn> store
 * as a filterable list. The constructor wires up the commands and puts a text filter on the
 * default collection view of DocumentList. RefreshDocuments rebuilds DocumentList from one of two
 * sender groups, chosen by TempUpdater.ShowAP, and then updates the titles and counts. The
 * selection is saved before each rebuild and restored after it, and UpdateDocDetails reloads
 * addresses and receipts for the selected document.
 */
using DravoLio;
using System;
using System.Collections.Generic;
using System.Linq;
using GarbeVio;
using SelleVex.Controller;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;

namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    internal sealed class Folder_6_In_Registered_ViewModel : BaseFolderInExtended
    {
        public Folder_6_In_Registered_ViewModel()
        {
            // Both commands are enabled only while something is selected, so UpdateDocDetails and
            // VerifySigAsync can assume a non-null selection.
            UpdateDocDetailsCommand = new EdRelayCommand(x => UpdateDocDetails(), x => SelectedDocument != null);
            VerifySigCommand = new EdRelayCommand(async x => await VerifySigAsync(), x => SelectedFile != null);
            DocumentList = new System.Collections.ObjectModel.ObservableCollection<DocIn>();
            FileList = new System.Collections.ObjectModel.ObservableCollection<In_File_ViewModel>();
            ReceiptList = new System.Collections.ObjectModel.ObservableCollection<Receipt_ViewModel>();
            _DocumentListICollView = System.Windows.Data.CollectionViewSource.GetDefaultView(DocumentList);
            // An empty filter shows every row. Otherwise a row stays when any listed field,
            // including PackageId and MessageGuid as text, contains the filter through
            // ContainsIgnoreCase; for example, filter "ap1" keeps a row whose SenderCode is
            // "AP17".
            _DocumentListICollView.Filter = x => string.IsNullOrEmpty(DocumentListFilter) || ((((DocIn)x).SedRegnum.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).SenderCode.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).SenderName.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).RegNumber.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).Contents.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).Confident.ContainsIgnoreCase(DocumentListFilter) || ((DocIn)x).PackageId.ToString().ContainsIgnoreCase(DocumentListFilter)) || ((DocIn)x).MessageGuid.ToString().ContainsIgnoreCase(DocumentListFilter));

        }

        public override void Init()
        {
        }

        public override void RefreshDocuments(FolderKinds folderKind)
        {
            // The selection is recorded before DocumentList is cleared, so the restore at the end
            // can reselect the same item.
            SaveSelectedItemId(SelectedDocument, _DocumentListICollView);
            FileList.Clear();
            ReceiptList.Clear();
            MessageType = string.Empty;
            FilesTitle = string.Format(_filesTitleFormat, 0);
            DocReceiptsTitle = $"КВИТАНЦИИ [{0}]";

            // The two queries split the store into complementary groups: a SenderCode starting
            // with "AP" or equal to "Orgoais" goes to localDocListOais, and anything else goes to
            // localDocListOld.
            List<DocIn> localDocListOld = BaseDataList<ListInRegistered, DocIn>.Instance.Data.Where(x => !x.SenderCode.StartsWithIgnoreCase("AP") && !x.SenderCode.EqualsIgnoreCase("Orgoais")).ToList();
            List<DocIn> localDocListOais = BaseDataList<ListInRegistered, DocIn>.Instance.Data.Where(x => x.SenderCode.StartsWithIgnoreCase("AP") || x.SenderCode.EqualsIgnoreCase("Orgoais")).ToList();

            List<DocIn> selLocalDocList = TempUpdater.ShowAP ? localDocListOais : localDocListOld;

            DocumentList.Clear();

            foreach (DocIn d in selLocalDocList)
            {
                if (TempUpdater.ShowOnlyCurrentUserRecords)
                {
                    if (d.UserIdMelvilia == SharedSettings.Current.UserId)
                    {
                        DocumentList.Add(d);
                    }
                }
                else
                {
                    DocumentList.Add(d);
                }
            }

            // Hidden documents are counted over the whole store, both sender groups together, and
            // narrowed to the current user only when the user-only option is on.
            int countHidden = TempUpdater.ShowOnlyCurrentUserRecords ?
                BaseDataList<ListInRegistered, DocIn>.Instance.Data.Count(x => x.HiddenLevel == HiddenLevelKind.Скрытый && x.UserIdMelvilia == SharedSettings.Current.UserId) :
                BaseDataList<ListInRegistered, DocIn>.Instance.Data.Count(x => x.HiddenLevel == HiddenLevelKind.Скрытый);

            TopDocsTitle = string.Format(_topDocsTitleFormat, DocumentList.Count, countHidden);

            // With the licence flag set, both group sizes are reported; otherwise only the non-AP
            // group size is.
            if (LicenseChecker.Contains_OAIS_ANY)
                SetDocCount(localDocListOld.Count, localDocListOais.Count);
            else
                SetDocCount(localDocListOld.Count);

            SelectedDocument = this.TryRestoreSelectedLastSelected(DocumentList, _DocumentListICollView);
        }

        public override void UpdateDocDetails()
        {
            // First throws if the selected Id is no longer in DocumentList.
            DocIn localDocIn = DocumentList.First(x => x.Id == SelectedDocument.Id);
            BaseDataList<ListInRegistered, DocIn>.Instance.UpdateAddrsAndReceipts(localDocIn);
            SelectedDocument = localDocIn;
            OnPropertyChanged(nameof(ReceiptList));
        }
    }
}
