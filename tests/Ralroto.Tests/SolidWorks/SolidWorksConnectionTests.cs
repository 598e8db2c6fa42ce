using ralroto.Models.SolidWorks;
using ralroto.Services;
using ralroto.Services.SolidWorks;
using Xunit;

namespace Ralroto.Tests.SolidWorks
{
    public sealed class SolidWorksConnectionTests
    {
        [Fact]
        public void WithoutARunningSolidWorksTheConnectionReportsNotRunning()
        {
            // No SLDWORKS process runs on this machine.
            SolidWorksConnectionResult connection = SolidWorksConnectionService.ConnectToRunning();

            Assert.False(SolidWorksConnectionService.IsApplicationRunning());
            Assert.False(connection.IsSuccessful);
            Assert.Equal(SolidWorksConnectionFailureReason.ApiUnavailable, connection.FailureReason);
            Assert.Equal(0, connection.ProcessCount);
            // Callers that treat "not running" as no application get null rather than an error.
            Assert.Null(ModelPropertyNameService.GetRunningApplication());
            Assert.Null(SolidWorksConnectionService.GetModelDocument(null, "part.SLDPRT", null, null));
            Assert.False(new SolidWorksConnectionDiagnosticService().IsReportableFailure(connection));
        }
    }
}
