/*
 * Installs, updates or repairs PDFCreator printers by running an external PrinterHelper executable
 * with command-line verbs. InstallOrUpdatePrinterIfRequired is the main entry point. It copies the
 * helper into the install directory and updates the printers if any PDFCreator printer already
 * exists, otherwise it installs one. If that fails it tries a repair, then re-adds each printer
 * passed in as missing. Every helper call goes through RunPrinterHelper, which adds a temporary
 * log file argument, waits for the process on a pool thread, copies the helper's log into this
 * class's logger and then deletes the log.
 */
using NLog;
using taldario.PDFCreator.Setup.Shared;
using SystemInterface.Diagnostics;
using SystemInterface.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using WixSharpHelpers;

namespace taldario.PDFCreator.Setup.GUI.Installer
{
    public class PrinterInstaller : IPrinterInstaller
    {
        private readonly IRuntimeFileLocationProvider _runtimeFileLocationProvider;
        private readonly IEditionProperties _editionProperties;
        private readonly IProcessStarter _processStarter;
        private readonly IPrinterHelper _printerHelper;
        private readonly IFile _file;
        private readonly IPath _path;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public PrinterInstaller(IRuntimeFileLocationProvider runtimeFileLocationProvider,
            IEditionProperties editionProperties,
            IProcessStarter processStarter,
            IPrinterHelper printerHelper,
            IFile file,
            IPath path)
        {
            _runtimeFileLocationProvider = runtimeFileLocationProvider;
            _editionProperties = editionProperties;
            _processStarter = processStarter;
            _printerHelper = printerHelper;
            _file = file;
            _path = path;
        }

        /// <summary>
        /// Quotes an argument only when it contains a space: -name=My Printer becomes "-name=My
        /// Printer". Quotes already inside the argument are left as they are, and tabs do not cause
        /// quoting.
        /// </summary>
        private string EscapeArgument(string arg)
        {
            if (arg.Contains(" "))
                return $"\"{arg}\"";

            return arg;
        }

        /// <summary>
        /// Returns a new array with the argument appended; the array passed in is not modified.
        /// </summary>
        private string[] AddNewArg(string[] args, string arg)
        {
            var result = args.ToList();
            result.Add(arg);

            return result.ToArray();
        }

        /// <summary>
        /// Copies the helper's own log into this logger between marker lines, so the helper's
        /// output ends up in the setup log.
        /// </summary>
        private void WritePrinterHelperLogfileToLogger(string logFile)
        {
            string content = _file.ReadAllText(logFile);
            _logger.Info("----------------- PrinterHelper log start -----------------");
            _logger.Info(content);
            _logger.Info("----------------- PrinterHelper log end -----------------");
        }

        /// <summary>
        /// Wrapped in Task.Run because WaitForExit blocks. The result is true only when the helper
        /// exits with code 0; any other code gives false.
        /// </summary>
        private async Task<bool> RunPrinterHelper(string printerHelperExe, string[] args)
        {
            return await Task.Run(() =>
            {
                var psi = new ProcessStartInfo(printerHelperExe);
                // GetTempFileName creates the file on disk, so the existence check after the run
                // normally succeeds even if the helper writes nothing to it.
                string logFile = _path.GetTempFileName();

                // The log argument always comes last. It is quoted by EscapeArgument when the temp
                // path contains a space.
                args = AddNewArg(args, $"-log={logFile}");
                psi.Arguments = string.Join(" ", args.Select(EscapeArgument));
                psi.WindowStyle = ProcessWindowStyle.Hidden;

                _logger.Info("Running PrinterHelper with arguments: {0}", psi.Arguments);
                using (var process = _processStarter.StartWithSameElevation(psi))
                {
                    process.WaitForExit();

                    _logger.Info("PrinterHelper returned with exit code {0}", process.ExitCode);

                    // The log is read and deleted before the exit code is returned. An exception
                    // while reading it leaves the temp file in place and faults the task.
                    if (_file.Exists(logFile))
                    {
                        WritePrinterHelperLogfileToLogger(logFile);
                        _file.Delete(logFile);
                    }

                    return process.ExitCode == 0;
                }
            });
        }

        /// <summary>
        /// Adds a single named printer with the addprinter verb, using the same argument form the
        /// missing-printer loop below builds inline.
        /// </summary>
        public async Task<bool> AddPrinter(string printerHelperExe, string printerName)
        {
            _logger.Info("Adding printer {0}", printerName);
            var args = new[]
            {
                "addprinter",
                $"-name={printerName}"
            };
            return await RunPrinterHelper(printerHelperExe, args);
        }

