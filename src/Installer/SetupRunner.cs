/*
 * Runs a whole installation. RunInstall builds the MSI arguments and runs the pre-install tasks:
 * it applies input restrictions, records the current PDFCreator printers, backs up settings, may
 * start a PDF Architect download and uninstalls a conflicting MSI installation. It then starts the
 * MSI through the WixSharp wrapper and waits for its completion event. Post-install tasks install
 * or update printers, re-add printers that disappeared, finish the PDF Architect step, restore
 * settings and store the setup language. The phases share state through fields (printer snapshot,
 * saved license data, download task) and report back as InstallResult values.
 */
using NLog;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Translatable;
using WixSharpHelpers;
using IRegistry = SystemInterface.Microsoft.Win32.IRegistry;

namespace taldario.PDFCreator.Setup.GUI.Installer
{
    public class SetupRunner : ISetupRunner
    {
        private readonly ISetupParamsHelper _setupParamsHelper;
        private readonly IInnoSetupHelper _innoSetupHelper;
        private readonly IPrinterHelper _printerHelper;
        private readonly IPrinterInstaller _printerInstaller;
        private readonly ISettingsBackup _settingsBackup;
        private readonly IPdfArchitectTool _pdfArchitectTool;
        private readonly IEditionProperties _editionProperties;
        private readonly IUserInputHelper _userInputHelper;
        private readonly IMsiHelper _msiHelper;
        private readonly IWixSharpSetup _wixSharpSetup;
        private readonly IProcessStarter _processStarter;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Replaced whenever the translation factory signals a language change, so status texts
        /// follow the current language.
        /// </summary>
        private SetupRunnerTranslation _translation;
        /// <summary>
        /// Snapshot taken before uninstall and MSI run; compared afterwards to find printers that
        /// vanished.
        /// </summary>
        private List<string> _previouslyInstalledPrinters = new List<string>();
        /// <summary>
        /// The license key and LSA values are read before an uninstall and written back after it.
        /// An empty key means there is nothing to restore.
        /// </summary>
        private string _licenseKey = "";
        private string _lsa = "";
        private const string LicenseRegKey = "License";
        private const string LsaRegKey = "LSA";
        private IRegistry _registry;
        private InstallProperties _installProperties;
        private IWebToolsTrackingHelper _webToolsTrackingHelper;
        /// <summary>
        /// Started during pre-install and awaited during post-install, so the download runs while
        /// the MSI installs. It stays null when the edition offers no PDF Architect.
        /// </summary>
        private Task<string> _pdfArchitectDownloadTask;

        public SetupRunner(ISetupParamsHelper setupParamsHelper,
            IInnoSetupHelper innoSetupHelper,
            IPrinterHelper printerHelper,
            IPrinterInstaller printerInstaller,
            ISettingsBackup settingsBackup,
            IPdfArchitectTool pdfArchitectTool,
            IEditionProperties editionProperties,
            IUserInputHelper userInputHelper,
            ITranslationFactory translationFactory,
            IMsiHelper msiHelper,
            IWixSharpSetup wixSharpSetup,
            IProcessStarter processStarter,
            IRegistry registry,
            InstallProperties installProperties,
            IWebToolsTrackingHelper webToolsTrackingHelper)
        {
            _installProperties = installProperties;
            _setupParamsHelper = setupParamsHelper;
            _innoSetupHelper = innoSetupHelper;
            _printerHelper = printerHelper;
            _printerInstaller = printerInstaller;
            _settingsBackup = settingsBackup;
            _pdfArchitectTool = pdfArchitectTool;
            _editionProperties = editionProperties;
            _userInputHelper = userInputHelper;
            _msiHelper = msiHelper;
            _wixSharpSetup = wixSharpSetup;
            _processStarter = processStarter;
            _registry = registry;
            _webToolsTrackingHelper = webToolsTrackingHelper;

            _translation = translationFactory.CreateTranslation<SetupRunnerTranslation>();
            translationFactory.TranslationChanged += (sender, args) =>
            {
                _translation = translationFactory.UpdateOrCreateTranslation(_translation);
            };
        }

        public void InitSetup()
        {
            _wixSharpSetup.InitSetup();
        }

