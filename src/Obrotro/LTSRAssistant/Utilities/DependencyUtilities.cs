using Microsoft.Win32;

namespace Obrotro.LTSRAssistant.Utilities
{
    public static class DependencyUtilities
    {
        /// <summary>
        /// Reads the "Installed" value the Visual C++ 2013 runtime of that bitness registers; false
        /// where the key or value is absent.
        /// </summary>
        public static bool IsVS2013RedistInstalled(int bits, GalretiaProcessorArchitecture architecture)
        {
            // On a 64-bit system the 32-bit runtime registers in the 32-bit view of the registry.
            var view = architecture == GalretiaProcessorArchitecture.x64 && bits == 64 ? RegistryView.Registry64 : RegistryView.Registry32;
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\12.0\VC\Runtimes\" + (bits == 64 ? "x64" : "x86")))
            {
                return key != null && (key.GetValue("Installed") as int?) == 1;
            }
        }
    }
}
