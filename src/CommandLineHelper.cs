/*
 * Copies command-line arguments into the UserInput that setup works from. Valued arguments
 * overwrite defaults only when they are present with a value. The NoIcons, DisableContextMenu and
 * DisableStartMenu switches and the setup mode are always written, so leaving a switch out clears
 * its flag. Component selection is applied last, and only when a Components value is given.
 */
using System;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using ProjectConstants;
using SystemInterface.IO;
using PathSafe = SystemInterface.IO.PathSafe;

namespace taldario.PDFCreator.Setup.GUI
{
    public class CommandLineHelper : ICommandLineHelper
    {
        public void Evaluate(UserInput userInput, string[] args)
        {
            var clp = new CommandLineParser(args);

            // The three license arguments are checked in this order and each one overwrites the
            // last, so LicenseKey beats PDFCreatorServerLicenseKey, which beats
            // PDFCreatorLicenseKey.
            if (clp.HasArgumentWithValue("PDFCreatorLicenseKey"))
                userInput.LicenseKey = clp.GetArgument("PDFCreatorLicenseKey");

            if (clp.HasArgumentWithValue("PDFCreatorServerLicenseKey"))
                userInput.LicenseKey = clp.GetArgument("PDFCreatorServerLicenseKey");

            if (clp.HasArgumentWithValue("LicenseKey")) // Takes precedence over the other license key arguments
                userInput.LicenseKey = clp.GetArgument("LicenseKey");

            if (clp.HasArgumentWithValue("ProxyName"))
                userInput.ProxySettings.ProxyAddress = clp.GetArgument("ProxyName");

            if (clp.HasArgumentWithValue("ProxyUsername"))
                userInput.ProxySettings.ProxyUsername = clp.GetArgument("ProxyUsername");

            if (clp.HasArgumentWithValue("ProxyPassword"))
                userInput.ProxySettings.ProxyPassword = clp.GetArgument("ProxyPassword");

            if (clp.HasArgumentWithValue("Lang"))
                userInput.LanguageIso2LetterCode = clp.GetArgument("Lang");

            if (clp.HasArgumentWithValue("Dir"))
                userInput.InstallDirectory = clp.GetArgument("Dir");

            // Only the presence of NoIcons matters, not its value; without it the desktop shortcut
            // is selected even if the default input had it cleared.
            userInput.DesktopShortcutIsSelected = !clp.HasArgument("NoIcons");

            if (clp.HasArgumentWithValue("ServiceUsername"))
                userInput.ServiceUsername = clp.GetArgument("ServiceUsername");

            if (clp.HasArgumentWithValue("ServicePassword"))
                userInput.ServicePassword = clp.GetArgument("ServicePassword");

            // Both flags are overwritten unconditionally, so any default set earlier is replaced
            // by presence or absence of the switch.
            userInput.DisableContextMenu = clp.HasArgument("DisableContextMenu");
            userInput.DisableStartMenu = clp.HasArgument("DisableStartMenu");

            userInput.SetupMode = DetermineSetupMode(clp);

            EvaluateComponents(clp, userInput);
        }

        private SetupMode DetermineSetupMode(CommandLineParser clp)
        {
            // Silent is tested before VerySilent, so passing both gives Silent; neither gives
            // Interactive.
            if (clp.HasArgument("Silent"))
                return SetupMode.Silent;

            if (clp.HasArgument("VerySilent"))
                return SetupMode.VerySilent;

            return SetupMode.Interactive;
        }

        private void EvaluateComponents(CommandLineParser clp, UserInput userInput)
        {
            // Without a Components value, the three component flags keep the values already in
            // userInput.
            if (!clp.HasArgumentWithValue("Components"))
                return;

            var components = clp.GetArgument("Components");

            // Each flag is set by a case-insensitive substring search of the whole value, so
            // separators do not matter. A value containing only the PdfArchitect and HotFolder
            // names selects those two and clears Images2PDF.
            userInput.PdfArchitectIsSelected = components.IndexOf(FeatureConstants.PdfArchitect.Name,
                                                   StringComparison.InvariantCultureIgnoreCase) >= 0;

            userInput.HotFolderIsSelected = components.IndexOf(FeatureConstants.HotFolder.Name,
                                                StringComparison.InvariantCultureIgnoreCase) >= 0;

            userInput.Images2PdfIsSelected = components.IndexOf(FeatureConstants.Images2PDF.Name,
                                                 StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
