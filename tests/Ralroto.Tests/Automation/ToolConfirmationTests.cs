extern alias mcp;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using ralroto.Models.Chat;
using ralroto.Properties;
using ralroto.Services.Automation;
using ralroto.Services.Chat;
using Xunit;
using McpToolCatalog = mcp::RALROTO.Mcp.McpToolCatalog;
using PipeClient = mcp::RALROTO.Mcp.AutomationPipeClient;

namespace Ralroto.Tests.Automation
{
    public sealed class ToolConfirmationTests
    {
        [Fact]
        public void McpListingGivesEachDesktopToolItsArguments()
        {
            object listed;
            // No desktop listens under this id, so the listing comes from the bundled catalogue.
            using (var client = new PipeClient(int.MaxValue))
            {
                listed = new McpToolCatalog(client).ListAsync(CancellationToken.None).GetAwaiter().GetResult();
            }
            var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var tools = ((object[])((Dictionary<string, object>)json.DeserializeObject(json.Serialize(listed)))["tools"])
                .Cast<Dictionary<string, object>>().Where(tool => ((string)tool["name"]).StartsWith("desktop_")).ToList();
            var delete = (Dictionary<string, object>)tools.Single(tool => (string)tool["name"] == "desktop_ralroto_delete_custom_materials")["inputSchema"];

            Assert.Equal(130, tools.Count);
            Assert.All(tools, tool => Assert.True(((Dictionary<string, object>)tool["inputSchema"]).ContainsKey("properties"), (string)tool["name"]));
            Assert.Equal("array", ((Dictionary<string, object>)((Dictionary<string, object>)delete["properties"])["material_names"])["type"]);
            Assert.Equal(new object[] { "material_names" }, delete["required"]);
        }

        [Fact]
        public void DeletingCustomMaterialsWaitsForTheUserInConfirmMode()
        {
            // Done as DesktopAutomationSession does it before it opens the confirmation dialog.
            bool saved = Settings.Default.assistant_require_confirmation;
            Settings.Default.assistant_require_confirmation = true;
            try
            {
                AutomationCatalog catalog = DesktopToolCatalogService.Current.GetCatalog();
                Dictionary<string, object> definition = catalog.Tools["desktop_ralroto_delete_custom_materials"];
                var request = new ChatToolRequest
                {
                    RequestId = "session",
                    ToolCallId = Guid.NewGuid().ToString("N"),
                    Tool = definition.GetString("name"),
                    Category = definition.GetString("category"),
                    ExecutionTarget = "desktop",
                    Title = definition.GetString("title"),
                    ConfirmationPolicy = definition.GetString("confirmation_policy"),
                    RequiresConfirmation = definition.GetBool("requires_confirmation"),
                    Arguments = new Dictionary<string, object> { { "material_names", new object[] { "Steel A" } } }
                };
                ChatToolValidationResult validation = ChatToolCatalog.FromApiData(catalog.Data, catalog.Data).ValidateDesktopRequest(request);
                ChatToolExecutionContext context = new ChatDesktopToolService(new ChatImageAttachmentService()).CreateExecutionContext(request);

                Assert.True(validation.IsValid, validation.ErrorMessage);
                Assert.True(ChatDesktopToolService.IsConfirmationRequired(validation.Tool, context));
                Assert.Contains("Steel A", context.ConfirmationMessage);
            }
            finally
            {
                Settings.Default.assistant_require_confirmation = saved;
            }
        }
    }
}
