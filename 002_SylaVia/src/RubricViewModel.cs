namespace SylaVia
{
    /// <summary>
    /// Рубрикатор (представление)
    /// </summary>
    public sealed class RubricViewModel
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public int Isn { get; internal set; }

        /// <summary>
        /// Идентификатор родителя
        /// </summary>
        public int IsnParent { get; internal set; }

        /// <summary>
        /// Иерархический код
        /// </summary>
        public string Due { get; internal set; }

        /// <summary>
        /// Конечная ли
        /// </summary>
        public bool IsLeaf { get; internal set; }

        /// <summary> 
        /// Наименование
        /// </summary> 
        public string Name { get; internal set; }

        /// <summary>
        /// Упорядочивающий вес
        /// </summary>
        public int Weight { get; internal set; }

        /// <summary>
        /// Шифр
        /// </summary>
        public string Code { get; internal set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
