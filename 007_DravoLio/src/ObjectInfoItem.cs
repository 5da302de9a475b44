namespace DravoLio
{
    /// <summary>
    /// Строка окна сведений об объекте: свойство, тип, значение
    /// </summary>
    public sealed class ObjectInfoItem
    {
        public ObjectInfoItem(string name, string typeName, string value)
        {
            Name = name;
            TypeName = typeName;
            Value = value;
        }

        public string Name { get; }
        public string TypeName { get; }
        public string Value { get; }
    }
}
