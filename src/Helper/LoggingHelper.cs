/*
 * Sets up NLog to write the setup log and, when setup ends, gathers that log and an optional MSI
 * log into one text file. InitLogging must run first, because CopyLogFilesToFolder reads the file
 * it configures. On success the combined copy goes to the install directory, otherwise to the temp
 * folder.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using taldario.PDFCreator.Setup.GUI.Workflow;
using System.IO;
using System.Text;
using SystemInterface.IO;
using File = System.IO.File;
using LogManager = NLog.LogManager;
using Path = System.IO.Path;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    public class LoggingHelper : ILoggingHelper
    {
        private readonly IFile _file;

        public LoggingHelper(IFile file)
        {
            _file = file;
        }

        /// <summary>
        /// The name is relative, so the log is written to and read from the process's current
        /// directory.
        /// </summary>
        public string LogFilename => "PDFCreator-Setup.log";

        public void InitLogging()
        {
            var config = new LoggingConfiguration();
            var fileTarget = new FileTarget { Name = "log", FileName = LogFilename };
            // Routes every logger at Info level or higher to the file; Debug and Trace messages
            // are dropped.
            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Info, fileTarget));
            LogManager.Configuration = config;
        }

        public void CopyLogFilesToFolder(UserInput userInput, ExitReason exitReason, string msiLogFile)
        {
            // Any failure, such as a missing setup log or an unwritable target folder, is
            // swallowed and leaves no copy behind.
            try
            {
                var targetFolder = exitReason.IsSuccess() ? userInput.InstallDirectory : Path.GetTempPath();

                var content = new StringBuilder();

                // FileShare.ReadWrite allows the read while the NLog file target may still hold
                // the file open for writing.
                using (var fileStream = new FileStream(LogFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(fileStream))
                {
                    content.Append(reader.ReadToEnd());
                }

                if (msiLogFile != null && _file.Exists(msiLogFile))
                {
                    var msiContent = _file.ReadAllLines(msiLogFile);
                    // The MSI lines are appended directly after the setup log text, with no
                    // separator between the two parts.
                    content.Append(string.Join(System.Environment.NewLine, msiContent));
                }

                var newTxtLogFile = PathSafe.Combine(targetFolder, LogFilename);
                _file.WriteAllText(newTxtLogFile, content.ToString());
            }
            catch { }
        }
    }
}
