// Stand-in for the Plugin.Toasts notification API used by Common/Notification.cs: the app asks
// DependencyService for an IToastNotificator (the platform/host supplies it) and passes it a
// NotificationOptions. Only the types are defined here.
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    public interface INotificationOptions
    {
        string Title { get; }
        string Description { get; }
    }

    public class NotificationOptions : INotificationOptions
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsClickable { get; set; }
    }

    public enum NotificationAction
    {
        Timeout
    }

    public interface INotificationResult
    {
    }

    public class NotificationResult : INotificationResult
    {
        public NotificationAction Action { get; set; }
    }

    public interface IToastNotificator
    {
        Task<INotificationResult> Notify(INotificationOptions options);
    }
}
