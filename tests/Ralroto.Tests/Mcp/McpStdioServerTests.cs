/*
 * Tests the MCP stdio server and its tool catalog over in-memory streams, and over a real named
 * pipe. Run joins the request lines into one newline-separated input stream, runs the server until
 * the input ends, and parses each output line as one reply. Notifications get no reply, so they
 * leave no entry in that list. Result and Structured reach into a reply's result and its
 * structuredContent. One test plays the desktop end of the pipe on its own thread, and another
 * starts the built server assembly under mono to check its exit code.
 */
extern alias mcp;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using mcp::RALROTO.Mcp;
using Xunit;
using PipeIdentity = mcp::ralroto.Services.Automation.AutomationPipeIdentity;

namespace Ralroto.Tests.Mcp
{
    public sealed class McpStdioServerTests
    {
        // No desktop listens under this id, so every desktop call fails at once.
        private const int NoDesktop = int.MaxValue;
        /// <summary>
        /// The initialize request with id 1 that the tests reuse. RequestErrorsGetTheirJsonRpcCodes
        /// replaces the text ":1," to resend it with id 3.
        /// </summary>
        private const string Initialize = "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"params\":{\"protocolVersion\":\"2025-06-18\"}}";
        private const string Initialized = "{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}";

        [Fact]
        public void ServerAnswersInitializeListAndLocalTools()
        {
            // With NoDesktop, only the tools answered without the desktop, the connection status
            // and the category list, are expected to succeed.
            var replies = Run(NoDesktop, Initialize, Initialized,
                "{\"jsonrpc\":\"2.0\",\"id\":2,\"method\":\"tools/list\"}",
                "{\"jsonrpc\":\"2.0\",\"id\":3,\"method\":\"tools/call\",\"params\":{\"name\":\"ralroto_list_tool_categories\"}}",
                "{\"jsonrpc\":\"2.0\",\"id\":4,\"method\":\"tools/call\",\"params\":{\"name\":\"ralroto_get_connection_status\",\"arguments\":{}}}");

            // The server echoes back the protocol version that the client asked for.
            Assert.Equal("2025-06-18", Result(replies[0])["protocolVersion"]);
            var names = ((object[])Result(replies[1])["tools"]).Select(tool => (string)((Dictionary<string, object>)tool)["name"]).ToArray();
            Assert.Contains("desktop_solidworks_get_version", names);
            // The five local tools come last in the list, after the desktop tools, in exactly this
            // order.
            Assert.Equal(new[] { "ralroto_get_connection_status", "ralroto_list_tool_categories", "ralroto_reset_session", "ralroto_get_operation_status", "ralroto_cancel_operation" }, names.Skip(names.Length - 5));
            var categories = (object[])Structured(replies[2])["categories"];
            Assert.Contains(categories, category => (string)((Dictionary<string, object>)category)["code"] == "solidworks");
            // With no desktop, the status call is still a normal result with isError false, and it
            // reports connected as false.
            Assert.Equal(false, Result(replies[3])["isError"]);
            Assert.Equal(false, Structured(replies[3])["connected"]);
        }

        [Fact]
        public void RequestErrorsGetTheirJsonRpcCodes()
        {
            // Of the ten lines, eight fail. The valid initialize and the initialized notification
            // give no error reply.
            var replies = Run(NoDesktop, "{bad", "[1]",
                "{\"jsonrpc\":\"2.0\",\"id\":2,\"method\":\"tools/list\"}", Initialize, Initialize.Replace(":1,", ":3,"), Initialized,
                "{\"jsonrpc\":\"2.0\",\"id\":4,\"method\":\"resources/list\"}",
                "{\"jsonrpc\":\"2.0\",\"id\":5,\"method\":\"tools/call\",\"params\":{\"name\":\"desktop_unknown\"}}",
                "{\"jsonrpc\":\"2.0\",\"id\":6,\"method\":\"tools/call\",\"params\":{\"name\":\"ralroto_list_tool_categories\",\"arguments\":{\"x\":1}}}",
                "{\"jsonrpc\":\"2.0\",\"id\":5,\"method\":\"ping\"}");

            var codes = replies.Where(reply => reply.ContainsKey("error"))
                .Select(reply => ((Dictionary<string, object>)reply["error"])["code"]);
            // The codes come in this order: bad JSON gives -32700, and a bare array gives -32600.
            // tools/list before initialize gives -32002, and a second initialize gives -32600. An
            // unknown method gives -32601. An unknown tool and an unexpected argument both give
            // -32602, and a ping that reuses id 5 gives -32600.
            Assert.Equal(new object[] { -32700, -32600, -32002, -32600, -32601, -32602, -32602, -32600 }, codes);
        }

