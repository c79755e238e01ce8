// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications): the phone's notification tray; keeps what is scheduled.
using System;
using System.Collections.Generic;

namespace Assets.SimpleAndroidNotifications
{
    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public string Ticker;
        public bool Sound;
        public bool Vibrate;
        public bool Light;
        public string LargeIcon;
    }

    public static class NotificationManager
    {
        public static readonly List<NotificationParams> scheduled = new List<NotificationParams>();

        public static void SendCustom(NotificationParams notificationParams)
        {
            // Here the params are only listed; the plug-in schedules an Android notification shown
            // after Delay.
            scheduled.Add(notificationParams);
        }

        public static void CancelAll()
        {
            scheduled.Clear();
        }
    }
}
