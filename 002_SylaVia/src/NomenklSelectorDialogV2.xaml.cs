using System.Linq;
using System.Windows;

namespace SylaVia
{
	/// <summary>
	/// Выбор дела номенклатуры: подразделения слева, их дела справа
	/// </summary>
	public partial class NomenklSelectorDialogV2 : Window
	{
		public NomenklSelectorDialogV2(DepartmentModelSS[] deps)
		{
			InitializeComponent();
			var withNomencls = deps.Where(x => x.NomenclList.Count > 0).ToArray();
			depsListBox.ItemsSource = withNomencls;
			depsListBox.SelectedItem = withNomencls.FirstOrDefault();
		}

		/// <summary>Выбранное дело (при DialogResult == true)</summary>
		public NomenclModel SelectedNomencl { get; private set; }

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			SelectedNomencl = nomenclListView.SelectedItem as NomenclModel;
			if (SelectedNomencl != null)
				DialogResult = true;
		}
	}
}
