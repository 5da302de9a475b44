/*
 * Entry in the main navigation menu. It pairs a group title and caption with a folder type, folder
 * kind and zone kind. Zones that can be refreshed get a visible button and a tooltip, and their
 * image command forces the main window to reload outgoing or incoming data. OriginalGroupTitle is
 * captured once so that suffixes such as counters can be swapped without piling up.
 */
using DravoLio;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using System;
using System.Windows;

namespace SELLEVEX
{
    public sealed class MainMenuItem
        : BaseBindableViewModel
    {
        /// <summary>
        /// Read-only after construction; AddGroupTitle always builds from this value.
        /// </summary>
        public readonly string OriginalGroupTitle;
        private Visibility _UpdateButtonVisibility;
        private string _GroupTitle;
        private string _Caption;
        private string buttonTooltip;
        private Type _FolderType;
        private FolderKinds _FolderKind;
        private ZoneKinds _ZoneKind;
        private string _TotalCount;



        public System.Windows.Input.ICommand RefreshDataByImgCommand
        {
            get;
            set;
        }



        #region /// К О Н С Т Р У К Т О Р Ы ///
        public MainMenuItem(
            string groupTitle,
            string caption,
            Type folderType,
            FolderKinds folderKind,
            bool zoneUpdater,
            ZoneKinds zoneKind)
        {
            this.OriginalGroupTitle = groupTitle;
            this.GroupTitle = groupTitle;
            this.Caption = caption;
            this.FolderType = folderType;
            this.FolderKind = folderKind;
            // Hidden rather than Collapsed, so the button keeps its layout space even when it is
            // not shown.
            this.UpdateButtonVisibility = zoneUpdater ? Visibility.Visible : Visibility.Hidden;
            this.ZoneKind = zoneKind;
            // Without zoneUpdater the tooltip is never assigned and stays null.
            if (zoneUpdater)
                this.ButtonTooltip = zoneKind == ZoneKinds._0_Исходящие ? "Обновить \"Для отправки\"" : "Обновить \"Для регистрации\"";

            this.RefreshDataByImgCommand = new EdRelayCommand(async (x) => await RefreshDataByImgAsync());
        }
        #endregion



        #region /// С В О Й С Т В А ///
        public Visibility UpdateButtonVisibility
        {
            get { return _UpdateButtonVisibility; }
            set { SetPropertyCustom(ref _UpdateButtonVisibility, value); }
        }

        public string GroupTitle
        {
            get { return _GroupTitle; }
            set { SetPropertyCustom(ref _GroupTitle, value); }
        }

        public string Caption
        {
            get { return _Caption; }
            set { SetPropertyCustom(ref _Caption, value); }
        }

        public string ButtonTooltip
        {
            get { return buttonTooltip; }
            set { SetPropertyCustom(ref buttonTooltip, value); }
        }

        public Type FolderType
        {
            get { return _FolderType; }
            set { SetPropertyCustom(ref _FolderType, value); }
        }

        public FolderKinds FolderKind
        {
            get { return _FolderKind; }
            set { SetPropertyCustom(ref _FolderKind, value); }
        }

        public ZoneKinds ZoneKind
        {
            get { return _ZoneKind; }
            set { SetPropertyCustom(ref _ZoneKind, value); }
        }

        public string TotalCount
        {
            get { return _TotalCount; }
            set { SetPropertyCustom(ref _TotalCount, value); }
        }
        #endregion



        /// <summary>
        /// The visibility check makes the command do nothing for menu items that have no refresh
        /// button. The outgoing zone reloads LogicFolderKind.Out_ToSend, and every other zone reloads
        /// LogicFolderKind.In_ToRegister.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshDataByImgAsync()
        {
            if (UpdateButtonVisibility == Visibility.Visible)
            {
                if (ZoneKind == ZoneKinds._0_Исходящие)
                    await View.Windows.MainWindow.Instance.ForceUpdateAsync(LogicFolderKind.Out_ToSend);
                else
                    await View.Windows.MainWindow.Instance.ForceUpdateAsync(LogicFolderKind.In_ToRegister);
            }
        }

        /// <summary>
        /// Replaces any earlier suffix rather than adding to it. With "Inbox" as the original, "
        /// (5)" gives "Inbox (5)", and a later " (2)" gives "Inbox (2)".
        /// </summary>
        public void AddGroupTitle(string adds)
        {
            this.GroupTitle = this.OriginalGroupTitle + adds;
        }
    }
}
