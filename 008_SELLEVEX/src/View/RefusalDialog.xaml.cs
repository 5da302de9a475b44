/*
 * A WPF dialog that collects a refusal reason and a code. Its refuse button stays enabled only
 * while the reason has non-whitespace text. Callers read ErrorCode and Reason after ShowDialog
 * returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SelleVex.Parameters;

namespace SELLEVEX.View
{
    /// <summary>
    /// Interaction logic for RefusalDialog.xaml
    /// </summary>
    public partial class RefusalDialog : Window
    {
        public short ErrorCode { get; set; }
        public string Reason { get; set; }
        public RefusalDialog()
        {
            InitializeComponent();
            Icon = new BitmapImage(new System.Uri($"pack://application:,,,/SELLEVEX;component/Images/AppIcons/State1_Color{SharedSettings.Current.IconSet}.ico"));
        }

        private void Button_Refuse_Click(object sender, RoutedEventArgs e)
        {
            // The code is 2 when RadioButton_Refuse is checked, otherwise 1.
            ErrorCode = RadioButton_Refuse.IsChecked.Value ? (short)2 : (short)1;
            Reason = TextBox_Reason.Text;
            // Setting DialogResult closes the window and becomes ShowDialog's return value.
            DialogResult = true;
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TextBox_Reason_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A blank or whitespace-only reason can never be submitted.
            Button_Refuse.IsEnabled = !string.IsNullOrWhiteSpace(TextBox_Reason.Text);
        }
    }
}
