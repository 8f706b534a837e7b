namespace FontAgent.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using ServerContext;
    using Utilities;
    using Xunit;

    /// <summary>
    /// The transport every server call goes through, against the server stand-in on a free
    /// loopback port.
    /// </summary>
    public class WebServicesTests : IDisposable
    {
        private readonly FAServer.Server server = new FAServer.Server();

        public WebServicesTests()
        {
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public async Task AServerErrorIsRetriedThenThrown()
        {
            var web = new WebServices(server.BaseAddress);
            // The server stores the first object, then refuses the second, which names no class:
            // each attempt writes the first object again.
            var objects = new object[] { new { objectClassName = "FATag", gid = "T1", stringValue = "Serif" }, new { gid = "T2" } };
            var context = new Dictionary<string, string>
            {
                ["objects"] = Convert.ToBase64String(CompressionUtilities.Zipped(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objects))))
            };

            var error = await Assert.ThrowsAsync<Exception>(() => web.InsertObjects(context));

            Assert.Equal("Object without objectClassName", error.Message);
            var stored = JArray.Parse(await web.FetchObjects(new Dictionary<string, object> { ["iddURL"] = "FATag:gid:T1" }));
            Assert.Equal("4", (string)stored.Single()["rowVersion"]);
        }
    }
}
