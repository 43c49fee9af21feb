namespace taldario.PDFCreator.Setup.GUI.Interactions
{
    public enum MessageOptions
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }

    public enum MessageIcon
    {
        None,
        Info,
        Question,
        Warning,
        Error
    }

    public enum MessageResponse
    {
        Cancel,
        OK,
        Yes,
        No
    }

    /// <summary>
    /// A message box request; the window's handler fills Response.
    /// </summary>
    public class MessageInteraction
    {
        public MessageInteraction(string text, MessageOptions options, MessageIcon icon)
        {
            Text = text;
            Options = options;
            Icon = icon;
        }

        public string Text { get; }
        public MessageOptions Options { get; }
        public MessageIcon Icon { get; }
        public MessageResponse Response { get; set; }
    }

    /// <summary>
    /// Proxy dialog request: starts with the current values; the dialog writes the entered ones
    /// back and sets Success when the user confirms.
    /// </summary>
    public class ProxySettingsInteraction
    {
        public ProxySettingsInteraction(string address, string username, string password)
        {
            Address = address;
            Username = username;
            Password = password;
        }

        public string Address { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool Success { get; set; }
    }

    public class ShowMarkdownInteraction
    {
        public ShowMarkdownInteraction(string markdown, string title)
        {
            Markdown = markdown;
            Title = title;
        }

        public string Markdown { get; }
        public string Title { get; }
    }
}
