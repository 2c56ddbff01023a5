/*
 * Shows a non-clickable operating-system toast with the given title and description, using the
 * toast service from the Xamarin.Forms dependency service.
 */
using Plugin.Toasts;
using System;
using Xamarin.Forms;

namespace Beltetro.Common
{
    static class Notification
    {
        public async static System.Threading.Tasks.Task NotifyOS(string Title,string Description)
        {
            // The service is looked up again on every call, not cached.
            var notificator = DependencyService.Get<IToastNotificator>();

            var options = new NotificationOptions()
            {
                Title = Title,
                Description = Description,
                IsClickable = false,
            };

            await notificator.Notify(options);
        }
    }
}
