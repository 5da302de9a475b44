using System.Collections.Generic;
using System.Windows;

namespace DravoLio
{
    /// <summary>
    /// Окно со свойствами выбранной записи списка (F11)
    /// </summary>
    public partial class ObjectInfoWindow : Window
    {
        public ObjectInfoWindow(List<ObjectInfoItem> items)
        {
            InitializeComponent();
            InfoListView.ItemsSource = items;
        }
    }
}
