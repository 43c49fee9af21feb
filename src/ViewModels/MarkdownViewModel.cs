/*
 * Backs an overlay that shows a markdown interaction. When the base class reports a new
 * interaction object, it raises InteractionChanged for its subscribers, and CloseCommand finishes
 * the interaction.
 */
using taldario.Obsidian;
using System.Windows.Input;
using System;
using taldario.PDFCreator.Setup.Shared.Translations;
using taldario.PDFCreator.Setup.GUI.Interactions;
using taldario.PDFCreator.Setup.GUI.Translations;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    public class MarkdownViewModel : OverlayViewModelBase<ShowMarkdownInteraction, MarkdownViewTranslation>
    {
        public EventHandler InteractionChanged;

        /// <summary>
        /// Each read of this property builds a new command object.
        /// </summary>
        public ICommand CloseCommand => new DelegateCommand(o =>
        {
            FinishInteraction();
        });

        public MarkdownViewModel( ITranslationUpdater translationUpdater) : base(translationUpdater)
        {
        }

        protected override void HandleInteractionObjectChanged()
        {
            InteractionChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string Title => "";
    }
}
