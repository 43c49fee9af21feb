/*
 * End-to-end tests that start the built setup under mono as a separate process, each test instance
 * working in its own temp root. The constructor copies the test output folder, makes msiexec.exe
 * executable, rewrites the config so the setup's local URLs reach an HttpListener on a free port,
 * and starts a background loop that records each request path. RunSetup launches the setup with a
 * private Mono registry and the program folder first on PATH. Tests then check the exit code, the
 * setup log and the last matching request. Dispose stops the listener and deletes the temp root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using taldario.PDFCreator.Setup.GUI;
using Xunit;

namespace taldario.PDFCreator.Setup.Tests
{
    /// <summary>
    /// Runs the built setup as the README starts it, in a copy of its folder with its own Mono registry
    /// and its URLs pointed at a listener of this test.
    /// </summary>
    public class UnattendedInstallTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a separate root for files
        /// and registry.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "setup-test-" + Guid.NewGuid().ToString("N"));
        private readonly string _programFolder;
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _requests = new List<string>();

        public UnattendedInstallTests()
        {
            _programFolder = Directory.CreateDirectory(Path.Combine(_root, "program")).FullName;
            // Copies only the top-level files of the test output folder.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(_programFolder, Path.GetFileName(file)));
            // The copied msiexec.exe must be executable to be run by name. The null-conditional is
            // used because Process.Start may return null.
            Process.Start("chmod", "+x " + Path.Combine(_programFolder, "msiexec.exe"))?.WaitForExit();

            // Binding to port 0 lets the OS choose a free port. The socket is closed straight away
            // so the HttpListener can take that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            var config = Path.Combine(_programFolder, "PDFCreator-Setup.exe.config");
            // Every occurrence of the port 8000 address in the copied config is replaced, so each
            // setup URL aimed there reaches this listener.
            File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:8000", "127.0.0.1:" + port));

            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // The list is locked because the listener task adds to it while the test thread
                // reads it.
                lock (_requests)
                    _requests.Add(context.Request.Url.PathAndQuery);
                // The response is closed with no body; only the request path and query matter to
                // the tests.
                context.Response.Close();
            }
        }

        private int RunSetup(params string[] args)
        {
            var startInfo = new ProcessStartInfo("mono", "PDFCreator-Setup.exe " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = _programFolder
            };
            // A private Mono registry under the root keeps installs from leaking between tests or
            // into the user's registry.
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "registry");
            // Putting the program folder first on PATH makes the copied msiexec.exe win over any
            // other; ':' is the Unix path separator.
            startInfo.EnvironmentVariables["PATH"] = _programFolder + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(startInfo))
            {
                // After two minutes the assert fails instead of leaving the test hanging.
                Assert.True(process.WaitForExit(120000), "the setup did not finish");
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Returns the most recent request starting with the path, or null if there is none, so a
        /// second setup run's check overrides the first's.
        /// </summary>
        private string Request(string path)
        {
            lock (_requests)
                return _requests.FindLast(r => r.StartsWith(path));
        }

        [Fact]
        public void VerySilentInstallThenSameVersionAgain()
        {
            var installDir = Path.Combine(_root, "PDFCreator");
            var log = Path.Combine(installDir, "PDFCreator-Setup.log");

            // A fresh very silent install is expected to install the printer and to report the
            // mode, the language and isUpdate=0 to the install check URL.
            Assert.Equal(0, RunSetup("/VerySilent", "/Dir=" + installDir, "/Lang=de"));

            Assert.Contains("Running PrinterHelper with arguments: installprinter -name=PDFCreator", File.ReadAllText(log));
            Assert.Contains("setupMode=VerySilent", Request("/installcheck"));
            Assert.Contains("isUpdate=0", Request("/installcheck"));
            Assert.Contains("language=de", Request("/installcheck"));

            Assert.Equal(0, RunSetup("/Silent", "/Dir=" + installDir));

            var secondRun = File.ReadAllText(log);
            Assert.Contains("Current PDFCreator printers: PDFCreator", secondRun);
            Assert.Contains("Found an PDFCreator Msi installation: PDFCreator 5.3.0.123", secondRun);
            Assert.Contains("MSI completed uninstallation process with exit code 0", secondRun);
            Assert.Contains("Running PrinterHelper with arguments: updateprinter", secondRun);
            Assert.Contains("isUpdate=1", Request("/installcheck"));
        }

        [Fact]
        public void FolderThatCannotBeWrittenStopsTheSetup()
        {
            // Using a regular file as the parent folder makes the install path impossible to
            // create.
            var file = Path.Combine(_root, "file");
            File.WriteAllText(file, "");

            Assert.Equal((int)ExitReason.NoAccessToInstallPath, RunSetup("/VerySilent", "/Dir=" + Path.Combine(file, "PDFCreator")));
        }

        [Fact]
        public void LicensedEditionStopsAtTheLicenceCheck()
        {
            var config = Path.Combine(_programFolder, "PDFCreator-Setup.exe.config");
            // Switches the edition in the copied config from Free to Professional, so the licence
            // check runs.
            File.WriteAllText(config, File.ReadAllText(config).Replace("\"Edition\" value=\"Free\"", "\"Edition\" value=\"Professional\""));
            var installDir = Path.Combine(_root, "PDFCreator");

            // Both a supplied key and an empty key are expected to fail the check. The log is then
            // read from the program folder, not the install folder.
            Assert.Equal((int)ExitReason.LicenseCheckFailed,
                RunSetup("/VerySilent", "/Dir=" + installDir, "/LicenseKey=AAAAA-BBBBB-CCCCC-DDDDD-EEEEE-FFFFF"));
            Assert.Equal((int)ExitReason.LicenseCheckFailed, RunSetup("/VerySilent", "/Dir=" + installDir, "/LicenseKey="));
            Assert.Contains("License check failed", File.ReadAllText(Path.Combine(_programFolder, "PDFCreator-Setup.log")));
        }

        public void Dispose()
        {
            _listener.Stop();
            Directory.Delete(_root, true);
        }
    }
}
