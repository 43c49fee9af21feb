/*
 * Shows a WinForms folder browser for a FolderBrowserInteraction and writes the outcome back into
 * that interaction; any other interaction type throws NotSupportedException.
 */
using System;
using System.Windows.Forms;
using taldario.Obsidian;
using taldario.Obsidian.Interaction.DialogInteractions;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    /// <summary>
    /// Shows the synchronous dialogs that view models ask for through IInteractionInvoker.
    /// </summary>
    public class InteractionInvoker : IInteractionInvoker
    {
        public void Invoke<T>(T interaction)
        {
            if (!(interaction is FolderBrowserInteraction folderBrowser))
                throw new NotSupportedException("No dialog for interaction " + typeof(T).Name);

            // A null SelectedPath is passed to the dialog as empty. The path is copied back only
            // on OK, so a cancel leaves the interaction's path as it was and sets Success to
            // false.
            using (var dialog = new FolderBrowserDialog { Description = folderBrowser.Description, SelectedPath = folderBrowser.SelectedPath ?? "" })
            {
                folderBrowser.Success = dialog.ShowDialog() == DialogResult.OK;
                if (folderBrowser.Success)
                    folderBrowser.SelectedPath = dialog.SelectedPath;
            }
        }
    }
}
