/*
 * Notification-center delegate that AppDelegate installs at launch. When a notification arrives
 * while the app is in the foreground, it logs the notification and asks for it to be shown with
 * alert, badge and sound; responses to notifications are not handled.
 */
using System;
using UserNotifications;

namespace VellaLia
{
    public class UserNotificationCenterDelegate : UNUserNotificationCenterDelegate
    {
        public UserNotificationCenterDelegate()
        {
        }

        public override void WillPresentNotification(UNUserNotificationCenter center, UNNotification notification, Action<UNNotificationPresentationOptions> completionHandler)
        {
            Console.WriteLine("Active Notification: {0}", notification);
            completionHandler(UNNotificationPresentationOptions.Alert | UNNotificationPresentationOptions.Badge | UNNotificationPresentationOptions.Sound);
        }

        public override void DidReceiveNotificationResponse(UNUserNotificationCenter center, UNNotificationResponse response, Action completionHandler)
        {
        }
    }
}
