/*
 * A WPF window that only loads its XAML, which declares no content.
 */
using System.Windows;
using System.Windows.Controls;

namespace SylaVia
{
	/// <summary>
	/// Логика взаимодействия для QueryMasterFormV2.xaml
	/// </summary>
	public partial class QueryMasterFormV2 : Window
	{



		public QueryMasterFormV2()
		{
			InitializeComponent();


		}
	}
}
