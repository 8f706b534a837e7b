namespace MainToolbarModule.Logic
{
    /// <summary>
    /// The managed-client settings the server returns from /json/clientSetting. Json.NET matches
    /// the reply's camel-case names to these properties.
    /// </summary>
    public class ClientSettings
    {
        public string AuthenticationServerUrl { get; set; }

        public bool IsManagedClient { get; set; }

        public int SyncIntervalInHours { get; set; }

        /// <summary>
        /// Sent as text ("true" or "false").
        /// </summary>
        public string HideSystemFonts { get; set; }

        public LoginMethod LoginMethod { get; set; }
    }
}