        public event EventHandler<ProgressEventArgs> ProgressPercentageChanged;
        public event EventHandler<string> CurrentActionChanged;

        /// <summary>
        /// The version string, log path and MSI error code are all read straight from the WixSharp
        /// setup wrapper; the error code is only meaningful after SetupComplete.
        /// </summary>
        public string VersionString
        {
            get { return _wixSharpSetup.ProductVersion; }
        }

        public string LogFile
        {
            get { return _wixSharpSetup.LogFile; }
        }

        public int MsiErrorCode
        {
            get { return _wixSharpSetup.MsiErrorCode; }
        }

        private void UpdateInstallAction(string msiAction)
        {
            _logger.Info("MSI Action: " + msiAction);
        }

        private void UpdateCurrentAction(string action)
        {
            CurrentActionChanged?.Invoke(this, action);
        }

        /// <summary>
        /// Forwards the MSI's raw position and total without scaling them to a percentage.
        /// </summary>
        private void HandleMsiProgressChanged(IWixSharpSetup msiSetup)
        {
            ProgressPercentageChanged?.Invoke(this,
                new ProgressEventArgs(msiSetup.ProgressCurrentPosition, msiSetup.ProgressTotal));
        }

        /// <summary>
        /// The pattern accepts doubled quotes inside the value, so SERVICEPASSWORD="a""b" becomes
        /// SERVICEPASSWORD="***". All other properties pass through unchanged.
        /// </summary>
        private static string MaskPasswords(string args)
        {
            if (string.IsNullOrEmpty(args))
                return args;

            return Regex.Replace(args, "(SERVICEPASSWORD|PROXYPASSWORD)=\"(?:[^\"]|\"\")*\"", "$1=\"***\"");
        }

        /// <summary>
        /// Removes the installed product silently with msiexec /qn /x&lt;productCode&gt;. When
        /// asked, it prepends DONTREVOKELICENSE=1 so the license is kept. It waits on a pool thread
        /// and returns msiexec's exit code.
        /// </summary>
        private async Task<int> UninstallMsi(bool dontRevokeLicense)
        {
            _logger.Info("Starting uninstallation process");
            UpdateCurrentAction(_translation.UninstallingApplication);

            var productCode = _msiHelper.GetProductCodeFromUpgradeCode(_editionProperties.MsiUpgradeCodeGuid);

            var arguments = "/qn /x" + productCode;

            if (dontRevokeLicense)
            {
                arguments = "DONTREVOKELICENSE=1 " + arguments;
            }

            var uninstallPsi = new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                RedirectStandardInput = true,
                RedirectStandardOutput = false,
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
            };

            using (var process = _processStarter.StartWithSameElevation(uninstallPsi))
            {
                await Task.Run(() =>
                {
                    process.WaitForExit();
                });

                // Set whatever the exit code was; callers confirm the removal by checking the
                // installed versions again.
                _wixSharpSetup.IsCurrentlyInstalled = false;

                _logger.Info("MSI completed uninstallation process with exit code {0}", process.ExitCode);
                return process.ExitCode;
            }
        }

