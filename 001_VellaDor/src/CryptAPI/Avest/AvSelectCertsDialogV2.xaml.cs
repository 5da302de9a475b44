/*
 * Backs the modal certificate picker. The window code-behind reads and saves persisted settings
 * and checks a choice before the dialog may close, while the view model holds the loaded
 * certificates and the filtered list. On load, Init fills the cache, then ReadSettings sets the
 * kind combo box, whose SelectionChanged handler calls ShowCerts. Changes to CertFilter also rerun
 * ShowCerts through the overridden OnPropertyChanged. On an accepted close, the last kind and
 * filter are written back to CertificateSelectionSettings.json when restoring is enabled.
 */
using VellaDor.CryptAPI.KP;
using GarbeVio;
using BraroRa;
using LinqKit;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VellaDor.CryptAPI.Avest {
	public partial class AvSelectCertsDialogV2:Window {

		private readonly AvSelectCertsDialogV2ViewModel _vm;

		public StdCert SelectedCert { get { return _vm?.SelectedCert; } }

		internal AvSelectCertsDialogV2() {
			InitializeComponent();
			// The view model is taken from the DataContext set up by the XAML, so it exists before
			// any handler below runs.
			_vm=(AvSelectCertsDialogV2ViewModel)this.DataContext;
		}

		private void Window_Loaded(object sender,RoutedEventArgs e) {
			_vm.Init();
			ReadSettings();
			// Turning Topmost on and then off raises the window to the front without leaving it
			// pinned above other windows.
			Topmost=true;
			Topmost=false;
		}

		private void ReadSettings() {
			try {
				BaseAppStorage<SelectCertsSettingsStorage>.Init(AppDomain.CurrentDomain.BaseDirectory,"CertSelectionSettings.json");
				BaseAppStorage<SelectCertsSettingsStorage>.Load();
				// Setting SelectedIndex fires certKindComboBox_SelectionChanged, which fills the
				// list. If restoring is off, index 0 is used, which that handler maps to Private.
				certKindComboBox.SelectedIndex=BaseAppStorage<SelectCertsSettingsStorage>.Container.RestoreCertKind
					  ? (int)BaseAppStorage<SelectCertsSettingsStorage>.Container.CertKind
					  : 0;
				if(BaseAppStorage<SelectCertsSettingsStorage>.Container.RestoreCertFilter) {
					_vm.CertFilter=BaseAppStorage<SelectCertsSettingsStorage>.Container.CertFilter;
				}
			} catch(Exception ex) {
				// If reading the settings fails, an error is shown and index 0 is used instead, so
				// the list is still filled.
				ex.GetRootMessage().ShowError("Чтение настроек");
				certKindComboBox.SelectedIndex=0;
			}
		}

		public AtrCert[] GetCheckedACs() {
			var attrCerts=_vm?.SelectedCert?.AttribCertificates;
			// Returns null when no certificate is selected. Otherwise it returns only the
			// attribute certificates the user ticked.
			return attrCerts?.Where(x => x.FlagIsChecked).ToArray();
		}

		private void ListViewItem_MouseDoubleClick(object sender,MouseButtonEventArgs e) {
			if(sender is ListViewItem li && li.Content is BaseHandler so) {
				UiInformer.ShowInfo(so.Handle);
			}
		}

		private void certKindComboBox_SelectionChanged(object sender,SelectionChangedEventArgs e) {
			// Index 0 means Private, and every other index means Network.
			var kind=certKindComboBox.SelectedIndex==0
				? StdCertKind.Private
				: StdCertKind.Network;
			_vm.ShowCerts(kind);
		}

		private void Window_Closing(object sender,System.ComponentModel.CancelEventArgs e) {

			// Checks run only on an accepted close, so closing any other way skips validation and
			// saving.
			if(DialogResult==true) {
				if(_vm.SelectedCert==null) {
					"Выберите сертификат.".ShowStop("Стоп");
					e.Cancel=true;
					return;
				}

				// Network certificates need the KP process running and at most one ticked
				// attribute certificate. Failing either check cancels the close.
				if(_vm.LastKind==StdCertKind.Network) {
					if(!KpProcessLogic.GetDetails().IsRunning) {
						"NT Client Software не запущен.".ShowStop("Стоп");
						e.Cancel=true;
						return;
					}
					var ll=_vm.SelectedCert.AttribCertificates.Count(x => x.FlagIsChecked);
					if(ll>1) {
						"Для подписания ID картой можно выбрать не более одного атрибутного сертификата.".ShowStop("Стоп");
						e.Cancel=true;
						return;
					}
				}

				SaveSettings();
			}

		}

		private void SaveSettings() {
			// Only the values whose Restore flag is on are stored, but the file is saved in every
			// case.
			if(BaseAppStorage<SelectCertsSettingsStorage>.Container.RestoreCertKind) {
				BaseAppStorage<SelectCertsSettingsStorage>.Container.CertKind=_vm.LastKind;
			}
			if(BaseAppStorage<SelectCertsSettingsStorage>.Container.RestoreCertFilter) {
				BaseAppStorage<SelectCertsSettingsStorage>.Container.CertFilter=_vm.CertFilter;
			}
			BaseAppStorage<SelectCertsSettingsStorage>.Save();
		}

		private void acceptButton_Click(object sender,RoutedEventArgs e) {
			DialogResult=true;
		}

		private void SokSerial_MouseLeftButtonUp(object sender,MouseButtonEventArgs e) {
			if(SelectedCert!=null)
				UiInformer.ShowInfo(SelectedCert.Handle);
		}

	}

	internal sealed class AvSelectCertsDialogV2ViewModel:DravoLio.EdBaseViewModel {

		public StdCertKind LastKind;

		public ICommand RefreshCertsCommand { get; }
		public ICommand GoToolsCommand { get; }

		public AvSelectCertsDialogV2ViewModel() {
			RefreshCertsCommand=new DravoLio.EdRelayCommand(x => {
				RefreshCerts();
			});
			GoToolsCommand=new DravoLio.EdRelayCommand(x => {
				GoTools();
			});
		}

		/// <summary>
		/// Filled once by Init and on refresh. It stays null if loading threw, and ShowCerts then
		/// treats it as empty.
		/// </summary>
		private StdCert[] _allCerts;

		public StdCert[] Certs { get; set; }

		private StdCert _SelectedCert;
		public StdCert SelectedCert {
			get => _SelectedCert;
			set => SetPropertyCustom(ref _SelectedCert,value);
		}

		private string _CertFilter;
		public string CertFilter {
			get => _CertFilter;
			set => SetPropertyCustom(ref _CertFilter,value);
		}

		internal void Init() {
			try {
				_allCerts=AvCertificates.GetCertificates();
			} catch(Exception ex) {
				ex.GetRootMessage().ShowError("Обновление списка сертификатов");
			}
		}

		public void ShowCerts(StdCertKind kind) {
			LastKind=kind;

			var predicate=PredicateBuilder.New<StdCert>(x => x.Kind==kind);

			// Network certificates must also have LifeRange of at least 1, while Private ones are
			// shown whatever their LifeRange.
			if(kind!=StdCertKind.Private) {
				predicate=predicate.And(x => x.LifeRange>=1);
			}

			if(!string.IsNullOrEmpty(CertFilter)) {
				// The filter matches on serial number or holder name via ContainsIgnoreCase, so a
				// filter of "ab" would keep a serial "00AB12".
				predicate=predicate.And(x =>
					x.SerialNumber.ContainsIgnoreCase(CertFilter)
					||
					x.HolderName.ContainsIgnoreCase(CertFilter)
					);
			}

			Certs=(_allCerts??new StdCert[0]).Where(predicate).ToArray();
			OnPropertyChanged(nameof(Certs));

			try {
				// After each refresh of the list, the first certificate is selected, along with
				// its first attribute certificate.
				SelectedCert=Certs?.FirstOrDefault();
				if(SelectedCert!=null) {
					SelectedCert.SelectedAC=SelectedCert.AttribCertificates?.FirstOrDefault();
				}
			} catch(Exception) {
			}
		}

		private void RefreshCerts() {
			// Reconnects before reloading so the new enumeration reflects the current store, then
			// reapplies the last kind and filter.
			AvConnector.Reconnect(true);
			Init();
			ShowCerts(LastKind);
		}

		private void GoTools() {
			AvSelectCertsSettingsDialogV2 apsd=new AvSelectCertsSettingsDialogV2();
			apsd.ShowDialog();
		}

		public override void OnPropertyChanged([CallerMemberName] string callerProperty="") {
			base.OnPropertyChanged(callerProperty);

			// A CertFilter change rebuilds the list with the last kind. Other property changes
			// only raise the notification.
			if(callerProperty==nameof(CertFilter)) {
				ShowCerts(LastKind);
			}

		}
	}

}
