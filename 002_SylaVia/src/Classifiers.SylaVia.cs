using System.Dynamic;
using System.Xml.Serialization;

using Newtonsoft.Json;

using GarbeVio;
using EdModels;
using BraroRa;

namespace SylaVia
{
    public class ClassifSearcherOptions
    {
        public ClassifSearcherOptions() 
        {
        }

		public ClassifSearcherOptions(bool deleted)
		{
			Deleted = deleted;
		}

        // Deleted = null - возвратить и нормальные и удаленные
		public bool? Deleted { get; set; }
        public string BaseUID { get; set; }
        public string Filter { get; set; }

    }
    public sealed class ClassifSelectorOptions :
        ClassifSearcherOptions
    {
        public ClassifSelectorOptions() 
		{
            Select = SelectKind.One;
		}
        public ClassifSelectorOptions(SelectKind sk) 
        {
            Select = sk;
        }
        public ClassifSelectorOptions(ItemTypeKind it) 
        {
            ItemType = it;
        }

        public SelectKind Select { get; set; }
        public ItemTypeKind? ItemType { get; set; }
    }
    /// <summary>
    /// EAPI объект с именем для отображения в клиентских элементах,
    /// </summary>
    public abstract class _BaseLineClassif : EApiBase
    {
        public string Name { get; set; }

        [JsonIgnore]
		public virtual string DisplayValue => Name;

		[JsonIgnore]
		public bool SelectedInList { get; set; } = false;

		/// <summary>
		/// Признак, что классификатор имеет иерархическую организацию
		/// </summary>
		public virtual bool IsNode { get; set; } = true;
	}

	/// <summary>
	/// Предок для иерархических классификаторов
	/// </summary>
	public abstract  class _BaseTreeClassif : _BaseLineClassif
    {
        public string DCode { get; protected set; }


        /// <summary>
        /// Идентификатор родительского объекта
        /// </summary>
        public string ParentName { get; internal set; }

        public int? ParentIsn { get; internal set; }

        /// <summary>
        /// Признак, что объект является узлом
        /// </summary>
        public override bool IsNode { get; set; } = false;
    }

}
