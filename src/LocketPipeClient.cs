/*
 * Opens a connection to a named pipe on the local machine and writes UTF-8 text into it.
 */
using System.IO.Pipes;
using System.Security.Principal;

namespace LOCKet
{
    public class LocketPipeClient
    {
        private string pipeName;
        private NamedPipeClientStream pipeStream;

        public LocketPipeClient(string pipeName)
        {
            this.pipeName = pipeName;
            this.pipeStream = new NamedPipeClientStream(".", this.pipeName, PipeDirection.InOut);
            // Connect with no timeout blocks until a server on this pipe accepts the connection.
            this.pipeStream.Connect();
        }

        public void WriteToPipe(string data)
        {
            byte[] bytedata = System.Text.Encoding.UTF8.GetBytes(data);
            this.pipeStream.Write(bytedata, 0, bytedata.Length);
        }
    }

}
