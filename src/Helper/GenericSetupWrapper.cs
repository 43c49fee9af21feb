/*
 * Adapts a lazily created WixSharp GenericSetup to IWixSharpSetup. InitSetup must run first: it
 * creates the setup and re-raises its ActionStarted, ProgressChanged and SetupComplete events with
 * the wrapper as sender. Every property and StartInstall goes through GetSetupValue, which refuses
 * access until the lazy value exists.
 */
using System;
using WixSharp.UI;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    public class GenericSetupWrapper : IWixSharpSetup
    {
        private readonly Lazy<GenericSetup> _genericSetup;

        public bool IsCurrentlyInstalled
        {
            get => GetSetupValue().IsCurrentlyInstalled;
            set => GetSetupValue().IsCurrentlyInstalled = value;
        }

        public string CurrentActionName => GetSetupValue().CurrentActionName;

        public GenericSetupWrapper(Lazy<GenericSetup> genericSetup)
        {
            _genericSetup = genericSetup;
        }

        public int ProgressCurrentPosition => GetSetupValue().ProgressCurrentPosition;

        public string ProductVersion => GetSetupValue().ProductVersion;

        public event EventHandler ActionStarted;

        public event EventHandler ProgressChanged;

        public event EventHandler SetupComplete;

        public string LogFile => GetSetupValue().LogFile;

        public int MsiErrorCode => GetSetupValue().MsiErrorCode;

        public int ProgressTotal => GetSetupValue().ProgressTotal;

        public void StartInstall(string msiParams)
        {
            GetSetupValue().StartInstall(msiParams);
        }

        /// <summary>
        /// Checks IsValueCreated instead of reading Value, so reading a property cannot create the
        /// setup without the event forwarding that InitSetup adds.
        /// </summary>
        private GenericSetup GetSetupValue()
        {
            if (!_genericSetup.IsValueCreated)
                throw new InvalidOperationException("Call InitSetup before accessing properties!");
            return _genericSetup.Value;
        }

        /// <summary>
        /// Each call subscribes another set of forwarding handlers, so calling it twice would raise
        /// each wrapper event twice.
        /// </summary>
        public void InitSetup()
        {
            GenericSetup genericSetup = _genericSetup.Value;
            genericSetup.ActionStarted += (sender, args) => ActionStarted?.Invoke(this, args);
            genericSetup.ProgressChanged += (sender, args) => ProgressChanged?.Invoke(this, args);
            // The inner SetupComplete handler takes no arguments, so EventArgs.Empty is passed to
            // the wrapper's subscribers.
            genericSetup.SetupComplete += () => SetupComplete?.Invoke(this, EventArgs.Empty);
        }
    }
}
