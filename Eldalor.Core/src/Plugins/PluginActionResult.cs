namespace Eldalor.Core.Plugins
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The outcome of installing or removing the plug-in of one host.
    /// </summary>
    [DataContract]
    public class PluginActionResult
    {
        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool Applicable { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public string Destination { get; set; }

        [DataMember]
        public string Error { get; set; }
    }
}
