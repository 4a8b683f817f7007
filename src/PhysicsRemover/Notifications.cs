/*
 * Sends every pop-up from the mod through one gate. Show returns at once when ShowNotifications is
 * off, builds a notification with a red-tinted title and a white message, and logs a warning
 * instead of throwing when sending fails. The Success, Warning and Error helpers only set the
 * notification type and a longer default duration as severity rises: 2.5, 3.0 and 3.5.
 */
using MelonLoader;
using BoneLib.Notifications;
using UnityEngine;

namespace PhysicsRemover
{
    public static class NotificationHelper
    {
        public static void Show(string title, string message, NotificationType type = NotificationType.Information, float duration = 2.5f)
        {
            if (!ModConfig.ShowNotifications.Value) return;
            try
            {
                Notifier.Send(new Notification
                {
                    Title = new NotificationText(title, new Color(1f, 0.35f, 0.35f), false),
                    Message = new NotificationText(message, Color.white, false),
                    Type = type,
                    PopupLength = duration,
                    ShowTitleOnPopup = true
                });
            }
            catch (System.Exception ex)
            {
                MelonLogger.Warning("[PhysicsRemover] Could not send BoneLib notification: " + ex.Message);
            }
        }

        public static void ShowSuccess(string title, string message, float duration = 2.5f)
        {
            Show(title, message, NotificationType.Success, duration);
        }

        public static void ShowWarning(string title, string message, float duration = 3.0f)
        {
            Show(title, message, NotificationType.Warning, duration);
        }

        public static void ShowError(string title, string message, float duration = 3.5f)
        {
            Show(title, message, NotificationType.Error, duration);
        }
    }
}
