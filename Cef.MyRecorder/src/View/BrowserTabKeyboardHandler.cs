/*
 * Reports every key release in the browser as a KeyPressed event with its key code and modifiers,
 * while leaving all key handling to the browser.
 */
using CefSharp;
using System;

namespace Cef.MyRecorder.View
{
    public class BrowserTabKeyboardHandler : IKeyboardHandler
    {
        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            if (type == KeyType.KeyUp)
            {
                // Each modifier flag is tested on its own, so Ctrl+Shift+S gives ControlKey and
                // ShiftKey true and AltKey false.
                RaiseKeyPressed(new BrowserTabKeyboardEventArgs() { KeyCode = windowsKeyCode, ControlKey = ((modifiers & CefEventFlags.ControlDown) == CefEventFlags.ControlDown), ShiftKey = ((modifiers & CefEventFlags.ShiftDown) == CefEventFlags.ShiftDown), AltKey = ((modifiers & CefEventFlags.AltDown) == CefEventFlags.AltDown) });
            }
            // Returning false lets the browser process the key as usual, and key-down events raise
            // nothing.
            return false;
        }

        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }

        public void RaiseKeyPressed(BrowserTabKeyboardEventArgs args)
        {
            var handler = KeyPressed;
            if (handler != null) handler(this, args);
        }

        public event EventHandler<BrowserTabKeyboardEventArgs> KeyPressed;
    }
}
