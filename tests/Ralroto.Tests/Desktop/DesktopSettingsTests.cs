using System;
using System.Collections.Generic;
using ralroto.Properties;
using ralroto.Services.Chat;
using Xunit;

namespace Ralroto.Tests.Desktop
{
    public sealed class DesktopSettingsTests
    {
        [Fact]
        public void DefaultSettingsKeepServersOnThisMachineAndAskBeforeAssistantTools()
        {
            // The declared defaults: what a test saved before (Mono writes unread values empty) does not count.
            var chatServer = new Uri((string)Settings.Default.Properties["chat_api_base_url"].DefaultValue);
            Assert.True(chatServer.IsLoopback);
            Assert.Equal("/api/v1/models", new Uri(chatServer + "/models").AbsolutePath);
            Assert.False(AssistantAccessPolicy.HasFullAccess);
        }

        [Fact]
        public void ServerJsonIsReadLeniently()
        {
            var data = new Dictionary<string, object>
            {
                { "flag", "true" },
                { "count", "x" },
                { "items", new object[] { new Dictionary<string, object> { { "id", 4 } }, 5, null } }
            };

            Assert.True(data.GetBool("flag"));
            Assert.Null(data.GetNullableInt("count"));
            Assert.Equal(0, data.GetInt("missing"));
            Assert.Equal(4, Assert.Single(data.GetObjectList("items")).GetInt("id"));
            Assert.Empty(data.GetObject("flag"));
        }
    }
}
