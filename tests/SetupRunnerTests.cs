/*
 * Checks how SetupRunner treats an already installed product and how PrinterInstaller handles
 * printers, using the fakes. Each runner test seeds the fake MSI helper and registry, builds a
 * runner for one edition and awaits RunInstall. It then asserts on the result, the recorded
 * msiexec command lines, the registry values left and whether the MSI run began. The constructor's
 * OnStart handler links the fakes: msiexec /x with the product code removes that product and wipes
 * every registry value, so any value still present afterwards was written by the runner itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using NLog.Config;
using NLog.Targets;
using SystemInterface.IO;
using taldario.PDFCreator.Setup.GUI;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Translations;
using Xunit;

namespace taldario.PDFCreator.Setup.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, and PasswordsNeverReachTheLog replaces
    /// NLog's global configuration.
    /// </summary>
    [Collection("NLog")]
    public class SetupRunnerTests
    {
        private const string ProductCode = "{3E8A1F52-6B0D-4C7A-9E21-8D4F5B6C7A90}";
        private const string PdfCreatorKey = ProjectConstants.WindowsInformation.RegkeyHklmPDFCreator;
        private readonly FakeMsiHelper _msiHelper = new FakeMsiHelper();
        private readonly FakeProcessStarter _processStarter = new FakeProcessStarter();
        private readonly FakeRegistry _registry = new FakeRegistry();
        private readonly FakeWixSharpSetup _wixSharpSetup = new FakeWixSharpSetup();
        private readonly FakePrinterHelper _printerHelper = new FakePrinterHelper();
        private readonly FakePrinterInstaller _printerInstaller = new FakePrinterInstaller();
        private readonly FakeSettingsBackup _settingsBackup = new FakeSettingsBackup();
        private readonly UserInput _userInput = new UserInput { InstallDirectory = "/opt/PDFCreator", LanguageIso2LetterCode = "de" };

        public SetupRunnerTests()
        {
            // One empty answer, repeated on every query, so no PDFCreator printers exist unless a
            // test replaces the queue.
            _printerHelper.Answers.Enqueue(new List<string>());
            // msiexec /x removes the product and, as the MSI does, the licence values.
            _processStarter.OnStart = (file, args) =>
            {
                if (file == "msiexec.exe" && args.Contains("/x" + ProductCode))
                {
                    _msiHelper.Products.Remove(ProductCode);
                    _registry.Values.Clear();
                }
                return 0;
            };
        }

        private SetupRunner BuildSetupRunner(Edition edition)
        {
            var editionProperties = new EditionProperties(edition);
            var setupRunner = new SetupRunner(new SetupParamsHelper(), new NoInnoSetup(), _printerHelper, _printerInstaller,
                _settingsBackup, null, editionProperties, new UserInputHelper(editionProperties, null), new TranslationUpdater(),
                _msiHelper, _wixSharpSetup, _processStarter, _registry, new InstallProperties(), null);
            setupRunner.InitSetup();
            return setupRunner;
        }

        /// <summary>
        /// All tests use one product code, so the installed name and version alone decide between
        /// reinstall, edition change and update.
        /// </summary>
        private void Install(string name, string version) =>
            _msiHelper.Products[ProductCode] = Tuple.Create(name, new Version(version));

        [Fact]
        public async Task ReinstallOfTheSameLicensedEditionKeepsTheLicence()
        {
            Install("PDFCreator Professional", _wixSharpSetup.ProductVersion);
            _registry.SetValue(PdfCreatorKey, "License", "KEY-1");
            _registry.SetValue(PdfCreatorKey, "LSA", "LSA-1");

            var result = await BuildSetupRunner(Edition.Professional).RunInstall(_userInput);

            Assert.Equal(SetupResult.Success, result.SetupResult);
            // DONTREVOKELICENSE=1 must come before /qn; because the fake uninstall wipes all
            // values, the licence and LSA below prove the runner wrote them back.
            Assert.Contains(_processStarter.Started, s => s.StartsWith("msiexec.exe DONTREVOKELICENSE=1 /qn /x" + ProductCode));
            Assert.Equal("KEY-1", _registry.GetValue(PdfCreatorKey, "License", ""));
            Assert.Equal("LSA-1", _registry.GetValue(PdfCreatorKey, "LSA", ""));
            Assert.Equal("de", _registry.GetValue(PdfCreatorKey, "SetupLanguage", ""));
        }

        [Fact]
        public async Task ReinstallOverAnotherEditionRevokesTheLicence()
        {
            Install("PDFCreator", _wixSharpSetup.ProductVersion);
            _registry.SetValue(PdfCreatorKey, "License", "KEY-1");

            await BuildSetupRunner(Edition.Professional).RunInstall(_userInput);

            // A differently named installed product is removed without DONTREVOKELICENSE, and the
            // wiped licence stays gone.
            Assert.Contains(_processStarter.Started, s => s.StartsWith("msiexec.exe /qn /x" + ProductCode));
            Assert.Equal("", _registry.GetValue(PdfCreatorKey, "License", ""));
        }

        [Fact]
        public async Task OtherVersionOfTheSameEditionIsUpdatedWithoutUninstall()
        {
            Install("PDFCreator Custom", "5.2.0.1");

            var result = await BuildSetupRunner(Edition.Custom).RunInstall(_userInput);

            Assert.Equal(ExitReason.Success, result.ExitReason);
            // Only the version differs: nothing is uninstalled, yet the MSI run starts.
            Assert.Empty(_processStarter.Started);
            Assert.NotNull(_wixSharpSetup.MsiParams);
        }

        [Fact]
        public async Task ProductLeftAfterUninstallStopsTheSetup()
        {
            Install("PDFCreator", _wixSharpSetup.ProductVersion);
            // msiexec fails and the product stays listed, so the runner still finds it installed
            // and must not start the MSI.
            _processStarter.OnStart = (file, args) => 1603;

            var result = await BuildSetupRunner(Edition.Custom).RunInstall(_userInput);

            Assert.Equal(ExitReason.MsiUninstallFailed, result.ExitReason);
            Assert.Equal(SetupResult.Failed, result.SetupResult);
            Assert.Null(_wixSharpSetup.MsiParams);
        }

        /// <summary>
        /// 3010 is Windows Installer's code for success that needs a restart and should count as
        /// success; 1603 is its fatal-error code.
        /// </summary>
        [Theory]
        [InlineData(1603, ExitReason.GenericMsiError, SetupResult.Failed)]
        [InlineData(3010, ExitReason.Success, SetupResult.Success)]
        public async Task MsiErrorCodeDecidesTheResult(int msiErrorCode, ExitReason exitReason, SetupResult setupResult)
        {
            _wixSharpSetup.MsiErrorCode = msiErrorCode;

            var result = await BuildSetupRunner(Edition.Server).RunInstall(_userInput);

            Assert.Equal(exitReason, result.ExitReason);
            Assert.Equal(setupResult, result.SetupResult);
        }

        [Fact]
        public async Task PrintersLostDuringSetupAreReaddedAndPrinterErrorsOnlyWarn()
        {
            _printerHelper.Answers.Clear();
            // The query before the install sees two printers and all later ones see only
            // PDFCreator, so Invoices counts as lost.
            _printerHelper.Answers.Enqueue(new List<string> { "PDFCreator", "Invoices" });
            _printerHelper.Answers.Enqueue(new List<string> { "PDFCreator" });
            // A failed printer reinstall should lower the result to SuccessWithProblems, not fail
            // the setup.
            _printerInstaller.Result = false;

            var result = await BuildSetupRunner(Edition.Server).RunInstall(_userInput);

            Assert.Equal(new[] { "Invoices" }, _printerInstaller.MissingPrinters);
            Assert.Equal(ExitReason.PrinterError, result.ExitReason);
            Assert.Equal(SetupResult.SuccessWithProblems, result.SetupResult);
            // Settings are stored once before the install and restored once after it.
            Assert.Equal(new[] { "store", "restore" }, _settingsBackup.Calls);
        }

        [Fact]
        public async Task PasswordsNeverReachTheLog()
        {
            var memory = new MemoryTarget { Layout = "${message}" };
            var config = new LoggingConfiguration();
            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Info, memory));
            // This is global NLog state; it is reset to null after the run so later tests do not
            // log into this target.
            LogManager.Configuration = config;
            _userInput.ServiceUsername = "svc";
            _userInput.ServicePassword = "se\"cret";
            _userInput.ProxySettings.ProxyAddress = "proxy";
            _userInput.ProxySettings.ProxyUsername = "user";
            _userInput.ProxySettings.ProxyPassword = "pw";

            await BuildSetupRunner(Edition.Server).RunInstall(_userInput);
            LogManager.Configuration = null;

            // Single throws unless exactly one line starts with "MSI arguments".
            var line = memory.Logs.Single(l => l.StartsWith("MSI arguments"));
            Assert.Contains("SERVICEPASSWORD=\"***\"", line);
            Assert.Contains("PROXYPASSWORD=\"***\"", line);
            // A fragment of the password is checked, so a partly masked value also fails.
            Assert.DoesNotContain("cret", line);
            // The MSI itself still gets the password, with its quote doubled as MSI quoting
            // requires: se"cret becomes "se""cret".
            Assert.Contains("SERVICEPASSWORD=\"se\"\"cret\"", _wixSharpSetup.MsiParams);
        }
    }

    public class PrinterInstallerTests
    {
        [Fact]
        public async Task ExistingPrintersAreUpdatedRepairedOnFailureAndLostOnesReadded()
        {
            // A unique temporary folder for each run; it is deleted at the end.
            var installDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // Every updateprinter call exits with 1 and all else with 0, which drives the repair
            // path.
            var processStarter = new FakeProcessStarter { OnStart = (file, args) => args.StartsWith("updateprinter") ? 1 : 0 };
            var printerHelper = new FakePrinterHelper();
            printerHelper.Answers.Enqueue(new List<string> { "PDFCreator" });
            var printerInstaller = new PrinterInstaller(new RuntimeFileLocationProvider(), new EditionProperties(Edition.Server),
                processStarter, printerHelper, new FileWrap(), new PathWrap());

            Assert.True(await printerInstaller.InstallOrUpdatePrinterIfRequired(installDir, new[] { "Invoices" }));

            Assert.True(File.Exists(Path.Combine(installDir, "PrinterHelper.exe")));
            // Split(' ')[1] picks the verb after the file name: update, then repair after the
            // failed update, then add for the lost Invoices printer.
            Assert.Equal(new[] { "updateprinter", "repairprinter", "addprinter" }, processStarter.Started.Select(s => s.Split(' ')[1]));
            Assert.Contains("-server", processStarter.Started[0]);
            Assert.Contains("-name=Invoices", processStarter.Started[2]);
            Directory.Delete(installDir, true);
        }
    }
}
