// Stand-in of the WPF assembly PresentationCore for the tests under Mono: the types the project's view models hold in fields.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    /// <summary>
    /// Видимость элемента (значения WPF)
    /// </summary>
    public enum Visibility
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2
    }
}

namespace System.Windows.Media
{
    /// <summary>
    /// Источник изображения (иконка файла во вьюмоделях файлов)
    /// </summary>
    public abstract class ImageSource
    {
    }
}
