/*
 * Base classes for the wizard's view models. TranslatableViewModelBase supplies a translation that
 * follows language changes, plus INotifyPropertyChanged helpers. OverlayViewModelBase adds one
 * interaction object that a host sets, and an event that tells the host the overlay is done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using taldario.PDFCreator.Setup.Shared.Translations;
using Translatable;

namespace taldario.PDFCreator.Setup.GUI.ViewModels
{
    /// <summary>
    /// Holds the translation of type T: created in the constructor (derived constructors may
    /// read it) and renewed whenever the language changes.
    /// </summary>
    public abstract class TranslatableViewModelBase<T> : INotifyPropertyChanged where T : ITranslatable, new()
    {
        protected TranslatableViewModelBase(ITranslationUpdater translationUpdater)
        {
            Translation = translationUpdater.CreateTranslation<T>();
            // The handler captures translationUpdater and this instance and is never removed. The
            // updater therefore keeps the view model reachable for as long as the updater lives.
            translationUpdater.TranslationChanged += (sender, args) =>
            {
                // The new translation is stored and announced before OnTranslationChanged runs, so
                // overrides that rebuild derived texts read the new language.
                Translation = translationUpdater.UpdateOrCreateTranslation(Translation);
                RaisePropertyChanged(nameof(Translation));
                OnTranslationChanged();
            };
        }

        public T Translation { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnTranslationChanged()
        {
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
        {
            // An equal value changes nothing and raises no event. The return value tells the
            // caller whether anything changed, and CallerMemberName supplies the calling
            // property's name.
            if (EqualityComparer<TValue>.Default.Equals(field, value))
                return false;

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// View model of an overlay that shows one interaction until FinishInteraction is called.
    /// </summary>
    public abstract class OverlayViewModelBase<TInteraction, TTranslation> : TranslatableViewModelBase<TTranslation>
        where TTranslation : ITranslatable, new()
    {
        protected OverlayViewModelBase(ITranslationUpdater translationUpdater) : base(translationUpdater)
        {
        }

        public TInteraction Interaction { get; private set; }

        public abstract string Title { get; }

        public event EventHandler InteractionFinished;

        public void SetInteraction(TInteraction interaction)
        {
            // Stored and announced before the hook runs, so HandleInteractionObjectChanged
            // overrides see the new interaction.
            Interaction = interaction;
            RaisePropertyChanged(nameof(Interaction));
            HandleInteractionObjectChanged();
        }

        protected virtual void HandleInteractionObjectChanged()
        {
        }

        protected void FinishInteraction()
        {
            InteractionFinished?.Invoke(this, EventArgs.Empty);
        }
    }

    public interface IStartViewModel
    {
        Task InitCompleted { get; }
        Task StartView_OnLoaded();
    }
}
