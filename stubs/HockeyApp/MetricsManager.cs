// Stand-in for the HockeyApp metrics API: App.TrackEvent calls MetricsManager.TrackEvent only on
// Android and iOS. Here there is no metrics service, so each event is written to the trace output.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace HockeyApp
{
    public static class MetricsManager
    {
        public static void TrackEvent(string eventName, Dictionary<string, string> properties, Dictionary<string, double> measurements)
        {
            var parts = new List<string> { eventName };
            if (properties != null)
                parts.AddRange(properties.Select(p => $"{p.Key}={p.Value}"));
            if (measurements != null)
                parts.AddRange(measurements.Select(m => $"{m.Key}={m.Value}"));
            Trace.WriteLine(string.Join(" ", parts), "MetricsManager");
        }
    }
}
