using GarbeVio;
using DravoLio;
using SELLEVEX.Properties;
using SELLEVEX.ViewModel;
using SelleVex.Dictionaries;
using SelleVex.jalneLio;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SELLEVEX.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для DictionariesWindow.xaml
    /// </summary>
    public partial class DictionariesWindow : Window
    {
        #region Поля

        DictionariesWindowVM _viewModel;

        #endregion
        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="owner">Окно-владелец</param>
        /// <param name="isInitializationMode">Признак необходимости иницилизации справочников при запуске в
        /// режиме 'Новый РВД и Назначение'.</param>
        public DictionariesWindow(Window owner, bool isInitializationMode)
        {
            InitializeComponent();
            if (owner != null) Owner = owner;

            GetAdditionalOptions();
            this.Icon = new BitmapImage(new Uri($"pack://application:,,,/SELLEVEX;component/Images/AppIcons/State1_Color{SharedSettings.Current.IconSet}.ico"));
            _viewModel = new DictionariesWindowVM(this, isInitializationMode);
            this.DataContext = _viewModel;
            this.Closing += _viewModel.OnWindowClosing;
        }
        #endregion

        #region Обработчики событий

        /// <summary>
        /// Обработчик события нажатия на кнопку "Закрыть" -
        /// закрывает окно, если загружены все необходимые справочники
        /// </summary>
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            if (SharedVariables.ContainsOAIS)
            {
                if (
                    DictionaryLogic.IsLoaded_DocTypes &&
                    DictionaryLogic.IsLoaded_FileTypes &&
                    DictionaryLogic.IsLoaded_Organizations &&
                    DictionaryLogic.IsLoaded_Usvc
                    ) DialogResult = true;
            }
            else
                if (
                DictionaryLogic.IsLoaded_DocTypes &&
                DictionaryLogic.IsLoaded_FileTypes &&
                DictionaryLogic.IsLoaded_Organizations)
                DialogResult = true;
        }

        /// <summary>
        /// В зависимости от наличия лицензии ОАИС задаёт видимость вкладки "Адм. процедуры"
        /// </summary>
        private void GetAdditionalOptions()
        {
            if (LicenseChecker.Contains_OAIS_ANY)
                TabItem_AdminProc.Visibility = Visibility.Visible;
            else
                TabItem_AdminProc.Visibility = Visibility.Collapsed;
        }
 
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.ClearSbt();
        }

        /// <summary>
        /// При закрытии окна справочников очищает кэши и выделение, сохраняет настройки
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsEnabled == false) // Крутится спиннер 
            {
                bool yes = DialogFactory.AskYesNo($"ВНИМАНИЕ! При закрытии окна операция {_viewModel.MessagePart} остановится. Закрыть окно?", "Остановка операции");
                if (yes == false)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    _viewModel.CanselOperation();
                }
            }

            AbstractDictionary<DictionaryOrganization, Subscriber>.Instance.LocalizedNameCache.Clear();
            AbstractDictionary<DictionaryOrganization, Subscriber>.Instance.SubscriberCache.Clear();
            AbstractDictionary<DictionaryOrganization, Subscriber>.Instance.OrgExistsCache.Clear();

            AbstractDictionary<DictionaryIDAdminProc, Subscriber>.Instance.APCache.Clear();

            // Чистим окно выбора типов файлов .Снимаем выделение с выбранных типов файлов
            DictionaryLogic.NcesFileTypeList.ForEach(x => x.IsSelected = false);
            // Чистим окно выбора видов документов .Снимаем выделение с выбранных видов документов
            DictionaryLogic.NcesDocKindList.ForEach(x => x.IsSelected = false);
            // Чистим окно выбора организаций .Снимаем выделение с выбранных смдошников
            DictionaryLogic.NcesOrganizationsList.ForEach(x => x.IsSelected = false);
            // Cохраняем настройки в файл
            SharedSettings.SaveToFile(true);
        }

        /// <summary>
        /// Обработчик события нажатия на пункт контекстного меню 'Скопировать код вида документа в буфер обмена'
        /// </summary>
        private void CopyIdItem_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SprSelectedDocumentType != null) Clipboard.SetText(_viewModel.SprSelectedDocumentType.rowId);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OrgNces_ListView.SelectionMode = SelectionMode.Extended;
            APNces_ListView.SelectionMode = SelectionMode.Extended;
            NcesDocKind_ListView.SelectionMode = SelectionMode.Extended;
            FileTypes_ListView.SelectionMode = SelectionMode.Extended;
            await _viewModel.InitAsync();
        }

        private void Window_Closed(object sender, EventArgs e)
        {

            OrgNces_ListView.Unsubscribe();
            OrgSed_ListView.Unsubscribe();
            APNces_ListView.Unsubscribe();
            ApInSed_ListView.Unsubscribe();
            NcesDocKind_ListView.Unsubscribe();
            SedDocKind_ListView.Unsubscribe();
            FileTypes_ListView.Unsubscribe();
            this.Closing -= _viewModel.OnWindowClosing;
        }
        #endregion Обработчики событий
    }
}
