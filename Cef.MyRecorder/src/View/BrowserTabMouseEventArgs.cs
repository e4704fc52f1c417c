/*
 * Carries a mouse event's position, button number and wheel delta as set by whoever raises it.
 */
using System;
using System.Windows;

namespace Cef.MyRecorder.View
{
    public class BrowserTabMouseEventArgs : EventArgs
    {
        public Point Position { get; set; }
        public int Button { get; set; }
        public int Delta { get; set; }
    }
}
