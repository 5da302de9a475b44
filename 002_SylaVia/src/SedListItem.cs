namespace SylaVia
{
    /// <summary>
    /// Элемент фонового списка СЭД (LIST_ITEMS), список назван кодом (DUE) картотеки: задаёт вес группы документов
    /// </summary>
    public sealed class SedListItem
    {
        public SedListItem(string listName, int isn_node, int weigh)
        {
            ListName = listName;
            ItemIsn = isn_node;
            ItemWeight = weigh;
        }

        /// <summary>Имя списка (DUE картотеки)</summary>
        public string ListName { get; }

        /// <summary>ISN элемента (группы документов)</summary>
        public int ItemIsn { get; }

        /// <summary>Вес элемента в списке</summary>
        public int ItemWeight { get; }
    }
}
