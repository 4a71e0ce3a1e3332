/*
 * Keeps a registry of open windows keyed by upper-cased name. Each registered window that also
 * implements the event interface is subscribed to the shared event manager, and that subscription
 * is removed when the window is unregistered.
 */
using System;
using System.Collections.Generic;

namespace LOCKet.Controls
{
    // manage all opened windows
    public class LocketWindowManager
    {
        private Dictionary<string, ILocketWindow> m_oWindows;
        private ILocketWindow m_oActiveWindow;

        public LocketWindowManager()
        {
            m_oWindows = new Dictionary<string, ILocketWindow>();
        }

        public void RegisterWindow(string windowName, ILocketWindow window)
        {
            // Upper-casing makes lookups case-insensitive, so "main" and "MAIN" share one entry.
            // Registering a name that already exists replaces the earlier window.
            string windowNameUpper = windowName.ToUpper();
            if (m_oWindows.ContainsKey(windowNameUpper))
            {
                m_oWindows.Remove(windowNameUpper);
            }
            m_oWindows.Add(windowNameUpper, window);

            Event.ILocketEvent e = window as Event.ILocketEvent;
            if (null != e)LocketDataCenter.Instance.EventMgr.SubscribeEvent(windowName, e);
        }

        public void UnRegisterWindow(string windowName)
        {
            string windowNameUpper = windowName.ToUpper();
            // Unknown names are ignored, so unregistering the same name twice does nothing the
            // second time.
            if (m_oWindows.ContainsKey(windowNameUpper))
            {
                m_oWindows.Remove(windowNameUpper);

                LocketDataCenter.Instance.EventMgr.UnSubscribeEvent(windowNameUpper);
            }
        }
    }
}
