/*
 * Lets the user pick departments from a tree built from a chosen department list and collect them
 * into a target list for a dialog. SetProvider must run before Init, because Init and every tree
 * load call the stored provider. Init fetches the user lists and selects the first one. The
 * SelectedUserList notification then rebuilds SourceNodes by fetching each root and recursing
 * through its children. The commands move tree items into TargetList, remove them, and close the
 * dialog with a true result.
 */
using EdModels;
using DravoLio;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SylaVia
{
    internal sealed class SelectDepFromListsWindowV2_ViewModel : EdBaseViewModel
    {
        /// <summary>
        /// Provider for all list and department queries; null until SetProvider is called.
        /// </summary>
        private IDeloProvider _idp;
        private DpUserListItem _SelectedUserList;
        private Department_CL _SelectedTargetItem;
        private Boolean _InLoading;
        private Boolean _IsWinEnabled;
        private Window _w;

        #region Commands
        public ICommand AddItemCommand { get; set; }
        public ICommand DelItemCommand { get; set; }
        public ICommand AcceptCommand { get; set; }
        #endregion

        public SelectDepFromListsWindowV2_ViewModel()
        {
            SourceNodes = new ObservableCollection<BindableTreeNode<Department_CL>>();
            TargetList = new ObservableCollection<Department_CL>();
            // Add is enabled only while some node anywhere in the tree is selected; Accept only
            // once the target list holds at least one department.
            AddItemCommand = new EdRelayCommand(x => { this.AddItem(); }, x => this.GotSelectedSource());
            DelItemCommand = new EdRelayCommand(x => { this.DelItem(); }, x => this.SelectedTargetItem != null);
            AcceptCommand = new EdRelayCommand(x => { this.Accept(); }, x => this.TargetList.Count > 0);
        }

        public List<DpUserListItem> UserLists { get; set; }
        public DpUserListItem SelectedUserList { get => _SelectedUserList; set => SetPropertyCustom(ref _SelectedUserList, value); }

        public ObservableCollection<BindableTreeNode<Department_CL>> SourceNodes { get; set; }
        public ObservableCollection<Department_CL> TargetList { get; set; }
        public Department_CL SelectedTargetItem { get => _SelectedTargetItem; set => SetPropertyCustom(ref _SelectedTargetItem, value); }

        public Boolean InLoading { get => _InLoading; set => SetPropertyCustom(ref _InLoading, value); }
        public Boolean IsWinEnabled { get => _IsWinEnabled; set => SetPropertyCustom(ref _IsWinEnabled, value); }

        internal void SetProvider(IDeloProvider idp, Window w)
        {
            _idp = idp;
            _w = w;
        }
        /// <summary>
        /// Disables the window before the fetch; it is re-enabled only when LoadDepartmentTreeAsync
        /// finishes.
        /// </summary>
        internal async Task Init()
        {
            this.IsWinEnabled = false;
            this.InLoading = true;
            UserLists = await _idp.UserLists.GetUserListsAsync(UserListKind.DEPARTMENT);
            // Raised by hand because UserLists is an auto-property without notification.
            OnPropertyChanged("UserLists");
            SelectedUserList = UserLists.FirstOrDefault();
        }
        /// <summary>
        /// Any notification named SelectedUserList, including the one from Init, reloads the tree
        /// for the new list.
        /// </summary>
        public override async void OnPropertyChanged([CallerMemberName] string callerMemberName = "")
        {
            base.OnPropertyChanged(callerMemberName);
            if (callerMemberName == "SelectedUserList")
            {
                // With no selected list the array is empty, so the tree is only cleared and the
                // window re-enabled.
                string[] rootDepsDues = SelectedUserList?.Childs.Select(x => x.DUE).ToArray() ?? new string[0];
                await LoadDepartmentTreeAsync(rootDepsDues);
            }
        }

        /// <summary>Запрос дерева подразделений (рекурсивный)</summary>
        private async Task LoadDepartmentTreeAsync(string[] rootDepsDues)
        {
            this.IsWinEnabled = false;
            this.InLoading = true;
            SourceNodes.Clear();
            foreach (string rootDue in rootDepsDues)
            {
                Department_CL p = await _idp.GetDepartmentByDueAsync(rootDue);
                BindableTreeNode<Department_CL> bn = new BindableTreeNode<Department_CL>(p.Name);
                bn.Tag = p;
                // Departments with IsNode set get the File icon and the rest the Folder icon;
                // children follow the same rule.
                bn.IconUri = p.IsNode ? ResourceHelper.GetImageUri("File16.png") : ResourceHelper.GetImageUri("Folder16.png");
                SourceNodes.Add(bn);
                // Each root's whole subtree loads before the next root is fetched, so roots keep
                // the order of the list's items.
                await LoadChildNodesAsync(bn);
            }
            this.IsWinEnabled = true;
            this.InLoading = false;
        }

        /// <summary>
        /// Depth-first: each child is added to its parent and fully expanded before its next
        /// sibling, with one request per node.
        /// </summary>
        private async Task LoadChildNodesAsync(BindableTreeNode<Department_CL> parent)
        {
            Department_CL[] deps = await _idp.GetDepartmentChildsAsync(parent.Tag.Isn);
            foreach (Department_CL dep in deps)
            {
                BindableTreeNode<Department_CL> ch_bn = new BindableTreeNode<Department_CL>(dep.Name);
                ch_bn.Tag = dep;
                ch_bn.IconUri = dep.IsNode ? ResourceHelper.GetImageUri("File16.png") : ResourceHelper.GetImageUri("Folder16.png");
                parent.Nodes.Add(ch_bn);
                await LoadChildNodesAsync(ch_bn);
            }
        }

        /// <summary>
        /// Returns the first selected node in pre-order, checking a node before its descendants, or
        /// null if none is selected.
        /// </summary>
        private BindableTreeNode<T> FindSelected<T>(IList<BindableTreeNode<T>> nodes)
        {
            foreach (BindableTreeNode<T> node in nodes)
            {
                if (node.IsSelected)
                    return node;
                BindableTreeNode<T> node2 = this.FindSelected(node.Nodes);
                if (node2 != null)
                    return node2;
            }
            return null;
        }
        /// <summary>
        /// Same search as FindSelected, but it only reports whether a selection exists and treats a
        /// null collection as none.
        /// </summary>
        private Boolean FindSelected2<T>(IList<BindableTreeNode<T>> nodes)
        {
            if (nodes == null)
                return false;
            foreach (BindableTreeNode<T> node in nodes)
            {
                if (node.IsSelected)
                    return true;
                BindableTreeNode<T> node2 = this.FindSelected(node.Nodes);
                if (node2 != null)
                    return true;
            }
            return false;
        }

        // Source
        private Boolean GotSelectedSource()
        {
            return FindSelected2(this.SourceNodes);
        }
        private void AddItem()
        {
            BindableTreeNode<Department_CL> selNode = FindSelected(this.SourceNodes);
            AddToTarget(selNode);
        }
        /// <summary>Добавляем файл или все вложенные файлы папки в целевой список</summary>
        /// <param name="node"></param>
        private void AddToTarget(BindableTreeNode<Department_CL> node)
        {
            // A department with IsNode set is added itself; any other is expanded instead. For
            // example, a folder holding two such departments and a subfolder with one adds three,
            // skipping any whose DCode is already listed.
            if (node.Tag.IsNode)
            {
                if (!this.TargetList.Any(x => x.DCode == node.Tag.DCode) && node.Tag.IsNode)
                {
                    this.TargetList.Add(node.Tag);
                }
            }
            else
            {
                foreach (BindableTreeNode<Department_CL> ch in node.Nodes)
                    AddToTarget(ch);
            }
        }
        /// <summary>
        /// Selection then moves to the first remaining item, or to null on an empty list, which
        /// disables Delete.
        /// </summary>
        private void DelItem()
        {
            this.TargetList.Remove(SelectedTargetItem);
            SelectedTargetItem = TargetList.FirstOrDefault();
        }

        private void Accept()
        {
            // Setting DialogResult on a window shown as a dialog closes it with a true result.
            _w.DialogResult = true;
        }
    }
}
