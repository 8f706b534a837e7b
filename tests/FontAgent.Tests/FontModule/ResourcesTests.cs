namespace FontAgent.Tests.FontModule
{
    using System.Reflection;
    using Xunit;

    /// <summary>
    /// The texts of the font panes' dialogs (the activation and tag confirmations, the delete
    /// confirmation, sharing) are read by the module's generated resource class. The panes and
    /// their view models hold WPF types and fonts (FaFont) and cannot be loaded under Mono.
    /// </summary>
    public class ResourcesTests
    {
        private static string Read(string key)
        {
            var resources = typeof(global::FontModule.FontsModule).Assembly.GetType("FontModule.Properties.Resources");
            return (string)resources.GetProperty(key, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        [Fact]
        public void TheDialogTextsAreFoundUnderTheNameTheResourceClassReads()
        {
            Assert.Equal("Font Agent Pro", Read("FontAgentHeader"));
            Assert.StartsWith("You are attempting to remove the following font", Read("DeleteFontConfirmation"));
        }
    }
}
