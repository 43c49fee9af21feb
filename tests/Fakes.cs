/*
 * Provides in-memory fakes of the setup's interfaces so SetupRunner and PrinterInstaller run
 * without Windows Installer, real processes, the registry or downloads. Each fake either records
 * what it is asked (command lines, settings calls, MSI parameters, missing printers) or answers
 * from values and queues that a test fills beforehand. Fakes can act on each other through test
 * closures: a FakeProcessStarter.OnStart handler may edit FakeMsiHelper.Products or
 * FakeRegistry.Values to play the effect of a started program. Tasks come back already completed,
 * and FakeWixSharpSetup raises SetupComplete inside StartInstall, so everything runs
 * synchronously.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SystemInterface.Diagnostics;
using SystemInterface.Microsoft.Win32;
using taldario.PDFCreator.Setup.GUI;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using WixSharpHelpers;

namespace taldario.PDFCreator.Setup.Tests
{
    /// <summary>Installed products by code: name and version, as the installer queries answer them.</summary>
    public class FakeMsiHelper : IMsiHelper
    {
        /// <summary>
        /// Maps a product code to its (name, version); tests add entries, and an OnStart handler
        /// may remove one to play an uninstall.
        /// </summary>
        public Dictionary<string, Tuple<string, Version>> Products { get; } = new Dictionary<string, Tuple<string, Version>>();

        /// <summary>
        /// Upgrade codes are ignored, so every stored product counts as related; with none,
        /// GetProductCodeFromUpgradeCode gives null and IsProductInstalled gives false.
        /// </summary>
        public string[] GetRelatedProducts(Guid upgradeCode) => Products.Keys.ToArray();
        public string GetProductCodeFromUpgradeCode(Guid upgradeCode) => Products.Keys.FirstOrDefault();
        /// <summary>
        /// An unknown code throws KeyNotFoundException rather than giving null.
        /// </summary>
        public string GetProductName(string productCode) => Products[productCode].Item1;
        public string GetInstalledProductName(string productCode, bool withVersion) => GetProductName(productCode);
        public bool IsProductInstalled(Guid upgradeCode) => Products.Any();
        public bool IsVersionInstalled(Guid upgradeCode, Version version) => Products.Values.Any(p => p.Item2 == version);
        /// <summary>
        /// Version compares by value; Max over an empty set of Versions gives null, so no products
        /// means no installed version.
        /// </summary>
        public Version GetInstalledVersion(Guid upgradeCode) => Products.Values.Select(p => p.Item2).Max();
    }

    public class FakeProcess : IProcess
    {
        public int ExitCode { get; set; }
        public void WaitForExit() { }
        public void Dispose() { }
    }

    /// <summary>Records what is started; OnStart plays the started program and returns its exit code.</summary>
    public class FakeProcessStarter : IProcessStarter
    {
        public List<string> Started { get; } = new List<string>();
        public Func<string, string, int> OnStart { get; set; } = (file, args) => 0;

        public IProcess StartWithSameElevation(ProcessStartInfo startInfo) =>
            StartWithSameElevation(startInfo.FileName, startInfo.Arguments);

        public IProcess StartWithSameElevation(string exePath, string arguments)
        {
            // Stored as "file arguments" and trimmed, so empty arguments leave just the file;
            // StartUnelevated records without calling OnStart.
            Started.Add((exePath + " " + arguments).Trim());
            return new FakeProcess { ExitCode = OnStart(exePath, arguments) };
        }

        public void StartUnelevated(string fileOrUrl) => Started.Add(fileOrUrl);
    }

    /// <summary>Registry values by "key|value name".</summary>
    public class FakeRegistry : IRegistry
    {
        /// <summary>
        /// Keys are "keyName|valueName" and match case-sensitively; this store is separate from
        /// LocalMachineKey, which GetValue and SetValue never touch.
        /// </summary>
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
        public FakeRegistryKey LocalMachineKey { get; } = new FakeRegistryKey();
        public IRegistryKey LocalMachine => LocalMachineKey;
        public object GetValue(string keyName, string valueName, object defaultValue) =>
            Values.TryGetValue(keyName + "|" + valueName, out var value) ? value : defaultValue;
        public void SetValue(string keyName, string valueName, object value) => Values[keyName + "|" + valueName] = value;
    }

    /// <summary>A key of the fake registry: subkeys by name (a path counts as one name), values by name.</summary>
    public class FakeRegistryKey : IRegistryKey
    {
        public Dictionary<string, FakeRegistryKey> SubKeys { get; } = new Dictionary<string, FakeRegistryKey>();
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Hive and view are ignored and the same key comes back, so both registry views see one
        /// tree.
        /// </summary>
        public IRegistryKey OpenBaseKey(Microsoft.Win32.RegistryHive hKey, Microsoft.Win32.RegistryView view) => this;
        /// <summary>
        /// A path like "A\B" is one dictionary key, so nested keys must be stored under their full
        /// path; unknown names give null.
        /// </summary>
        public IRegistryKey OpenSubKey(string name) => SubKeys.TryGetValue(name, out var key) ? key : null;
        public string[] GetSubKeyNames() => SubKeys.Keys.ToArray();
        public object GetValue(string name) => Values.TryGetValue(name, out var value) ? value : null;
        public void Dispose() { }
    }

    /// <summary>The MSI run: completes at once with the given error code.</summary>
    public class FakeWixSharpSetup : IWixSharpSetup
    {
        public bool IsCurrentlyInstalled { get; set; }
        public string CurrentActionName => "";
        public int ProgressCurrentPosition => 0;
        public int ProgressTotal => 100;
        public string ProductVersion { get; set; } = "5.3.0.123";
        public string LogFile => null;
        public int MsiErrorCode { get; set; }
        /// <summary>
        /// Null until StartInstall runs; tests use it to tell whether the MSI run began and with
        /// which parameters.
        /// </summary>
        public string MsiParams { get; private set; }
        public event EventHandler ActionStarted;
        public event EventHandler ProgressChanged;
        public event EventHandler SetupComplete;

        public void StartInstall(string msiParams)
        {
            MsiParams = msiParams;
            // SetupComplete fires on the caller's thread before StartInstall returns, with
            // whatever MsiErrorCode the test set; no action or progress events are raised.
            SetupComplete?.Invoke(this, EventArgs.Empty);
        }

        public void InitSetup() { }
    }

    public class FakePrinterHelper : IPrinterHelper
    {
        public Queue<List<string>> Answers { get; } = new Queue<List<string>>();
        /// <summary>
        /// Dequeues while more than one answer remains, then repeats the last: answers A, B give A,
        /// B, B, B. An empty queue makes Peek throw.
        /// </summary>
        public List<string> GetPdfCreatorPrinters() => Answers.Count > 1 ? Answers.Dequeue() : Answers.Peek();
    }

    public class FakePrinterInstaller : IPrinterInstaller
    {
        public bool Result { get; set; } = true;
        public List<string> MissingPrinters { get; private set; }

        public Task<bool> InstallOrUpdatePrinterIfRequired(string installDir, IEnumerable<string> missingPrinters)
        {
            MissingPrinters = missingPrinters.ToList();
            return Task.FromResult(Result);
        }
    }

    public class NoInnoSetup : IInnoSetupHelper
    {
        public bool IsProductInstalled(string innoSetupGuid) => false;
    }

    public class FakeSettingsBackup : ISettingsBackup
    {
        public List<string> Calls { get; } = new List<string>();
        public void StoreSettings() => Calls.Add("store");
        public void RestoreSettings() => Calls.Add("restore");
    }

    /// <summary>Answers string downloads in order; a file download writes FileContent.</summary>
    public class FakeDownloader : IDownloader
    {
        public Queue<string> Strings { get; } = new Queue<string>();
        public string FileContent { get; set; } = "";

        /// <summary>
        /// Dequeue runs before the task exists, so an empty queue throws from the call itself, not
        /// from the awaited task.
        /// </summary>
        public Task<string> DownloadStringAsync(string url) => Task.FromResult(Strings.Dequeue());

        public Task DownloadFileAsync(string url, string targetFile, CancellationToken token, Action<int> progress)
        {
            // The token is not checked and progress is never reported.
            File.WriteAllText(targetFile, FileContent);
            return Task.CompletedTask;
        }
    }

    public class FakeSetupRunner : ISetupRunner
    {
        public string VersionString { get; set; } = "5.3.0.123";
        public string LogFile => null;
        public UserInput Installed { get; private set; }
        public event EventHandler<ProgressEventArgs> ProgressPercentageChanged;
        public event EventHandler<string> CurrentActionChanged;
        public void InitSetup() { }

        public Task<InstallResult> RunInstall(UserInput userInput)
        {
            Installed = userInput;
            // Always succeeds with exit code 0; the input is kept for assertions.
            return Task.FromResult(new InstallResult(0, ExitReason.Success, SetupResult.Success));
        }
    }
}
