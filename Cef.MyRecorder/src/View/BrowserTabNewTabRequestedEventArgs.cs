/*
 * Holds the address a popup asked to open, for NewTabRequested listeners.
 */
using System;

namespace Cef.MyRecorder.View
{
    public class BrowserTabNewTabRequestedEventArgs : EventArgs
    {
        public string Address { get; set; }
    }
}
