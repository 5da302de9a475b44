/*
 * Holds either a user list or one item of such a list. The two constructors set different groups
 * of properties, and any property not set by the chosen constructor keeps its default of zero or
 * null. Childs holds a list's items and is assigned separately.
 */
namespace SylaVia
{
    /// <summary>
    /// Пользовательский список (USER_LISTS) либо его элемент (LIST_ITEMS) — подразделение из списка
    /// </summary>
    public sealed class DpUserListItem
    {
        /// <summary>Список (USER_LISTS)</summary>
        public DpUserListItem(int isnList, int isnLclassif, string name, int weight, int refIsnList)
        {
            ISN_LIST = isnList;
            ISN_LCLASSIF = isnLclassif;
            NAME = name;
            WEIGHT = weight;
            REF_ISN_LIST = refIsnList;
        }

        /// <summary>Элемент списка подразделений (LIST_ITEMS + DEPARTMENT)</summary>
        public DpUserListItem(int isnList, int isnNode, string due, int weight, string classifName)
        {
            // A list item leaves ISN_LCLASSIF, NAME and REF_ISN_LIST unset, while a list leaves
            // ISN_NODE, DUE and CLASSIF_NAME unset.
            ISN_LIST = isnList;
            ISN_NODE = isnNode;
            DUE = due;
            WEIGHT = weight;
            CLASSIF_NAME = classifName;
        }

        public int ISN_LIST { get; }
        public int ISN_LCLASSIF { get; }
        public string NAME { get; }
        public int WEIGHT { get; }
        public int REF_ISN_LIST { get; }
        public int ISN_NODE { get; }
        public string DUE { get; }
        public string CLASSIF_NAME { get; }

        /// <summary>Элементы списка</summary>
        public DpUserListItem[] Childs { get; set; }
    }
}