        public async Task<InstallResult> RunInstall(UserInput userInput)
        {
            _logger.Info("Starting installation");
            // 1641 and 3010 mean a reboot was started or is needed; they count as success and are
            // passed on in the final result.
            var acceptedResultCodes = new[]
            {
                0, //success
                1641, //reboot initiated
                3010 //reboot required
            };

            string args = _setupParamsHelper.GetSetupArgs(userInput);

            // When an Inno Setup installation is found, UPDATEPRINTER=TRUE is added to the MSI
            // properties.
            if (_innoSetupHelper.IsProductInstalled(_editionProperties.InnoSetupInstallGuid))
            {
                _logger.Info("Found an Inno Setup installation");
                UpdateCurrentAction(_translation.GetUpdatingExistingInstallation(_editionProperties.EditionName));
                args += " UPDATEPRINTER=TRUE";
            }

            // Logged with password values masked, because the string can contain service and proxy
            // passwords.
            _logger.Info("MSI arguments: " + MaskPasswords(args));

            var preInstallResult = await RunPreInstallTasks(userInput);
            if (preInstallResult.SetupResult != SetupResult.Success)
            {
                return preInstallResult;
            }

            UpdateCurrentAction(_translation.InstallingApplication);

            //Run the MSI package install
            _logger.Info("Execute MSI");
            var tcs = new TaskCompletionSource<bool>();

            // These handlers log each MSI action and forward progress while the install runs.
            _wixSharpSetup.ActionStarted += (sender, a) =>
            {
                UpdateInstallAction(_wixSharpSetup.CurrentActionName);
            };

            _wixSharpSetup.ProgressChanged += (sender, a) =>
            {
                HandleMsiProgressChanged(_wixSharpSetup);
            };

            // StartInstall returns before the MSI finishes, so completion is signalled through
            // this event and awaited via the TaskCompletionSource.
            _wixSharpSetup.SetupComplete += (sender, a) =>
            {
                tcs.SetResult(true);
            };

            _wixSharpSetup.StartInstall(args);

            await tcs.Task;

            // Any code other than 0, 1641 or 3010 ends the run as failed, and the post-install
            // tasks are skipped.
            if (!acceptedResultCodes.Contains(MsiErrorCode))
            {
                _logger.Error("MSI failed with exit code {0}", MsiErrorCode);
                return new InstallResult(MsiErrorCode, ExitReason.GenericMsiError, SetupResult.Failed);
            }
            _logger.Info("MSI completed successfully with exit code {0}", MsiErrorCode);

            return await RunPostInstallTasks(userInput);
        }

