/*
 * Wraps an async command's execute and can-execute delegates in an ExclusiveAsyncCommand that
 * shares the given lock.
 */
using taldario.Obsidian;

namespace taldario.PDFCreator.Setup.GUI
{
    public static class AsyncToExclusiveExtension
    {
        public static ExclusiveAsyncCommand ToExclusive(this IAsyncCommand command, Lock commandLock)
        {
            return new ExclusiveAsyncCommand(command.ExecuteAsync, command.CanExecute, commandLock);
        }
    }
}
