// Stand-in of the WPF assembly PresentationFramework for the tests under Mono: MessageBox with the members the parts call,
// Window as a type that view-model signatures name.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    public enum MessageBoxImage
    {
        None = 0,
        Hand = 16,
        Question = 32,
        Exclamation = 48,
        Asterisk = 64
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Окно (тип параметра в сигнатурах вьюмоделей; окон в тестах нет)
    /// </summary>
    public class Window
    {
    }

    /// <summary>
    /// Окно сообщения: в тестах окон нет, показ сообщения - ошибка с его текстом
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            throw new InvalidOperationException($"Окно сообщения не может быть показано: {caption}: {messageBoxText}");
        }
    }
}
