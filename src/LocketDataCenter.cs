/*
 * Keeps one process-wide instance that hands out the client's windows, server agents, config
 * reader, connection key, socket and pipe endpoints, managers and account data. Each object is
 * wrapped in a Lazy built in the private constructor, so nothing is created until its property is
 * first read, and later reads return that same object. Windows are constructed through the WPF
 * dispatcher, so they belong to the UI thread whichever thread asks first. The server agent and
 * the HTTP client take their address from the ini reader, so first touching either also creates
 * the ini reader. WindowsType is the only plain state, and callers set it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RestSharp;
using System.Web.Script.Serialization;
using System.Windows.Threading;
using LOCKet.Controls;
using LOCKet.Files;
using LOCKet.Event;
using LOCKet.Task;
using LOCKet.Communication;
using LOCKet.Server;
using Microsoft.Win32;

namespace LOCKet
{
    //数据中心
    /// <summary>
    /// data center at client side
    /// hold all the data at client side
    /// like connection key, all kinds of windows,
    /// all the services, etc 
    /// all the static data and info
    /// </summary>

    public sealed class LocketDataCenter
    {
        /// <summary>
        /// Built by the type initializer before Instance is first read. Because the constructor
        /// only wraps factories, building it does no I/O and creates no window.
        /// </summary>
        static readonly LocketDataCenter instance = new LocketDataCenter();

        //windows
        Lazy<LocketSignInWindow> lzSignInWin;
        Lazy<LocketShareCenter> lzShareCenter;
        Lazy<LocketUserInfoWindow> lzUserInfoWindow;

        //http server to communicate with locket server
        Lazy<LocketHttpAgent> lzMainServer;
        Lazy<LocketHttpAsynAgent> lzAsynServer;

        //system Ini file for system settings reading
        Lazy<LocketCnfgIniReader> lzIniReader;

        //connection key to locket server
        Lazy<LocketZKey> lzLocketKey;

        //web socket client
        Lazy<LocketWebSocketClient> lzWebSocketClient;

        //pipe Server instance
        Lazy<LocketAsynPipeServer> lzAsynPipeServer;

        //file type reference system
        Lazy<FileTypeReference> lzFileTypeReference;

        //locket windows manager
        Lazy<LocketWindowManager> lzLocketWindowMgr;

        //locket event mgr
        Lazy<LocketEventManager> lzLocketEventMgr;

        //task center 
        Lazy<LocketTaskCenter> lzTaskCenter;

        //login account
        Lazy<LocketAccount> lzAccount;

        //locket http client
        Lazy<LocketHttpClient> lzHttpClient;

        //v-disk http sever
        Lazy<LocketVDiskHttpServer> lzVDiskHttpServer;

        //system type
        SysType enumWinType;


       public static LocketDataCenter Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Only records factories, so no service object exists when it returns. A Lazy given a
        /// factory and no mode is thread-safe (ExecutionAndPublication), so concurrent first reads
        /// run a factory once. If a factory throws, the exception is cached and rethrown on every
        /// later read of that property.
        /// </summary>
        private LocketDataCenter()
        {
            //sign in window
            Func<LocketSignInWindow> fnSignIn = () => CreateWindowOnUIThread<LocketSignInWindow>();
            lzSignInWin = new Lazy<LocketSignInWindow>(fnSignIn);

            //user info window
            Func<LocketUserInfoWindow> fnUserInfo = () => CreateWindowOnUIThread<LocketUserInfoWindow>();
            lzUserInfoWindow = new Lazy<LocketUserInfoWindow>(fnUserInfo);

            //share center window
            Func<LocketShareCenter> fnShareCenter = () => CreateWindowOnUIThread<LocketShareCenter>();
            lzShareCenter = new Lazy<LocketShareCenter>(fnShareCenter);

            //locket ini file reader
            Func<LocketCnfgIniReader> fnIniReader = () => new LocketCnfgIniReader();
            lzIniReader = new Lazy<LocketCnfgIniReader>(fnIniReader);

            //locket server agent
            Func<LocketHttpAgent> fnServer = () => new LocketHttpAgent(IniReader.GetFieldValue(LocketConstant.LKT_INI_SETTINGS, LocketConstant.LKT_INI_SERVER));
            // The factory reads the server setting through the IniReader property at first use,
            // not here, so the ini file must be readable by then. HttpClient below gets the same
            // value the same way.
            lzMainServer = new Lazy<LocketHttpAgent>(fnServer);

            //locket server asynchronized agent
            Func<LocketHttpAsynAgent> fnAsynServer = () => new LocketHttpAsynAgent();
            lzAsynServer = new Lazy<LocketHttpAsynAgent>(fnAsynServer);

            //connection key
            Func<LocketZKey> fnLocketKey = () => new LocketZKey();
            lzLocketKey = new Lazy<LocketZKey>(fnLocketKey);

            //locket web socket
            Func<LocketWebSocketClient> fnSocketClient = () => new LocketWebSocketClient();
            lzWebSocketClient = new Lazy<LocketWebSocketClient>(fnSocketClient);

            //locket ayscn pipe server
            Func<LocketAsynPipeServer> fnAsynPipeServer = () => new LocketAsynPipeServer();
            lzAsynPipeServer = new Lazy<LocketAsynPipeServer>(fnAsynPipeServer);

            //locket file type ref
            Func<FileTypeReference> fnFileTypeRef = () => new FileTypeReference();
            lzFileTypeReference = new Lazy<FileTypeReference>(fnFileTypeRef);

            //locket window manager
            Func<LocketWindowManager> fnWindowMgr = () => new LocketWindowManager();
            lzLocketWindowMgr = new Lazy<LocketWindowManager>(fnWindowMgr);

            //locket event manager
            Func<LocketEventManager> fnEventMgr = () => new LocketEventManager();
            lzLocketEventMgr = new Lazy<LocketEventManager>(fnEventMgr);

            //locket task center
            Func<LocketTaskCenter> fnTaskCenter = () => new LocketTaskCenter();
            lzTaskCenter = new Lazy<LocketTaskCenter>(fnTaskCenter);

            //login user account
            Func<LocketAccount> fnAccount = () => new LocketAccount();
            lzAccount = new Lazy<LocketAccount>(fnAccount);

            //locket http client
            Func<LocketHttpClient> fnHttpClient = () => new LocketHttpClient(IniReader.GetFieldValue(LocketConstant.LKT_INI_SETTINGS, LocketConstant.LKT_INI_SERVER));
            lzHttpClient = new Lazy<LocketHttpClient>(fnHttpClient);

            //locket V-disk Server
            Func<LocketVDiskHttpServer> fnVDiskServer = () => new LocketVDiskHttpServer();
            lzVDiskHttpServer = new Lazy<LocketVDiskHttpServer>(fnVDiskServer);
        }

        //create new window on UI thread
        T CreateWindowOnUIThread<T>() where T: Window,new() 
        {
             // The delegate captures temp. Invoke is synchronous, so when it returns temp holds
             // the window created on the dispatcher thread. Application.Current is read on each
             // call, so a WPF Application must already exist before any window property is first
             // read.
             T temp = default(T);
            //run in the UI thread
             Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate 
             {
                 // The new() constraint lets this serve any window type with a parameterless
                 // constructor. The window is created but not shown.
                 temp = new T();
             });

             return temp;
        }

        public LocketSignInWindow SignInWindow
        {
            get
            {
                // The first read blocks the calling thread until the dispatcher has built the
                // window. Later reads return the same instance, even after that window has been
                // closed.
                return lzSignInWin.Value;
            }
        }

        public LocketShareCenter ShareCenterWindow
        {
            get
            {
                return lzShareCenter.Value;
            }
        }

        public LocketUserInfoWindow UserInfoWindow 
        {
            get
            {
                return lzUserInfoWindow.Value;
            }
        }

        public LocketHttpAgent Server 
        {
            get
            {
                // The first read constructs the agent with the configured server address, creating
                // the ini reader first if it does not exist yet.
                return lzMainServer.Value;
            }
        }

        public LocketHttpAsynAgent AsynServer 
        {
            get 
            {
                return lzAsynServer.Value;
            }
        }

        public LocketCnfgIniReader IniReader 
        {
            get
            {
                // Read by the Server and HttpClient factories as well as by outside callers, so it
                // is often created as a side effect of those properties.
                return lzIniReader.Value;
            }
        }

        public LocketZKey LocketKey 
        {
            get
            {
                return lzLocketKey.Value;
            }
        }

          public LocketWebSocketClient WebSocket 
        {
            get
            {
                return lzWebSocketClient.Value;
            }
        }

        public LocketAsynPipeServer PipeServer 
        {
            get
            {
                return lzAsynPipeServer.Value;
            }
        }

        public FileTypeReference FileTypeInfo
        {
            get
            {
                return lzFileTypeReference.Value;
            }
        }

        public LocketWindowManager WindowMgr 
        {
            get
            {
                return lzLocketWindowMgr.Value;
            }
        }

        public LocketEventManager EventMgr
        {
            get
            {
                return lzLocketEventMgr.Value;
            }
        }

        public LocketTaskCenter TaskCenter
        {
            get
            {
                return lzTaskCenter.Value;
            }
        }

        public LocketAccount AccountInfo
        {
            get
            {
                return lzAccount.Value;
            }
        }

        public LocketHttpClient HttpClient
        {
            get
            {
                // A separate object from Server, even though both are built from the same ini
                // server value.
                return lzHttpClient.Value;
            }
        }

        public LocketVDiskHttpServer VDiskServer
        {
            get
            {
                return lzVDiskHttpServer.Value;
            }
        }


        public SysType WindowsType
        {
            get
            {
                // Holds default(SysType) until the setter is called, because nothing in this class
                // assigns it.
                return enumWinType;
            }

            set
            {
                enumWinType = value;
            }
        }

    }

}
