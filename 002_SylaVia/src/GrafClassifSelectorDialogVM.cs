using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DravoLio;

namespace SylaVia
{
	/// <summary>
	/// Модель окна выбора значения справочника графа (<see cref="GrafClassifSelectorDialog"/>)
	/// </summary>
	public sealed class GrafClassifSelectorDialogVM : EdBaseViewModel
	{
		internal IGrafClassifRepo _repo;
		internal ClassifSelectorOptions _cso;
		private Window _w;
		private string _Filter;
		private IClassif[] _Items = new IClassif[0];
		private IClassif _Selected;

		/// <summary>Строка поиска по наименованию</summary>
		public string Filter { get => _Filter; set => SetPropertyCustom(ref _Filter, value); }

		/// <summary>Элементы текущего уровня справочника (либо найденные по строке поиска)</summary>
		public IClassif[] Items { get => _Items; private set => SetPropertyCustom(ref _Items, value); }

		public IClassif Selected { get => _Selected; set => SetPropertyCustom(ref _Selected, value); }

		/// <summary>Отмеченные элементы (при множественном выборе)</summary>
		public IEnumerable<IClassif> ItemsMulti => Items.Where(x => x.SelectedInList);

		internal async Task InitAsync(Window w)
		{
			_w = w;
			Items = await _repo.GetAsync(_cso);
		}

		/// <summary>
		/// Двойной щелчок: папку (IsNode == false) раскрывает, элемент выбирает и закрывает окно
		/// </summary>
		internal async Task GoDownAsync()
		{
			if (Selected == null)
				return;
			if (Selected.IsNode)
			{
				_w.DialogResult = true;
				return;
			}
			Items = await _repo.GetAsync(Selected.Isn.ToString(), _cso);
		}

		internal async Task ApplyFilterAsync()
		{
			_cso.Filter = Filter;
			Items = await _repo.GetAsync(_cso);
		}
	}
}
