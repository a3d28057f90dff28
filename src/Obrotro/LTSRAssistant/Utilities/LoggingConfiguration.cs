namespace Obrotro.LTSRAssistant.Utilities
{
    /// <summary>
    /// Where the Logger writes: the platform's tracing (CDF) and the log file.
    /// </summary>
    public class LoggingConfiguration
    {
        public bool LogToCDF { get; set; }

        public bool LogToFile { get; set; }
    }
}
