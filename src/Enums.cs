namespace taldario.PDFCreator.Setup.GUI
{
    /// <summary>
    /// The process exit code is the numeric value, so Success must stay 0.
    /// </summary>
    public enum ExitReason
    {
        Success = 0,
        Unknown,
        TerminalServerEditionIsRequired,
        EditionNotValidForMultiSession,
        InCompatibleProgramInstalled,
        SameOrHigherVersionInstalled,
        GenericMsiError,
        MsiUninstallFailed,
        PrinterError,
        LicenseCheckFailed,
        NoAccessToInstallPath,
        InvalidServiceLogon
    }

    public enum SetupResult
    {
        NotStarted,
        Running,
        Success,
        SuccessWithProblems,
        Failed
    }
}
