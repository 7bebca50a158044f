using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Structure
{
    /// <summary>
    /// Encapsulates a client's connection to a named pipe to one named pipe server.
    /// You should create n clients to connect to a named pipe, and these clients
    /// can share information between them.
    /// Clients do not generally initiate conversation with a server.
    /// Instead, they passively connect to a server, and waits for a response,
    /// acting upon the server's response.
    /// This is up to the programmer to change this to be proactive and send and
    /// receive messages as needed, however.
    /// This is intended to be a client program that connects to a server.
    /// </summary>
    /// <seealso cref="PipeClient"/>
    public class PipeClient
    {

        #region Declarations

        /// <summary>
        /// Adjust input and output buffer sizes. Do this here, and not on the server.
        /// This especially should only be done on operating systems that have tighter
        /// memory constraints than typical MS Windows servers.
        /// </summary>
        private const int BufferSize = 4096;
        /// <summary>
        /// CreateFile access and flag values. The overlapped flag has to agree with isAsync true in
        /// the FileStream that Connect wraps around the handle.
        /// </summary>
        private const uint GenericRead = (0x80000000);
        private const uint GenericWrite = (0x40000000);
        private const uint OpenExisting = 0x3;
        private const uint FileFlagOverlapped = (0x40000000);

        private Thread _readThread;
        private SafeFileHandle _handle;
        private FileStream _stream;
        private string _pipeName;

        /// <summary>
        /// Represents whether the client is currently connected to a server.
        /// </summary>
        public bool Connected { get; private set; }

        #endregion

        #region P/Invoke

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern SafeFileHandle CreateFile(
           string pipeName,
           uint dwDesiredAccess,
           uint dwShareMode,
           IntPtr lpSecurityAttributes,
           uint dwCreationDisposition,
           uint dwFlagsAndAttributes,
           IntPtr hTemplate);

        #endregion

        #region Accessors

        /// <summary>
        /// Gets or sets the name of the pipe this client is or will be connected to.
        /// </summary>
        public string PipeName
        {
            set
            {
                // Connect reads _pipeName only when it opens the handle, so a change made while
                // connected would never reach the open pipe.
                if (!Connected)
                    _pipeName = value;
                else
                    throw new InvalidOperationException("Do not change the pipe name while connected to a server.");
            }
            get { return _pipeName; }
        }


        #endregion

        #region Events

        /// <summary>
        /// Represents the method that will handle the <see cref="MessageReceived"/> event
        /// of a <see cref="PipeClient"/> object.
        /// The message is raw, and in bytes. It is suggested that you encode your messages
        /// in Unicode, but you may use whatever encoding you want.
        /// </summary>
        public delegate void MessageReceivedHandler(byte[] message);

        /// <summary>
        /// Triggers when the client reads any message.
        /// The message is delivered in bytes.
        /// </summary>
        public event MessageReceivedHandler MessageReceived;

        #endregion

        #region Actions

        /// <summary>
        /// Connects to the pipe set at <see cref="PipeName"/>.
        /// </summary>
        public void Connect()
        {
            // OPEN_EXISTING makes this fail, rather than create anything, when no server instance
            // is waiting.
            _handle = CreateFile(_pipeName,
                GenericRead | GenericWrite,
                0,
                IntPtr.Zero,
                OpenExisting,
                FileFlagOverlapped,
                IntPtr.Zero);

            // A failed open does not throw. Connect returns with Connected false, and callers have
            // to check it.
            if (_handle.IsInvalid)
            {
                Connected = false;
                return;
            }

            // unbuffered, so the reading thread and writers share no stream buffer
            _stream = new FileStream(_handle, FileAccess.ReadWrite, 1, true);

            // This is set before the reader starts, so a pipe that breaks at once is left false by
            // Read and not overwritten with true afterwards.
            Connected = true;

            // New threads are foreground by default, so this one keeps the process alive until the
            // pipe breaks or Disconnect runs.
            _readThread = new Thread(Read);
            _readThread.Start();
        }

        /// <summary>
        /// Disconnects a client from it's current server
        /// </summary>
        /// <exception cref="NullReferenceException">The client was not connected to any server.</exception>
        public void Disconnect()
        {
            // Read closes the same stream and handle when it exits. Closing either a second time
            // has no further effect.
            Connected = false;
            _readThread.Abort();
            _stream.Close();
            _handle.Close();
        }

        #endregion

        #region Reading Thread

        /// <summary>
        /// Reads and responds to messages from a server.
        /// </summary>
        public void Read()
        {
            while (true)
            {
                byte[] outputBuffer;
                try
                {
                    // The reader is not disposed, because disposing a BinaryReader closes the
                    // stream it reads from. It takes only the bytes it returns, so a new reader on
                    // each pass loses nothing.
                    var reader = new BinaryReader(_stream);

                    // Looks for the 16-byte preamble that PipeHelper.CreateHeader writes: three
                    // Int32 values of 0x55555555, then four 0xFF bytes, which read as -1. A
                    // mismatch drops that value and starts over, so the scan moves in 4-byte
                    // steps.
                    bool packageSynchronized = false;
                    while (!packageSynchronized)
                    {
                        int xored = reader.ReadInt32();
                        if (xored != 0x55555555) continue;
                        xored = reader.ReadInt32();
                        if (xored != 0x55555555) continue;
                        xored = reader.ReadInt32();
                        if (xored != 0x55555555) continue;
                        xored = reader.ReadInt32();
                        if (xored != -1)
                            continue;
                        packageSynchronized = true;
                    }

                    // This length counts the whole frame, including the preamble and this field;
                    // CreateHeader writes the body length + 48. A value under 20 cannot be a
                    // frame, so the preamble scan resumes.
                    int packageLength = reader.ReadInt32();
                    if (packageLength < 20)
                        continue;

                    // read rest in chunks, so memory grows only with the data actually received
                    byte[] body;
                    using (var bodyStream = new MemoryStream())
                    {
                        // Example: a packageLength of 10000 leaves 9980 bytes, read as 4096, 4096
                        // and 1788, or in smaller pieces when a read returns less.
                        int remaining = packageLength - 20;
                        var chunk = new byte[BufferSize];
                        while (remaining > 0)
                        {
                            int read = reader.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                            // Zero bytes means the server closed its end. The throw routes this to
                            // the catch below, which ends the loop.
                            if (read <= 0)
                                throw new EndOfStreamException();
                            bodyStream.Write(chunk, 0, read);
                            remaining -= read;
                        }
                        body = bodyStream.ToArray();
                    }

                    // The buffer repeats the frame byte for byte, so the PipeHelper offsets
                    // (length at 16, parts from 48) apply to it unchanged.
                    outputBuffer = new byte[packageLength];
                    // restore the 16 byte sync header at the start of the message
                    outputBuffer[0] = 0x55;
                    outputBuffer[1] = 0x55;
                    outputBuffer[2] = 0x55;
                    outputBuffer[3] = 0x55;
                    outputBuffer[4] = 0x55;
                    outputBuffer[5] = 0x55;
                    outputBuffer[6] = 0x55;
                    outputBuffer[7] = 0x55;
                    outputBuffer[8] = 0x55;
                    outputBuffer[9] = 0x55;
                    outputBuffer[10] = 0x55;
                    outputBuffer[11] = 0x55;
                    outputBuffer[12] = 0xff;
                    outputBuffer[13] = 0xff;
                    outputBuffer[14] = 0xff;
                    outputBuffer[15] = 0xff;

                    // Add the package length
                    BitConverter.GetBytes(packageLength).CopyTo(outputBuffer, 16);

                    // add the rest
                    body.CopyTo(outputBuffer, 20);
                }
                catch
                {
                    // the pipe has been broken
                    break;
                }

                // deliver the message here
                var messageDelievered = MessageReceived;
                // The local copy stops a handler removed on another thread from causing a
                // NullReferenceException. The call is outside the try, so an exception from a
                // handler is not taken for a broken pipe.
                if (messageDelievered != null)
                    messageDelievered(outputBuffer);

            }
            // Close the pipe handles
            Connected = false;
            // Reached when a read fails, so a break on the server side releases the handles
            // without a call to Disconnect.
            _stream.Close();
            _handle.Close();
        }

        #endregion

        #region Writing

        /// <summary>
        /// Sends a message to the current server in Unicode.
        /// You can send any type of message, as long as you cast it to bytes. However,
        /// <see cref="MessageReceived"/> are given raw bytes.
        /// </summary>
        /// <param name="message">A Unicode message.</param>
        /// <exception cref="IOException">
        /// The pipe has been closed. You should try to reconnect!
        /// </exception>
        /// <exception cref="NullReferenceException">You are not connected to a server.</exception>
        public void SendMessage(string message)
        {
            // UTF-16 little-endian with no byte order mark. No preamble or length is added, so a
            // peer using the preamble scan drops these bytes unless they already form a frame.
            var encoder = new UnicodeEncoding();
            var messageBuffer = encoder.GetBytes(message);

            _stream.Write(messageBuffer, 0, messageBuffer.Length);
            _stream.Flush();
        }

        /// <summary>
        /// Sends bytes of information to the a server.
        /// </summary>
        /// <param name="message">Bytes of data.</param>
        /// <exception cref="IOException">
        /// The pipe has been closed. You should try to reconnect!
        /// </exception>
        /// <exception cref="NullReferenceException">You are not connected to a server.</exception>
        public void SendMessage(byte[] message)
        {
            var messageBuffer = message;

            _stream.Write(messageBuffer, 0, messageBuffer.Length);
            _stream.Flush();
        }

        #endregion
    }
}
