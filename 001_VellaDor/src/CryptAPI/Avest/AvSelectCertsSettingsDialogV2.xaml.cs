/*
 * Mirrors two saved flags in check boxes: loading copies them from the shared settings container,
 * and closing writes them back and saves only when the dialog ends with a true result.
 */
using System.Windows;
using BraroRa;

namespace VellaDor.CryptAPI.Avest
{
    ///<summary>
    ///AvSelectCertsSettingsDialogV2.xaml
    ///</summary>
    public partial class AvSelectCertsSettingsDialogV2
    {
        internal AvSelectCertsSettingsDialogV2()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            saveCertKindCheckBox.IsChecked = BaseAppStorage<SelectCertsSettingsStorage>.Container.RestoreCertKind;
            saveCertFilterCheckBox.IsChecked = BaseAppStorage<SelectCertsSettingsStorage>.Container.RestoreCertFilter;
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing by Cancel or by the title bar leaves DialogResult false or null, so the
            // stored flags stay unchanged.
            if (DialogResult != true) return;

            // GetValueOrDefault turns a null check state into false.
            BaseAppStorage<SelectCertsSettingsStorage>.Container.RestoreCertKind = saveCertKindCheckBox.IsChecked.GetValueOrDefault();
            BaseAppStorage<SelectCertsSettingsStorage>.Container.RestoreCertFilter = saveCertFilterCheckBox.IsChecked.GetValueOrDefault();
            BaseAppStorage<SelectCertsSettingsStorage>.Save();
        }

        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a modally shown window, which raises Window_Closing and
            // stores the choices.
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    };
}
