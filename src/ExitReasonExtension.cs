/*
 * Treats ExitReason.Success as the only success; every other exit reason counts as failure.
 */
namespace taldario.PDFCreator.Setup.GUI
{
    public static class ExitReasonExtension
    {
        public static bool IsSuccess(this ExitReason exitReason)
        {
            return exitReason == ExitReason.Success;
        }
    }
}
