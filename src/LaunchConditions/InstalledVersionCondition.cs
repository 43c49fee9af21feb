/*
 * Launch condition that compares the product installed under the edition's MSI upgrade code with
 * this setup's version. It sets IsUpdate on the shared SetupStatus as soon as an installed product
 * is found, before any comparison, so the update flag is set even when the run goes on. Only a
 * strictly higher installed version ends the run with SameOrHigherVersionInstalled, and the
 * message box appears only in interactive runs.
 */
using System;
using System.Runtime.CompilerServices;
using NLog;
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.Shared;
using WixSharpHelpers;

namespace taldario.PDFCreator.Setup.GUI.LaunchConditions
{
    public interface ILaunchCondition
    {
        ExitReason CheckCondition(bool isInteractive);
    }

    /// <summary>
    /// Marks the run as an update when this product is installed, and stops the setup when the
    /// installed version is higher than this setup's.
    /// </summary>
    public class InstalledVersionCondition : ILaunchCondition
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IMsiHelper _msiHelper;
        private readonly IEditionProperties _editionProperties;
        private readonly ISetupStatusProvider _setupStatusProvider;
        private readonly ISetupRunner _setupRunner;

        public InstalledVersionCondition(IMsiHelper msiHelper, IEditionProperties editionProperties,
            ISetupStatusProvider setupStatusProvider, ISetupRunner setupRunner)
        {
            _msiHelper = msiHelper;
            _editionProperties = editionProperties;
            _setupStatusProvider = setupStatusProvider;
            _setupRunner = setupRunner;
        }

        public ExitReason CheckCondition(bool isInteractive)
        {
            var upgradeCode = _editionProperties.MsiUpgradeCodeGuid;
            if (!_msiHelper.IsProductInstalled(upgradeCode))
                return ExitReason.Success;

            var status = _setupStatusProvider.Status;
            status.IsUpdate = true;

            var installedVersion = _msiHelper.GetInstalledVersion(upgradeCode);
            // The Version constructor throws when VersionString is null or not a valid version
            // string.
            var setupVersion = new Version(_setupRunner.VersionString);
            Logger.Info($"Installed version: {installedVersion}, setup version: {setupVersion}");

            if (installedVersion == null || Normalize(installedVersion) <= Normalize(setupVersion))
                return ExitReason.Success;

            var message = $"A newer version of {_editionProperties.ProductName} ({installedVersion}) is already installed. " +
                          $"This setup ({setupVersion}) will exit.";
            Logger.Error(message);
            if (isInteractive)
                ShowMessage(message);

            // The exit reason is stored on the shared status as well as returned, so later steps
            // can read it.
            status.ExitReason = ExitReason.SameOrHigherVersionInstalled;
            return status.ExitReason;
        }

        // 5.1 and 5.1.0.0 count as the same version.
        private static Version Normalize(Version v) =>
            new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));

        /// <summary>
        /// Kept apart so that silent runs (under Mono, without WPF) never compile WPF code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowMessage(string message)
        {
            System.Windows.MessageBox.Show(message, _editionProperties.ProductName,
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }
    }
}
