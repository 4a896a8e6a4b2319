/*
 * Frames UTF-16 strings on a stream with a two-byte big-endian length, so both pipe ends read
 * whole messages. It also supplies the lower-case SHA-256 hex answer that the pipe handshake
 * compares.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Pipe_Client
{
    /// <summary>
    /// Reads and writes strings on a stream, each one prefixed by its length in two bytes.
    /// </summary>
    class StreamString
    {
        private Stream ioStream;
        private UnicodeEncoding streamEncoding = new UnicodeEncoding();

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
        }

        public string ReadString()
        {
            int high = ioStream.ReadByte();
            int low = ioStream.ReadByte();
            if (high < 0 || low < 0)
                throw new EndOfStreamException();
            // For example, high 1 and low 44 give 300 bytes, which is 150 UTF-16 characters.
            byte[] inBuffer = new byte[high * 256 + low];
            int read = 0;
            // Read may return fewer bytes than asked, so the loop runs until the buffer is full. A
            // zero read means the peer closed in mid-message.
            while (read < inBuffer.Length)
            {
                int n = ioStream.Read(inBuffer, read, inBuffer.Length - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            // Longer payloads are cut to 65535 bytes, the most the two-byte prefix can state.
            int len = Math.Min(outBuffer.Length, UInt16.MaxValue);
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();
            // The returned count includes the two prefix bytes, so it is never 0.
            return len + 2;
        }

        /// <summary>
        /// The client's answer to the server's handshake token; both ends compute it the same way.
        /// </summary>
        public string getpublickTokenHash(string token)
        {
            StringBuilder sb = new StringBuilder();
            using (SHA256 sha = SHA256.Create())
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(token)))
                    sb.Append(b.ToString("x2"));
            // The result is 32 hash bytes as two hex digits each, giving 64 characters.
            return sb.ToString();
        }
    }
}
