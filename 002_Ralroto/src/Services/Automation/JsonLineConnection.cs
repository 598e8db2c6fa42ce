/*
 * Exchanges newline-delimited JSON messages over a pair of streams. ReadAsync builds one line at a
 * time from an 8 KB buffer whose unread part, from offset to count, carries over between calls, so
 * reads must not overlap. WriteAsync serializes the value, appends "\n" and writes under a
 * semaphore so that concurrent writers never interleave.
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
        /// The strict UTF-8 encoding throws on invalid bytes instead of substituting them, and it
        /// writes no byte order mark.
        /// </summary>
        private static readonly Encoding Encoding = new UTF8Encoding(false, true);
        private readonly Stream input, output;
        private readonly byte[] buffer = new byte[8192];
        private readonly SemaphoreSlim writeGate = new SemaphoreSlim(1, 1);
        private int offset, count;

        public JsonLineConnection(Stream input, Stream output)
        {
            this.input = input;
            this.output = output;
        }

        public async Task<string> ReadAsync(CancellationToken token)
        {
            using (var message = new MemoryStream())
            {
                int newline;
                do
                {
                    if (offset == count)
                    {
                        count = await input.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
                        offset = 0;
                        // End of stream with nothing collected returns null as a clean close; end
                        // of stream with partial data is an error.
                        if (count == 0) return message.Length == 0 ? null : throw new IOException("Incomplete JSON message.");
                    }
                    // For example, if the buffer holds "{}\n{" with offset 0 and count 4, the
                    // newline is at 2 and the length is 2. The offset then moves to 3, past the
                    // newline, which leaves "{" for the next call.
                    newline = Array.IndexOf(buffer, (byte)10, offset, count - offset);
                    int length = (newline < 0 ? count : newline) - offset;
                    if (message.Length + length > AutomationJson.MaximumMessageBytes)
                        throw new IOException("JSON message exceeds the size limit.");
                    message.Write(buffer, offset, length);
                    offset += length + (newline >= 0 ? 1 : 0);
                } while (newline < 0);
                // Trimming '\r' also accepts CRLF line endings; GetBuffer decodes without copying
                // the stream contents.
                return Encoding.GetString(message.GetBuffer(), 0, (int)message.Length).TrimEnd('\r');
            }
        }

        public async Task WriteAsync(object value, CancellationToken token)
        {
            byte[] bytes = Encoding.GetBytes(AutomationJson.Serialize(value) + "\n");
            // The size check runs before the gate is taken, so an oversized message never holds up
            // other writers.
            if (bytes.Length > AutomationJson.MaximumMessageBytes)
                throw new IOException("JSON response exceeds the size limit.");
            await writeGate.WaitAsync(token).ConfigureAwait(false);
            try
            {
                await output.WriteAsync(bytes, 0, bytes.Length, token).ConfigureAwait(false);
                await output.FlushAsync(token).ConfigureAwait(false);
            }
            finally { writeGate.Release(); }
        }
    }
}
