/*
 * Shows a modal list for picking one item and returns the choice through Selected. The constructor
 * fills the list and selects the first item, the OK and Cancel handlers set DialogResult, and the
 * Closing handler copies the selected item only when DialogResult is true, so Selected stays null
 * after a cancel.
 */
namespace SylaVia
{
    using System.Collections.Generic;
    using System.Windows;

    public partial class SimpleListSelectionDialog : Window
    {
        internal object Selected;
        internal SimpleListSelectionDialog()
        {
        }

        /// <summary>
        /// Диалоговое окно предложения выбрать один из списка элементов
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="items">Список элементов</param>
        /// <param name="displayMember">Отображаемый член элементов</param>
        internal SimpleListSelectionDialog(string title, IEnumerable<object> items, string displayMember)
        {
            {
                this.InitializeComponent();
                this.Title = title;
                this.listBox1.ItemsSource = items;
                // With an empty or null member name, the list keeps WPF's default display, which
                // is each item's ToString text.
                if (!string.IsNullOrEmpty(displayMember))
                    this.listBox1.DisplayMemberPath = displayMember;
                if (this.listBox1.Items.Count > 0)
                    this.listBox1.SelectedIndex = 0;
            }
            // This is set only once. OK starts disabled only for an empty list, because otherwise
            // the first item is already selected.
            this.acceptButton.IsEnabled = this.listBox1.SelectedItem != null;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DialogResult == true)
                this.Selected = this.listBox1.SelectedItem;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
