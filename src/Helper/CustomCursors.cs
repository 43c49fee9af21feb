/*
 * Supplies a custom I-beam cursor built from an embedded resource. The cursor is created only
 * once, on the first access to WhiteIBeamCursor, and the same instance is reused afterwards. If
 * the resource bytes are null, that first access throws ArgumentNullException.
 */
using taldario.PDFCreator.Setup.GUI.Properties;
using System;
using System.IO;
using System.Windows.Input;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    public static class CustomCursors
    {
        private static readonly Lazy<Cursor> _whiteIBeamCursor = new Lazy<Cursor>(() => LoadCursorFromResx(Resources.WhiteBeam));

        public static Cursor WhiteIBeamCursor => _whiteIBeamCursor.Value;

        private static Cursor LoadCursorFromResx(byte[] cursorFile)
        {
            if (cursorFile == null)
            {
                throw new ArgumentNullException(
                    "cursorFile can not be null, check if file exists in Resources.resx");
            }

            using (var ms = new MemoryStream(cursorFile))
            {
                return new Cursor(ms);
            }
        }
    }
}
