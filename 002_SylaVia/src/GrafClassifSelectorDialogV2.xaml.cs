/*
 * WPF dialog for picking classifier entries: the constructor passes a repository and options to
 * the view model taken from the XAML DataContext, load and user events forward to that view model,
 * and Get reads back the selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarbeVio;


namespace SylaVia
{
	/// <summary>Interaction logic for GrafClassifSelectorDialog.xaml</summary>
	public partial class GrafClassifSelectorDialog : Window
	{
		private readonly GrafClassifSelectorDialogVM vm;
		internal GrafClassifSelectorDialog() { }

		internal GrafClassifSelectorDialog(IGrafClassifRepo repo, ClassifSelectorOptions cso)
		{
			InitializeComponent();
			// The view model is the DataContext set in XAML, so this cast works only after
			// InitializeComponent.
			vm = (GrafClassifSelectorDialogVM)DataContext;
			vm._repo = repo;
			vm._cso = cso ?? new ClassifSelectorOptions();
		}


		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				await vm.InitAsync(this);
				filterTextBox.Focus();
			}
			catch (Exception ex)
			{
				ex.GetRootMessage().ShowError("Ошибка");
				DialogResult = false;
				Close();
			}

		}

		public IClassif[] Get()
		{
			if (vm._cso.Select == SelectKind.One)
				return new[] { vm.Selected };

			// In multi-select mode the current item is added unless an entry with the same display
			// value, ignoring case, is already listed.
			var temp = vm.ItemsMulti.ToList();
			if (!temp.Any(x => x.DisplayValue.EqualsIgnoreCase(vm.Selected.DisplayValue)))
				temp.Add(vm.Selected);

			return temp.ToArray();
		}

		private async void lb1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			await vm.GoDownAsync();
		}

		private async void filterTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			await vm.ApplyFilterAsync();
		}

	}
}
