using System;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace LOCKet.Communication
{
    /// <summary>
    /// Callback function for received message.
    /// </summary>
    /// <param name="RetrunMessge">received message</param>
    public delegate void DelegateMessage(string RetrunMessge);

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
        private NamedPipeServerStream pipeServer1 = null;

        /// <summary>
        /// When app exit, stop listenning
        /// </summary>
        public LocketAsynPipeServer()
        {
            Application.Current.Exit += (sender, e) =>
            {
                if (null == pipeServer1)
                    return;
                if(pipeServer1.IsConnected)
                    pipeServer1.Close();
                else
                {
                    pipeServer1.Close();
                }
            };
        }
        /// <summary>
        /// Closer the pipe
        /// </summary>
        public void CloserPipeSever()
        {
            pipeServer1.Close();
            pipeServer1 = null;
    }


        /// <summary>
        /// Begin listenning at particular pipe
        /// </summary>
        /// <param name="pipeName">pipe to be listened</param>
        public void Listen(string pipeName)
        {
                _pipeName = pipeName;
                Thread aThread = new Thread(BeginListenning) { IsBackground = true };
                aThread.Start();
        }

        private void BeginListenning()
        {
            if (null != pipeServer1)
            {
                return;
            }
            pipeServer1 = new NamedPipeServerStream(_pipeName, PipeDirection.In, 50, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try
            {
                pipeServer1.WaitForConnection();
                byte[] reciveBytes = new byte[3000];
                int i = pipeServer1.Read(reciveBytes, 0, 3000);
                string message;
                message = System.Text.Encoding.UTF8.GetString(reciveBytes, 0, i);
                message = message.Replace('\0', ' ');
                message = message.Trim();

                PipeMessage(message);
                pipeServer1.Close();
                pipeServer1 = null;
                pipeServer1 = new NamedPipeServerStream(_pipeName, PipeDirection.In, 50, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                pipeServer1.BeginWaitForConnection(OnConnectionAccepted, pipeServer1);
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
                byte[] reciveBytes = new byte[3000];
                int i = pipeStream.Read(reciveBytes, 0, 3000);
                string message;
                message = System.Text.Encoding.UTF8.GetString(reciveBytes, 0, i);
                message = message.Replace('\0', ' ');
                message = message.Trim();

                PipeMessage(message);

                pipeStream.Close();
                pipeStream = null;
                pipeStream =  new NamedPipeServerStream(_pipeName,
                PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                pipeStream.BeginWaitForConnection(OnConnectionAccepted, pipeStream);
            }
            catch
            {
                pipeStream.Close();
                pipeStream = null;
                pipeStream = new NamedPipeServerStream(_pipeName,
                PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                pipeStream.BeginWaitForConnection(OnConnectionAccepted, pipeStream);
            }
        }
    }
}
