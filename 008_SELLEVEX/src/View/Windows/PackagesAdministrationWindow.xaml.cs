/*
 * Window code-behind that groups the list's items by their Kind value, takes its view model from
 * the DataContext set in XAML and initializes it, then passes UI events on to it. Clicking a row
 * opens either a document-requests dialog or an acknowledgement-requests dialog for the selected
 * item. Two tabs load their data each time they become visible. Closing the window saves
 * parameters, then unsubscribes the four list views and the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SelleVex.Enumerates;
using SelleVex.Delo;
using SelleVex.GeneralViewModels;

namespace SELLEVEX.View.Windows
{
	/// <summary>
	///     Логика взаимодействия для PackagesAdministrationWindow.xaml
	/// </summary>
	public partial class PackagesAdministrationWindow : Window
	{
		private readonly PackagesAdministrationWindow_ViewModel
			vm;

		/// <summary>
		///     Конструктор окна
		/// </summary>
		public PackagesAdministrationWindow()
		{
			InitializeComponent();
			// This needs safsListView, so it must run after InitializeComponent. The grouping is
			// added to the shared default view of the ItemsSource.
			var view = (CollectionView)CollectionViewSource.GetDefaultView(safsListView.ItemsSource);
			var groupDescription = new PropertyGroupDescription("Kind");
			view.GroupDescriptions.Add(groupDescription);

			// The explicit cast throws if DataContext holds another type.
			this.vm = (PackagesAdministrationWindow_ViewModel) this.DataContext;
			vm.Init();
		}



		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			
		}

		private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
		{
			TreeViewItem treeNodeItem = sender as TreeViewItem;
			if (treeNodeItem != null)
			{
				treeNodeItem.BringIntoView();
				// Marking the event handled stops it bubbling up, so parent TreeViewItems do not
				// also scroll into view.
				e.Handled = true;
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			vm.SaveParams();
			this.lv111.Unsubscribe();
			this.lv222.Unsubscribe();
			this.lv333.Unsubscribe();
			this.lv444.Unsubscribe();
			this.vm.Unsub();
		}

		private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (this.vm.SelectedPoc.Kind == PackageTypeKind.Документ)
			{
				// OutRegDat is passed as a short date string, or null when it has no value.
				DocRequests_Window w1 = new DocRequests_Window(SourceFolder.Входящие, this.vm.SelectedPoc.Id, this.vm.SelectedPoc.PackageId, this.vm.SelectedPoc.OutRegNum, this.vm.SelectedPoc.OutRegDat?.ToShortDateString());
				w1.ShowDialog();
			}
			else
			{
				AckRequests_Window w = new AckRequests_Window(SourceFolder.ВходящиеСбКвит, this.vm.SelectedPoc.Id, this.vm.SelectedPoc.OutRegNum, this.vm.SelectedPoc.OutRegDat?.ToShortDateString(), MessageStatus._1_Unknown, this.vm.SelectedPoc.PackageId, this.vm.SelectedPoc.MsgId);
				w.ShowDialog();
			}
		}

		private void ProjectListView_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			// Handling the request keeps the container from scrolling when an item asks to be
			// brought into view.
			e.Handled = true;
		}

		private void fibFiltKindCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The null checks guard against SelectionChanged firing during InitializeComponent,
			// before fib1 to fib3 exist. These controls are enabled only while index 0 is
			// selected.
			if (fib1 != null) fib1.IsEnabled = fibFiltKindCB.SelectedIndex == 0;
			if (fib2 != null) fib2.IsEnabled = fibFiltKindCB.SelectedIndex == 0;
			if (fib3 != null) fib3.IsEnabled = fibFiltKindCB.SelectedIndex == 0;
		}

		private async void restClick(object sender, MouseButtonEventArgs e)
		{
			var selectedItem = restSdpLV.SelectedValue;
			if (selectedItem is DocParRestItem rc)
				await Hatiko.CurrentProvider.ViewRcAsync(rc.Isn, SylaVia.ViewRcKind.CardAndCabFromRc);
		}

		private async void manageSpaceTabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// Any failure is ignored, and gridHuh is enabled either way.
				try
				{
					vm.ClearOldData_BeginDate = await BaseRepo.GetOldestDateTimeForDeleAsync();
				}
				catch { }
				gridHuh.IsEnabled = true;
			}
		}

		private async void deleteHistoryTabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only becoming visible triggers a reload. Hiding the tab does nothing.
			if ((bool)e.NewValue)
				await vm.UpdateDelReportItemsAsync();
		}
	}
}
