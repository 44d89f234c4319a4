/*
 * Reads text from an SSH command output stream bit by bit while the command runs and hands back
 * only whole lines until told to flush. In non-flush mode, ReadAsync passes the new text through
 * SubstringUntilLastMarkInclusive. That method returns everything up to the last NewLine and keeps
 * the rest in readBuffer for the next call. In flush mode, the buffered tail and the new text are
 * returned together and the buffer is cleared.
 */
using Morph.CSContracts.Util;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Ssh
{
    public class SshOutputReader : IDisposable
    {
        private readonly Stream stream;
        private readonly StreamReader streamReader;
        private string readBuffer = String.Empty;//if result doesn't end with NixStringUtils.NewLine, the tail is reserved till the next read operation

        public SshOutputReader(Stream stream)
        {
            if(stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.stream = stream;
            streamReader = new StreamReader(this.stream);
        }

        public void Dispose()
        {
            // Disposing the StreamReader also closes the underlying stream it wraps.
            streamReader.Dispose();
        }

        public async Task<string> ReadAsync(bool flushBuffer = false) 
        {
            string result = string.Empty;
            // The read is skipped when the stream reports no data. The buffer logic below still
            // runs, with an empty string.
            if (stream.Length > 0)
            {
                result = await streamReader.ReadToEndAsync();
            }

            if (!flushBuffer)
            {
                result = SubstringUntilLastMarkInclusive(result, ref readBuffer, NixStringUtils.NewLine);
            }
            else
            {
                // Flushing returns the held-back tail together with the new data and clears
                // the buffer.
                result = readBuffer + result;
                readBuffer = String.Empty;
            }
            
            return result;
        }

        /// <summary>
        /// e.g. substringUntilLastNewLine("asdasdjiojnhr2u8234hnh\r\n") -> "asdasdjiojnhr2u8234hnh\r\n"
        /// e.g. substringUntilLastNewLine("asdasdjiojnhr2u8234hnh\r\nsom") -> "asdasdjiojnhr2u8234hnh\r\n"
        /// e.g. substringUntilLastNewLine("asdasdjiojnhr2u8234hnh\r\nsome") -> "asdasdjiojnhr2u8234hnh\r\n" (saves the tail to buffer)
        /// e.g. substringUntilLastNewLine("asdasdjiojnhr2u8234hnh\r\nsome\r") -> "asdasdjiojnhr2u8234hnh\r\n" (saves the tail to buffer)
        /// </summary>
        public static string SubstringUntilLastMarkInclusive(string str, ref string buffer, string stopMark)
        {
            if(str == null)
            {
                throw new ArgumentNullException(nameof(str));
            }
            if(buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }
            if(stopMark == null)
            {
                throw new ArgumentNullException(nameof(stopMark));
            }

            // The held-back tail is prepended to the new text. For example, buffer "ab", str
            // "c\nde" and stopMark "\n" combine to "abc\nde"; the last mark is at index 3, not at
            // the end, so "abc\n" is returned and "de" is kept in the buffer.
            str = buffer = buffer + str;
            int lastStopMarkIndex = str.LastIndexOf(stopMark);

            // No stop mark at all: the whole combined text stays in the buffer and nothing is
            // returned yet.
            if (lastStopMarkIndex == -1)
            {
                buffer = str;
                return string.Empty;
            }
            if (lastStopMarkIndex != str.Length - stopMark.Length)
            {
                buffer = str.Substring(lastStopMarkIndex + stopMark.Length, str.Length - lastStopMarkIndex - stopMark.Length);
                return str.Substring(0, lastStopMarkIndex + stopMark.Length);
            }

            // The text ends exactly with the mark, so everything is returned and the buffer is
            // emptied.
            buffer = String.Empty;
            return str;
        }
    }
}
