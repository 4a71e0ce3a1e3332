/*
 * Receives short text messages over a named pipe and hands each one to the PipeMessage event.
 * Listen starts a background thread that waits synchronously for the first client. After that,
 * each accepted connection is read once, decoded, passed on, closed and replaced by a fresh pipe
 * instance that waits asynchronously through OnConnectionAccepted. The pipeServer field holds the
 * pipe made by that thread, and the app-exit handler and ClosePipeServer close it.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace LOCKet.Communication
{
    /// <summary>
    /// Callback function for received message.
    /// </summary>
    /// <param name="message">received message</param>
    public delegate void DelegateMessage(string message);

    /// <summary>
    /// Pipe server for asyn receiving message
    /// </summary>
    public class LocketAsynPipeServer
    {
        /// <summary>
        /// The message callback function 
        /// </summary>
        public event DelegateMessage PipeMessage;
        private string _pipeName;
        /// <summary>
        /// Null until the listening thread creates a pipe, and again after ClosePipeServer; while
        /// it is non-null, a later BeginListenning returns at once.
        /// </summary>
        private NamedPipeServerStream pipeServer = null;

        /// <summary>
        /// When app exit, stop listenning
        /// </summary>
        public LocketAsynPipeServer()
        {
            // Application.Current must exist when the object is built; on exit the current pipe is
            // closed whether or not a client is connected.
            Application.Current.Exit += (sender, e) =>
            {
                if (null == pipeServer)
                    return;
                if(pipeServer.IsConnected)
                    pipeServer.Close();
                else
                {
                    pipeServer.Close();
                }
            };
        }
        /// <summary>
        /// Close the pipe
        /// </summary>
        public void ClosePipeServer()
        {
            // pipeServer must be non-null here, so call this only after listening has started.
            pipeServer.Close();
            pipeServer = null;
    }


        /// <summary>
        /// Begin listenning at particular pipe
        /// </summary>
        /// <param name="pipeName">pipe to be listened</param>
        public void Listen(string pipeName)
        {
                _pipeName = pipeName;
                // A background thread does not keep the process alive when the application exits.
                Thread aThread = new Thread(BeginListenning) { IsBackground = true };
                aThread.Start();
        }

        private void BeginListenning()
        {
            if (null != pipeServer)
            {
                return;
            }
            pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.In, 50, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try
            {
                pipeServer.WaitForConnection();
                byte[] receiveBytes = new byte[3000];
                // A single read of at most 3000 bytes; bytes past that, or sent later on the same
                // connection, are not read. Example: "abc\0\0" decodes to "abc" plus two NULs, the
                // NULs become spaces, and Trim leaves "abc".
                int i = pipeServer.Read(receiveBytes, 0, 3000);
                string message;
                message = System.Text.Encoding.UTF8.GetString(receiveBytes, 0, i);
                message = message.Replace('\0', ' ');
                message = message.Trim();

                // The event is raised on the listening thread, not the UI thread.
                PipeMessage(message);
                pipeServer.Close();
                pipeServer = null;
                pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.In, 50, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                // From here on, each client is served in OnConnectionAccepted on an asynchronous
                // callback thread.
                pipeServer.BeginWaitForConnection(OnConnectionAccepted, pipeServer);
            }
            catch
            {
                return;
            }

        }
        private void OnConnectionAccepted(IAsyncResult ar)
        {
            NamedPipeServerStream pipeStream = (NamedPipeServerStream)ar.AsyncState;
            try
            {
                pipeStream.EndWaitForConnection(ar);
                byte[] receiveBytes = new byte[3000];
                int i = pipeStream.Read(receiveBytes, 0, 3000);
                string message;
                message = System.Text.Encoding.UTF8.GetString(receiveBytes, 0, i);
                message = message.Replace('\0', ' ');
                message = message.Trim();

                PipeMessage(message);

                pipeStream.Close();
                pipeStream = null;
                // Each replacement allows one server instance and is kept only in the callback
                // state, not in pipeServer.
                pipeStream =  new NamedPipeServerStream(_pipeName,
                PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                pipeStream.BeginWaitForConnection(OnConnectionAccepted, pipeStream);
            }
            catch
            {
                // On any failure, including a read error or an exception from a handler, the
                // stream is closed and listening restarts on a new instance.
                pipeStream.Close();
                pipeStream = null;
                pipeStream = new NamedPipeServerStream(_pipeName,
                PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                pipeStream.BeginWaitForConnection(OnConnectionAccepted, pipeStream);
            }
        }
    }
}
