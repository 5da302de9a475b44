/*
 * Extends TreeView with ExSelectedItem, a dependency property that mirrors the read-only
 * SelectedItem so that it can be bound. The constructor subscribes to selection changes, and the
 * handler copies each non-null selection into the property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLEVEX.Controls
{
    /// <summary>Обозреватель ExTree.</summary>
    internal sealed class ExTreeView : TreeView
    {
        public ExTreeView()
        {
            SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(ExSelectedItemChanged);
        }

        private void ExSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null selection is not copied, so ExSelectedItem keeps the last selected item.
            if (SelectedItem != null)
            {
                this.SetValue(SelectedItem_Property, this.SelectedItem);
            }
        }

        public object ExSelectedItem
        {
            get { return this.GetValue(SelectedItem_Property); }
            set { this.SetValue(SelectedItem_Property, value); }
        }

        public static readonly DependencyProperty SelectedItem_Property = DependencyProperty.Register
            (
                "ExSelectedItem", typeof(object), typeof(ExTreeView), new UIPropertyMetadata(null)
            );
    }
}
