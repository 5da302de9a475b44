/*
 * Stand-in of ToastNotifications.Core.NotifierConfiguration and DisplayOptions (the library is not served):
 * where the toasts stand, how long and how many of them live, their width and the dispatcher that shows them.
 */
using System.Windows.Threading;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications.Core
{
    public sealed class NotifierConfiguration
    {
        public PrimaryScreenPositionProvider PositionProvider { get; set; }

        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }

        public DisplayOptions DisplayOptions { get; } = new DisplayOptions();

        public Dispatcher Dispatcher { get; set; }
    }

    public sealed class DisplayOptions
    {
        public double Width { get; set; }
    }
}
