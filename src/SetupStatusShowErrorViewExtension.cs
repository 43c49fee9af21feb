/*
 * Counts a setup as successful unless its result is a failure. NotStarted and Running count as
 * success too, so only the remaining results return false.
 */
namespace taldario.PDFCreator.Setup.GUI
{
    public static class SetupStatusShowErrorViewExtension
    {
        public static bool InstalledSuccessfully(this SetupStatus setupStatus)
        {
            switch (setupStatus.Result)
            {
                case SetupResult.NotStarted:
                case SetupResult.Running:
                case SetupResult.Success:
                case SetupResult.SuccessWithProblems:
                    return true;
                default: return false;
            }
        }
    }
}