        [Fact]
        public async Task DesktopToolCallReachesTheDesktopAndKeepsThePendingOperation()
        {
            // The pipe name comes from this test process's id, and the client below is given the
            // same id.
            int processId = Process.GetCurrentProcess().Id;
            using (var desktop = new NamedPipeServerStream(PipeIdentity.GetName(processId), PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                string request = null;
                // A plain thread plays the desktop. It reads one request line and answers with one
                // newline-terminated pending reply that carries operation op1.
                var server = new Thread(() =>
                {
                    desktop.WaitForConnection();
                    request = new StreamReader(desktop).ReadLine();
                    byte[] reply = Encoding.UTF8.GetBytes("{\"status\":\"pending\",\"operation\":{\"operation_id\":\"op1\",\"state\":\"queued\"},\"error\":null}\n");
                    desktop.Write(reply, 0, reply.Length);
                    desktop.Flush();
                });
                server.Start();

                object result;
                using (var client = new AutomationPipeClient(processId))
                {
                    // The tool call goes over the pipe as an execute operation. The result holds
                    // the desktop's pending state and operation id, not a finished answer.
                    result = await new McpToolCatalog(client).CallAsync(new Dictionary<string, object> { ["name"] = "desktop_solidworks_get_version" }, CancellationToken.None);
                }
                // The result object is serialized and parsed back, then wrapped as a reply, so
                // that Structured can read it like server output.
                var structured = Structured(new Dictionary<string, object> { ["result"] = Parse(new JavaScriptSerializer().Serialize(result)) });

                // The join has a five-second limit, so a hung pipe fails the test instead of
                // blocking it.
                Assert.True(server.Join(5000));
                Assert.Contains("\"operation\":\"execute\"", request);
                Assert.Contains("\"name\":\"desktop_solidworks_get_version\"", request);
                Assert.Equal("op1", structured["operation_id"]);
                Assert.Equal("pending", structured["status"]);
            }
        }

        [Fact]
        public void CheckConnectionWithoutDesktopExitsOne()
        {
            // Runs the server assembly under mono with --check-connection, for a process id that
            // no desktop listens on. The process must exit with 1 and write its coded message to
            // standard error.
            var start = new ProcessStartInfo("mono", "\"" + typeof(McpStdioServer).Assembly.Location + "\" --check-connection --process-id " + NoDesktop)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // Standard error is read to the end before WaitForExit, so a full pipe buffer
                // cannot stall the child process.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();

                Assert.Equal(1, process.ExitCode);
                Assert.StartsWith("[TSFPMCP-004] The selected RALROTO instance is not running.", error);
            }
        }

        private static List<Dictionary<string, object>> Run(int processId, params string[] lines)
        {
            // The trailing newline ends the last line, so the server reads it as a complete
            // request.
            var input = new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n"));
            var output = new MemoryStream();
            using (var client = new AutomationPipeClient(processId))
            {
                // RunAsync ends when the input runs out, so Wait returns after every line has been
                // handled.
                new McpStdioServer(input, output, new McpToolCatalog(client)).RunAsync().Wait();
            }
            // Empty entries are dropped, so the trailing newline of the output adds no reply.
            return Encoding.UTF8.GetString(output.ToArray()).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Parse).ToList();
        }

        private static Dictionary<string, object> Parse(string json)
        {
            // MaxJsonLength is raised so that a large tools list is not refused. DeserializeObject
            // gives dictionaries for objects and object arrays for arrays, which is what the casts
            // in the tests rely on.
            return (Dictionary<string, object>)new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json);
        }

        private static Dictionary<string, object> Result(Dictionary<string, object> reply)
        {
            return (Dictionary<string, object>)reply["result"];
        }

        private static Dictionary<string, object> Structured(Dictionary<string, object> reply)
        {
            return (Dictionary<string, object>)Result(reply)["structuredContent"];
        }
    }
}
