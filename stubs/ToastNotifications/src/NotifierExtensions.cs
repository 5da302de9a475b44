/*
 * Stand-in of ToastNotifications.Messages (the library is not served): the four message kinds that
 * 022 Notificator shows through a Notifier.
 */
namespace ToastNotifications.Messages
{
    public static class NotifierExtensions
    {
        public static void ShowInformation(this Notifier notifier, string message) => notifier.Show(ToastKind.Information, message);

        public static void ShowSuccess(this Notifier notifier, string message) => notifier.Show(ToastKind.Success, message);

        public static void ShowWarning(this Notifier notifier, string message) => notifier.Show(ToastKind.Warning, message);

        public static void ShowError(this Notifier notifier, string message) => notifier.Show(ToastKind.Error, message);
    }
}
