using SylaVia;
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace SELLEVEX.View.Windows {
	public class MainWindow_ViewModel : BaseWindowViewModel {

		/// <summary>
		/// Событие запроса обновления списка документов
		/// </summary>
		public event EventHandler OnRefreshRequired;

		public event EventHandler OnSettignsApplied;

		public event EventHandler OnMainMenuSelectRequired;

		public event EventHandler OnRequestUpdateMenuView;

		#region Private-поля

		Window _ownerWindow;

		private bool _canRefresh;
		private string _StatusText = "---";
		private string _WorkMode = "Режим: ---";
		private int _MailFolder_Out_ToSend_DocCount;
		private MainMenuItem _SelectedFolder;

		private Visibility _ShowOnlyMyDocsVis;
		private bool _ShowOnlyMyDocs;

		private Visibility _ShowHiddenDocsVis;
		private bool _ShowHiddenDocs;

		private bool _ShowAP;
		private Visibility _showAPVis;

		private bool _DownloadingPackagesInProgress;
		private string fileDownloadProgress;

		private bool _IsLoader;

		/// <summary>
		/// Причина, по которой загрузка пакетов, квитанций и ТТН невозможна
		/// </summary>
		private string _StreamDownReason;
		/// <summary>
		/// Признак того, что загрузка пакетов, квитанций и ТТН невозможна по причине, указанной в <see cref="_StreamDownReason"/>
		/// </summary>
		private Visibility _StreamDown = Visibility.Hidden;

		private string _WhoLoading;

		private int _TotalToDownload = 1;
		private int _DownloadedProgress;

		private string _threadImageSource = "/Images/RoundGreenIcon.png";
		private string _threadImageTooltip = "";

		#endregion Private-поля

		#region Конструктор

		public MainWindow_ViewModel() {
			WindowTitle = "ИПО \"Электронное ДЕЛО - СМДО\" v" + Constants.SOFTWARE_VERSION;
			if (AppCommandArgs.IsDevModeEnabled) WindowTitle += " - Режим разработчика";
			CanRefresh = true;

			MainMenuItems = new ObservableCollection<MainMenuItem>();

			FillMainMenu();

            #region Создание команд

            RefreshDataCommand = new DravoLio.EdRelayCommand(x => RefreshData(), x => CanRefresh);
            ShowInPackagesWindowCommand = new DravoLio.EdRelayCommand(x => ShowInPackagesWindow());
            ShowUnloadToExcelDialogCommand = new DravoLio.EdRelayCommand(x => ShowUnloadToExcelDialog());
            ShowDictionariesWindowCommand = new DravoLio.EdRelayCommand(x => ShowDictionariesWindow());
			ShowSettingsCommand = new DravoLio.
                EdRelayCommand(x => ShowSettingsWindow());
			ShowAboutDialogCommand = new DravoLio.EdRelayCommand(x => ShowAboutDialog());
			SelectMainMenuCommand = new DravoLio.EdRelayCommand(x => SelectMainMenu());
			ShowQueryMasterCommand = new DravoLio.EdRelayCommand(x => ShowQueryMaster());

			#endregion Создание команд
		}

		private void HttpContext_OnDownloadFileProgessChanged(object sender, SelleVex.jalneLio.DownloadFileProgressArgs e) {
			if(e.DownloadedBytes == e.TotalBytes)
				FileDownloadProgress = string.Empty;
			else
				FileDownloadProgress = string.Format("{0:N0} КБ из {1:N0} КБ", e.DownloadedBytes / 1024, e.TotalBytes / 1024);
		}

		#endregion Конструктор

		#region Public-свойства

		/// <summary>
		/// Команда для обновления списка документов
		/// </summary>
		public ICommand RefreshDataCommand { get; }

		/// <summary>
		/// Команда для показа окна работы с входящими пакетами
		/// </summary>
		public ICommand ShowInPackagesWindowCommand { get; }

		/// <summary>
		/// Команда для показа окна диалога выгрузки в Excel-файл
		/// </summary>
		public ICommand ShowUnloadToExcelDialogCommand { get; }

		/// <summary>
		/// Команда для показа окна справочников
		/// </summary>
		public ICommand ShowDictionariesWindowCommand { get; }

		/// <summary>
		/// Команда для показа окна "Настройки"
		/// </summary>
		public ICommand ShowSettingsCommand { get; }

		/// <summary>
		/// Команда для показа окна "О программе"
		/// </summary>
		public ICommand ShowAboutDialogCommand { get; }

		/// <summary>
		/// Команда для запроса выбора папки в главном меню
		/// </summary>
		public ICommand SelectMainMenuCommand { get; }

		/// <summary>
		/// Команда для запроса окна QueryMaster
		/// </summary>
		public ICommand ShowQueryMasterCommand { get; }

		/// <summary>
		/// Доступна ли команда запроса обновления информации по директории
		/// </summary>
		public bool CanRefresh {
			get => _canRefresh;
			set => this.SetPropertyCustom(ref _canRefresh, value);
		}

		public ObservableCollection<MainMenuItem> MainMenuItems { get; set; }

		/// <summary>
		/// Количество документов в папке "Для отправки". Условие: количество документов в таблице документов
		/// и пакетов для получения по которым отсуствует запись в таблице <see cref="ALL_MAIL_OUT"/>.
		/// </summary>
		public int MailFolder_Out_ToSend_DocCount {
			get => _MailFolder_Out_ToSend_DocCount;
			set => this.SetPropertyCustom(ref _MailFolder_Out_ToSend_DocCount, value);
		}

		/// <summary>
		/// Выбранная папка
		/// </summary>
		public MainMenuItem SelectedFolder {
			get => _SelectedFolder;
			set {
				this.SetPropertyCustom(ref _SelectedFolder, value);
				ProcessCheckBoxesVisibility();
			}
		}

		/// <summary>
		/// Видимость флага "Показать только мои документы"
		/// </summary>
		public Visibility ShowOnlyMyDocsVis {
			get => _ShowOnlyMyDocsVis;
			set => this.SetPropertyCustom(ref _ShowOnlyMyDocsVis, value);
		}

		/// <summary>
		/// Признак того, что отображать только документы организации, от лица которых осуществляется работа
		/// </summary>
		public bool ShowOnlyMyDocs {
			get => _ShowOnlyMyDocs;
			set => this.SetPropertyCustom(ref _ShowOnlyMyDocs, value);
		}

		/// <summary>
		/// Видимость флага "Показать скрытые документы"
		/// </summary>
		public Visibility ShowHiddenDocsVis {
			get => _ShowHiddenDocsVis;
			set => this.SetPropertyCustom(ref _ShowHiddenDocsVis, value);
		}

		/// <summary>
		/// Отображать ли скрытые документы
		/// </summary>
		public bool ShowHiddenDocs {
			get => _ShowHiddenDocs;
			set => this.SetPropertyCustom(ref _ShowHiddenDocs, value);
		}

		/// <summary>
		/// Отображать ли документы АП
		/// </summary>
		public bool ShowAP {
			get => _ShowAP;
			set => this.SetPropertyCustom(ref _ShowAP, value);
		}

		/// <summary>
		/// Видимость флага ShowAP.
		/// Может быть видимым при наличии лицензии на работу с входящими/исходящими пакетами и квитанциями системы
		/// </summary>
		public Visibility ShowAPVis {
			get => _showAPVis;
			set => this.SetPropertyCustom(ref _showAPVis, value);
		}

		/// <summary>
		/// Происходит ли загрузка пакетов
		/// </summary>
		public bool DownloadingPackagesInProgress {
			get => _DownloadingPackagesInProgress;
			set => this.SetPropertyCustom(ref _DownloadingPackagesInProgress, value);
		}

		/// <summary>
		/// A message in the bottom left corner of window
		/// </summary>
		public string StatusText {
			get => _StatusText;
			set => this.SetPropertyCustom(ref _StatusText, value);
		}

		/// <summary>
		/// A message in the bottom right corner
		/// </summary>
		public string WorkMode {
			get => _WorkMode;
			set => this.SetPropertyCustom(ref _WorkMode, value);
		}

		/// <summary>
		/// A message in the progress bar corner
		/// </summary>
		public string FileDownloadProgress {
			get => fileDownloadProgress;
			set => this.SetPropertyCustom(ref fileDownloadProgress, value);
		}

		/// <summary>
		/// Признак того, что получение пакетов выполняется на данной рабочей станции
		/// </summary>
		public bool IsLoader {
			get => _IsLoader;
			set => this.SetPropertyCustom(ref _IsLoader, value);
		}

		/// <summary>
		/// Причина, по которой загрузка пакетов, квитанций и ТТН невозможна
		/// </summary>
		public string StreamDownReason {
			get => _StreamDownReason;
			set => this.SetPropertyCustom(ref _StreamDownReason, value);
		}

		/// <summary>
		/// Признак того, что загрузка пакетов, квитанций и ТТН невозможна по причине, указанной в <see cref="_StreamDownReason"/>
		/// </summary>
		public Visibility StreamDown {
			get => _StreamDown;
			set => this.SetPropertyCustom(ref _StreamDown, value);
		}

		/// <summary>
		/// Кто сейчас получает входящие пакеты, квитанции и ТТН
		/// </summary>
		public string WhoLoading {
			get => _WhoLoading;
			set => this.SetPropertyCustom(ref _WhoLoading, value);
		}

		/// <summary>
		/// Total packages to be downloaded
		/// </summary>
		public int TotalToDownload {
			get => _TotalToDownload;
			set => this.SetPropertyCustom(ref _TotalToDownload, value);
		}

		/// <summary>
		/// Packages that have been download
		/// </summary>
		public int DownloadedProgress {
			get => _DownloadedProgress;
			set => this.SetPropertyCustom(ref _DownloadedProgress, value);
		}

		/// <summary>
		/// Путь к изображению, показывающему в состоянии, в котором находится поток, осуществляющий получение входящих пакетов
		/// </summary>
		public string ThreadImageSource {
			get => _threadImageSource;
			set => this.SetPropertyCustom(ref _threadImageSource, value);
		}

		public string ThreadImageTooltip {
			get => _threadImageTooltip;
			set => this.SetPropertyCustom(ref _threadImageTooltip, value);
		}

		#endregion Public-свойства

		#region Private- и protected- методы

		public override void Init(Window ownerWindow) {
			_ownerWindow = ownerWindow;

			//Подписка на событие изменения владельца потока получения входящих
			SharedVariables.OnStreamOwnerChanged += SharedVariables_StreamOwnerChanged;

			//Подписка на событие изменения прогресса загрузки
			SharedVariables.OnDownloadProgressChaged += SharedVariables_OnDownloadProgressChaged;

			//Подписка на событие получения новых пакетов
			SharedVariables.OnNewPackagesReceived += SharedVariables_OnNewPackagesReceived;

			SelleVex.jalneLio.HttpContext.OnDownloadFileProgessChanged += HttpContext_OnDownloadFileProgessChanged;
			TempStatic.OnReceiveStreamDown += TempStatic_OnReceiveStreamDown;
		}

		/// <summary>
		/// Обработка события о смене пользователя, который получает входящие пакеты, квитанции и ТТН
		/// </summary>
		private void SharedVariables_StreamOwnerChanged(object sender, LoaderItem e) {

			IsLoader = e.State;

			int semaphore = System_Item_Repository.GetSemaphore() is int sem0 ? sem0 : 0;

			//Показывает, кто сейчас получает входящие документы
			if(e.UserId == -1 || semaphore != 0) {
				//Если получение пакетов не выполняется на данной рабочей станции
				StreamOwnerNext src = StreamOwnerRepo.GetNextStreamOwnerInfo();
				if(src != null) {
					string s = $"Получение пакетов не выполняется. Право на получение входящих пакетов у пользователя: №{src.UserId}{(src.Host != "NULL" ? " (" + src.Host + ")" : "")}";
					ThreadImageTooltip = s;
					WhoLoading = s;
				}
				else {
					ThreadImageTooltip = $"Получение пакетов не выполняется.";
					WhoLoading = $"Получение пакетов не выполняется.";
				}

				ThreadImageSource = "/Images/RoundRedIcon.png";
			}
			else {
				//Если получение пакетов выполняется на данной рабочей станции
				ThreadImageTooltip = $"Получение пакетов выполняет пользователь №{e.UserId} ({e.Host})";
				WhoLoading = $"Получение пакетов выполняет пользователь №{e.UserId} ({e.Host})";
				ThreadImageSource = "/Images/RoundGreenIcon.png";
			}
		}

		/// <summary>
		/// Обновление заголовков папок в главном меню
		/// </summary>
		public void UpdateGroupTitles() {
			foreach(MainMenuItem m in MainMenuItems) {
				if(m.OriginalGroupTitle == "ИСХОДЯЩИЕ")
					m.AddGroupTitle($" [за {SharedSettings.Current.TrackedPeriodOut} дней]");

				if(m.OriginalGroupTitle == "ВХОДЯЩИЕ")
					m.AddGroupTitle($" [за {SharedSettings.Current.TrackedPeriodIn} дней]");
			}

			OnRequestUpdateMenuView?.Invoke(this, null);
		}

		public void SelectFolder(FolderKinds folder) {
			MainMenuItem menuFolder = MainMenuItems.FirstOrDefault(x => x.FolderKind == folder);
			if(menuFolder != null) {
				SelectedFolder = menuFolder;
			}
		}

		/// <summary>
		/// Обработка события об отказе в получении входящих пакетов, квитанций и ТТН
		/// </summary>
		private void TempStatic_OnReceiveStreamDown(object sender, string e) {
			StreamDown = Visibility.Visible;
			StreamDownReason = e;
		}

		/// <summary>
		/// Обработка события об изменении прогресса получения документов
		/// </summary>
		private void SharedVariables_OnDownloadProgressChaged(object sender, DownloadProgressItem e) {
			TotalToDownload = e.Max;
			DownloadedProgress = e.Pos;
			DownloadingPackagesInProgress = e.Pos < e.Max;
		}

		/// <summary>
		/// Заполнение меню выбора папки ДЕЛО
		/// </summary>
		private void FillMainMenu() {
			MainMenuItems.Clear();
			MainMenuItems.Add(
				new MainMenuItem(
				"ИСХОДЯЩИЕ",
				"Для отправки",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_1_Out_ToSend),
				FolderKinds._010_OutToSend, true, ZoneKinds._0_Исходящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"ИСХОДЯЩИЕ",
				"В процессе отправки",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_2_Out_Sending),
				FolderKinds._020_OutSending, false, ZoneKinds._0_Исходящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"ИСХОДЯЩИЕ",
				"Все отправленные",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_3_Out_AllSent),
				FolderKinds._030_OutAllSent, false, ZoneKinds._0_Исходящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"Маршрутизатор СМДО",
				"Не доставленные",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_4_Out_AllSent_Sub),
				FolderKinds._040_OutAllSentNotDeliv, false, ZoneKinds._0_Исходящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"Маршрутизатор СМДО",
				"Доставленные",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_4_Out_AllSent_Sub),
				FolderKinds._050_OutAllSentDelivDisp, false, ZoneKinds._0_Исходящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"Маршрутизатор СМДО",
				"Доставленные с ошибкой",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_4_Out_AllSent_Sub),
				FolderKinds._060_OutAllSentDelivDispErr, false, ZoneKinds._0_Исходящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"Адресаты",
				"Доставленные",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_4_Out_AllSent_Sub),
				FolderKinds._070_OutAllSentDelivAddr, false, ZoneKinds._0_Исходящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"Адресаты",
				"Доставленные с ошибкой",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_4_Out_AllSent_Sub),
				FolderKinds._080_OutAllSentDelivAddrErr, false, ZoneKinds._0_Исходящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"Адресаты",
				"Зарегистрированные",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_4_Out_AllSent_Sub),
				FolderKinds._090_OutAllSentRegistered, false, ZoneKinds._0_Исходящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"Адресаты",
				"Отказано в регистрации",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_4_Out_AllSent_Sub),
				FolderKinds._100_OutAllSentRefused, false, ZoneKinds._0_Исходящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"ВХОДЯЩИЕ",
				"Для регистрации",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_5_In_ToRegister),
				FolderKinds._110_InToRegister, true, ZoneKinds._1_Входящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"ВХОДЯЩИЕ",
				"Зарегистрированные",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_6_In_Registered),
				FolderKinds._120_InRegistered, false, ZoneKinds._1_Входящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"ВХОДЯЩИЕ",
				"Отказано в доставке",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_7_In_Refused),
				FolderKinds._130_InRefusedDelivery, false, ZoneKinds._1_Входящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"ВХОДЯЩИЕ",
				"Отказано в регистрации",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_7_In_Refused),
				FolderKinds._140_InRefusedRegistration, false, ZoneKinds._1_Входящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"Сбойные пакеты",
				"Документы",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_8_In_ErrorDocuments),
				FolderKinds._150_InErrorDocuments, false, ZoneKinds._1_Входящие));
			MainMenuItems.Add(
				new MainMenuItem(
				"Сбойные пакеты",
				"Квитанции",
				typeof(SELLEVEX.View.UserControls.Folders.Folder_9_In_ErrorReceipts),
				FolderKinds._160_InErrorReceipts, false, ZoneKinds._1_Входящие));

			UpdateGroupTitles();
		}

		/// <summary>
		/// Обновить информацию по текущей выбранной папке, то есть, по своей сути, как бы перейти в нее заново.
		/// </summary>
		private void RefreshData() {
			OnRefreshRequired?.Invoke(null, null);
		}

		/// <summary>
		/// Показать окно для работы с входящими пакетами
		/// </summary>
		private void ShowInPackagesWindow() {
			foreach(Window i in Application.Current.Windows) {
				if(i is PackagesAdministrationWindow) {
					if(i.WindowState == WindowState.Minimized) {
						i.WindowState = WindowState.Normal;
					}
					i.Activate();
					return;
				}
			}

			PackagesAdministrationWindow p = new PackagesAdministrationWindow();
			p.Show();
		}

		/// <summary>
		/// Показать окно диалога выгрузки в Excel-файл
		/// </summary>
		private void ShowUnloadToExcelDialog() {
			UnloadingWindow u = new UnloadingWindow();
			u.ShowDialog();
		}

		/// <summary>
		/// Показать окно диалога справочников
		/// </summary>
		private void ShowDictionariesWindow() {
			try {
				DictionariesWindow dw = new DictionariesWindow(_ownerWindow, isInitializationMode: false);
				dw.ShowDialog();
			}
			catch(Exception exc) {
				System.Windows.MessageBox.Show(Exts_General.GetRootMessage(exc), "DictionariesWindow");
			}
		}

		/// <summary>
		/// Показать окно настроек программы
		/// </summary>
		private void ShowSettingsWindow() {
			SettingsWindow dw = new SettingsWindow(_ownerWindow, 0);
			bool? res = dw.ShowDialog();
			if(res == true) {
				UpdateWorkMode();
				OnSettignsApplied?.Invoke(null, null);
			}
		}

		public void UpdateWorkMode() {
			string userInfo = SelleVex.Parameters.LicenseChecker.Contains_MELVILIA_KL
				? $" [КЛ] [{SharedSettings.Current.UserId}]"
				: string.Empty;
			WorkMode = "Режим: " + SharedSettings.Current.IntegrationKindStr + userInfo;
		}

		/// <summary>
		/// Значок в трее заново (набор значков мог смениться в настройках)
		/// </summary>
		public void UpdateIcon() {
			MainWindow.Instance.MyNotifyIcon.Icon = TempStatic.GetStateIcon(AppIconKind.Normal_1);
		}

		/// <summary>
		/// Показать окно с информацией о программе
		/// </summary>
		private void ShowAboutDialog() {
			new AboutWindow(_ownerWindow).ShowDialog();
		}

		private void SelectMainMenu() {
			OnMainMenuSelectRequired?.Invoke(null, null);
		}

		/// <summary>
		/// Информирование пользователя об истечении срока действия лицензии
		/// </summary>
		public void CheckLicenceExpiration() {
			Melvilia_Licence_VM licence = Melvilia_Licence_Repository.ReadLicence();
			if(licence != null && licence.ExpiredTs > DateTime.Today) {
				int restDays = (licence.ExpiredTs - DateTime.Today).Days;
				if(restDays < 16 && restDays > -1) {
					string showDays = string.Empty;
					if(restDays > 4 || restDays == 0) {
						showDays = $"осталось {restDays} дней";
					}
					else if(restDays > 1) {
						showDays = $"осталось {restDays} дня";
					}
					else if(restDays == 1) {
						showDays = $"осталcя {restDays} день";
					}
					if(restDays == 0)
						DialogFactory.ShowMessage("Срок действия лицензии истекает сегодня в 23:59:59.", MelviliaMsgBoxFlags.Information);
					else
						DialogFactory.ShowMessage("До истечения срока действия лицензии " + showDays, MelviliaMsgBoxFlags.Information);
				}
			}
		}

		public void CheckForUpdates() {
			if(SharedSettings.Current.CheckForUpdatesOnStartup) {
				try {
					bool isNetwork = string.IsNullOrEmpty(SharedSettings.Current.LocalUpdateSource);
					EdUpdater.UpdateManager updateManager = new EdUpdater.UpdateManager(EdUpdater.AppForUpdate.SELLEVEX, Assembly.GetExecutingAssembly(), isNetwork, SharedSettings.Current.LocalUpdateSource);
					updateManager.InformIfUpdateAvailable(true);
				}
				catch {
				}
			}
		}
		
		private void ShowQueryMaster() {
			QueryMasterForm queryMasterForm = new QueryMasterForm(
				0,
				SharedSettings.Current.MelviliaDatabaseServer,
				SharedSettings.Current.MelviliaDatabaseName,
				SharedSettings.Current.MelviliaDatabaseLogin.ToSecureString(),
				SharedSettings.Current.GetMelviliaDatabasePassword().ToSecureString());
			queryMasterForm.Show();
		}

		/// <summary>
		/// Message on received new packages. How to use: <see cref="SetParsedDocCountMessage"/>
		/// </summary>       
		private void SharedVariables_OnNewPackagesReceived(object sender, EventArgs e) => SetParsedDocCountMessage();

		public void SetParsedDocCountMessage() {
			if(SharedVariables.ReceiverPackagesCount != 0) {
				StatusText = string.Format("Получены документы, но не отображены в папке \"Для регистрации\": {0}", SharedVariables.NewDocumentCount);
				ReceiverLogger.Instance.Write(StatusText, nameof(SetParsedDocCountMessage));
				Toaster.Show(string.Format("Получено {0} новых документов.", SharedVariables.ReceiverPackagesCount));
			}
		}

		private void ProcessCheckBoxesVisibility() {
			switch(SelectedFolder.FolderKind) {
				case FolderKinds._020_OutSending:
				case FolderKinds._030_OutAllSent:
				case FolderKinds._040_OutAllSentNotDeliv:
				case FolderKinds._050_OutAllSentDelivDisp:
				case FolderKinds._060_OutAllSentDelivDispErr:
				case FolderKinds._070_OutAllSentDelivAddr:
				case FolderKinds._080_OutAllSentDelivAddrErr:
				case FolderKinds._090_OutAllSentRegistered:
				case FolderKinds._100_OutAllSentRefused:
					ShowOnlyMyDocsVis = Visibility.Visible;
					ShowHiddenDocsVis = Visibility.Visible;
					break;
				case FolderKinds._010_OutToSend:
					ShowOnlyMyDocsVis = Visibility.Collapsed;
					ShowHiddenDocsVis = Visibility.Collapsed;
					break;
				case FolderKinds._110_InToRegister:
					ShowOnlyMyDocsVis = Visibility.Collapsed;
					ShowHiddenDocsVis = Visibility.Visible;
					break;
				case FolderKinds._120_InRegistered:
				case FolderKinds._130_InRefusedDelivery:
				case FolderKinds._140_InRefusedRegistration:
				case FolderKinds._150_InErrorDocuments:
				case FolderKinds._160_InErrorReceipts:
					ShowOnlyMyDocsVis = Visibility.Visible;
					ShowHiddenDocsVis = Visibility.Collapsed;
					break;

			}

			if(LicenseChecker.Contains_OAIS_ANY) {
				switch(SelectedFolder.FolderKind) {
					case FolderKinds._010_OutToSend: //В папке для отправки документов нет квитанций, в них появится смысл если сделать отдельную папку с навигацией по статусам квитанций. Сейчас нет навигации по папкам на основе статусов квитанций.
					case FolderKinds._140_InRefusedRegistration: //Сделать отказ в регистрации можно только у документов в входящих и в этой папке показ можно отключить
					case FolderKinds._150_InErrorDocuments: //В папке с входящими документами нет квитанций, поэтому здесь АП генерироваться не будут
					case FolderKinds._160_InErrorReceipts: //В папке с входящими документами нет квитанций для отображения, поэтому здесь АП генерироваться не будут
						ShowAPVis = Visibility.Collapsed;
						break;
					case FolderKinds._020_OutSending:
					case FolderKinds._030_OutAllSent:
					case FolderKinds._040_OutAllSentNotDeliv:
					case FolderKinds._050_OutAllSentDelivDisp:
					case FolderKinds._060_OutAllSentDelivDispErr:
					case FolderKinds._070_OutAllSentDelivAddr:
					case FolderKinds._080_OutAllSentDelivAddrErr:
					case FolderKinds._090_OutAllSentRegistered:
					case FolderKinds._100_OutAllSentRefused:
					case FolderKinds._110_InToRegister:
					case FolderKinds._120_InRegistered:
					case FolderKinds._130_InRefusedDelivery:
						ShowAPVis = Visibility.Visible;
						break;
					default:
						ShowAPVis = Visibility.Visible;
						break;
				}
			}
			else {
				ShowAP = false;
				ShowAPVis = Visibility.Collapsed;
			}
		}

		#endregion Private- и protected- методы
	}
}
