/*
 * Bindable tree entry for JSON data. Nodes holds the children. Name and Value format the display:
 * a value-bearing entry shows "name : " and its value, while an entry with children shows an empty
 * value.
 */
using SelleVex.GeneralViewModels;
using System.Collections.ObjectModel;

namespace SELLEVEX
{
    public class CustomJProperty : BaseBindableViewModel
    {
        private bool _isSelected = false;
        public ObservableCollection<CustomJProperty> Nodes { get; set; } = new ObservableCollection<CustomJProperty>();

        public CustomJProperty(bool isHasChilds, string name = "", string value = "")
        {
            IsHasChilds = isHasChilds;
            _name = name;
            _value = value;
        }

        public bool IsHasChilds { get; set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
        private string _name { get; set; }
        /// <summary>
        /// The " : " suffix depends only on whether _value is empty, not on IsHasChilds. For
        /// example, name "id" with value "5" reads "id : ".
        /// </summary>
        public string Name { get { return string.IsNullOrEmpty(_value) ? _name : _name + " : "; } set { this._name = value; } }
        private string _value { get; set; }
        /// <summary>
        /// The setters for Name and Value store the text without raising a change, unlike
        /// IsSelected.
        /// </summary>
        public string Value { get { return IsHasChilds ? "" : _value; } set { this._value = value; } }
    }
}
