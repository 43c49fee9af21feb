/*
 * Holds the English default status texts shown during setup; SetupRunner obtains instances from
 * its translation factory and refreshes them when the language changes.
 */
using Translatable;

namespace taldario.PDFCreator.Setup.GUI.Installer
{
// ReSharper disable once ClassNeverInstantiated.Global
    public class SetupRunnerTranslation : ITranslatable
    {
        /// <summary>
        /// Fills the template's placeholder with the edition name, so "Server" gives "Updating
        /// existing installation of PDFCreator Server".
        /// </summary>
        public string GetUpdatingExistingInstallation(string editionName) =>
            string.Format(UpdatingExistingInstallation, editionName);

        public string InstallingPrinter { get; private set; } = "Installing printer";

        /// <summary>
        /// Private, so it is reached only through GetUpdatingExistingInstallation, which always
        /// supplies the placeholder.
        /// </summary>
        private string UpdatingExistingInstallation { get; set; } = "Updating existing installation of PDFCreator {0}";

        public string InstallingApplication { get; private set; } = "Installing application";
        public string BackupSettingsAndPrinters { get; private set; } = "Creating a backup of all settings and printers";
        public string UninstallingApplication { get; private set; } = "Uninstalling application";
    }
}
