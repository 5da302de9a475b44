/*
 * Abstract base for view models that gives each one a record Id and two flags: IsSelected for list
 * and table highlighting, and IsChecked for marking records to delete on the remote server. Every
 * setter passes its backing field by ref to SetPropertyCustom from BaseBindableViewModel, and none
 * of the fields is ever written directly.
 */
using System.ComponentModel;

using SelleVex.Enumerates;

namespace SelleVex.GeneralViewModels
{
    /// <summary>
    /// Базовый класс для всех ViewModel. Реализует INotifyPropertyChanged и
    /// Id объекта из хранилища Texts.
    /// </summary>
    public abstract class ViewModelBase : BaseBindableViewModel, IIdentityContainer
    {
        /// <summary>
        /// Changed only through the Id setter, so every change to it passes through
        /// SetPropertyCustom.
        /// </summary>
        private int _Id;
        // для обозначения пометки для удаления на удаленном сервере 
        private bool _isChecked;

        #region Id

        /// <summary>
        /// Уникальный Id объекта в таблице
        /// </summary>
        [DisplayName("Id записи")]
        public int Id
        {
            get { return _Id; }
            set { this.SetPropertyCustom(ref _Id, value); }
        }

        #endregion

        #region IsSelected

        // поле для реализации переключения фона элемента списка/таблицы 
        private bool _isSelected = false;

        /// <summary>
        /// Выбран ли элемент в списке/таблице? Предназначено для использования в шаблонах
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                this.SetPropertyCustom(ref _isSelected, value);
            }
        }


        /// <summary>
        /// Пометка для удаления запиcей на удаленном сервере. 
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                this.SetPropertyCustom(ref _isChecked, value);
            }
        }


        #endregion
    }
}
