/*
 * Detects, downloads and installs a separate application whose expected registry display name
 * comes from MajorVersion. Detection scans the machine-wide Uninstall registry entries for one
 * whose display name and publisher match and whose install folder contains one of two known
 * executables. Download writes the installer to a fixed temp file while updating Progress. The
 * install methods start either that file or a copy under the install directory quietly, with the
 * same elevation. Download must finish first, because both install methods take the path it
 * returns.
 */
using NLog;
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using SystemInterface.Microsoft.Win32;
using SystemInterface.IO;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    public class PdfArchitectTool : IPdfArchitectTool
    {
        /// <summary>
        /// Also used as the name of the folder created under the install directory for the copied
        /// installer.
        /// </summary>
        public const string PdfArchitectName = "PDF Architect";

        private readonly IRuntimeFileLocationProvider _runtimeFileLocationProvider;
        private readonly IProcessStarter _processStarter;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private string MsiDisplayName { get; }

        private string ProgramExeName { get; }

        private string ProgramBusinessExeName { get; }

        private IDownloader _downloader;

        private int MajorVersion { get; }

        private IPath _path;
        private IFile _file;

        private PdfArchitectDownloadProperties _pdfArchitectDownloadProperties;

        private IRegistry _registry;

        /// <summary>
        /// Holds the last value reported by the downloader's progress callback during Download.
        /// </summary>
        public int Progress { get; set; }

        public PdfArchitectTool(IRuntimeFileLocationProvider runtimeFileLocationProvider,
                                IProcessStarter processStarter, IPath path, IFile file, IDownloader downloader, PdfArchitectDownloadProperties pdfArchitectDownloadProperties, IRegistry registry)
        {
            _registry = registry;
            _pdfArchitectDownloadProperties = pdfArchitectDownloadProperties;
            _file = file;
            _path = path;
            _downloader = downloader;
            _runtimeFileLocationProvider = runtimeFileLocationProvider;
            _processStarter = processStarter;
            // MajorVersion becomes part of MsiDisplayName, so 9 gives a display name ending in "
            // 9", the prefix that the Uninstall scan matches.
            MajorVersion = 9;
            ProgramExeName = "architect.exe";
            ProgramBusinessExeName = "architect-business.exe";
            MsiDisplayName = $"PDF Architect {MajorVersion}";
        }

        /// <summary>
        /// True when the registry scan finds an install of this major version whose folder contains
        /// one of the two executables.
        /// </summary>
        public bool LatestVersionIsInstalled()
        {
            return DoGetInstallationPath() != null;
        }

        /// <summary>
        /// Checks only the size: a file larger than 100000 bytes counts as valid. For a missing
        /// file, FileInfo.Length throws FileNotFoundException.
        /// </summary>
        public bool DownloadedFileIsValid(string fileName)
        {
            var fileInfo = new FileInfo(fileName);

            return fileInfo.Length > 100000;
        }

        /// <summary>
        /// Uses a fixed name in the user's temp folder, so each download replaces the previous one.
        /// </summary>
        private string GetTempSetupFilename()
        {
            const string filename = "pdfArchitect.exe";

            return _path.Combine(_path.GetTempPath(), filename);
        }

        public async Task<string> Download(IReadOnlyDictionary<string, string> webtoolsParameters)
        {
            //Starting download
            _logger.Info("Starting download");

            var tempSetupFullFilename = GetTempSetupFilename();
            //Make sure there is no old file with the same name
            _file.Delete(tempSetupFullFilename);

            _logger.Info("Download filename is {0}", tempSetupFullFilename);

            try
            {
                var cancellationTokenSource = new CancellationTokenSource();


                // The download URL is built from the web tool parameters by the injected download
                // properties.
                var url = _pdfArchitectDownloadProperties.BuildUrl(webtoolsParameters);

                await _downloader.DownloadFileAsync(url, tempSetupFullFilename,
                                                    cancellationTokenSource.Token, progress => { Progress = progress; });

                _logger.Info("Download completed");
            }
            catch (WebException ex)
            {
                _logger.Warn(ex, "Error while downloading file");
                TryDeleteTempFile(tempSetupFullFilename);
                throw;
            }

            // This path is what InstallInBackground or CopyAndInstallInBackground expect as their
            // installer argument.
            return tempSetupFullFilename;
        }

        /// <summary>
        /// Starts the downloaded installer silently with a fixed set of switches; any error while
        /// starting is swallowed, so the caller gets no result.
        /// </summary>
        public void InstallInBackground(string tempInstallerFilePath)
        {
            try
            {
                var parameters =
                    @"/quiet /run_application=0 /default_application=0 /desktop_shortcut=1 /enable_automatic_updates=yes /win_explorer_integration";

                _logger.Info("Installing PDF Architect: " + tempInstallerFilePath + " " + parameters);

                _processStarter.StartWithSameElevation(new ProcessStartInfo(tempInstallerFilePath, parameters));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like InstallInBackground but first copies the installer into a subfolder of
        /// installDirectory and runs the copy; a failed copy also ends silently, without starting
        /// anything.
        /// </summary>
        public void CopyAndInstallInBackground(string installDirectory, string tempInstallerFilePath)
        {
            try
            {
                var parameters =
                    @"/quiet /run_application=0 /default_application=0 /desktop_shortcut=1 /enable_automatic_updates=yes /win_explorer_integration";

                var targetFilename = CopyInstallerToInstallDir(installDirectory, tempInstallerFilePath);

                _logger.Info("Installing PDF Architect: " + targetFilename + " " + parameters);

                _processStarter.StartWithSameElevation(new ProcessStartInfo(targetFilename, parameters));
            }
            catch
            {
            }
        }

        /// <summary>
        /// An install directory C:\X gives C:\X\ plus the PdfArchitectName folder plus
        /// architect-setup.exe. The folder is created if needed, and an existing file is
        /// overwritten.
        /// </summary>
        public string CopyInstallerToInstallDir(string installDirectory, string tempInstallerFilePath)
        {
            var pdfArchitectInstallDir = PathSafe.Combine(installDirectory, PdfArchitectName);

            //make sure directory is created, create if necessary
            System.IO.Directory.CreateDirectory(pdfArchitectInstallDir);

            var targetFilename = PathSafe.Combine(pdfArchitectInstallDir, "architect-setup.exe");

            _logger.Info("Copying PDF Architect installer to " + targetFilename);
            System.IO.File.Copy(tempInstallerFilePath, targetFilename, true);
            return targetFilename;
        }

        /// <summary>
        /// Skips blank values and writes under HKEY_LOCAL_MACHINE through the static Registry
        /// class, not through the injected _registry.
        /// </summary>
        private void SetRegValue(string subKey, string name, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;

            var keyPath = @"HKEY_LOCAL_MACHINE\" + subKey;
            Microsoft.Win32.Registry.SetValue(keyPath, name, value);
        }

        private void EnsureKeyExists(RegistryKey baseKey, string subkey)
        {
            try
            {
                baseKey.CreateSubKey(subkey);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Joins the non-blank parts with an ampersand, so campaign c1 with key2 k2 and nothing
        /// else gives cmp=c1&amp;key2=k2.
        /// </summary>
        private string GetParamsString(string campaign, string key1, string key2, string pdfArchitectAdditionalRegParams)
        {
            var paramsList = new List<string>();
            if (!string.IsNullOrWhiteSpace(campaign))
                paramsList.Add("cmp=" + campaign);
            if (!string.IsNullOrWhiteSpace(key1))
                paramsList.Add("key1=" + key1);
            if (!string.IsNullOrWhiteSpace(key2))
                paramsList.Add("key2=" + key2);
            if (!string.IsNullOrWhiteSpace(pdfArchitectAdditionalRegParams))
                paramsList.Add(pdfArchitectAdditionalRegParams);

            return string.Join("&", paramsList);
        }

        private string GetSubKey()
        {
            // Builds the Links key below the display name, for example SOFTWARE\, then
            // MsiDisplayName, then \Links.
            return $@"SOFTWARE\{MsiDisplayName}\Links";
        }

        /// <summary>
        /// Splits a query-style string such as a=1&amp;b=2 into pairs and stores each pair as a
        /// value under the Links key.
        /// </summary>
        private void SetPDFArchitectAdditionalRegParams(string pdfArchitectAdditionalRegParams)
        {
            var subkey = GetSubKey();

            var regParams = pdfArchitectAdditionalRegParams.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var regParam in regParams)
            {
                var nameValuePair = regParam.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

                SetRegValue(subkey, nameValuePair[0], nameValuePair[1]);
            }
        }

        /// <summary>
        /// Looks for the standard executable before the business one; an IOException from the
        /// registry scan counts as not installed.
        /// </summary>
        private string DoGetInstallationPath()
        {
            try
            {
                var applicationExeNames = new List<string>
                {
                    ProgramExeName,
                    ProgramBusinessExeName
                };
                var path = TryFindInstallationPath(MsiDisplayName, applicationExeNames);
                if (path != null) return path;
            }
            catch (IOException)
            {
                return null;
            }
            return null;
        }

        private string TryFindInstallationPath(string msiDisplayName, List<string> applicationExeNames)
        {
            // Reads the machine-wide uninstall entries through the injected registry, in the
            // default registry view.
            const string registryLocation = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (var registryKey =
                _registry.LocalMachine.OpenBaseKey(RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default).OpenSubKey(
                    registryLocation))
            {
                var subKeys = registryKey.GetSubKeyNames();

                foreach (var subKey in subKeys)
                {
                    try
                    {
                        using (var curKey = registryKey.OpenSubKey(subKey))
                        {
                            // Entries without a DisplayName are skipped. A missing Publisher
                            // counts as empty and so cannot match.
                            var displayNameValue = curKey?.GetValue("DisplayName");
                            if (displayNameValue == null) continue;
                            var displayName = displayNameValue.ToString();

                            var publisher = curKey.GetValue("Publisher")?.ToString() ?? "";
                            // The first matching entry with an InstallLocation decides the result:
                            // it returns the first executable found there, or null without
                            // checking further entries.
                            if (UninstallDisplayNameIsCurrentPdfArchitect(displayName, publisher))
                            {
                                if (curKey.GetValue("InstallLocation") == null) continue;

                                var installLocation = curKey.GetValue("InstallLocation").ToString();
                                foreach (var exeName in applicationExeNames)
                                {
                                    var pathToExe = _path.Combine(installLocation, exeName);
                                    if (_file.Exists(pathToExe))
                                    {
                                        return pathToExe;
                                    }
                                }
                                return null;
                            }
                        }
                    }
                    catch
                    {
                        // An exception while reading any single entry ends the whole scan with
                        // null.
                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Needs a case-insensitive MsiDisplayName prefix, no "Enterprise" in the name, and a
        /// publisher containing one of two accepted names (case-sensitive).
        /// </summary>
        private bool UninstallDisplayNameIsCurrentPdfArchitect(string displayName, string publisher)
        {
            return displayName.StartsWith(MsiDisplayName, StringComparison.OrdinalIgnoreCase)
                   && !displayName.Contains("Enterprise")
                   && (publisher.Contains("taldario") || publisher.Contains("Avanquest"));
        }

        /// <summary>
        /// Used in download cleanup; a failed delete is only logged, so the original download
        /// exception is still rethrown.
        /// </summary>
        private void TryDeleteTempFile(string path)
        {
            try
            {
                _logger.Warn("Deleting temporary file {0}", path);
                _file.Delete(path);
            }
            catch
            {
                _logger.Warn("Could not delete temporary file {0}", path);
            }
        }
    }
}
