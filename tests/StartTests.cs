/*
 * Unit tests for parts of the setup that run without a real install: the installed-version launch
 * condition, edition-based default input and restrictions, finding an installed PDF Architect
 * through a fake registry, licence status from an activation result, and the command-line parser.
 * Each test builds its subject from fakes or plain helpers and asserts the returned value, plus
 * any state left on a status provider.
 */
using System;
using System.IO;
using SystemInterface.IO;
using taldario.LicenseValidator.Interface.Data;
using taldario.PDFCreator.Setup.GUI;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.LaunchConditions;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using taldario.PDFCreator.Setup.Shared.Translations;
using Optional;
using Xunit;

namespace taldario.PDFCreator.Setup.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData(null, ExitReason.Success, false)]
        [InlineData("5.2.0.0", ExitReason.Success, true)]
        [InlineData("5.3.0.123", ExitReason.Success, true)]
        [InlineData("5.4.0.0", ExitReason.SameOrHigherVersionInstalled, true)]
        public void InstalledVersionMarksAnUpdateAndAHigherOneStopsTheSetup(string installed, ExitReason expected, bool isUpdate)
        {
            var msiHelper = new FakeMsiHelper();
            // Only a non-null version registers a product, under an arbitrary product code key, so
            // the null case leaves the fake MSI helper empty.
            if (installed != null)
                msiHelper.Products["{P}"] = Tuple.Create("PDFCreator", new Version(installed));
            var statusProvider = new SetupStatusProvider();

            // CheckCondition returns the exit reason and also records it on the status provider,
            // which is why both are asserted below.
            var exitReason = new InstalledVersionCondition(msiHelper, new EditionProperties(Edition.Free), statusProvider,
                new FakeSetupRunner()).CheckCondition(false);

            Assert.Equal(expected, exitReason);
            Assert.Equal(expected, statusProvider.Status.ExitReason);
            Assert.Equal(isUpdate, statusProvider.Status.IsUpdate);
        }

        /// <summary>
        /// A fixed install path lets the generated default input be compared with a literal.
        /// </summary>
        private class FixedPath : IDefaultInstallPathProvider
        {
            public string GetPath() => "/opt/PDFCreator";
        }

        [Fact]
        public void EditionDecidesDefaultsAndRestrictions()
        {
            var free = new UserInputHelper(new EditionProperties(Edition.Free), new FixedPath()).GenerateDefaultUserInput();
            Assert.Equal("/opt/PDFCreator", free.InstallDirectory);
            Assert.True(free.PdfArchitectIsSelected && free.HotFolderIsSelected && free.DesktopShortcutIsSelected);
            Assert.Equal(SetupMode.Interactive, free.SetupMode);

            // For the Server edition, PDF Architect starts unselected. ApplyRestrictions is
            // expected to clear it again after the user turns it on, and to set
            // DisableContextMenu.
            var serverHelper = new UserInputHelper(new EditionProperties(Edition.Server), new FixedPath());
            var server = serverHelper.GenerateDefaultUserInput();
            Assert.False(server.PdfArchitectIsSelected);
            server.PdfArchitectIsSelected = true;
            serverHelper.ApplyRestrictions(server);
            Assert.False(server.PdfArchitectIsSelected);
            Assert.True(server.DisableContextMenu);
        }

        [Fact]
        public void InstalledPdfArchitectIsFoundPastAnEntryWithoutPublisher()
        {
            // A real temp folder holding an empty architect.exe is needed because the tool checks
            // the file through the real PathWrap and FileWrap; only the registry is faked.
            var installDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(installDir, "architect.exe"), "");
            var uninstall = new FakeRegistryKey();
            // This first uninstall entry has no Publisher, and the search is expected to move past
            // it instead of stopping there.
            uninstall.SubKeys["Other"] = new FakeRegistryKey { Values = { ["DisplayName"] = "Other Tool" } };
            uninstall.SubKeys["Architect"] = new FakeRegistryKey
            {
                Values = { ["DisplayName"] = "PDF Architect 9", ["Publisher"] = "taldario GmbH", ["InstallLocation"] = installDir }
            };
            var registry = new FakeRegistry();
            registry.LocalMachineKey.SubKeys[@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"] = uninstall;

            // Nulls fill the collaborators this check is expected not to use.
            var tool = new PdfArchitectTool(null, null, new PathWrap(), new FileWrap(), null, null, registry);

            Assert.True(tool.LatestVersionIsInstalled());
        }

        [Fact]
        public void ActivationDecidesTheLicenceStatus()
        {
            var helper = new LicenseStatusHelper();
            var translation = new ActivationTranslation();

            // Some carries an activation with a key. None carries a LicenseError, here Blocked,
            // which is expected to map to the blocked status text.
            var valid = helper.DetermineLicenseStatus(Option.Some<Activation, LicenseError>(new Activation("KEY")), translation);
            var refused = helper.DetermineLicenseStatus(Option.None<Activation, LicenseError>(LicenseError.Blocked), translation);

            Assert.True(valid.LicenseIsValid);
            Assert.Equal("KEY", valid.LicenseKey);
            Assert.False(refused.LicenseIsValid);
            Assert.Equal(translation.LicenseKeyBlocked, refused.StatusString);
        }

        [Fact]
        public void ArgumentsAreParsedInnoStyle()
        {
            // Slash and dash prefixes are mixed. Names are expected to match regardless of case,
            // and quotes around a value are stripped. An empty value counts as present but without
            // a value.
            var parser = new CommandLineParser(new[] { "/DIR=\"C:\\My Folder\"", "-NoIcons", "/LicenseKey=" });

            Assert.Equal("C:\\My Folder", parser.GetArgument("dir"));
            Assert.True(parser.HasArgument("noicons"));
            Assert.True(parser.HasArgument("LicenseKey"));
            Assert.False(parser.HasArgumentWithValue("LicenseKey"));
            // An absent argument gives false and null rather than an exception.
            Assert.False(parser.HasArgument("Silent"));
            Assert.Null(parser.GetArgument("Silent"));
        }
    }
}
