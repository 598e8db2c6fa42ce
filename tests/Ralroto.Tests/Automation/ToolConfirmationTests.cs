/*
 * Lists the MCP tools through a pipe client that reaches no desktop, so the bundled catalogue
 * answers, then checks the input schemas of the desktop_ tools. The listing is serialized and read
 * back so that its parts arrive as plain dictionaries and arrays, whatever types ListAsync
 * returns.
 */
extern alias mcp;

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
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
            // Round-tripping through JSON turns the listing into Dictionary and object[] values
            // that can be read by key. The raised MaxJsonLength keeps the serializer's size limit
            // from refusing a long listing.
            var tools = ((object[])((Dictionary<string, object>)json.DeserializeObject(json.Serialize(listed)))["tools"])
                .Cast<Dictionary<string, object>>().Where(tool => ((string)tool["name"]).StartsWith("desktop_")).ToList();
            var delete = (Dictionary<string, object>)tools.Single(tool => (string)tool["name"] == "desktop_ralroto_delete_custom_materials")["inputSchema"];

            // The count covers only names that start with desktop_, so adding or removing such a
            // tool in the catalogue means changing 130.
            Assert.Equal(130, tools.Count);
            Assert.All(tools, tool => Assert.True(((Dictionary<string, object>)tool["inputSchema"]).ContainsKey("properties"), (string)tool["name"]));
            Assert.Equal("array", ((Dictionary<string, object>)((Dictionary<string, object>)delete["properties"])["material_names"])["type"]);
            Assert.Equal(new object[] { "material_names" }, delete["required"]);
        }
    }
}