        /// <summary>
        /// True when any product under the edition's upgrade code has a name matching this
        /// edition's full name, compared case-insensitively; false when there are no related
        /// products.
        /// </summary>
        private bool IsEditionInstalledMsi(Edition edition)
        {
            var relatedMsi = _msiHelper.GetRelatedProducts(_editionProperties.MsiUpgradeCodeGuid);

            if (relatedMsi == null || relatedMsi.Length == 0)
                return false;

            foreach (var productCode in relatedMsi)
            {
                if (_msiHelper.GetProductName(productCode)?.Equals(PDFCreatorEdition.GetFullEditionName(edition),
                        StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    return true;
                }
            }

            return false;
        }

        private void SaveLicenseData()
        {
            try
            {
                // The empty-string default makes ToString return "" when the value is absent. Read
                // errors are only logged, which leaves the previous field values in place.
                _licenseKey = _registry.GetValue(ProjectConstants.WindowsInformation.RegkeyHklmPDFCreator, LicenseRegKey, "").ToString();
                _lsa = _registry.GetValue(ProjectConstants.WindowsInformation.RegkeyHklmPDFCreator, LsaRegKey, "").ToString();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An error occured in SaveLicenseData");
            }
        }

        private void RestoreLicenseData()
        {
            try
            {
                // Only a non-empty saved key triggers a restore; the LSA value is written together
                // with it.
                if (!string.IsNullOrEmpty(_licenseKey))
                {
                    _registry.SetValue(ProjectConstants.WindowsInformation.RegkeyHklmPDFCreator, LicenseRegKey, _licenseKey);
                    _registry.SetValue(ProjectConstants.WindowsInformation.RegkeyHklmPDFCreator, LsaRegKey, _lsa);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An error occured in RestoreLicenseData");
            }
        }

        /// <summary>
        /// Uninstalls only when exactly this setup's version is installed. The license is kept (not
        /// revoked, then restored) only for a licensed edition when the same edition is installed
        /// at this same version. For example, rerunning the same licensed setup keeps the license,
        /// while a matching version installed under another edition's name has its license revoked.
        /// </summary>
        private async Task<InstallResult> UninstallMsiProduct()
        {
            bool isLicensedEdition = _editionProperties.LicenseProduct != null;
            var thisVersion = new Version(VersionString);
            var dontRevokeLicense = isLicensedEdition && IsEditionInstalledMsi(_editionProperties.PDFCreatorEdition) &&
                                    _msiHelper.IsVersionInstalled(_editionProperties.MsiUpgradeCodeGuid, thisVersion);

            if (_msiHelper.IsVersionInstalled(_editionProperties.MsiUpgradeCodeGuid, thisVersion))
            {
                if (isLicensedEdition) SaveLicenseData();

                var exitCode = await UninstallMsi(dontRevokeLicense);

                // The exit code alone is not trusted; the installed versions are checked again to
                // confirm the removal.
                if (_msiHelper.IsVersionInstalled(_editionProperties.MsiUpgradeCodeGuid, thisVersion))
                {
                    _logger.Error("Failed to uninstall the current PDFCreator (msi).");
                    return new InstallResult(exitCode, ExitReason.MsiUninstallFailed, SetupResult.Failed);
                }

                if (isLicensedEdition && dontRevokeLicense) RestoreLicenseData();
            }

            return new InstallResult(0, ExitReason.Success, SetupResult.Success);
        }

        /// <summary>
        /// Returns success without doing anything when no product is found, or when this edition is
        /// installed at another version and the MSI can update it. Otherwise it defers to
        /// UninstallMsiProduct, which removes the product only when this exact version is
        /// installed.
        /// </summary>
        private async Task<InstallResult> MsiUninstallIfRequired(Guid msiUpgradeCodeGuid, string setupProgramName)
        {
            if (!_msiHelper.IsProductInstalled(_editionProperties.MsiUpgradeCodeGuid))
            {
                _logger.Info("Didn't find any " + setupProgramName + " PDFCreator installation.");
                return new InstallResult(0, ExitReason.Success, SetupResult.Success);
            }

            var currentProductCode = _msiHelper.GetProductCodeFromUpgradeCode(msiUpgradeCodeGuid);
            _logger.Info("Found an PDFCreator " + setupProgramName + " installation: " +
                         _msiHelper.GetInstalledProductName(currentProductCode, true));

            var thisVersion = new Version(VersionString);
            var isEditionInstalled = IsEditionInstalledMsi(_editionProperties.PDFCreatorEdition);
            var isVersionInstalled = _msiHelper.IsVersionInstalled(msiUpgradeCodeGuid, thisVersion);

            if (isEditionInstalled && !isVersionInstalled)
            {
                _logger.Info("Uninstallation not necessary. The edition can be updated.");
                return new InstallResult(0, ExitReason.Success, SetupResult.Success);
            }

            _logger.Info("Starting " + setupProgramName + " uninstallation");
            var uninstallResult = await UninstallMsiProduct();
            _logger.Info("Finished " + setupProgramName + " uninstallation with result: " + uninstallResult);

            // Only a failed uninstall is passed up; any other outcome is reported as plain
            // success.
            if (uninstallResult.ExitReason == ExitReason.MsiUninstallFailed)
                return uninstallResult;

            return new InstallResult(0, ExitReason.Success, SetupResult.Success);
        }

        private async Task<InstallResult> RunPreInstallTasks(UserInput userInput)
        {
            _logger.Info("Run RunPreInstallTasks");

            UpdateCurrentAction(_translation.BackupSettingsAndPrinters);

            // Restrictions are applied to userInput here, after the MSI argument string has
            // already been built in RunInstall.
            _userInputHelper.ApplyRestrictions(userInput);

            // The printer snapshot is taken before the uninstall and the MSI run, so
            // GetMissingPrinters can later detect printers those steps removed.
            CollectCurrentPrinters();
            _settingsBackup.StoreSettings();

            if (_editionProperties.OfferPdfArchitect == PdfArchitectOfferOptions.OfferB2C ||
                _editionProperties.OfferPdfArchitect == PdfArchitectOfferOptions.OfferB2B)
            {
                // The tracking id is "pdfc_" followed by the install id. The download is only
                // started here and is awaited in the post-install tasks.
                var trackingId = "pdfc_" + _installProperties.InstallId;
                var pdfArchitectParams = await _webToolsTrackingHelper.FetchParameters(_editionProperties.Campaign, trackingId);
                _pdfArchitectDownloadTask = _pdfArchitectTool.Download(pdfArchitectParams.Parameters);
            }

            return await UninstallPreviousVersion();
        }

        private async Task<InstallResult> UninstallPreviousVersion()
        {
            var result = await MsiUninstallIfRequired(_editionProperties.MsiUpgradeCodeGuid, "Msi");
            if (result.ExitReason == ExitReason.MsiUninstallFailed)
                return result;

            return new InstallResult(0, ExitReason.Success, SetupResult.Success);
        }

        /// <summary>
        /// A printer failure turns the result into SuccessWithProblems with code -1, but the PDF
        /// Architect step, the settings restore and the language write still run.
        /// </summary>
        private async Task<InstallResult> RunPostInstallTasks(UserInput userInput)
        {
            _logger.Info("Run RunPostInstallTasks");

            InstallResult result = null;

            var wasInstalled = await InstallPrinter(userInput);
            if (wasInstalled == false)
                result = new InstallResult(-1, ExitReason.PrinterError, SetupResult.SuccessWithProblems);

            if (_pdfArchitectDownloadTask != null)
            {
                try
                {
                    // Download or copy errors are only logged and do not change the result.
                    var filePath = await _pdfArchitectDownloadTask;
                    CopyOrInstallPdfArchitect(userInput, filePath);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error while downloading the PDF Editor!");
                }
            }

            _settingsBackup.RestoreSettings();

            // On success the result keeps the MSI code, so a reboot code such as 3010 reaches the
            // caller.
            if (result == null) result = new InstallResult(MsiErrorCode, ExitReason.Success, SetupResult.Success);
            WriteSetupLanguageToRegistry(userInput);

            return result;
        }

        private void WriteSetupLanguageToRegistry(UserInput userInput)
        {
            try
            {
                var winRegistryHelper = new PDFCreatorRegistryHelper(_registry, _editionProperties);
                winRegistryHelper.WriteSetupLanguage(userInput.LanguageIso2LetterCode);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Could not write setup language to registry!");
            }
        }

        /// <summary>
        /// Does nothing if the downloaded file fails the validity check. Otherwise it installs PDF
        /// Architect in the background when selected, or only copies the installer into the install
        /// directory.
        /// </summary>
        private void CopyOrInstallPdfArchitect(UserInput userInput, string tempInstallerFilePath)
        {
            //check for installer file to be too small
            if (!_pdfArchitectTool.DownloadedFileIsValid(tempInstallerFilePath))
            {
                _logger.Warn("The PDF Architect installer is too small to be a valid file!");
                return;
            }

            if (userInput.PdfArchitectIsSelected)
            {
                _logger.Info("Installing PDF Architect (in background)");
                _pdfArchitectTool.CopyAndInstallInBackground(userInput.InstallDirectory, tempInstallerFilePath);
            }
            else
            {
                _logger.Info("Copying PDF Architect installer");
                _pdfArchitectTool.CopyInstallerToInstallDir(userInput.InstallDirectory, tempInstallerFilePath);
            }
        }

        /// <summary>
        /// Progress is set to a fixed 90 of 100 before the printer work. The method returns true
        /// without running the installer when the edition installs no printers and none are
        /// missing.
        /// </summary>
        private async Task<bool> InstallPrinter(UserInput userInput)
        {
            var missingPrinters = GetMissingPrinters();

            if (_editionProperties.InstallPrinter || missingPrinters.Any())
            {
                _logger.Info("Installing or updating printers");

                UpdateCurrentAction(_translation.InstallingPrinter);
                ProgressPercentageChanged?.Invoke(this, new ProgressEventArgs(90, 100));

                return await _printerInstaller.InstallOrUpdatePrinterIfRequired(userInput.InstallDirectory,
                    missingPrinters);
            }

            return true;
        }

        private void CollectCurrentPrinters()
        {
            _previouslyInstalledPrinters = _printerHelper.GetPdfCreatorPrinters();
            _logger.Info("Current PDFCreator printers: " + string.Join(",", _previouslyInstalledPrinters));
        }

        /// <summary>
        /// Set difference of the snapshot minus the current printers: before {PDFCreator,
        /// Invoices}, after {PDFCreator} gives {Invoices}. Except also removes duplicate names.
        /// </summary>
        private List<string> GetMissingPrinters()
        {
            var currentPrinters = _printerHelper.GetPdfCreatorPrinters();

            List<string> missingPrinters = _previouslyInstalledPrinters.Except(currentPrinters).ToList();

            if (missingPrinters.Any())
                _logger.Warn("Missing printers: " + string.Join(",", missingPrinters));

            return missingPrinters;
        }
    }
}
