/*
 * Registration dialog state flows in this order. The constructor fills the card list and
 * preselects a card. Picking a card fills the document groups allowed by GroupsToShow, and picking
 * a group asks the provider for the forward flag. Recipients load asynchronously once the window
 * is loaded. OK runs the provider's checks for the chosen group and only then builds Result. Every
 * provider failure is shown to the user instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GarbeVio;

namespace SylaVia
{
	/// <summary>
	/// Диалог регистрации документа: картотека, группа документов (из картотек, доступных для регистрации), адресаты «Кому»
	/// (из общих списков подразделений), признаки электронного оригинала и пересылки РК
	/// </summary>
	public partial class RegistrationDialogV2 : Window
	{
		private readonly IDeloProvider _provider;
		private readonly GroupsToShow _gts;

		/// <summary>
		/// Defaults to no preset electronic original and no access restriction (flag 0), with the
		/// eDoc box enabled according to the provider's database version.
		/// </summary>
		public RegistrationDialogV2(IDeloProvider provider, GroupsToShow gts)
			: this(provider, false, 0, null, provider.IsDBVerGreaterThan15_3, gts)
		{
		}

		/// <param name="setEDoc">Исходное значение признака «Оригинал в электронной форме»</param>
		/// <param name="flag">Признак ограничения доступа к документу (0 — нет)</param>
		/// <param name="numCopy">Номер экземпляра документа ограниченного доступа</param>
		/// <param name="isDbVerGt15_3">Версия БД СЭД выше 15.3 (есть признак электронного оригинала)</param>
		public RegistrationDialogV2(IDeloProvider provider, bool setEDoc, int flag, string numCopy, bool isDbVerGt15_3, GroupsToShow gts)
		{
			InitializeComponent();
			_provider = provider;
			_gts = gts;
			eDocCheckBox.IsChecked = setEDoc;
			// The box keeps the setEDoc value even when disabled, so a preset true still reaches
			// Result.
			eDocCheckBox.IsEnabled = isDbVerGt15_3;
			if (flag != 0)
			{
				confidentTextBlock.Text = $"Документ ограниченного доступа, экземпляр № {numCopy}";
				confidentTextBlock.Visibility = Visibility.Visible;
			}
			// A null card list becomes empty. The card marked IsMain is preferred, then the first
			// card, else nothing is selected.
			var cards = provider.CardsForRegistration ?? new List<CardFullModel>();
			cardsListBox.ItemsSource = cards;
			cardsListBox.SelectedItem = cards.FirstOrDefault(x => x.IsMain) ?? cards.FirstOrDefault();
		}

		/// <summary>Результат диалога (при DialogResult == true)</summary>
		public RegDialogResult Result { get; private set; }

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				var deps = new List<Department_CL>();
				// Only the children of each general list are used. A child whose DUE is already
				// present as a department's DCode is skipped, and DUEs with no department found
				// are dropped. Lookups run one at a time.
				foreach (DpUserListItem list in await _provider.UserLists.GetGeneralDepsUserListItemsAsync())
				{
					foreach (DpUserListItem item in list.Childs ?? new DpUserListItem[0])
					{
						if (deps.Any(x => x.DCode == item.DUE))
							continue;
						Department_CL dep = await _provider.GetDepartmentByDueAsync(item.DUE);
						if (dep != null)
							deps.Add(dep);
					}
				}
				whosListBox.ItemsSource = deps;
			}
			catch (Exception ex)
			{
				// On failure whosListBox gets no items source, which okButton_Click treats as no
				// recipients chosen.
				EdMessageBox.ShowError(ex.GetRootMessage(), "Регистрация");
			}
		}

		private bool IsShown(EdDocGroupModel dg)
		{
			// Each listed value keeps only groups of the matching RcType; any other value keeps
			// every group.
			switch (_gts)
			{
				case GroupsToShow.Вхд: return dg.RcKind == RcType.Входящий;
				case GroupsToShow.Исх: return dg.RcKind == RcType.Исходящий;
				case GroupsToShow.Обр: return dg.RcKind == RcType.Письмо;
				default: return true;
			}
		}

		private void cardsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var card = cardsListBox.SelectedItem as CardFullModel;
			// A null card or null DocGroups gives an empty list. Groups are sorted by Weight and
			// then Name when SortDocGroupsBySedWeight is set, otherwise by Name only.
			IEnumerable<EdDocGroupModel> groups = (card?.DocGroups ?? new List<EdDocGroupModel>()).Where(IsShown);
			groups = _provider.SortDocGroupsBySedWeight ? groups.OrderBy(x => x.Weight).ThenBy(x => x.Name) : groups.OrderBy(x => x.Name);
			var list = groups.ToList();
			docGroupsListBox.ItemsSource = list;
			// If the stored DUE matches no group in the new list, the selection is cleared.
			if (CustomStorageFlags.RestoreLastDocGroupForReg)
				docGroupsListBox.SelectedItem = list.FirstOrDefault(x => x.DCode == CustomStorage.Container.LastUsedDocGroupDueForRegistration);
		}

		private async void docGroupsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Also returns when the selection has just been cleared by a card change.
			if (!(docGroupsListBox.SelectedItem is EdDocGroupModel dg))
				return;
			try
			{
				forwardCheckBox.IsChecked = await _provider.IsForwardGroupSelectedForDocGroupAsync(dg.Isn);
			}
			catch (Exception ex)
			{
				EdMessageBox.ShowError(ex.GetRootMessage(), "Регистрация");
			}
		}

		private async void okButton_Click(object sender, RoutedEventArgs e)
		{
			var card = cardsListBox.SelectedItem as CardFullModel;
			var dg = docGroupsListBox.SelectedItem as EdDocGroupModel;
			if (card == null || dg == null)
			{
				EdMessageBox.ShowStop("Выберите картотеку и группу документов.", "Регистрация");
				return;
			}
			// Only departments checked in the list count. If recipients never loaded, this is an
			// empty array.
			Department_CL[] whos = (whosListBox.ItemsSource as IEnumerable<Department_CL>)?.Where(x => x.SelectedInList).ToArray() ?? new Department_CL[0];
			try
			{
				// The term-execution check runs before the "Кому" requirement, and the requirement
				// is queried only when no recipient is checked. Any exception aborts OK with the
				// dialog left open.
				await _provider.CheckDocGroupTermExecSettingsAsync(dg.Isn);
				if (whos.Length == 0 && await _provider.IsnDocGroupRequiredWhomAsync(dg.Isn))
				{
					EdMessageBox.ShowStop("Для выбранной группы документов реквизит «Кому» обязателен: отметьте адресатов.", "Регистрация");
					return;
				}
			}
			catch (Exception ex)
			{
				EdMessageBox.ShowError(ex.GetRootMessage(), "Регистрация");
				return;
			}
			// Result is assigned only after every check has passed.
			Result = new RegDialogResult
			{
				SelectedCardIsn = card.Card.Isn,
				SelectedCardDue = card.Card.DCode,
				SelectedCardName = card.Card.Name,
				DocGroup = dg,
				Whos = whos,
				SetEdDoc = eDocCheckBox.IsChecked == true,
				AllowForward = forwardCheckBox.IsChecked == true
			};
			// The last used group is saved only when restoring is enabled, so the next card change
			// can preselect it.
			if (CustomStorageFlags.RestoreLastDocGroupForReg)
			{
				CustomStorage.Container.LastUsedDocGroupDueForRegistration = dg.DCode;
				CustomStorage.Save();
			}
			DialogResult = true;
		}
	}
}
