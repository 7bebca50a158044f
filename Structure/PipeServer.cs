using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Structure
{
    /// <summary>
    /// Represents a server listening for incomming data streams and writes data.
    /// </summary>
    public class PipeServer
    {
        /// <summary>
        /// Internal client representation.
        /// </summary>
        internal class Client
        {
            /// <summary>
            /// GUID.
            /// </summary>
            public string Guid;

            /// <summary>
            /// Pipe.
            /// </summary>
            public SafeFileHandle handle;

            /// <summary>
            /// Stream.
            /// </summary>
            public FileStream stream;
        }

        /// <summary>
        /// Delegate for handling incomming data.
        /// </summary>
        /// <param name="clientGuid">The guid of the clientpipe on which the data is written.</param>
        /// <param name="message">The messagebytearray.</param>
        public delegate void MessageReceivedHandler(string clientGuid, byte[] message);
        
        /// <summary>
        /// The overlapped open mode has to agree with isAsync true in the FileStream that wraps
        /// each instance.
        /// </summary>
        private const uint DUPLEX = 0x00000003;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// ConnectNamedPipe reports this when a client opened the instance before the call. That
        /// case still counts as connected.
        /// </summary>
        private const int ERROR_PIPE_CONNECTED = 535;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern SafeFileHandle CreateNamedPipe(
           String pipeName,          // The unique pipe name. This string must
                                     // have the form of "\\.\pipe\pipename"
           uint dwOpenMode,          // Open mode which enables async read & write
           uint dwPipeMode,          // Pipe mode which sets blocking mode and pipe
                                     // message type & message read mode (n/a for 
                                     // byte stream type pipe)
           uint nMaxInstances,       // Max number of server instances (255)
           uint nOutBufferSize,      // Output buffer size in bytes
           uint nInBufferSize,       // Input buffer size in bytes
           uint nDefaultTimeOut,     // Time-out interval in milliseconds
           IntPtr pipeSecurityDescriptor // SD (security descriptor)
          );

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int ConnectNamedPipe(
                                SafeFileHandle hNamedPipe,
                                IntPtr lpOverlapped);

        /// <summary>
        /// The listen thread adds entries, each reader removes its own, and the sends walk the
        /// list. All of them lock on the list itself.
        /// </summary>
        private List<Client> _clients;

        private string _pipeName;

        private Thread _listenThread;

        private bool _stop;

        /// <summary>
        /// Initializes a new instance of the <see cref="PipeServer"/> class.
        /// </summary>
        public PipeServer()
        {
            _clients = new List<Client>();
        }

        /// <summary>
        /// Gets or sets the name of the named pipe to listen to.
        /// </summary>
        public string PipeName
        {
            get
            {
                return _pipeName;
            }
            set
            {
                if (!Running) { _pipeName = value; }
                else { throw new InvalidOperationException("Do not change the pipe name while the server is running!"); }
            }
        }

        /// <summary>
        /// Gets whether the server is running and listening to incomming connections.
        /// </summary>
        public bool Running { get; private set; }

        /// <summary>
        /// Occurs when a message is received from a client on the pipe.
        /// </summary>
        public event MessageReceivedHandler MessageReceived;

        /// <summary>
        /// Starts to listen for incomming connections.
        /// </summary>
        public void Start()
        {
            _stop = false;

            _listenThread = new Thread(new ThreadStart(ListenForClients));
            _listenThread.Start();

            Running = true;
        }

        /// <summary>
        /// Stops the server from listening for more clients and clears the client list.
        /// </summary>
        public void Stop()
        {
            if (!Running) { return; }

            _stop = true;
            // The listen loop checks _stop only after a connection returns. This throwaway client
            // gives it one, so the loop can end.
            PipeClient pc = new PipeClient();
            pc.PipeName = _pipeName;
            pc.Connect();
            pc.Disconnect();

            lock (_clients)
            {
                foreach (Client c in _clients)
                {
                    c.stream.Close();
                    c.handle.Close();
                }
            }
            // A reader that ends after this removes from the new list, where its client is absent,
            // so Remove has no effect.
            _clients = new List<Client>();

            Running = false;
        }

        /// <summary>
        /// Thread.
        /// Waits for new clients and runs the reading thread.
        /// </summary>
        private void ListenForClients()
        {
            SafeFileHandle clientPipeHandle;
            int fConnected;

            // The main loop creates an instance of the named pipe and 
            // then waits for a client to connect to it. When the client 
            // connects, a thread is created to handle communications 
            // with that client, and this loop is free to wait for the
            // next client connect request, until the server is stopped.
            while (!_stop)
            {
                // Wait for the client to connect; if it succeeds, 
                // the function returns a nonzero value.

                clientPipeHandle = CreateNamedPipe(
                      _pipeName,             // Pipe name
                      FILE_FLAG_OVERLAPPED | DUPLEX,              // Read/write access
                      0,                    // Byte type pipe; byte read mode; blocking mode 
                      255,                  // Max. instances
                      BUFFER_SIZE,          // Output buffer size
                      BUFFER_SIZE,          // Input buffer size
                      0,                    // Client time-out 
                      IntPtr.Zero);         // No security attribute

                // On failure the listen thread returns without reporting anything, and Running
                // stays true.
                if (clientPipeHandle.IsInvalid)
                    return;

                fConnected = ConnectNamedPipe(clientPipeHandle, IntPtr.Zero);
                if (fConnected == 0 && Marshal.GetLastWin32Error() == ERROR_PIPE_CONNECTED)
                    fConnected = 1;

                    // If the client connected, store the pipe handle and add it to the collection.
                    if (fConnected != 0)
                    {
                        Client c = new Client() { handle = clientPipeHandle, Guid = System.Guid.NewGuid().ToString() };
                        // Buffer size 1 means SendMessage and this client's reader share no stream
                        // buffer.
                        c.stream = new FileStream(c.handle, FileAccess.ReadWrite, 1, true);
                        Client state = c;

                        // The client is added before its reader starts, so a reader that fails at
                        // once can still find and remove its entry.
                        lock (_clients) { _clients.Add(state); }
                            // Send the pipe handle to the worker thread.
                            Thread readThread = new Thread(new ParameterizedThreadStart(Read));
                            // There is one foreground thread per client, so handlers for different
                            // clients can run at the same time.
                            readThread.Start(state);
                    }
            }
        }



        private void Read(object clientObj)
        {
            Client client = (Client)clientObj;

            byte[] message;

            while (true)
            {
                try
                {
                
                        // Not disposed, because disposing a BinaryReader would close
                        // client.stream.
                        BinaryReader streamReader = new BinaryReader(client.stream);

                        bool validated = false;
                        // Same preamble scan as PipeClient.Read. A mismatch drops the 4-byte value
                        // just read and starts over.
                        while (!validated)
                        {
                            int startToken = streamReader.ReadInt32();
                            if (startToken == 0x55555555)
                            {
                                startToken = streamReader.ReadInt32();
                                if (startToken == 0x55555555)
                                {
                                    startToken = streamReader.ReadInt32();
                                    if (startToken == 0x55555555)
                                    {
                                        startToken = streamReader.ReadInt32();
                                        if (startToken == -1)
                                        {
                                            validated = true;
                                        }
                                    }
                                }
                            }
                        }
                        // This counts the whole frame, so messageLength - 20 body bytes follow
                        // this field.
                        int messageLength = streamReader.ReadInt32();

                        message = new byte[messageLength];

                        message[0] = 0x55;
                        message[1] = 0x55;
                        message[2] = 0x55;
                        message[3] = 0x55;
                        message[4] = 0x55;
                        message[5] = 0x55;
                        message[6] = 0x55;
                        message[7] = 0x55;
                        message[8] = 0x55;
                        message[9] = 0x55;
                        message[10] = 0x55;
                        message[11] = 0x55;
                        message[12] = 0xff;
                        message[13] = 0xff;
                        message[14] = 0xff;
                        message[15] = 0xff;

                        BitConverter.GetBytes(messageLength).CopyTo(message, 16);
                        streamReader.ReadBytes(messageLength - 20).CopyTo(message, 20);
                }
                catch
                { break; }

                // Called outside the try on this client's thread, so an exception from a handler
                // is not taken for a disconnect.
                if (MessageReceived != null)
                    MessageReceived.Invoke(client.Guid, message);
            }

            // Close the client's connection.
            client.stream.Close();
            client.handle.Close();

            // This runs when the client side breaks, after the handles are closed.
            lock (_clients) { _clients.Remove(client); }
        }
        
        /// <summary>
        /// Sends data as a string to all clients.
        /// </summary>
        /// <param name="message">String to write.</param>
        public void SendMessage(string message)
        {
            // Writes run under the list lock, so a blocked write holds up Stop, other sends and
            // readers removing themselves. An IOException from one client leaves the loop, and the
            // clients after it get nothing.
            lock (_clients) 
            { 
                // UTF-16 little-endian, with no byte order mark and no frame header.
                UnicodeEncoding encoding = new UnicodeEncoding(); 
                byte[] messageBytes = encoding.GetBytes(message); 
                
                foreach (Client c in _clients) 
                { 
                    c.stream.Write(messageBytes, 0, messageBytes.Length); 
                    c.stream.Flush(); 
                }
            }
        }

        /// <summary>
        /// Sends data as bytearray to all clients.
        /// </summary>
        /// <param name="message">Bytearray to write.</param>
        public void SendMessage(byte[] message)
        {
            lock (_clients)
            {
                byte[] messageBytes = message;
                foreach (Client c in _clients)
                {
                    c.stream.Write(messageBytes, 0, messageBytes.Length);
                    c.stream.Flush();
                }
            }
        }

        /// <summary>
        /// Sends data as a string to one client.
        /// </summary>
        /// <param name="message">String to write.</param>
        /// <param name="clientGuid">The guid of the client.</param>
        public void SendMessage(string message, string clientGuid)
        {
            lock (_clients)
            {
                UnicodeEncoding encoding = new UnicodeEncoding();
                byte[] messageBytes = encoding.GetBytes(message);

                foreach (Client c in _clients)
                {
                    // An unknown GUID, such as one whose reader has already ended, sends nothing
                    // and raises no error.
                    if (c.Guid == clientGuid)
                    {
                        c.stream.Write(messageBytes, 0, messageBytes.Length);
                        c.stream.Flush();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends data as bytearray to one client.
        /// </summary>
        /// <param name="message">Bytearray to write.</param>
        /// <param name="clientGuid">The guid of the client.</param>
        public void SendMessage(byte[] message, string clientGuid)
        {
            lock (_clients)
            {
                byte[] messageBytes = message;

                foreach (Client c in _clients)
                {
                    if (c.Guid == clientGuid)
                    {
                        c.stream.Write(messageBytes, 0, messageBytes.Length);
                        c.stream.Flush();
                        break;
                    }
                }
            }
        }
    }
}
