/*
 * Parses the setup runner's version string into a System.Version on every call and formats it with
 * two, three or four components. A string that System.Version cannot parse makes every method here
 * throw.
 */
using taldario.PDFCreator.Setup.GUI.Installer;
using taldario.PDFCreator.Setup.Shared.Helper;

namespace taldario.PDFCreator.Setup.GUI
{
    public class CurrentVersionHelper : ICurrentVersionHelper
    {
        private readonly ISetupRunner _setupRunner;

        public CurrentVersionHelper(ISetupRunner setupRunner)
        {
            _setupRunner = setupRunner;
        }

        public System.Version GetApplicationVersion()
        {
            return new System.Version(_setupRunner.VersionString);
        }

        public string FormatWithTwoDigits()
        {
            var version = GetApplicationVersion();
            return $"{version.Major}.{version.Minor}";
        }

        public string FormatWithThreeDigits()
        {
            var version = GetApplicationVersion();
            return $"{version.Major}.{version.Minor}.{version.Build}";
        }

        public string FormatWithBuildNumber()
        {
            var version = GetApplicationVersion();
            return $"v{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }
    }
}
