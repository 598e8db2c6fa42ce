using ralroto.Services.Localization;
using Xunit;

namespace Ralroto.Tests.Desktop
{
    public sealed class LocalizationTests
    {
        [Fact]
        public void TextsComeFromTheResourceSetOrTheFallback()
        {
            var provider = new ResourceTextProvider("ralroto.Resources.Globalization");
            Assert.Equal("Done.", provider.GetString("Done", "fallback"));
            Assert.Equal("fallback", provider.GetString("NoSuchText", "fallback"));
            Assert.Equal("Task planner", LocalizationText.Common("TaskPlannerMode", "Task planner"));
        }
    }
}
