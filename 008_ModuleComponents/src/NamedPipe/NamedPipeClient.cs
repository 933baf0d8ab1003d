using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using ModuleComponents.Logging;

namespace ModuleComponents.NamedPipe
{
    /// <summary>
    /// Sets up a named pipe client that can write messages to the named pipe server
    /// </summary>
    public class NamedPipeClient
    {
        /// <summary>
        /// Only one set is used per connection: the reader and writer for 2.2 and later, and Stream
        /// for older apps.
        /// </summary>
        private StreamReader _reader;
        private StreamWriter _writer;
        private bool _useLegacyStream;
        
        private StreamString Stream { get; set; }
        private NamedPipeClientStream PipeStream { get; set; }


        /// <summary>
        /// Method does three things:
        ///  1. Initiate the namespipe client
        ///  2. Directional
        ///  3. Set up if client supports Stream Or Stream Writer/Reader.
        /// Client is running with pid from process and check if server has same pid.
        /// </summary>
        /// <param name="pipename">The name of the pipe.</param>
        /// <param name="pid">The pid from process,</param>
        /// <param name="version">File version of .exe file.</param>
        /// <returns>True if pid are matching, otherwise false.</returns>
        public bool TryCreateAndConnectNamedPipe(string pipename, int pid, System.Diagnostics.FileVersionInfo version)
        {
            var processConnect = true;

            Log.Debug("Trying to open named pipe towards pid: {0}", pid);

            // 1) Initiate NamePipeClientstream; Namepipe .NET 4.5.2
            PipeStream = new NamedPipeClientStream(".", pipename, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);

            // 60 second timeout is used to be able to start the scenario that might appear after this method is called. The method could return false if there is no pipe
            // to connect to since we don't want the user still to be able to use the gui even if there is no scenario / app to work with.
            try
            {
                // Blocks the calling thread for up to 60000 ms while the app starts. Only a
                // timeout is caught here, so other connect failures reach the caller.
                PipeStream.Connect(60000);
            }
            catch (TimeoutException)
            {
                Log.Error("Timeout when trying to open named piped towards pid {0}", pid);
                return false;
            }

            // Check connection, before writing to pipe.
            if (!PipeStream.IsConnected)
            {
                return false;
            }

            // Lost of ContextCulture on lower version < 2.2 
            if (version.FileMajorPart < 2 || (version.FileMajorPart == 2 && version.FileMinorPart < 2))
            {
                // Before 2.2 the app uses length-prefixed UTF-16 frames instead of text lines. For
                // example, 1.9 and 2.1 take this path, while 2.2 and 3.0 do not. version must not
                // be null.
                _useLegacyStream = true;
            }
            
            // 2) Connect to Server
            string data = string.Empty;
            if(!_useLegacyStream)
            {
                // The server's first message is its handshake. This call blocks until a line
                // arrives or the pipe closes.
                data = GetConnectResponse();
            }else if (_useLegacyStream == processConnect)
            {
                data = GetConnectResponseLegacy();
            }

            // Check that data string is correct.
            // Log warning is written about it in calling method (connectProcess).
            if (string.IsNullOrWhiteSpace(data))
            {
                return false;
            }

            // The expected handshake is "SDKExerciser:<pid>". For example, "SDKExerciser:1234"
            // matches pid 1234. Any fields after a second colon are ignored.
            var splitdata = data.Split(new[] { ':' });
            if (splitdata.Length < 2)
            {
                return false;
            }
            
            if (splitdata[0].Equals("SDKExerciser"))
            {
                // The pid is formatted with the invariant culture so the ordinal, case-sensitive
                // comparison matches the digits the server sends.
                return splitdata[1].Equals(pid.ToString(CultureInfo.InvariantCulture));
            }

            return false;
        }


        private string GetConnectResponse()
        {
            // 2) Set up reader and writes for sending messages and receiving response messages.
            _writer = new StreamWriter(PipeStream);
            // On this path the writer and reader use UTF-8 by default, while the legacy path uses
            // UTF-16. Both wrap the same pipe, and Close shuts the pipe without closing them.
            _reader = new StreamReader(PipeStream);
            return _reader.ReadLine();
        }

        private string GetConnectResponseLegacy()
        {

            Stream = new StreamString(PipeStream);
            return Stream.ReadString();
        }
        
        /// <summary>
        /// Sends a message to the named pipe server.
        /// </summary>
        /// <param name="msg">Message to send.</param>
        public void SendMsg(string msg)
        {
            // A message sent before a successful connect, or after the pipe has closed, is dropped
            // without any error.
            if(PipeStream == null ||!PipeStream.IsConnected)
            {
                return;
            }

            if (_useLegacyStream)
            {
                SendMsgLegacy(msg);
                return;
            }

            if(_writer == null)
            {
                return;
            }
            
            // No parsing is done of string, i.e. no Trim. Only replaces NewLine with space.
            _writer.WriteLine(msg.Replace('\n', ' ').Replace('\r', ' '));
            // Flushing after each message lets the server read it at once rather than when the
            // writer's buffer fills.
            _writer.Flush();
        }
        
        private void SendMsgLegacy(string msg)
        {
            if (Stream == null)
            {
                return;
            }

            Stream.WriteString(msg);
        }

        /// <summary>
        /// Reads a message from the named pipe.
        /// </summary>
        /// <returns>The message that was received.</returns>
        public string ReadMsg()
        {
            if(PipeStream == null || !PipeStream.IsConnected)
            {
                return string.Empty;
            }

            if (_useLegacyStream)
            {
                return ReadMsgLegacy();
            }

            // ReadLine returns one line-delimited message, blocking until a line arrives or the
            // pipe closes.
            return _reader != null ? _reader.ReadLine() : string.Empty;
        }
        
        private string ReadMsgLegacy()
        {
            if(Stream == null)
            {
                return string.Empty;
            }
            
            return Stream.ReadString();
        }

        /// <summary>
        /// Closes the named pipe
        /// </summary>
        public void Close()
        {
            if (PipeStream == null)
            {
                return;
            }
            
            // The reader and writer are not flushed or closed here. Text sent through SendMsg has
            // already been flushed.
            PipeStream.Close();
        }
    }
}
