/*
 * Builds the starting user input from the edition and the default install path, then enforces the
 * edition's limits on an input however it was filled. The defaults preselect each feature the
 * edition offers. ApplyRestrictions only switches choices off and never turns one on.
 */
using System.Globalization;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    public class UserInputHelper : IUserInputHelper
    {
        private readonly IEditionProperties _editionProperties;
        private readonly IDefaultInstallPathProvider _defaultInstallPathProvider;

        public UserInputHelper(IEditionProperties editionProperties, IDefaultInstallPathProvider defaultInstallPathProvider)
        {
            _editionProperties = editionProperties;
            _defaultInstallPathProvider = defaultInstallPathProvider;
        }

        public UserInput GenerateDefaultUserInput()
        {
            return new UserInput
            {
                InstallDirectory = _defaultInstallPathProvider.GetPath(),
                LanguageIso2LetterCode = CurrentLanguageIso2(),
                DesktopShortcutIsSelected = true,
                PdfArchitectIsSelected = _editionProperties.OfferPdfArchitect != PdfArchitectOfferOptions.NoOffers,
                HotFolderIsSelected = _editionProperties.OfferHotFolder,
                Images2PdfIsSelected = _editionProperties.OfferImages2Pdf,
                SetupMode = SetupMode.Interactive
            };
        }

        // The invariant culture (e.g. Mono without a locale) would give "iv".
        private static string CurrentLanguageIso2()
        {
            var culture = CultureInfo.CurrentUICulture;
            // An empty culture name marks the invariant culture, which falls back to "en";
            // otherwise a culture such as de-DE gives "de".
            return string.IsNullOrEmpty(culture.Name) ? "en" : culture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Removes choices the edition does not offer, whatever the command line asked for.
        /// </summary>
        public void ApplyRestrictions(UserInput userInput)
        {
            // Each check can only clear a choice, so calling this on the defaults or calling it
            // twice changes nothing further.
            if (_editionProperties.OfferPdfArchitect == PdfArchitectOfferOptions.NoOffers)
                userInput.PdfArchitectIsSelected = false;

            if (!_editionProperties.OfferHotFolder)
                userInput.HotFolderIsSelected = false;

            if (!_editionProperties.OfferImages2Pdf)
                userInput.Images2PdfIsSelected = false;

            // This flag is set to true, the reverse of the others, because it disables a feature
            // rather than selects one.
            if (!_editionProperties.WindowsExplorerIntegration)
                userInput.DisableContextMenu = true;
        }
    }
}
