/*
 * Holds a tree node's caption, a payload of type T, a parent link, a child collection, check,
 * selection and expansion flags, and an image index or icon URI. Every property except Nodes is
 * written through the base class's SetPropertyCustom, passing its backing field by reference.
 */
using System;
using System.Collections.ObjectModel;
using GarbeVio;

namespace DravoLio
{
	public sealed class BindableTreeNode<T> : BindableNodeBase
	{
		/// <summary>
		/// Nodes is a plain auto-property that does not go through SetPropertyCustom. Adding a
		/// child here does not set that child's Parent; callers must link both sides themselves.
		/// </summary>
		public ObservableCollection<BindableTreeNode<T>> Nodes { get; set; }
		private BindableTreeNode<T> _Parent;
		private string _Caption;
		private T _Tag;
		/// <summary>
		/// All three flags start false and ImageIndex starts at 0, so a new node is unchecked,
		/// unselected and collapsed.
		/// </summary>
		private Boolean _IsChecked = false;
		private Boolean _IsSelected = false;
		private Boolean _IsExpanded = false;
		private Int32 _ImageIndex = 0;
		private Uri _IconUri;

		/// <summary>
		/// The constructor always creates an empty child collection, so Nodes is non-null unless a
		/// caller replaces it.
		/// </summary>
		public BindableTreeNode(string caption)
		{
			Caption = caption;
			Nodes = new ObservableCollection<BindableTreeNode<T>>();
		}

		public BindableTreeNode<T> Parent
		{
			get { return _Parent; }
			set { SetPropertyCustom(ref _Parent, value); }
		}

		public string Caption
		{
			get { return _Caption; }
			set { SetPropertyCustom(ref _Caption, value); }
		}

		public T Tag
		{
			get { return _Tag; }
			set { SetPropertyCustom(ref _Tag, value); }
		}

		public Boolean IsChecked
		{
			get { return _IsChecked; }
			set { SetPropertyCustom(ref _IsChecked, value); }
		}

		public Boolean IsSelected
		{
			get { return _IsSelected; }
			set { SetPropertyCustom(ref _IsSelected, value); }
		}

		public Boolean IsExpanded
		{
			get { return _IsExpanded; }
			set { SetPropertyCustom(ref _IsExpanded, value); }
		}

		public Int32 ImageIndex
		{
			get { return _ImageIndex; }
			set { SetPropertyCustom(ref _ImageIndex, value); }
		}

		public Uri IconUri
		{
			get { return _IconUri; }
			set { SetPropertyCustom(ref _IconUri, value); }
		}

		/// <summary>
		/// Returns the caption unchanged, so a node built with a null caption gives a null string
		/// here.
		/// </summary>
		public override string ToString()
		{
			return Caption;
		}
	}
}
