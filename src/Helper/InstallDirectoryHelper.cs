using NLog;
using taldario.PDFCreator.Setup.Shared;
using SystemInterface.IO;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    public class InstallDirectoryHelper : IInstallDirectoryHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IDirectory _directory;
        private readonly IEditionProperties _editionProperties;

        public InstallDirectoryHelper(IDirectory directory, IEditionProperties editionProperties)
        {
            _directory = directory;
            _editionProperties = editionProperties;
        }

        /// <summary>
        ///     Make sure the given installation directory ends with PDFCreator
        ///     e.g. "C:" becomes "C:\PDFCreator" and "D:\SomeFolder\" becomes "D:\SomeFolder\PDFCreator"
        /// </summary>
        /// <param name="dir">The <see cref="string" /> of the root installtion directory.</param>
        /// <returns>
        ///     The <see cref="string" /> of the directory with "PDFCreator" appended if it wasn't there already, without
        ///     ending in a backslash.
        /// </returns>
        public string EnsurePDFCreatorFolder(string dir)
        {
            var folderName = _editionProperties.InstallFolderName;
            var installPath = dir.TrimEnd('\\');

            // Case-insensitive match. With folder name "PDFCreator", "D:\Apps\pdfcreator\" counts
            // as done and is returned as "D:\Apps\pdfcreator", without the trailing backslash.
            if (installPath.EndsWith(folderName, System.StringComparison.InvariantCultureIgnoreCase))
                return installPath;

            return PathSafe.Combine(dir, folderName);
        }

        /// <summary>
        /// Tests write permission by creating and then removing a "temp" subfolder. Any exception,
        /// including one from the delete, is logged and yields false.
        /// </summary>
        public bool CheckAccess(string installDirectory)
        {
            try
            {
                var testPath = PathSafe.Combine(installDirectory, "temp");
                _directory.CreateDirectory(testPath);
                _directory.Delete(testPath);
                return true;
            }
            catch (System.Exception ex)
            {
                Logger.Error("No access to install path: " + ex.Message);
                return false;
            }
        }
    }
}
