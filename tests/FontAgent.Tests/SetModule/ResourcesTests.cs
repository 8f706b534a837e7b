namespace FontAgent.Tests.SetModule
{
    using System.Reflection;
    using Xunit;

    /// <summary>
    /// The headers and texts of the set panes' dialogs (activation, sharing, the Type 1 import
    /// confirmation) are read by the module's generated resource class.
    /// </summary>
    public class ResourcesTests
    {
        private static string Read(string key)
        {
            var resources = typeof(global::SetModule.SetModule).Assembly.GetType("SetModule.Properties.Resources");
            return (string)resources.GetProperty(key, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        [Fact]
        public void TheDialogTextsAreFoundUnderTheNameTheResourceClassReads()
        {
            Assert.Equal("Cloud Import", Read("FontAgentHeader"));
            Assert.Equal("Attempting Cloud service sharing", Read("SharingStarted"));
        }
    }
}
