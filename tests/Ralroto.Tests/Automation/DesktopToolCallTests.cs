using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Services.Automation;
using ralroto.Services.Chat;
using Xunit;

namespace Ralroto.Tests.Automation
{
    // DesktopAutomationSession hands each call to the main window's dispatcher (a WPF window, not
    // run here); what it does there is done below in the same order.
    public sealed class DesktopToolCallTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-tools-" + Guid.NewGuid().ToString("N"));
        private readonly ChatDesktopToolService tools = new ChatDesktopToolService(new ChatImageAttachmentService());

        public DesktopToolCallTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private ChatToolResultData Call(string name, Dictionary<string, object> arguments, bool userConfirms = false)
        {
            AutomationCatalog catalog = DesktopToolCatalogService.Current.GetCatalog();
            Dictionary<string, object> definition;
            catalog.Tools.TryGetValue(name, out definition);
            var request = new ChatToolRequest
            {
                RequestId = "session",
                ToolCallId = Guid.NewGuid().ToString("N"),
                Tool = definition == null ? name : definition.GetString("name"),
                Category = definition == null ? "windows" : definition.GetString("category"),
                ExecutionTarget = "desktop",
                Title = definition == null ? name : definition.GetString("title"),
                ConfirmationPolicy = definition == null ? "never" : definition.GetString("confirmation_policy"),
                RequiresConfirmation = definition != null && definition.GetBool("requires_confirmation"),
                Arguments = arguments
            };
            ChatToolCatalog validation = ChatToolCatalog.FromApiData(catalog.Data, catalog.Data);
            ChatToolExecutionContext context = tools.CreateExecutionContext(request);
            // The answer of the confirmation dialog, when the context asks for one.
            context.WasConfirmedByUser = context.WasConfirmedByUser || userConfirms;
            return tools.ExecuteAsync(request, context, validation, CancellationToken.None).GetAwaiter().GetResult();
        }

        private static Dictionary<string, object> Args(params object[] pairs)
        {
            var result = new Dictionary<string, object>();
            for (int index = 0; index < pairs.Length; index += 2) result[(string)pairs[index]] = pairs[index + 1];
            return result;
        }

        private static string Error(ChatToolResultData result)
        {
            return (string)result.Error["message"];
        }

        [Fact]
        public void WindowsFileToolListsTheFolderTheUserAllowed()
        {
            File.WriteAllText(Path.Combine(folder, "part.txt"), "x");

            ChatToolResultData selected = Call("desktop_windows_file_system", Args("action", "select_folder", "path", folder), userConfirms: true);
            ChatToolResultData listed = Call("desktop_windows_file_system", Args("action", "list", "path", folder));

            Assert.Equal("completed", selected.Status);
            Assert.Equal("completed", listed.Status);
            var entry = (Dictionary<string, object>)Assert.Single((object[])listed.Result["entries"]);
            Assert.Equal("part.txt", entry["name"]);
        }

        [Fact]
        public async Task SolidWorksToolAnswersWithItsErrorWhenNoneRuns()
        {
            // Run as the session runs it, inside its operation, which turns a throw into a failure.
            var queue = new AutomationOperationQueue();
            AutomationOperation operation;
            queue.TryEnqueue((op, token) =>
            {
                ChatToolResultData result = Call("desktop_solidworks_get_version", null);
                return Task.FromResult<object>(new Dictionary<string, object> { { "status", result.Status }, { "result", result.Result }, { "error", result.Error } });
            }, CancellationToken.None, out operation);
            var reply = AutomationJson.Parse(AutomationJson.Serialize(await queue.GetInitialResultAsync(operation)));

            Assert.Equal("failed", reply["status"]);
            Assert.NotEmpty((string)((Dictionary<string, object>)reply["error"])["message"]);
        }

        [Fact]
        public void UnknownToolAnswersWithItsError()
        {
            ChatToolResultData result = Call("desktop_windows_format_disk", Args("drive", "C"));

            Assert.Equal("failed", result.Status);
            Assert.Equal("Tool is not in the backend catalog.", Error(result));
        }

        [Fact]
        public void RalColorToolAnswersTheBundledColourAndTheErrorOfAnUnknownCode()
        {
            ChatToolResultData known = Call("desktop_ralroto_resolve_ral_color", Args("code", "RAL 3020"));
            ChatToolResultData unknown = Call("desktop_ralroto_resolve_ral_color", Args("code", "RAL 3999"));

            Assert.Equal("completed", known.Status);
            Assert.Equal("Traffic red", known.Result["name"]);
            Assert.Equal("#CC0605", known.Result["hex"]);
            Assert.Equal("failed", unknown.Status);
            Assert.Equal("[RALCOLOR-001] RAL 3999 is not present in the bundled ral_classic palette.", Error(unknown));
        }

        [Fact]
        public void FileToolRefusesPathsOutsideTheAllowedFolders()
        {
            ChatToolResultData result = Call("desktop_windows_file_system", Args("action", "list", "path", folder));

            Assert.Equal("failed", result.Status);
            Assert.Contains("select_folder", Error(result));
        }

        [Fact]
        public void DeleteRunsOnlyAfterTheUserConfirms()
        {
            string file = Path.Combine(folder, "old.txt");
            File.WriteAllText(file, "x");
            Call("desktop_windows_file_system", Args("action", "select_folder", "path", folder), userConfirms: true);
            var delete = Args("action", "delete", "paths", new object[] { file }, "permanent", true);

            Assert.Equal("failed", Call("desktop_windows_file_system", delete).Status);
            Assert.True(File.Exists(file));
            Assert.Equal("completed", Call("desktop_windows_file_system", delete, userConfirms: true).Status);
            Assert.False(File.Exists(file));
        }
    }
}
