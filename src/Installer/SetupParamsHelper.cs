/*
 * Turns the user's setup choices into a string of MSI properties in the form KEY="value". Three
 * properties are always set and the rest are added only when their input is non-empty or their
 * flag is on. In each value, double quotes are doubled, then the value is wrapped in quotes and
 * all pairs are joined with spaces.
 */
using taldario.PDFCreator.Setup.GUI.Workflow;
using System.Collections.Generic;
using System.Linq;

namespace taldario.PDFCreator.Setup.GUI.Installer
{
    public class SetupParamsHelper : ISetupParamsHelper
    {
        public string GetSetupArgs(UserInput userInput)
        {
            var dict = new Dictionary<string, string>();

            // Always present: the feature list, plus fixed NOINSTALLCHECK and Reboot values.
            dict["ADDLOCAL"] = BuildSetupComponentsString(userInput);
            dict["NOINSTALLCHECK"] = "1";
            dict["Reboot"] = "ReallySuppress";

            if (!string.IsNullOrEmpty(userInput.InstallDirectory))
                dict["INSTALLDIR"] = userInput.InstallDirectory;

            if (!string.IsNullOrEmpty(userInput.ServiceUsername))
                dict["SERVICEUSERNAME"] = userInput.ServiceUsername;

            // A service password is passed only together with a username; a password given on its
            // own is dropped.
            if (!string.IsNullOrEmpty(userInput.ServiceUsername) && !string.IsNullOrEmpty(userInput.ServicePassword))
                dict["SERVICEPASSWORD"] = userInput.ServicePassword;

            if (!string.IsNullOrEmpty(userInput.ProxySettings.ProxyAddress))
            {
                dict["PROXYNAME"] = userInput.ProxySettings.ProxyAddress;
                // Proxy credentials are added only when both an address and a username are set.
                // The password is then written even when it is empty.
                if (!string.IsNullOrEmpty(userInput.ProxySettings.ProxyUsername))
                {
                    dict["PROXYUSERNAME"] = userInput.ProxySettings.ProxyUsername;
                    dict["PROXYPASSWORD"] = userInput.ProxySettings.ProxyPassword;
                }
            }

            if (userInput.UsesOfflineActivation)
                dict["DISABLE_LICENSING_SERVICE"] = "1";

            if (userInput.DisableContextMenu)
                dict["NOCONTEXTMENU"] = "1";

            if (userInput.DisableStartMenu)
                dict["NOSTARTMENU"] = "1";

            // Doubling quotes turns the value a"b into KEY="a""b". A null value becomes KEY="".
            // SetupRunner.MaskPasswords matches exactly this quoted form.
            var args = dict.Select(p => $"{p.Key}=\"{p.Value?.Replace("\"", "\"\"")}\"");

            return string.Join(" ", args);
        }

        /// <summary>
        /// Builds a comma-separated feature list that always starts with MAINPROGRAM. For example,
        /// hot folder plus desktop shortcut gives
        /// MAINPROGRAM,HOTFOLDER,DESKTOP_SHORTCUT,HOTFOLDER_DESKTOP_SHORTCUT; a shortcut feature
        /// for a tool is added only when that tool is selected too.
        /// </summary>
        private static string BuildSetupComponentsString(UserInput userInput)
        {
            return
                "MAINPROGRAM" +
                $"{(userInput.HotFolderIsSelected ? ",HOTFOLDER" : "")}" +
                $"{(userInput.Images2PdfIsSelected ? ",IMAGES2PDF" : "")}" +
                $"{(userInput.DesktopShortcutIsSelected ? ",DESKTOP_SHORTCUT" : "")}" +
                $"{((userInput.HotFolderIsSelected && userInput.DesktopShortcutIsSelected) ? ",HOTFOLDER_DESKTOP_SHORTCUT" : "")}" +
                $"{((userInput.Images2PdfIsSelected && userInput.DesktopShortcutIsSelected) ? ",IMAGES2PDF_DESKTOP_SHORTCUT" : "")}";
        }
    }
}