        private async Task<bool> RunUpdatePrinter(string printerHelperExe, string pdfCreatorExe, bool server)
        {
            _logger.Info("Updating printer");
            var args = new[]
            {
                "updateprinter",
                $"-portapplication={pdfCreatorExe}",
            };

            // On server editions the update arguments become: updateprinter,
            // -portapplication=<exe>, -server.
            if (server)
            {
                Array.Resize(ref args, args.Length + 1);
                args[args.Length - 1] = "-server";
            }

            return await RunPrinterHelper(printerHelperExe, args);
        }

        private async Task<bool> RunInstallPrinter(string printerHelperExe, string pdfCreatorExe, string printerName, bool server)
        {
            _logger.Info("Installing printer {0}", printerName);
            var args = new[]
            {
                "installprinter",
                $"-name={printerName}",
                $"-portapplication={pdfCreatorExe}",
            };

            // On server editions an install also passes -packageaware, in addition to -server.
            if (server)
            {
                Array.Resize(ref args, args.Length + 2);
                args[args.Length - 2] = "-server";
                args[args.Length - 1] = "-packageaware";
            }

            return await RunPrinterHelper(printerHelperExe, args);
        }

        /// <summary>
        /// Unlike install and update, repair never passes the server flags.
        /// </summary>
        private async Task<bool> RunRepairPrinter(string printerHelperExe, string pdfCreatorExe, string printerName)
        {
            _logger.Info("Repairing printer {0}", printerName);
            var args = new[]
            {
                "repairprinter",
                $"-name={printerName}",
                $"-portapplication={pdfCreatorExe}",
            };
            return await RunPrinterHelper(printerHelperExe, args);
        }

        public async Task<bool> InstallOrUpdatePrinterIfRequired(string installDir, IEnumerable<string> missingPrinters)
        {
            var missingPrinterList = missingPrinters.ToList();

            // Skips all work, and reports success, when the edition does not install printers and
            // no printer went missing.
            if (!_editionProperties.InstallPrinter && !missingPrinterList.Any())
                return true;

            var isServer = _editionProperties.IsServerEdition;

            try
            {
                string sourceExe = _runtimeFileLocationProvider.PrinterHelperPath;
                string printerHelperTarget = PathSafe.Combine(installDir, "PrinterHelper.exe");

                try
                {
                    _logger.Info("Copying PrinterHelper.exe to: {0}", printerHelperTarget);
                    // The copy happens only when the edition installs printers. When only missing
                    // printers lead here, the later helper calls expect PrinterHelper.exe to
                    // already be in installDir.
                    if (_editionProperties.InstallPrinter)
                        _file.Copy(sourceExe, printerHelperTarget, true);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error while copying PrinterHelper.exe");
                    // A failed copy ends the method before any printer command is run.
                    return false;
                }

                string portApplicationExe = PathSafe.Combine(installDir, "PDFCreator-cli.exe");
                var printerName = "PDFCreator";

                bool success;
                // An existing PDFCreator printer selects the update path, which takes no printer
                // name. Otherwise a fresh printer named "PDFCreator" is installed.
                if (_printerHelper.GetPdfCreatorPrinters().Any())
                {
                    _logger.Warn("Updating printers");
                    success = await RunUpdatePrinter(printerHelperTarget, portApplicationExe, isServer);
                }
                else
                {
                    _logger.Warn("Installing printers");
                    success = await RunInstallPrinter(printerHelperTarget, portApplicationExe, printerName, isServer);
                }

                // The repair result is ignored, so a failed install followed by a failed repair
                // still reaches the return of true.
                if (!success)
                {
                    _logger.Warn("Installing printers failed, trying to repair the printers");
                    await RunRepairPrinter(printerHelperTarget, portApplicationExe, printerName);
                }

                // Each missing printer is re-added with its own helper run. A failed addprinter
                // does not affect the return value.
                if (missingPrinterList.Any())
                {
                    _logger.Warn("Add missing printers");
                    foreach (string missingPrinter in missingPrinterList)
                        await RunPrinterHelper(printerHelperTarget,
                            new[] { "addprinter", $"-name={missingPrinter}" });
                }

                // True once the steps have run, whatever the helper exit codes were. False comes
                // only from a copy failure or an exception.
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while installing the printer");
                return false;
            }
        }
    }
}
