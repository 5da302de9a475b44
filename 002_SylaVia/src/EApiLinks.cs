using System;
using System.Windows;
using System.Windows.Controls;

namespace SylaVia
{
    /// <summary>
    /// Класс данных вида подписи
    /// </summary>
    public sealed class SignKind_CL : _BaseLineClassif, IClassifList
    {
        public SignKind_CL() { }

        internal SignKind_CL(dynamic isn, dynamic name)
        {
            Isn = Convert.ToInt32(isn);
            Name = Convert.ToString(name);
        }

        public string SignText { get; internal set; }

        [Newtonsoft.Json.JsonIgnore]
        public override string DisplayValue => Name + " (" + SignText + ")";

        /// <summary>
        /// Заполнить данными из объекта с интерфейсом IBase
        /// </summary>
        /// <param name="source">объект с интерфейсом IBase</param>
        public void FillByEapiSource(dynamic source)
        {
            if (source is EApi.SignKind context)
            {
                Isn = Convert.ToInt32(context.Isn);
                Name = Convert.ToString(context.Name);
                SignText = Convert.ToString(context.SignText);
                return;
            }
            throw new Exception();
        }
    }

    /// <summary>
    /// Сущность документа ссылка
    /// </summary>
    public sealed class EdLink : EApiBase
    {
        internal EdLink(int isn) : base(isn) { }
    }
}
