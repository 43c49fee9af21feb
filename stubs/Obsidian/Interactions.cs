// Stand-in for the taldario.Obsidian MVVM library: interactions between view models and the window.
using System;
using System.Threading.Tasks;

namespace taldario.Obsidian
{
    /// <summary>Shows an interaction (e.g. a dialog) and returns when it is done.</summary>
    public interface IInteractionInvoker
    {
        void Invoke<T>(T interaction);
    }
}

namespace taldario.Obsidian.Trigger
{
    public interface IInteractionRequest
    {
        Task<T> RaiseAsync<T>(T interaction);
        void Raise<T>(T interaction);
    }

    /// <summary>Hands interactions to the handler the window registers; the handler fills them in.</summary>
    public class InteractionRequest : IInteractionRequest
    {
        private Func<object, Task> _handler;

        public void SetHandler(Func<object, Task> handler)
        {
            _handler = handler;
        }

        public async Task<T> RaiseAsync<T>(T interaction)
        {
            var handler = _handler;
            if (handler != null)
                await handler(interaction);
            return interaction;
        }

        public void Raise<T>(T interaction)
        {
            _ = RaiseAsync(interaction);
        }
    }
}

namespace taldario.Obsidian.Interaction.DialogInteractions
{
    public class FolderBrowserInteraction
    {
        public string Description { get; set; }
        public string SelectedPath { get; set; }
        public bool Success { get; set; }
    }
}
