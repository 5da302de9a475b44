/*
 * Base node for the tree views. Each node gets a fresh random Key, a trimmed Caption and an empty
 * child list. Parent is never set here, so whoever builds the tree must assign it before
 * ExpandToTop can climb upward. Selection and expansion are changed through SetPropertyCustom, so
 * a bound tree view follows the recursive unselect and expand walks.
 */
using SelleVex.GeneralViewModels;
using System;
using System.Collections.Generic;

namespace SELLEVEX
{
    public class BaseHierarchyItem
        : BaseBindableViewModel
    {
        private Guid _Key;
        private bool _IsSelected;
        private bool _IsExpanded;
        private string _Caption;



        public BaseHierarchyItem(string caption)
        {
            Key = Guid.NewGuid();
            // A null caption stays null; otherwise leading and trailing spaces are removed, so "
            // Docs " becomes "Docs".
            Caption = caption?.Trim();
            Childs = new List<BaseHierarchyItem>();
        }



        #region /// С В О Й С Т В А ///

        public Guid Key
        {
            get { return _Key; }
            set { SetPropertyCustom(ref _Key, value); }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetPropertyCustom(ref _IsSelected, value); }
        }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { SetPropertyCustom(ref _IsExpanded, value); }
        }

        public string Caption
        {
            get { return _Caption; }
            set { SetPropertyCustom(ref _Caption, value); }
        }

        public BaseHierarchyItem Parent
        {
            get;
            set;
        }

        public List<BaseHierarchyItem> Childs
        {
            get;
            set;
        }

        #endregion



        #region /// О Б Щ Е С Т В Е Н Н Ы Е ///

        public override string ToString()
        {
            return Caption;
        }

        /// <summary>
        /// Clears IsSelected on every descendant at every depth; this node's own IsSelected is left
        /// as it was.
        /// </summary>
        public void UnselectChilds()
        {
            UnselectChildsInternal(this);
        }

        private void UnselectChildsInternal(BaseHierarchyItem parent)
        {
            for(int i=0; i< parent.Childs.Count; i++)
            {
                var child = parent.Childs[i];
                child.IsSelected = false;
                UnselectChildsInternal(child);
            }
        }



        /// <summary>
        /// Pass true from the node you start at: that node keeps its own expanded state, and each
        /// ancestor up to the root is expanded. The walk stops at the first node whose Parent is
        /// null.
        /// </summary>
        public void ExpandToTop(bool first)
        {
            if (!first)
                if (!IsExpanded)
                    IsExpanded = true;

            Parent?.ExpandToTop(false);
        }

        /// <summary>
        /// Walks the children of the given node, not of this instance; a null argument does
        /// nothing.
        /// </summary>
        public void ExpandChilds(BaseHierarchyItem parent)
        {
            if (parent == null)
                return;

            foreach (var child in parent.Childs)
                child.ExpandChilds();
        }

        /// <summary>
        /// A node is marked expanded only while it has at least one child, so leaves keep their
        /// current IsExpanded value.
        /// </summary>
        private void ExpandChilds()
        {
            foreach (var child in Childs)
            {
                this.IsExpanded = true;
                child.ExpandChilds();
            }
        }
        #endregion
    }
}
