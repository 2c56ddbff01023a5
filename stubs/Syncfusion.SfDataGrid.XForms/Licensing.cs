// Stand-in for the Syncfusion licence provider (Syncfusion.Licensing): written from its one caller (App).
// It never accepts a key: the first registration reports that the controls run unlicensed, and the
// controls of this assembly keep working in that state.
using System;
using System.Diagnostics;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private const string UnlicensedMessage = "Syncfusion controls: unlicensed (stand-in accepts no key)";

        private static readonly object Gate = new object();
        private static bool _reported;

        public static void RegisterLicense(string licenseKey)
        {
            lock (Gate)
            {
                // The key is not checked against anything: no key makes the controls licensed.
                if (_reported)
                {
                    return;
                }
                _reported = true;
            }
            Trace.WriteLine(UnlicensedMessage);
            Console.Error.WriteLine(UnlicensedMessage);
        }
    }
}
