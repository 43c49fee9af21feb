/*
 * Bundles the outcome of a setup step: a numeric exit code, a reason category and an overall setup
 * result, all fixed when the object is constructed.
 */
using taldario.PDFCreator.Setup.Shared;

namespace taldario.PDFCreator.Setup.GUI.Installer
{
    public class InstallResult
    {
        public InstallResult(int exitCode, ExitReason exitReason, SetupResult setupResult)
        {
            ExitCode = exitCode;
            ExitReason = exitReason;
            SetupResult = setupResult;
        }

        public int ExitCode { get; }
        public ExitReason ExitReason { get; }
        public SetupResult SetupResult { get; }

        /// <summary>
        /// Puts all three values on one line so a result can be appended directly to log messages.
        /// </summary>
        public override string ToString()
        {
            return $"ExitCode: {ExitCode}, ExitReason: {ExitReason}, SetupResult: {SetupResult}";
        }
    }
}
