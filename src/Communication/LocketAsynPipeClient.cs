/*
 * Writes one line of text to a pipe on the local machine and closes it, and any failure is only
 * written to Trace; OnWriteCompleted ends a write, then flushes and closes the stream it gets as
 * async state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;

namespace LOCKet.Communication
{
    /// <summary>
    /// Pipe client for asyn sending message to server
    /// </summary>
    public class LocketAsynPipeClient
    {
        /// <summary>
        /// Async send
        /// </summary>
        /// <param name="SendStr">send string</param>
        /// <param name="PipeName">pipename</param>
        /// <param name="TimeOut">timeout</param>
        public void Send(string SendStr, string PipeName, int TimeOut = 1000)
        {
            try
            {
                NamedPipeClientStream npClient = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.None);
                // Connect waits up to 5000 ms and throws if no server answers; the catch below
                // absorbs that.
                if (false == npClient.IsConnected)
                    npClient.Connect(5000);

                if (true == npClient.IsConnected)
                {
                    StreamWriter sW = new StreamWriter(npClient);
                    sW.WriteLine(SendStr);
                    // The line sits in the writer's buffer until Flush, so Close must come after
                    // it.
                    sW.Flush();
                    npClient.Close();
                }
            }
            catch (Exception exp)
            {
                // The caller gets no result or exception, only this trace message.
                Trace.Write(exp.Message);
            }
        }

        private void OnWriteCompleted(IAsyncResult ar)
        {
            try
            {
                // AsyncState must be the pipe stream given when the write began, or the cast
                // throws.
                NamedPipeClientStream pipeStream = (NamedPipeClientStream)ar.AsyncState;
                pipeStream.EndWrite(ar);
                pipeStream.Flush();
                pipeStream.Close();
                pipeStream.Dispose();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
    }
}
