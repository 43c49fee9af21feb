/*
 * Checks that CommandLineHelper.Evaluate maps setup switches, given with / or - in any case and
 * with quoted values, onto the matching UserInput fields.
 */
using taldario.PDFCreator.Setup.GUI;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared.Helper;
using Xunit;

namespace taldario.PDFCreator.Setup.Tests
{
    public class CommandLineTests
    {
        private static UserInput Evaluate(params string[] args)
        {
            // Both components start selected, so the assertions show that /Components=HotFolder
            // keeps HotFolder and clears PdfArchitect.
            var userInput = new UserInput { PdfArchitectIsSelected = true, HotFolderIsSelected = true };
            new CommandLineHelper().Evaluate(userInput, args);
            return userInput;
        }

        [Fact]
        public void CommandLineBecomesUserInput()
        {
            var userInput = Evaluate("/VERYSILENT", "/dir=\"/opt/my folder\"", "-Lang=de", "/NoIcons",
                "/ProxyName=proxy:3128", "/Components=HotFolder");

            Assert.Equal(SetupMode.VerySilent, userInput.SetupMode);
            // The quotes around the directory value are removed.
            Assert.Equal("/opt/my folder", userInput.InstallDirectory);
            Assert.Equal("de", userInput.LanguageIso2LetterCode);
            // /NoIcons turns the desktop shortcut off.
            Assert.False(userInput.DesktopShortcutIsSelected);
            Assert.Equal("proxy:3128", userInput.ProxySettings.ProxyAddress);
            Assert.True(userInput.HotFolderIsSelected);
            Assert.False(userInput.PdfArchitectIsSelected);
        }
    }
}
