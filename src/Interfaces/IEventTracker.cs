using System.Collections.Generic;

namespace Beltetro.Interfaces
{
    /// <summary>
    /// Receives the app's usage events on platforms without HockeyApp metrics.
    /// </summary>
    public interface IEventTracker
    {
        void TrackEvent(string eventName, Dictionary<string, string> properties, Dictionary<string, double> measurements);
    }
}
