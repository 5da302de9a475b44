/*
 * Keeps a text filter in two dependency properties that the markup binds to a watermark text box.
 * FilterValue is bound both ways and updates on every keystroke, so an owning view sees each typed
 * character. FilterToolTip feeds the box's tooltip, and the clear button empties the filter
 * through FilterValue.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace SELLEVEX.View.UserControls
{
    /// <summary>
    /// Логика взаимодействия для StringFilterUC.xaml
    /// </summary>
    public partial class StringFilterUC : UserControl
    {
        public static readonly DependencyProperty FilterToolTipProperty = DependencyProperty.Register("FilterToolTip", typeof (string), typeof (StringFilterUC),
            new PropertyMetadata(null, OnFilterToolTipPropertyChanged));

        public StringFilterUC()
        {
            InitializeComponent();
        }

        public string FilterToolTip
        {
            get { return (string)GetValue(FilterToolTipProperty); }
            set { SetValue(FilterToolTipProperty, value); }
        }

        private static void OnFilterToolTipPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// The default is an empty string, so an unset filter reads as empty text rather than null.
        /// </summary>
        public static readonly DependencyProperty FilterValueProperty = DependencyProperty.Register("FilterValue", typeof (string),
            typeof (StringFilterUC), new FrameworkPropertyMetadata(string.Empty));

        public string FilterValue
        {
            get { return (string)GetValue(FilterValueProperty); }
            set { SetValue(FilterValueProperty, value); }
        }

        #region Event handler

        private void ClearFilterValueButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting the property instead of the box's text lets the binding clear the box and
            // notify any bound view in one step.
            FilterValue = string.Empty;
        }

        #endregion
    }
}
