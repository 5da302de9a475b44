/*
 * View model of the window that picks the administrative procedure registered separately (OAIS,
 * "АП для отдельной регистрации"): the procedures of the NCES dictionary, narrowed by owner; the
 * chosen one is stored in SYSTEM_ITEMS (SpecialSelectedApSmdoCode / SpecialSelectedApName) and the
 * window closes with IsSelected set.
 */
using DravoLio;
using SelleVex.Dictionaries;
using SelleVex.MelviliaDatabase;
using SelleVex.jalneLio;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace SELLEVEX.View.Windows
{
    public sealed class SelectApWindowVM : BaseWindowViewModel
    {
        private const string AllOwners = "Все";
        private string _selectedOwner = AllOwners;
        private AdministrativeProcedure _selectedAp;

        public SelectApWindowVM()
        {
            ApList = new ObservableCollection<AdministrativeProcedure>();
            Owners = new List<string>();
            SelectCommand = new EdRelayCommand(x => Select(), x => SelectedAp != null);
        }

        /// <summary>
        /// Закрыть окно (задаёт окно)
        /// </summary>
        public Action Close;

        /// <summary>
        /// АП выбрана и сохранена
        /// </summary>
        public bool IsSelected { get; private set; }

        public ICommand SelectCommand { get; }

        public List<string> Owners { get; private set; }

        public ObservableCollection<AdministrativeProcedure> ApList { get; }

        public string SelectedOwner
        {
            get => _selectedOwner;
            set
            {
                SetPropertyCustom(ref _selectedOwner, value);
                FillApList();
            }
        }

        public AdministrativeProcedure SelectedAp
        {
            get => _selectedAp;
            set => SetPropertyCustom(ref _selectedAp, value);
        }

        public override void Init()
        {
            WindowTitle = "Выбор АП для отдельной регистрации";
            Owners = new[] { AllOwners }
                .Concat(DictionaryLogic.NcesAPList.Select(x => x.Owner).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x))
                .ToList();
            OnPropertyChanged(nameof(Owners));
            FillApList();
        }

        private void FillApList()
        {
            ApList.Clear();
            foreach (var ap in DictionaryLogic.NcesAPList.Where(x => _selectedOwner == AllOwners || x.Owner == _selectedOwner))
                ApList.Add(ap);
        }

        private void Select()
        {
            using (var db = new MelviliaDatabaseContext())
            {
                var si = db.System_Items.First();
                si.SpecialSelectedApSmdoCode = SelectedAp.SmdoCode;
                si.SpecialSelectedApName = SelectedAp.Name;
                db.SaveChanges();
            }
            IsSelected = true;
            Close?.Invoke();
        }
    }
}
