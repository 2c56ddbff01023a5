// Starts the app on the text device: commands from standard input, screens on standard output.
// Data folder (database, settings): --data <folder>, else $BELTETRO_DATA, else ./data.
using System;
using System.IO;

namespace Beltetro.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var index = Array.IndexOf(args, "--data");
            var dataFolder = index >= 0 && index + 1 < args.Length ? args[index + 1]
                : Environment.GetEnvironmentVariable("BELTETRO_DATA") ?? "data";
            var device = Platform.Start(Path.GetFullPath(dataFolder), Console.Out);
            device.RunConsole(Console.In);
        }
    }
}
