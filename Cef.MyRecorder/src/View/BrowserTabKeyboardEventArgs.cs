/*
 * Describes a released key by its Windows key code and which of Control, Shift and Alt were held.
 */
using System;

namespace Cef.MyRecorder.View
{
    public class BrowserTabKeyboardEventArgs : EventArgs
    {
        public int KeyCode { get; set; }
        public bool ControlKey { get; set; }
        public bool ShiftKey { get; set; }
        public bool AltKey { get; set; }
    }
}
