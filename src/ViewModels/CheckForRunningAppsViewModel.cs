/*
 * Keeps setup on hold while any known program holds its named mutex. IsStepRequired checks the
 * mutex list once to decide whether the step appears at all. ExecuteWorkflowStep runs a background
 * loop: each pass asks a standby instance to shut down, then waits on the first held mutex and
 * shows a warning for it. The loop repeats until a pass finds no held mutex.
 */
using NLog;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.GUI.Workflow;
using taldario.PDFCreator.Setup.Shared.Helper;
using taldario.PDFCreator.Setup.Shared.Translations;
using ProjectConstants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class CheckForRunningAppsViewModel : TranslatableViewModelBase<CheckForRunningAppsTranslations>, IWorkflowViewModel
    {
        private readonly IMutexHelper _mutexHelper;
        private readonly IPDFCreatorStandbyHelper _pdfCreatorStandbyHelper;
        private string _warningMessage;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Copied once in the constructor from the known program list; both the required check and
        /// the wait loop walk it in this order.
        /// </summary>
        private readonly List<MutexName> _mutexList;

        public CheckForRunningAppsViewModel(ITranslationUpdater translationUpdater,
            IMutexHelper mutexHelper, IPDFCreatorStandbyHelper pdfCreatorStandbyHelper) : base(translationUpdater)
        {
            _mutexHelper = mutexHelper;
            _mutexList = MutexNames.KnownProgramMutex.ToList();
            _pdfCreatorStandbyHelper = pdfCreatorStandbyHelper;
        }

        public event EventHandler ClosingRequest;

        public bool IsStepRequired(UserInput userInput)
        {
            // If no listed mutex is held elsewhere, the workflow skips this step entirely.
            return IsOtherAppRunning();
        }

        private bool IsOtherAppRunning()
        {
            _logger.Debug("Checking if any setup blocking applications are running");
            return _mutexList.Any(m => _mutexHelper.ExistsInOtherThread(m.Mutex));
        }

        public string WarningMessage
        {
            set
            {
                _warningMessage = value;
                // Raised by string name, so renaming the property also means changing this
                // literal.
                RaisePropertyChanged("WarningMessage");
            }
            get { return _warningMessage; }
        }

        private async Task CheckForRunningApps()
        {
            // Runs on the thread pool so the waiting does not block the UI thread; WarningMessage
            // is therefore set from that background thread.
            await Task.Run(() =>
            {
                // wait for running Apps;
                bool appsRunning;
                do
                {
                    // Checked on every pass before the list, so a standby instance that restarts
                    // is asked again to shut down with a one second timeout.
                    if (_mutexHelper.ExistsInOtherThread(ProjectConstants.MutexNames.PdfCreatorStandby.Mutex))
                        _pdfCreatorStandbyHelper.Shutdown(TimeSpan.FromSeconds(1));

                    // Ends only after a full pass finds nothing held; with two programs running,
                    // passes keep waiting on the first until it is gone, then move on to the
                    // second.
                    appsRunning = WaitForRunningApps(_mutexList);
                } while (appsRunning);
            });
        }

        /// <summary>
        /// Handles at most one mutex per call; true tells the caller to check the whole list again.
        /// </summary>
        private bool WaitForRunningApps(List<MutexName> mutexList)
        {
            foreach (var mutexName in mutexList)
            {
                if (_mutexHelper.ExistsInOtherThread(mutexName.Mutex))
                {
                    if (mutexName.Mutex == ProjectConstants.MutexNames.Msi.Mutex)
                    {
                        WarningMessage = Translation.MsiIsRunning;
                    }
                    else
                    {
                        WarningMessage = Translation.FormatAppIsRunning(mutexName.DisplayName);
                    }

                    _logger.Info("Waiting for application with mutex to close: " + mutexName.Mutex);
                    // Waits at most one second and returns true whether or not the mutex was
                    // released, so the loop above decides by checking again.
                    _mutexHelper.WaitForMutex(mutexName.Mutex, TimeSpan.FromSeconds(1));
                    return true;
                }
            }
            return false;
        }

        public async Task ExecuteWorkflowStep(UserInput userInput)
        {
            await CheckForRunningApps();
        }

        public CloseButtonAction CloseButton()
        {
            return CloseButtonAction.CloseWithWarning;
        }
    }
}
