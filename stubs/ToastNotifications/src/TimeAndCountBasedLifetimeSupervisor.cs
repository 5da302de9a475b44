/*
 * Stand-in of ToastNotifications.Lifetime (the library is not served): how long a toast stays open and
 * how many toasts may be open at once.
 */
using System;

namespace ToastNotifications.Lifetime
{
    public sealed class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumCount = maximumNotificationCount.Count;
        }

        internal TimeSpan NotificationLifetime { get; }

        internal int MaximumCount { get; }
    }

    public sealed class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        internal int Count { get; }

        public static MaximumNotificationCount FromCount(int count)
        {
            return new MaximumNotificationCount(count);
        }
    }
}
