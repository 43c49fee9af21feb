/*
 * Event data holding a progress position and its total, such as the raw MSI progress values or the
 * fixed 90 of 100 that SetupRunner reports.
 */
using System;

namespace taldario.PDFCreator.Setup.GUI.Installer
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int current, int total)
        {
            Current = current;
            Total = total;
        }

        public int Current { get; }
        public int Total { get; }
    }
}
