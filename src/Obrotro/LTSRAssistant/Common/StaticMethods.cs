using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Obrotro.LTSRAssistant.Common
{
    /// <summary>
    /// Facts about the program's assembly and the folders and file names it uses.
    /// </summary>
    public static class StaticMethods
    {
        private static Assembly ProgramAssembly => typeof(StaticMethods).Assembly;

        public static string AssemblyName => GetAssemblyName(ProgramAssembly);

        public static string Description =>
            ProgramAssembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;

        /// <summary>
        /// The program's own folder in the user's temp directory; the log and the reports go here.
        /// </summary>
        public static string AppTempDirectory => Path.Combine(Path.GetTempPath(), AssemblyName);

        /// <summary>
        /// The program's own folder in the user's local application data; pinned certificates go here.
        /// </summary>
        public static string AppDataDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AssemblyName);

        public static string GetAssemblyName(Assembly assembly) => assembly.GetName().Name;

        public static string GetAssemblyVersion(Assembly assembly) => assembly.GetName().Version.ToString();

        /// <summary>
        /// The file version of the assembly's file, named by the assembly's name and the extension.
        /// </summary>
        public static string GetAssemblyFileVersion(Assembly assembly, string extension) =>
            FileVersionInfo.GetVersionInfo(
                Path.Combine(Path.GetDirectoryName(assembly.Location), GetAssemblyName(assembly) + extension.ToLowerInvariant())).FileVersion;

        public static string GetProductTitle(Assembly assembly) =>
            assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;

        /// <summary>
        /// When the assembly's file was written, that is when this copy was deployed.
        /// </summary>
        public static DateTime GetDeploymentDate(Assembly assembly) => File.GetLastWriteTime(assembly.Location);

        public static string GenerateComplianceReportFileName() =>
            string.Format("ComplianceReport_{0:yyyyMMdd_HHmmss}.zip", DateTime.Now);

        public static string GenerateScanCfgFileName() =>
            string.Format("ScanConfiguration_{0:yyyyMMdd_HHmmss}.xml", DateTime.Now);
    }
}
