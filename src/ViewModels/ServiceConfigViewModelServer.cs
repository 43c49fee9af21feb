/*
 * Server variant of the service account step. It uses the server translation type and turns on the
 * display of the server user requirements, while all workflow behaviour comes from
 * ServiceConfigViewModelBase.
 */
using taldario.Obsidian.Trigger;
using taldario.PDFCreator.Setup.GUI.Helper;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.Shared.Translations;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class ServiceConfigViewModelServer : ServiceConfigViewModelBase<ServiceConfigViewTranslationServer>
    {
        public ServiceConfigViewModelServer(
            ITranslationUpdater translationUpdater,
            IDirectoryObjectPicker directoryObjectPicker,
            IInteractionRequest interactionRequest,
            IServiceLogonCheckHelper serviceLogonCheckHelper,
            ISetupStatusProvider setupStatusProvider)
            : base (translationUpdater, directoryObjectPicker, interactionRequest, serviceLogonCheckHelper, setupStatusProvider)
        {
            // Set once here and never changed by the base class, so views bound to it see true for
            // this variant's whole life.
            ShowPDFCreatorServerUserRequirements = true;
        }
    }
}
