/*
 * Tests for the wizard's final screen, the licence command and the update manager, built from
 * fakes held in fields. FinalViewModel reads the shared status provider and translation updater,
 * so a test sets a result or swaps the translation source before asserting. The update tests load
 * a fake downloader with a queue of response strings and a file body, then check whether the fake
 * process starter received a downloaded setup.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using taldario.Obsidian.Trigger;
using taldario.PDFCreator.Setup.GUI;
using taldario.PDFCreator.Setup.GUI.Commands;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Interactions;
using taldario.PDFCreator.Setup.GUI.ViewModels;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Translations;
using Translatable;
using Xunit;

namespace taldario.PDFCreator.Setup.Tests
{
    public class WizardTests
    {
        private readonly TranslationUpdater _translationUpdater = new TranslationUpdater();
        private readonly SetupStatusProvider _setupStatusProvider = new SetupStatusProvider();
        private readonly FakeProcessStarter _processStarter = new FakeProcessStarter();
        private readonly FakeSetupRunner _setupRunner = new FakeSetupRunner();

        /// <summary>
        /// Each view model is built over the shared fields, so status and translation changes made
        /// by a test reach it.
        /// </summary>
        private FinalViewModel BuildFinalViewModel(Edition edition) =>
            new FinalViewModel(_translationUpdater, new UrlOpenCommand(_processStarter), new CurrentVersionHelper(_setupRunner),
                new EditionProperties(edition), _setupStatusProvider, _processStarter);

        [Theory]
        [InlineData(SetupResult.Success, true)]
        [InlineData(SetupResult.SuccessWithProblems, true)]
        [InlineData(SetupResult.Failed, false)]
        public void FinalScreenFollowsOnlyASuccessfulInstall(SetupResult result, bool finalScreenShown)
        {
            // Success and SuccessWithProblems are expected to show the final step, Failed is not;
            // the empty UserInput does not affect this.
            _setupStatusProvider.Status.Result = result;

            Assert.Equal(finalScreenShown, BuildFinalViewModel(Edition.Professional).IsStepRequired(new UserInput()));
        }

        [Fact]
        public async Task FinalScreenStartsTheProgramAndOpensPrioritySupport()
        {
            var viewModel = BuildFinalViewModel(Edition.Professional);
            // The returned task stays open while the screen waits. The priority support command
            // alone leaves it open, and the start command completes it. The expected order is the
            // support URL first, then the program under the install directory.
            var step = viewModel.ExecuteWorkflowStep(new UserInput { InstallDirectory = "/opt/PDFCreator", LicenseKey = "KEY" });

            viewModel.PrioritySupportCommand.Execute(null);
            Assert.False(step.IsCompleted);
            viewModel.StartPDFCreatorCommand.Execute(null);
            await step;

            Assert.Equal(new[]
            {
                "https://go.example/priority-support?edition=pro&version=v5.3.0.123&license_key=KEY",
                Path.Combine("/opt/PDFCreator", "PDFCreator.exe")
            }, _processStarter.Started);
            // The Free edition is expected to offer no priority support.
            Assert.False(BuildFinalViewModel(Edition.Free).PrioritySupportCommand.CanExecute(null));
        }

        private class PrefixSource : ITranslationSource
        {
            /// <summary>
            /// The prefix makes translated text easy to tell apart from the English text.
            /// </summary>
            public string GetTranslation(string text) => "DE " + text;
        }

        [Fact]
        public void LanguageChangeRenewsTheScreenTexts()
        {
            var viewModel = BuildFinalViewModel(Edition.Professional);
            var english = viewModel.StartApplicationText;
            var changed = "";
            viewModel.PropertyChanged += (sender, args) => changed += args.PropertyName + ";";

            // Swapping the source is expected to raise PropertyChanged for StartApplicationText.
            // The edition name is replaced by {0} in the comparison because the start text is
            // filled in with it.
            _translationUpdater.UpdateTranslationSource(new PrefixSource());

            Assert.Equal("DE " + english.Replace("PDFCreator Professional", "{0}"), viewModel.Translation.GetStartApplication("{0}"));
            Assert.Contains("StartApplicationText;", changed);
            Assert.StartsWith("DE ", viewModel.StartApplicationText);
        }

        [Fact]
        public async Task LicenseCommandShowsTheShippedLicenceText()
        {
            var interactionRequest = new InteractionRequest();
            ShowMarkdownInteraction shown = null;
            // The handler captures the interaction and completes at once, so ExecuteAsync returns
            // without any UI.
            interactionRequest.SetHandler(interaction =>
            {
                shown = (ShowMarkdownInteraction)interaction;
                return Task.CompletedTask;
            });

            await new ShowLicenseCommand(interactionRequest).ExecuteAsync(null);

            // License.txt is read relative to the working directory, which must contain the
            // shipped file.
            Assert.Equal(File.ReadAllText("License.txt"), shown.Markdown);
            Assert.NotEmpty(shown.Markdown);
        }

        private (UpdateManager, FakeDownloader) BuildUpdateManager(string onlineVersion, string fileHash)
        {
            var downloader = new FakeDownloader { FileContent = "new setup" };
            // The first queued string answers the release-info download in INI form. The second,
            // "[]", answers the download that follows it.
            downloader.Strings.Enqueue($"[PDFCreator]\nVersion={onlineVersion}\nDownloadUrl=http://127.0.0.1/setup.exe\nFileHash={fileHash}\n");
            downloader.Strings.Enqueue("[]");
            var versionHelper = new CurrentVersionHelper(_setupRunner);
            var onlineVersionHelper = new OnlineVersionHelper(new EditionProperties(Edition.Free), versionHelper, downloader, new ReleaseInfoParser());
            return (new UpdateManager(onlineVersionHelper, versionHelper, downloader, _processStarter), downloader);
        }

        /// <summary>
        /// Upper-case hex without dashes. For example, bytes 0A 1B give "0A1B", the form placed in
        /// FileHash.
        /// </summary>
        private static string Md5(string text) =>
            BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");

        [Fact]
        public async Task NewerSetupIsDownloadedCheckedAndStarted()
        {
            // With a newer version and a matching hash, exactly one process is expected to start:
            // the downloaded file, named after the version and holding the fake content.
            var (updateManager, _) = BuildUpdateManager("5.4.0.0", Md5("new setup"));

            Assert.True(await updateManager.CheckAndMaybeInstallUpdate(CancellationToken.None));

            var started = _processStarter.Started.Single();
            Assert.EndsWith("PDFCreator-Setup-5.4.0.0.exe", started);
            Assert.Equal("new setup", File.ReadAllText(started));
        }

        /// <summary>
        /// Cases: a hash that does not match the content, a version equal to the current one, and a
        /// token that is already cancelled.
        /// </summary>
        [Theory]
        [InlineData("5.4.0.0", "0123456789ABCDEF0123456789ABCDEF", false)]
        [InlineData("5.3.0.123", "", false)]
        [InlineData("5.4.0.0", "", true)]
        public async Task UpdateIsNotStartedWhenNotNewerWrongOrCancelled(string onlineVersion, string fileHash, bool cancel)
        {
            var (updateManager, _) = BuildUpdateManager(onlineVersion, fileHash);

            // new CancellationToken(true) is cancelled from the start, so the third case cancels
            // before any work is done.
            Assert.False(await updateManager.CheckAndMaybeInstallUpdate(new CancellationToken(cancel)));

            Assert.Empty(_processStarter.Started);
        }
    }
}
