namespace DravoLio
{
    /// <summary>
    /// Базовый класс привязываемых узлов (то же, что EdBaseViewModel)
    /// </summary>
    public abstract class BindableNodeBase : EdBaseViewModel
    {
    }
}
