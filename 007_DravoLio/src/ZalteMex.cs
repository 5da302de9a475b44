/*
 * A ListView over a GridView whose columns sort when their headers are clicked. Each sort arrow is
 * shown by swapping that header's template between three templates loaded from the assembly's
 * Generic.xaml. The sort property comes from the column's DisplayMemberBinding path, or else from
 * the attached SortPropertyName. The property SortDirection always holds the direction for the
 * next click, and _lastSortDirection holds the direction last applied, which RepeatSort re-applies
 * when the items source changes. Column widths are clamped while the user drags them. F11 opens a
 * reflection dump of the selected item, and the last selected index is kept for re-selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using GarbeVio;

namespace DravoLio
{
    public class ZalteMex : ListView
    {
        #region declarations

        /// <summary>
        /// Raised with a null sender and null args just before a header click is sorted.
        /// </summary>
        public event EventHandler OnBeforeColumnHeaderClicked;

        /// <summary>
        /// Read only once, in InitListView during OnInitialized; setting it later has no effect on
        /// the subscription.
        /// </summary>
        public bool AutoResizeColumnsAfterListChanged { get; set; }

        public bool AutoArrange { get; set; }

        public List<GridViewColumnHeader> CheckList { get; set; } = new List<GridViewColumnHeader>();
        public bool SortEnabled { get; set; } = true;
        /// <summary>
        /// Picks the column for the first sort when no column has been clicked yet. An index
        /// outside Columns throws there, and OnInitialized swallows that exception.
        /// </summary>
        public int SortColumnIndex { get; set; }
        /// <summary>
        /// The default is Ascending, so the first sort is ascending unless this is set before
        /// initialization.
        /// </summary>
        public ListSortDirection SortDirection { get; set; }
        public bool TooltipOnRecords { get; set; } = true;
        /// <summary>
        /// The upper clamp, in device-independent pixels, that ColumnWidthChanged applies to
        /// dragged column widths.
        /// </summary>
        public int MaxColumnSize { get; set; } = 400;

        /// <summary>
        /// Attached to a GridViewColumn, this names the property to sort by when the column has a
        /// CellTemplate and no DisplayMemberBinding.
        /// </summary>
        public static readonly DependencyProperty SortPropertyNameProperty =
            DependencyProperty.RegisterAttached(
                "SortPropertyName", typeof(string), typeof(ZalteMex),
                new UIPropertyMetadata(null));

        public static string GetSortPropertyName(DependencyObject obj)
        {
            return (string)obj?.GetValue(SortPropertyNameProperty);
        }

        public static void SetSortPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(SortPropertyNameProperty, value);
        }

        /// <summary>
        /// The column whose header currently shows an arrow and whose property RepeatSort re-sorts.
        /// </summary>
        private GridViewColumn _lastClickedColumn;

        private ResourceDictionary _resDictionary;
        private DataTemplate _hdrTemplWithoutArrow;
        private DataTemplate _hrdTemplWithArrowUp;
        private DataTemplate _hdrTemplWithArrowDown;
        private Style _hdrStyle;
        private Style _tooltipStyle;
        private Style _listViewItemTooltip;

        /// <summary>
        /// Stays true until the first real sort, so that the first sort ignores repeatSort and
        /// always sets up the arrow and direction state.
        /// </summary>
        private bool _emptySort;

        private ListSortDirection _lastSortDirection;

        private GridView _gv;

        #endregion declarations

        private bool useBetterSortComparer;

        /// <summary>
        /// Any template or style missing from Generic.xaml throws here, which makes construction
        /// fail instead of leaving a null template for later use.
        /// </summary>
        public ZalteMex()
        {
            useBetterSortComparer = true;
            _resDictionary = new ResourceDictionary();
            _resDictionary.Source = new Uri("pack://application:,,,/DravoLio;component/Themes/Generic.xaml",
                                            UriKind.RelativeOrAbsolute);

            if (_resDictionary.Source == null)
            {
                throw new Exception("ResourceDictionary source is null");
            }

            _hdrTemplWithoutArrow = _resDictionary["HeaderTemplateClean"] as DataTemplate;
            _hrdTemplWithArrowUp = _resDictionary["HeaderTemplateArrowUp"] as DataTemplate;
            _hdrTemplWithArrowDown = _resDictionary["HeaderTemplateArrowDown"] as DataTemplate;
            _hdrStyle = _resDictionary["SortableHeaderStyle"] as Style;
            _listViewItemTooltip = _resDictionary["ListViewTooltip"] as Style;
            _tooltipStyle = _resDictionary["TooltipStyle"] as Style;

            if (_hdrTemplWithoutArrow == null)
            {
                throw new Exception("Template HeaderTemplateClean not fount");
            }

            if (_hrdTemplWithArrowUp == null)
            {
                throw new Exception("Template HeaderTemplateArrowUp not fount");
            }

            if (_hdrTemplWithArrowDown == null)
            {
                throw new Exception("Template HeaderTemplateArrowDown not fount");
            }

            if (_hdrStyle == null)
            {
                throw new Exception("Style SortableHeaderStyle not fount");
            }

            if (_listViewItemTooltip == null)
            {
                throw new Exception("Style ListViewTooltip not fount");
            }

            if (_tooltipStyle == null)
            {
                throw new Exception("Style TooltipStyle not fount");
            }

            _emptySort = true;
            _lastSortDirection = SortDirection;

            KeyUp += CustomListView_KeyUp;
        }

        /// <summary>
        /// F11 opens the info window only when at least one item is selected, because
        /// ShowObjectInfo reads SelectedItems[0].
        /// </summary>
        private void CustomListView_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F11 && SelectedItems.Count > 0)
            {
                ShowObjectInfo();
            }
        }

        #region Handlers

        /// <summary>
        /// Columns must already exist when this runs, because handlers are attached only to columns
        /// present now and not to columns added later.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if ((View as GridView) is GridView gridView)
            {
                foreach (var column in gridView.Columns)
                {
                    ((INotifyPropertyChanged)column).PropertyChanged += ListViewCustom_PropertyChanged;
                }
            }

            if (TooltipOnRecords)
            {
                // The styles are keyed by their TargetType, so they act as implicit styles for
                // items and tooltips inside this control. A style already present under that key
                // is left as it is.
                if (!Resources.Contains(_listViewItemTooltip.TargetType))
                    Resources.Add(_listViewItemTooltip.TargetType, _listViewItemTooltip);

                if (!Resources.Contains(_tooltipStyle.TargetType))
                    Resources.Add(_tooltipStyle.TargetType, _tooltipStyle);
            }

            try
            {
                // If View is not a GridView, _gv is null and the NullReferenceException is
                // swallowed. The later sorting steps then fail in their own try blocks.
                _gv = View as GridView;
                _gv.ColumnHeaderTemplate = _hdrTemplWithoutArrow;
                _gv.ColumnHeaderContainerStyle = _hdrStyle;
            }
            catch
            {
            }

            // Column headers are buttons, so one routed Click handler on the list catches clicks
            // on every header.
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Header_Click));
            try
            {
                // Because _emptySort is still true at this point, the repeatSort argument has no
                // effect and this performs the initial sort on column SortColumnIndex.
                DoSort(true);
            }
            catch { }
            try
            {
                InitListView();
            }
            catch { }

            this.SelectionMode = System.Windows.Controls.SelectionMode.Single;
        }

        /// <summary>
        /// A column whose Width has become 0 is restored to 32 on its next ActualWidth change, so
        /// it cannot stay collapsed out of reach.
        /// </summary>
        private void ListViewCustom_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualWidth")
            {
                var column = sender as GridViewColumn;

                if (column != null && column.Width == 0)
                {
                    column.Width = 32;
                }
            }
        }

        /// <summary>
        /// The padding header to the right of the last column has a null Column, and DoSortInternal
        /// ignores it.
        /// </summary>
        private void Header_Click(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                OnBeforeColumnHeaderClicked?.Invoke(null, null);
                DoSortInternal(headerClicked.Column, false);
            }
        }

        #endregion

        #region main methods

        /// <summary>
        /// Falls back to the SortColumnIndex column only until some column has been sorted. After
        /// that, it always re-sorts the last clicked column.
        /// </summary>
        public void DoSort(bool repeatSort)
        {
            if (_lastClickedColumn == null)
            {
                _lastClickedColumn = _gv.Columns[SortColumnIndex];
            }
            DoSortInternal(_lastClickedColumn, repeatSort);
        }

        /// <summary>
        /// Each sort applies SortDirection and then flips it. For example, starting Ascending, a
        /// first click sorts ascending with an up arrow and leaves Descending, and a second click
        /// sorts descending with a down arrow and leaves Ascending. Clicking another column uses
        /// whatever direction is pending and does not restart at Ascending.
        /// </summary>
        private void DoSortInternal(GridViewColumn gvColHeader, bool repeatSort)
        {
            if (!SortEnabled)
            {
                return;
            }


            string property = string.Empty;

            if (gvColHeader == null)
            {
                return;
            }

            // dynamic lets Path be read from the concrete Binding at run time, since BindingBase
            // itself has no Path.
            dynamic gvHeader = gvColHeader.DisplayMemberBinding;

            if (gvHeader == null)
            {
                property = GetSortPropertyName(gvColHeader);
            }
            else
            {
                property = gvHeader.Path.Path as string;
            }

            if (string.IsNullOrEmpty(property))
            {
                return;
            }

            // The first branch clears the previous arrow only when the two columns' Header objects
            // differ, while the later branch compares the column objects themselves.
            if (_emptySort)
            {
                Sort(property, SortDirection);
                gvColHeader.HeaderTemplate = SortDirection == ListSortDirection.Ascending
                                                ? _hrdTemplWithArrowUp
                                                : _hdrTemplWithArrowDown;

                if (_lastClickedColumn != null)
                {
                    if (_lastClickedColumn.Header != gvColHeader.Header)
                        _lastClickedColumn.HeaderTemplate = _hdrTemplWithoutArrow;
                }

                _lastClickedColumn = gvColHeader;
                _lastSortDirection = SortDirection;
                SortDirection = (SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                _emptySort = false;
                return;
            }
            else
            {
                // A repeat re-applies the last direction without touching the arrows or the
                // pending direction.
                if (repeatSort)
                {
                    Sort(property, _lastSortDirection);
                    return;
                }
            }

            Sort(property, SortDirection);
            gvColHeader.HeaderTemplate = SortDirection == ListSortDirection.Ascending ? _hrdTemplWithArrowUp : _hdrTemplWithArrowDown;

            if (_lastClickedColumn != null)
            {
                if (_lastClickedColumn != gvColHeader)
                    _lastClickedColumn.HeaderTemplate = _hdrTemplWithoutArrow;
            }

            _lastClickedColumn = gvColHeader;
            _lastSortDirection = SortDirection;
            SortDirection = (SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
        }

        private void Sort(string propName, ListSortDirection direction)
        {
            if (!string.IsNullOrEmpty(propName))
            {
                // Only collection-like sources are sorted, so a lazy IEnumerable source is left
                // unsorted.
                if (ItemsSource is ICollection || ItemsSource is ICollectionView)
                {
                    ICollectionView cv = CollectionViewSource.GetDefaultView(ItemsSource);

                    if (cv != null)
                    {
                        // The custom comparer needs a ListCollectionView. If the default view is
                        // some other type, or the comparer throws, the catch falls back to an
                        // ordinary SortDescription on the same property.
                        if (useBetterSortComparer)
                        {
                            try
                            {
                                ((ListCollectionView)CollectionViewSource.GetDefaultView(ItemsSource)).CustomSort = new BetterComparer(propName, direction);
                            }
                            catch
                            {
                                cv.SortDescriptions.Clear();
                                cv.SortDescriptions.Add(new SortDescription(propName, direction));
                                cv.Refresh();
                            }
                        }
                        else
                        {
                            cv.SortDescriptions.Clear();
                            SortDescription sd = new SortDescription(propName, direction);
                            cv.SortDescriptions.Add(sd);
                            cv.Refresh();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This flips the pending direction back to the one last applied, sorts with it, and flips
        /// again. The net effect reproduces the current order and leaves SortDirection unchanged.
        /// </summary>
        public void RepeatSort()
        {
            if (!SortEnabled)
            {
                return;
            }

            string property = string.Empty;

            dynamic gvHeader = _lastClickedColumn?.DisplayMemberBinding;

            if (gvHeader == null)
            {
                property = GetSortPropertyName(_lastClickedColumn);
            }
            else
            {
                property = gvHeader.Path.Path as string;
            }

            if (string.IsNullOrEmpty(property))
            {
                return;
            }

            SortDirection = (SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            Sort(property, SortDirection);
            SortDirection = (SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
        }

        /// <summary>
        /// Only the header templates are reset. The collection's order, _lastClickedColumn and the
        /// pending direction stay as they were, so a later RepeatSort still sorts.
        /// </summary>
        public void ClearSorting()
        {
            if (_lastClickedColumn != null)
            {
                _lastClickedColumn.HeaderTemplate = _hdrTemplWithoutArrow;
            }

            foreach (var column in _gv.Columns)
            {
                column.HeaderTemplate = _hdrTemplWithoutArrow;
            }
        }

        /// <summary>
        /// Shows an up arrow on the given column without sorting or clearing arrows on other
        /// columns.
        /// </summary>
        public void SetVisualSort(int colIndex)
        {
            _gv.Columns[colIndex].HeaderTemplate = _hrdTemplWithArrowUp;
        }

        /// <summary>
        /// The first row describes the object's class. Each following row gives a public property's
        /// display name, its type name and its ToString value, or null when the value is null.
        /// </summary>
        private void ShowObjectInfo()
        {
            var infoList = new List<ObjectInfoItem>();

            var obj = SelectedItems[0];
            var props = obj.GetType().GetProperties();

            infoList.Add(new ObjectInfoItem("Объект", "Class", obj.GetType().Name));

            foreach (var prop in props)
            {
                // Indexers are skipped because GetValue would need index arguments. Lists,
                // dictionaries and images are skipped by type-name prefix.
                if (prop.GetIndexParameters().Length > 0 ||
                    prop.PropertyType.Name.StartsWithIgnoreCase("List`") ||
                    prop.PropertyType.Name.StartsWithIgnoreCase("Dictionary`") ||
                    prop.PropertyType.Name.StartsWithIgnoreCase("ImageSource"))
                {
                    continue;
                }

                var typeName = prop.PropertyType.Name;

                // Nullable<T> is shown by its argument's name plus "?", so Nullable<Int32> appears
                // as "Int32?".
                if (prop.PropertyType.Name.StartsWithIgnoreCase("Nullable`") && prop.PropertyType.GenericTypeArguments.Length > 0)
                {
                    typeName = prop.PropertyType.GenericTypeArguments[0].Name + "?";
                }

                var displayName = prop.GetDisplayName();

                infoList.Add(new ObjectInfoItem(displayName, typeName, prop.GetValue(obj)?.ToString()));
            }

            var objectInfoWindow = new ObjectInfoWindow(infoList);
            objectInfoWindow.Show();
        }

        #endregion

        #region Events,SubClasses,Enums

        /// <summary>
        /// Clamps the header width to the range 20 to MaxColumnSize. For example, a drag to 10
        /// becomes 20, and a drag to 500 with the default becomes 400.
        /// </summary>
        public void ColumnWidthChanged(object sender, EventArgs e)
        {
            var gvh = (GridViewColumnHeader)sender;

            if (gvh.ActualWidth < 20)
            {
                gvh.Column.Width = 20;
            }

            if (gvh.ActualWidth > MaxColumnSize)
            {
                gvh.Column.Width = MaxColumnSize;
            }
        }

        /// <summary>
        /// Width watching is attached only to columns whose Header is a GridViewColumnHeader
        /// object, so columns with string headers are never clamped.
        /// </summary>
        private void InitListView()
        {
            _pd = DependencyPropertyDescriptor.FromProperty(ActualWidthProperty, typeof(GridViewColumnHeader));

            foreach (var column in ((System.Windows.Controls.GridView)View).Columns)
            {
                if (column.Header != null && column.Header is GridViewColumnHeader)
                {
                    _pd.AddValueChanged(column.Header, ColumnWidthChanged);
                }
            }

            if (AutoResizeColumnsAfterListChanged)
            {
                // Removing the handler before adding it keeps a repeated call from subscribing
                // twice.
                ItemContainerGenerator.ItemsChanged -= ItemContainerGenerator_ItemsChanged;
                ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
            }
        }

        /// <summary>
        /// Detaches every handler this control attached, including the KeyUp handler set in the
        /// constructor. The click handler added with AddHandler stays attached.
        /// </summary>
        public void Unsubscribe()
        {
            if ((View as GridView) is GridView gridView)
            {
                foreach (var column in gridView.Columns)
                {
                    ((INotifyPropertyChanged)column).PropertyChanged -= ListViewCustom_PropertyChanged;
                }

                if (_pd != null)
                {
                    foreach (var column in gridView.Columns)
                    {
                        if (column.Header != null && column.Header is GridViewColumnHeader)
                        {
                            _pd.RemoveValueChanged(column.Header, ColumnWidthChanged);
                        }
                    }
                }
            }

            ItemContainerGenerator.ItemsChanged -= ItemContainerGenerator_ItemsChanged;
            KeyUp -= CustomListView_KeyUp;
        }

        private PropertyDescriptor _pd;

        /// <summary>
        /// Any failure, such as no column having been sorted yet, is swallowed so that a new items
        /// source never throws from here.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            try
            {
                RepeatSort();
            }
            catch
            {
            }
        }

        private void ItemContainerGenerator_ItemsChanged(object sender, System.Windows.Controls.Primitives.ItemsChangedEventArgs e)
        {
            UpdateListViewWidthEvent();
        }

        public void UpdateListViewWidthEvent()
        {
            CheckList.Clear();
            UpdateGridViewColumnsWidth(((System.Windows.Controls.GridView)View).Columns);
        }

        /// <summary>
        /// Setting Width to NaN when it is already NaN would not make the column re-measure.
        /// Auto-width columns therefore first get a fixed width, capped at 200 (an ActualWidth of
        /// 250 becomes 200), and are then set back to auto so they fit their current contents.
        /// </summary>
        public static void UpdateGridViewColumnsWidth(GridViewColumnCollection columns)
        {
            foreach (var column in columns)
            {
                if (double.IsNaN(column.Width))
                {
                    //NaN'ы заменяем на фиксированной длины
                    column.Width = column.ActualWidth > 200.0D ? 200 : column.ActualWidth;
                }

                column.Width = double.NaN; //получаем обратно автоширину
            }
        }

        //удерживает выделение записи после пересчета сортировки
        private int sindex;

        /// <summary>
        /// Re-selects the item at the last recorded index, or the first item when nothing was
        /// selected (index -1). An index beyond the current item count throws, and the exception is
        /// swallowed.
        /// </summary>
        public void Cus_SelectItemInList()
        {
            if (Items.Count > 0)
            {
                try
                {
                    SelectedItem = sindex >= 0 ? Items[sindex] : Items[0];
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The index is recorded on every change, including a change to -1 when the selection is
        /// cleared.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            sindex = SelectedIndex;
        }

        #endregion
    }
}
