/*
 * Entry point of the connector. It sets both console streams to UTF-8, then either runs a one-shot
 * connection check or runs the stdio MCP server bound to a single pipe client. The target process
 * ID comes from --process-id or the RALROTO_PROCESS_ID environment variable. Any exception
 * escaping either path is written to stderr and gives exit code 1.
 */
using System;
using ralroto.Services.Automation;

namespace RALROTO.Mcp
{
    /// <summary>
    /// Starts the local RALROTO MCP connector.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] arguments)
        {
            // The false argument disables the byte order mark, so no BOM bytes precede the first
            // message on the streams.
            Console.InputEncoding =
                new System.Text.UTF8Encoding(false);
            Console.OutputEncoding =
                new System.Text.UTF8Encoding(false);
            try
            {
                // The flag must be the first argument. Whatever follows it is parsed as the
                // process ID options.
                if (arguments.Length > 0 && arguments[0] == "--check-connection")
                {
                    return CheckConnection(arguments);
                }
                using (var client = new AutomationPipeClient(GetProcessId(arguments)))
                {
                    var server = new McpStdioServer(
                        Console.OpenStandardInput(),
                        Console.OpenStandardOutput(),
                        new McpToolCatalog(client));
                    // Blocks until the server loop ends, and only then disposes the client.
                    server.RunAsync().GetAwaiter().GetResult();
                }
                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("[TSFPMCP-004] " + exception.Message);
                return 1;
            }
        }

        private static int CheckConnection(string[] arguments)
        {
            // Drops the flag; for example, ["--check-connection", "--process-id", "42"] becomes
            // ["--process-id", "42"].
            var remaining = new string[arguments.Length - 1];
            Array.Copy(arguments, 1, remaining, 0, remaining.Length);
            using (var client = new AutomationPipeClient(GetProcessId(remaining)))
            using (var timeout = new System.Threading.CancellationTokenSource(
                       TimeSpan.FromSeconds(5)))
            {
                var status = client.SendAsync(
                    new { operation = "status" }, timeout.Token).GetAwaiter().GetResult();
                Console.WriteLine(AutomationJson.Serialize(status));
                // Exit code 0 requires only that the reply has a "ready" key, whatever its value.
                return status.ContainsKey("ready") ? 0 : 1;
            }
        }

        /// <summary>
        /// Returns null when no process is named, in which case the client is constructed without a
        /// specific target.
        /// </summary>
        private static int? GetProcessId(string[] arguments)
        {
            string value = Environment.GetEnvironmentVariable("RALROTO_PROCESS_ID");
            // The command-line option overrides the RALROTO_PROCESS_ID environment variable; any
            // other argument shape is rejected.
            if (arguments.Length == 2 && arguments[0] == "--process-id")
            {
                value = arguments[1];
            }
            else if (arguments.Length != 0)
            {
                throw new ArgumentException(
                    "Usage: RALROTO.Mcp.exe [--process-id <RALROTO process ID>]");
            }
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            int result;
            // For example, "1234" gives 1234, while "0", "-5" or "abc" throw.
            if (!int.TryParse(value, out result) || result <= 0)
            {
                throw new ArgumentException(
                    "RALROTO_PROCESS_ID must be a positive process ID.");
            }
            return result;
        }
    }
}
