/*
 * Terminal-server variant of the service account step: it binds the base step to the
 * terminal-server translation type and adds nothing else, so ShowPDFCreatorServerUserRequirements
 * keeps its default of false.
 */
using taldario.Obsidian.Trigger;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.Shared.Translations;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class ServiceConfigViewModelTerminalServer : ServiceConfigViewModelBase<ServiceConfigViewTranslationTerminalServer>
    {
        /// <summary>
        /// Passes each dependency straight to the base constructor; all behaviour, including
        /// skipping the step on updates, comes from ServiceConfigViewModelBase.
        /// </summary>
        public ServiceConfigViewModelTerminalServer(
            ITranslationUpdater translationUpdater,
            IDirectoryObjectPicker directoryObjectPicker,
            IInteractionRequest interactionRequest,
            IServiceLogonCheckHelper serviceLogonCheckHelper,
            ISetupStatusProvider setupStatusProvider )
            : base(translationUpdater, directoryObjectPicker, interactionRequest, serviceLogonCheckHelper, setupStatusProvider)
        {
        }
    }
}
