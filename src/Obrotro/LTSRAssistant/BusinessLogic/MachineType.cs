namespace Obrotro.LTSRAssistant.BusinessLogic
{
    /// <summary>
    /// The components a machine can run; the names are the types the machines report.
    /// </summary>
    public enum MachineType
    {
        // Baseline components.
        ObrotroDirector,
        ObrotroStudio,
        GPMX,
        Pvs,
        XenServer,
        SessionRecording,
        Storefront,
        Ups,

        // Compatible components.
        AppDNA,
        HDXRealTimeOptimizationPack,
        LicenseServer,
        ProfileManagement,
        SCOMMPServer,
        BrowserContentRedirection,
    }
}
