/*
 * Exercises the single shared RayFlow connector against a folder-backed server. Each test instance
 * creates a fresh temp folder containing a prj/pkg subtree, and Dispose deletes it recursively.
 * One test signs in with a non-empty password and pushes a file into the package folder. The other
 * checks that an empty password leaves the connector signed out with no project or package.
 */
using System;
using System.IO;
using LorraVo.Core.Services.RayFlow;
using Xunit;

namespace LorraVo.Tests.RayFlow
{
    /// <summary>
    /// The connector against the stand-in server: a temp folder holding project "prj" with package "pkg".
    /// Tests that use the connector's single instance join the "RayFlow" collection, so they do not run in parallel.
    /// </summary>
    [Collection("RayFlow")]
    public class RayFlowConnectorServiceTests : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" format (32 hex digits, no hyphens) keeps each test's server folder
        /// distinct.
        /// </summary>
        private readonly string server = Path.Combine(Path.GetTempPath(), "rayflow-" + Guid.NewGuid().ToString("N"));

        public RayFlowConnectorServiceTests()
        {
            Directory.CreateDirectory(Path.Combine(this.server, "prj", "pkg"));
        }

        public void Dispose()
        {
            Directory.Delete(this.server, true);
        }

        [Fact]
        public void SilentModeSignInPushesFileIntoPackage()
        {
            var connector = RayFlowConnectorService.Instance;
            connector.Initialize("user", "secret", "prj", "pkg", new Uri(this.server).AbsoluteUri);
            Assert.True(connector.IsAuthenticated);
            Assert.Equal("user", connector.UserName);
            Assert.Equal("prj", connector.PreferredProject.Id);

            var report = Path.Combine(this.server, "report.pdf");
            File.WriteAllText(report, "report");
            // A null depot is passed; the assertion shows the file lands directly in prj/pkg under
            // its own name.
            connector.PushFileToRayflow(report, connector.CurrentPackage, null);
            Assert.Equal("report", File.ReadAllText(Path.Combine(this.server, "prj", "pkg", "report.pdf")));
        }

        [Fact]
        public void EmptyPasswordIsRefusedWithoutProjectOrPackage()
        {
            var connector = RayFlowConnectorService.Instance;
            connector.Initialize("user", string.Empty, "prj", "pkg", this.server);
            Assert.False(connector.IsAuthenticated);
            Assert.Null(connector.PreferredProject);
            Assert.Null(connector.CurrentPackage);
        }
    }
}
