using Microsoft.VisualBasic;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    /// <summary>
    /// Asks for the service account name in a simple input box (DOMAIN\user or user@domain).
    /// </summary>
    public class DirectoryObjectPicker : IDirectoryObjectPicker
    {
        public DirectoryObjectPickerResult InvokePickUser()
        {
            // InputBox returns an empty string when the user cancels.
            var name = Interaction.InputBox("Account name (DOMAIN\\user or user@domain):", "Select user").Trim();
            return new DirectoryObjectPickerResult(name.Length > 0, name);
        }
    }
}
