// Замена WatermarkTextBox из Xceed Extended.Wpf.Toolkit (пространство XAML http://schemas.xceed.com/wpf/xaml/toolkit).
// Пакета нет в реестре: здесь только то, что использует SELLEVEX (StringFilterUC) — поле ввода текста со всплывающей подсказкой.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Поле ввода текста (стиль и поведение обычного TextBox).
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
    }
}
