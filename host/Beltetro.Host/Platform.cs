// The app's platform project for the text device: registers the platform services the app gets from
// DependencyService, then starts the app on the device stand-in. The host program and the tests
// both start the app through here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Beltetro.Interfaces;
using DeviceStandIn;
using Plugin.Toasts;
using Xamarin.Forms;

namespace Beltetro.Host
{
    public static class Platform
    {
        static TextWriter _output = Console.Out;

        /// <summary>Registers the app's platform services; files go to dataFolder, lines to the running device (or output).</summary>
        public static void Register(string dataFolder, TextWriter output)
        {
            _output = output;
            Directory.CreateDirectory(dataFolder);
            // Loaded first, so DependencyService finds the app's own [assembly: Dependency] services when it first scans.
            _ = typeof(App).Assembly;
            DependencyService.RegisterSingleton<IFileHelper>(new FileHelper(Path.GetFullPath(dataFolder)));
            DependencyService.RegisterSingleton<IEventTracker>(new EventTracker());
            DependencyService.RegisterSingleton<IApplicationVersion>(new ApplicationVersion());
            DependencyService.RegisterSingleton<IToastNotificator>(new ToastNotificator());
        }

        /// <summary>Registers the services and starts a new App on a text device.</summary>
        public static TextDevice Start(string dataFolder, TextWriter output)
        {
            Register(dataFolder, output);
            return TextDevice.Start(() => new App(), dataFolder, output);
        }

        internal static void Print(string line)
        {
            if (TextDevice.Current != null)
            {
                TextDevice.Current.Print(line);
            }
            else
            {
                _output.WriteLine(line);
            }
        }

        sealed class FileHelper : IFileHelper
        {
            readonly string _folder;
            public FileHelper(string folder) => _folder = folder;
            public string GetLocalFilePath(string filename) => Path.Combine(_folder, filename);
        }

        sealed class EventTracker : IEventTracker
        {
            public void TrackEvent(string eventName, Dictionary<string, string> properties, Dictionary<string, double> measurements)
            {
                var values = (properties ?? new Dictionary<string, string>()).Select(p => $"{p.Key}={p.Value}")
                    .Concat((measurements ?? new Dictionary<string, double>()).Select(m => $"{m.Key}={m.Value}"));
                Print($"EVENT: {eventName} {{{string.Join(", ", values)}}}");
            }
        }

        sealed class ApplicationVersion : IApplicationVersion
        {
            public string GetVersionAsString() => typeof(App).Assembly.GetName().Version?.ToString();
        }

        sealed class ToastNotificator : IToastNotificator
        {
            public Task<INotificationResult> Notify(INotificationOptions options)
            {
                Print($"NOTIFICATION: {options.Title}: {options.Description}");
                // A toast disappears by itself unless tapped; nobody taps a printed line.
                return Task.FromResult<INotificationResult>(new NotificationResult { Action = NotificationAction.Timeout });
            }
        }
    }
}
