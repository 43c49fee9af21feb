/*
 * Declares the contracts between the setup GUI and its helpers, together with two small types:
 * DirectoryObjectPickerResult pairs a success flag with the chosen account name, and
 * UpdateChangeType classifies change-log entries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using taldario.PDFCreator.Setup.GUI.Workflow;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    /// <summary>
    /// Immutable; both values are set once in the constructor.
    /// </summary>
    public class DirectoryObjectPickerResult
    {
        public DirectoryObjectPickerResult(bool success, string name)
        {
            Success = success;
            Name = name;
        }

        /// <summary>
        /// DirectoryObjectPicker sets this to false when the trimmed input is empty; Name is then
        /// an empty string.
        /// </summary>
        public bool Success { get; }
        public string Name { get; }
    }

    public interface IDirectoryObjectPicker
    {
        DirectoryObjectPickerResult InvokePickUser();
    }

    public interface IEmailHelper
    {
        void SendMail(string recipient, string subject, string body);
    }

    public interface IInstallDirectoryHelper
    {
        string EnsurePDFCreatorFolder(string dir);
        bool CheckAccess(string installDirectory);
    }

    public interface ILoggingHelper
    {
        void InitLogging();
        void CopyLogFilesToFolder(UserInput userInput, ExitReason exitReason, string msiLogFile);
    }

    public interface IOnlineVersionHelper
    {
        Task<IPdfCreatorOnlineVersion> LoadOnlineVersionAsync();
    }

    public interface IPdfCreatorOnlineVersion
    {
        Version Version { get; }
        string DownloadUrl { get; }
        /// <summary>
        /// Hex digest checked by UpdateManager: 64 digits select SHA-256, any other length selects
        /// MD5, and a blank value skips the check.
        /// </summary>
        string FileHash { get; }
    }

    public interface IPdfArchitectTool
    {
        bool LatestVersionIsInstalled();
        bool DownloadedFileIsValid(string fileName);
        Task<string> Download(IReadOnlyDictionary<string, string> webtoolsParameters);
        void CopyAndInstallInBackground(string installDirectory, string tempInstallerFilePath);
        string CopyInstallerToInstallDir(string installDirectory, string tempInstallerFilePath);
    }

    public interface IReleaseInfoParser
    {
        List<ReleaseInfo> Parse(string json);
    }

    public interface IServiceLogonCheckHelper
    {
        bool CanLogon(string fullName, string password);
        int GetLastWin32Error();
    }

    public interface ISettingsBackup
    {
        void StoreSettings();
        void RestoreSettings();
    }

    public interface IUpdateManager
    {
        /// <summary>
        /// True when a newer setup was downloaded and started (the caller then exits).
        /// </summary>
        Task<bool> CheckAndMaybeInstallUpdate(CancellationToken cancellationToken);
    }

    public interface IUserInputHelper
    {
        UserInput GenerateDefaultUserInput();
        void ApplyRestrictions(UserInput userInput);
    }

    public interface IWixSharpSetup
    {
        bool IsCurrentlyInstalled { get; set; }
        string CurrentActionName { get; }
        /// <summary>
        /// Read together with ProgressTotal; for example, 30 of 120 means a quarter is done.
        /// </summary>
        int ProgressCurrentPosition { get; }
        int ProgressTotal { get; }
        string ProductVersion { get; }
        string LogFile { get; }
        int MsiErrorCode { get; }
        event EventHandler ActionStarted;
        event EventHandler ProgressChanged;
        event EventHandler SetupComplete;
        void StartInstall(string msiParams);
        void InitSetup();
    }

    /// <summary>
    /// Compared by name with ChangeLogItem.Type.
    /// </summary>
    public enum UpdateChangeType
    {
        /// <summary>
        /// These names are compared with the ChangeLogItem.Type strings, so renaming a member
        /// breaks its match.
        /// </summary>
        Incompatible,
        Feature,
        Bugfix,
        Other
    }
}
