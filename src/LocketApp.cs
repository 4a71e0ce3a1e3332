using System;
using System.Linq;
using System.Windows;
using CommandLine;
using Hardcodet.Wpf.TaskbarNotification;

namespace LOCKet
{
    public partial class LocketApp
    {
        #region Global state

        /// <summary>
        /// Set by the task center once the pipe server listens.
        /// </summary>
        internal static bool NeedCheckTag { get; set; }

        /// <summary>
        /// Whether a user is signed in; the main window keeps it.
        /// </summary>
        internal static bool SignedIn { get; set; }

        /// <summary>
        /// Whether the program may serve the tray commands: a user is signed in.
        /// </summary>
        internal static bool IsValid
        {
            get { return SignedIn; }
        }

        /// <summary>
        /// Whether the server answered the last reachability check.
        /// </summary>
        internal static bool wifiEnabled { get; set; }

        #endregion

        #region Global accessors

        public static LocketApp GetApp()
        {
            return Application.Current as LocketApp;
        }

        /// <summary>
        /// The path of the local account store, LOCKet.db, that LOCKetCore keeps.
        /// </summary>
        public static string GetConstIvByte()
        {
            return LocketApp.LocketDB;
        }

        public static TaskbarIcon GetNotifyIconSingleInstance()
        {
            return LocketApp.NotifyIcon;
        }

        public void Dispose()
        {
            if (null != LocketApp.NotifyIcon) LocketApp.NotifyIcon.Dispose();
        }

        #endregion

        /// <summary>
        /// Parses the command line into the options; a start with no arguments leaves the defaults.
        /// </summary>
        private void InitGlobalParameter()
        {
            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            if (0 < args.Length) new Parser().ParseArguments(args, this.m_objCLOInfo);
        }
    }
}
