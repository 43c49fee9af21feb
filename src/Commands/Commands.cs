/*
 * Two commands for the setup GUI. UrlOpenCommand hands a string parameter to
 * IProcessStarter.StartUnelevated and logs a failure instead of throwing it. ShowLicenseCommand
 * reads License.txt from the application base directory and raises a markdown interaction with
 * that text through the injected interaction request.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using taldario.Obsidian;
using taldario.Obsidian.Trigger;
using taldario.PDFCreator.Setup.GUI.Interactions;
using taldario.PDFCreator.Setup.Shared;

namespace taldario.PDFCreator.Setup.GUI.Commands
{
    public interface IUrlOpenCommand : ICommand
    {
    }

    /// <summary>
    /// Opens the URL given as command parameter in the user's (unelevated) browser.
    /// </summary>
    public class UrlOpenCommand : IUrlOpenCommand
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IProcessStarter _processStarter;

        public UrlOpenCommand(IProcessStarter processStarter)
        {
            _processStarter = processStarter;
        }

        /// <summary>
        /// CanExecute is always true, so there is never a change to report and subscriptions are
        /// discarded.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            // A parameter that is not a string, or is blank, is ignored without logging.
            var url = parameter as string;
            if (string.IsNullOrWhiteSpace(url))
                return;

            try
            {
                _processStarter.StartUnelevated(url);
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not open " + url + ": " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Shows License.txt (beside the exe) in the markdown overlay.
    /// </summary>
    public class ShowLicenseCommand : AsyncCommandBase
    {
        private const string LicenseFileName = "License.txt";
        private readonly IInteractionRequest _interactionRequest;

        public ShowLicenseCommand(IInteractionRequest interactionRequest)
        {
            _interactionRequest = interactionRequest;
        }

        public override bool CanExecute(object parameter) => true;

        public override async Task ExecuteAsync(object parameter)
        {
            // A missing or unreadable file throws from ReadAllText, and this method does not catch
            // it.
            var licenseText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LicenseFileName));
            await _interactionRequest.RaiseAsync(new ShowMarkdownInteraction(licenseText, "License"));
        }
    }
}
