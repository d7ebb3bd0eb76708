using Microsoft.MediaCenter.Hosting;  // Required for AddIn hosting
using Microsoft.MediaCenter;           // Required for MediaCenter-specific classes
using DirectShowLib;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AVControl
{
    /// <summary>
    /// Media Center creates this module and calls Launch; Initialize and Uninitialize keep no
    /// state.
    /// </summary>
    public class AVControl_Start : IAddInModule, IAddInEntryPoint
    {

        // Session we use to navigate the content.  A new one
        // is created each time our AddIn is launched
        // so that the user can navigate back to previously visited pages.
        private static HistoryOrientedPageSession s_session;

        public void Initialize(Dictionary<string, object> appInfo,
          Dictionary<string, object> entryPointInfo)
        {
        }

        public void Uninitialize() { }

        // Media Center calls this Launch method when the add-in is started.
        public void Launch(AddInHost host)
        {
            // Each launch replaces the static session, so history from an earlier launch is not
            // reused.
            s_session = new HistoryOrientedPageSession();
            AVControl avc = new AVControl(s_session, host);
            avc.Start();
        }
    }
}
