/*
 * Exposes one SetupStatus instance, created with the provider, that callers read and change in
 * place.
 */
namespace taldario.PDFCreator.Setup.GUI
{
    public class SetupStatusProvider : ISetupStatusProvider
    {
        public SetupStatus Status { get; } = new SetupStatus();
    }
}
