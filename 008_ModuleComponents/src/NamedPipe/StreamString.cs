namespace ModuleComponents.NamedPipe
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// Writes messages using the stream encoding
    /// </summary>
    public class StreamString
    {
        private readonly Stream _ioStream;
        private readonly UnicodeEncoding _streamEncoding;

        /// <summary>
        /// Each frame is a two-byte big-endian length followed by that many UTF-16 little-endian
        /// bytes. For example, "Hi" goes out as 00 04 48 00 69 00.
        /// </summary>
        public StreamString(Stream ioStream)
        {
            _ioStream = ioStream;
            _streamEncoding = new UnicodeEncoding();
        }

        /// <summary>
        /// Read data string defined in sent message.
        /// i.e. Connect message read, sent back: SDKExerciser:pid
        /// HeartBeat message, sent back: pid or errorCode
        /// </summary>
        /// <returns>DataString.</returns>
        public string ReadString()
        {
            // ReadByte returns -1 at end of stream. If the first byte is missing, the sum is at
            // most -256 + 255 = -1, so the check below returns empty.
            var b = _ioStream.ReadByte() * 256;
            b += _ioStream.ReadByte();

            // Check that lenght is not exceeded.
            if (b < 0)
            {
                return string.Empty;
            }

            var inBuffer = new byte[b];
            var read = 0;
            while (read < b)
            {
                var n = _ioStream.Read(inBuffer, read, b - read);
                if (n <= 0)
                {
                    break;
                }

                read += n;
            }

            return _streamEncoding.GetString(inBuffer);
        }

        /// <summary>
        /// Writes a message to the named pipe.
        /// </summary>
        /// <param name="outString">The string to send.</param>
        /// <returns>Lenght of the string including added byte offset length.</returns>
        public int WriteString(string outString)
        {
            var outBuffer = _streamEncoding.GetBytes(outString);
            var len = outBuffer.Length;

            // Check that lenght is not exceeded.
            if (len > 0xFFFF)
            {
                // Anything over 65535 bytes is cut to fit the two-byte prefix. Because the limit
                // is odd, the cut always leaves half a UTF-16 character.
                len = 0xFFFF;
            }

            _ioStream.WriteByte((byte)(len / 256));
            _ioStream.WriteByte((byte)(len & 0xFF));

            _ioStream.Write(outBuffer, 0, len);

            _ioStream.Flush();

            // The count uses the full encoded length even after a cut. For example, 70000 bytes
            // reports 70002, although 65537 bytes were written.
            return outBuffer.Length + 2;
        }
    }
}
