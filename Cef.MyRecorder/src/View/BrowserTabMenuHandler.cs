/*
 * Removes the browser's right-click menu: its items are cleared before display, and RunContextMenu
 * reports the menu as handled, so the browser draws none.
 */
using CefSharp;
using System.Collections.Generic;

namespace Cef.MyRecorder.View
{
    public class BrowserTabMenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // Clearing the model leaves the browser no entries to show, even if a menu were drawn.
            model.Clear();
        }

        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            // Returning false leaves any command to the browser's default handling.
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            // Returning true tells the browser the menu is handled here, so it shows none of its
            // own.
            return true;
        }

        /// <summary>
        /// Returns each menu item's label and command id in model order; an empty model gives an
        /// empty list.
        /// </summary>
        private static IEnumerable<System.Tuple<string, CefMenuCommand>> GetMenuItems(IMenuModel model)
        {
            var items = new List<System.Tuple<string, CefMenuCommand>>();
            for (var i = 0; i < model.Count; i++)
            {
                var label = model.GetLabelAt(i);
                var commandId = model.GetCommandIdAt(i);
                items.Add(new System.Tuple<string, CefMenuCommand>(label, commandId));
            }

            return items;
        }
    }
}
