using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Obrotro.LTSRAssistant.Utilities
{
    /// <summary>
    /// Architectures the operating system can report.
    /// </summary>
    public enum GalretiaProcessorArchitecture
    {
        Unknown,
        x32,
        x64,
        Arm,
        Arm64,
    }

    public static class CommonUtils
    {
        /// <summary>
        /// The operating system's architecture, not this process's.
        /// </summary>
        public static GalretiaProcessorArchitecture GetProcessorArchitecture()
        {
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X86:
                    return GalretiaProcessorArchitecture.x32;
                case Architecture.X64:
                    return GalretiaProcessorArchitecture.x64;
                case Architecture.Arm:
                    return GalretiaProcessorArchitecture.Arm;
                case Architecture.Arm64:
                    return GalretiaProcessorArchitecture.Arm64;
                default:
                    return GalretiaProcessorArchitecture.Unknown;
            }
        }

        /// <summary>
        /// Opens the address with the system's browser; nothing for null or empty.
        /// </summary>
        public static void LaunchUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                Process.Start(url);
            }
        }
    }
}
