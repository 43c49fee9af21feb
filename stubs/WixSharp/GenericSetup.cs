// Stand-in for WixSharp's GenericSetup (runs a Windows Installer package): reads a plain-text package file and records the product in the registry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using WixSharp.CommonTasks;

namespace WixSharp.UI
{
    /// <summary>
    /// The package file has lines <c>Key=Value</c> (ProductName, ProductVersion, ProductCode,
    /// UpgradeCode, Manufacturer); '#' starts a comment line.
    /// </summary>
    public class GenericSetup
    {
        private static readonly string[] SecretProperties = { "SERVICEPASSWORD", "PROXYPASSWORD" };
        private readonly StringBuilder _log = new StringBuilder();

        public GenericSetup(string packageFile)
        {
            var package = File.ReadAllLines(packageFile)
                .Where(line => !line.TrimStart().StartsWith("#"))
                .Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim(), StringComparer.OrdinalIgnoreCase);

            string Read(string key) =>
                package.TryGetValue(key, out var value) ? value : throw new InvalidDataException($"{packageFile}: {key} is missing");

            ProductName = Read("ProductName");
            ProductVersion = Read("ProductVersion");
            ProductCode = AppSearch.NormalizeCode(Read("ProductCode"));
            UpgradeCode = AppSearch.NormalizeCode(Read("UpgradeCode"));
            Manufacturer = Read("Manufacturer");
            LogFile = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(packageFile) + "-msi.log");
            IsCurrentlyInstalled = AppSearch.IsProductInstalled(ProductCode);
        }

        public string ProductName { get; }
        public string ProductVersion { get; }
        public string ProductCode { get; }
        public string UpgradeCode { get; }
        public string Manufacturer { get; }
        public string LogFile { get; }

        public bool IsCurrentlyInstalled { get; set; }
        public string CurrentActionName { get; private set; } = "";
        public int ProgressCurrentPosition { get; private set; }
        public int ProgressTotal { get; } = 100;
        public int MsiErrorCode { get; private set; }

        public event EventHandler ActionStarted;
        public event EventHandler ProgressChanged;
        public event Action SetupComplete;

        /// <summary>Installs on a background thread; SetupComplete is raised at the end, MsiErrorCode tells the result.</summary>
        public void StartInstall(string msiParams)
        {
            Task.Run(() => Install(msiParams));
        }

        /// <summary>Public properties as <c>NAME="value"</c> (a doubled quote inside is a quote) or <c>NAME=value</c>.</summary>
        private static Dictionary<string, string> ParseProperties(string msiParams)
        {
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match match in Regex.Matches(msiParams ?? "", "([A-Za-z_][\\w.]*)=(?:\"((?:[^\"]|\"\")*)\"|(\\S*))"))
                properties[match.Groups[1].Value] = match.Groups[2].Success
                    ? match.Groups[2].Value.Replace("\"\"", "\"")
                    : match.Groups[3].Value;
            return properties;
        }

        private void Install(string msiParams)
        {
            _log.Clear();
            try
            {
                Log($"{(IsCurrentlyInstalled ? "Reinstalling" : "Installing")} {ProductName} {ProductVersion} {ProductCode} (upgrade code {UpgradeCode})");
                var properties = ParseProperties(msiParams);
                foreach (var property in properties)
                    Log($"Property: {property.Key} = {(SecretProperties.Contains(property.Key.ToUpperInvariant()) ? "**********" : property.Value)}");

                // Progress moves in four fixed steps up to 100 here, whereas a real Windows
                // Installer run reports its own actions and progress.
                RunAction("InstallValidate", 10);
                if (!properties.TryGetValue("INSTALLDIR", out var installDir) || installDir == "")
                    installDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ProductName);

                RunAction("CreateFolders", 40);
                Directory.CreateDirectory(installDir);
                Log("Created folder " + installDir);

                RunAction("WriteRegistryValues", 80);
                using (var entry = Registry.LocalMachine.CreateSubKey(AppSearch.UninstallKey + "\\" + ProductCode))
                {
                    entry.SetValue("DisplayName", ProductName);
                    entry.SetValue("DisplayVersion", ProductVersion);
                    entry.SetValue("Publisher", Manufacturer);
                    entry.SetValue("InstallLocation", installDir);
                    entry.SetValue("UpgradeCode", UpgradeCode);
                }
                Log($"Registered {AppSearch.UninstallKey}\\{ProductCode}");

                RunAction("InstallFinalize", 100);
                IsCurrentlyInstalled = true;
                MsiErrorCode = 0;
                Log("Installation completed successfully, exit code 0");
            }
            catch (Exception ex)
            {
                // Any failure is reported here as 1603, Windows Installer's fatal-error code,
                // whereas a real installation returns codes that tell failures apart.
                MsiErrorCode = 1603;
                Log("Installation failed, exit code 1603: " + ex.Message);
            }

            try
            {
                File.WriteAllText(LogFile, _log.ToString());
            }
            catch (Exception)
            {
                // Without a log the result still counts; MsiErrorCode tells it.
            }

            SetupComplete?.Invoke();
        }

        private void RunAction(string action, int progress)
        {
            CurrentActionName = action;
            Log("Action start: " + action);
            ActionStarted?.Invoke(this, EventArgs.Empty);
            ProgressCurrentPosition = progress;
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Log(string line)
        {
            _log.AppendLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}");
        }
    }
}
