/*
 * Holds one department node of a tree: a name, two integer node keys, DUE and a deleted flag, all
 * fixed at construction. It also carries a nomenclature list and a child flag that other code can
 * fill in later.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace SylaVia
{	
	public sealed class DepartmentModelSS
	{
		[System.Obsolete("Make ctor internal")]
		public DepartmentModelSS(string classif_name, int isn_node, int isn_high_node, string due, bool deleted)
		{
			CLASSIF_NAME = classif_name;
			ISN_NODE = isn_node;
			ISN_HIGH_NODE = isn_high_node;
			DUE = due;
			DELETED = deleted;
			// Starts as an empty list, so callers can add to it without a null check unless the
			// public setter replaces it.
			NomenclList = new List<NomenclModel>();
		}
		public string CLASSIF_NAME { get; private set; }
		public int ISN_NODE { get; private set; }		
		public int ISN_HIGH_NODE { get; private set; }	
		public string DUE { get; private set; }
		public bool DELETED { get; private set; }

		public List<NomenclModel> NomenclList { get; set; }

		/// <summary>
		/// У этого node есть дочерние, устанавливается после построения дерева
		/// </summary>
		public bool HasChild { get; set; }

		public override string ToString()
		{
			// Returning the name lets list or tree controls that show an item without a template
			// display the department name.
			return CLASSIF_NAME;
		}		
	}
}
