/*
 * Holds values for this setup run, locates the files that ship with it, and starts processes.
 * InstallProperties gives each instance a fresh GUID string. RuntimeFileLocationProvider builds
 * both paths from the application base directory, so the helper exe and the MSI must sit beside
 * the running exe. ProcessStarter wraps Process.Start: the same-elevation overloads start the exe
 * without the shell and return it wrapped in ProcessWrap, while StartUnelevated hands a file or
 * URL to the shell and disposes the returned handle at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using SystemInterface.Diagnostics;

namespace taldario.PDFCreator.Setup.Shared
{
    /// <summary>Values of this setup run.</summary>
    public class InstallProperties
    {
        /// <summary>
        /// Generated in the initializer, so each InstallProperties object gets its own id and keeps
        /// it.
        /// </summary>
        public string InstallId { get; } = Guid.NewGuid().ToString();
    }

    public interface IDefaultInstallPathProvider
    {
        string GetPath();
    }

    public interface IRuntimeFileLocationProvider
    {
        string PrinterHelperPath { get; }
        string PackageFile { get; }
    }

    /// <summary>The files that ship beside the setup exe.</summary>
    public class RuntimeFileLocationProvider : IRuntimeFileLocationProvider
    {
        public string PrinterHelperPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrinterHelper.exe");
        public string PackageFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFCreator.msi");
    }

    public interface IProcessStarter
    {
        IProcess StartWithSameElevation(ProcessStartInfo startInfo);
        IProcess StartWithSameElevation(string exePath, string arguments);
        void StartUnelevated(string fileOrUrl);
    }

    public class ProcessStarter : IProcessStarter
    {
        public IProcess StartWithSameElevation(ProcessStartInfo startInfo)
        {
            return new ProcessWrap(Process.Start(startInfo));
        }

        public IProcess StartWithSameElevation(string exePath, string arguments)
        {
            // UseShellExecute = false starts the exe directly with CreateProcess, so the child
            // inherits this process's token.
            return StartWithSameElevation(new ProcessStartInfo(exePath, arguments) { UseShellExecute = false });
        }

        /// <summary>Opens a file, program or URL through the shell (mailto:, http:, .chm, .exe).</summary>
        public void StartUnelevated(string fileOrUrl)
        {
            // Process.Start returns null when the shell starts no new process, for example when an
            // already open program handles the file or URL; the ?. then skips the Dispose.
            Process.Start(new ProcessStartInfo(fileOrUrl) { UseShellExecute = true })?.Dispose();
        }
    }
}
