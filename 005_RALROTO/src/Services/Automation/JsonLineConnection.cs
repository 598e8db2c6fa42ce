/*
 * Reads and writes newline-delimited JSON messages over a pair of streams, using strict UTF-8 and
 * a per-message size cap. ReadAsync keeps unread bytes in a buffer between calls, so reads share
 * state and must not overlap. WriteAsync serializes its callers through its own semaphore.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ralroto.Services.Automation
{
    internal sealed class JsonLineConnection
    {
        /// <summary>
        /// Writes no byte order mark, and invalid UTF-8 throws instead of becoming replacement
        /// characters.
        /// </summary>
        private static readonly Encoding Encoding =
            new UTF8Encoding(false, true);
        private readonly Stream input;
        private readonly Stream output;
        private readonly byte[] buffer = new byte[8192];
        private readonly SemaphoreSlim writeGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// offset..count is the unread part of buffer, kept across calls.
        /// </summary>
        private int offset;
        private int count;

        public JsonLineConnection(Stream input, Stream output)
        {
            this.input = input;
            this.output = output;
        }

        public async Task<string> ReadAsync(CancellationToken token)
        {
            using (var message = new MemoryStream())
            {
                while (true)
                {
                    if (offset == count)
                    {
                        count = await input.ReadAsync(
                            buffer, 0, buffer.Length, token)
                            .ConfigureAwait(false);
                        offset = 0;
                        if (count == 0)
                        {
                            // End of input between messages returns null; end of input in the
                            // middle of a message is an error.
                            if (message.Length != 0)
                                throw new IOException("Incomplete JSON message.");
                            return null;
                        }
                    }
                    // Example: buffer holds the four bytes {, }, newline, { with offset 0 and
                    // count 4. end is 2 and length 2, so {} is returned and offset becomes 3, and
                    // the last { begins the next message.
                    var end = Array.IndexOf(
                        buffer, (byte)'\n', offset, count - offset);
                    var length = (end < 0 ? count : end) - offset;
                    if (message.Length + length >
                        AutomationJson.MaximumMessageBytes)
                        throw new IOException("JSON message exceeds the size limit.");
                    message.Write(buffer, offset, length);
                    offset += length + (end >= 0 ? 1 : 0);
                    // A carriage return before the newline is stripped, so CRLF-terminated lines
                    // are accepted.
                    if (end >= 0)
                        return Encoding.GetString(
                            message.GetBuffer(), 0, (int)message.Length)
                            .TrimEnd('\r');
                }
            }
        }

        public async Task WriteAsync(object value, CancellationToken token)
        {
            var bytes = Encoding.GetBytes(
                AutomationJson.Serialize(value) + "\n");
            // Checked before taking the gate, so an oversized message never blocks other writers.
            if (bytes.Length > AutomationJson.MaximumMessageBytes)
                throw new IOException("JSON response exceeds the size limit.");
            // Messages are written and flushed one at a time, so lines from concurrent callers
            // never interleave.
            await writeGate.WaitAsync(token).ConfigureAwait(false);
            try
            {
                await output.WriteAsync(bytes, 0, bytes.Length, token)
                    .ConfigureAwait(false);
                await output.FlushAsync(token).ConfigureAwait(false);
            }
            finally
            {
                writeGate.Release();
            }
        }
    }
}
