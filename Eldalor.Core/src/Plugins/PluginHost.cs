/*
 * Describes one host entry of the plug-in manifest as a data contract with no behaviour of its
 * own.
 */
namespace Eldalor.Core.Plugins
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// One host application of the plug-in, as listed in the manifest PluginHosts.json.
    /// </summary>
    [DataContract]
    public class PluginHost
    {
        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public string ApplicationDirectory { get; set; }

        [DataMember]
        public string PluginDirectory { get; set; }

        [DataMember]
        public string Container { get; set; }

        [DataMember]
        public string StagedPath { get; set; }

        /// <summary>
        /// Deserialization does not run constructors, so this list stays null when the entry has no
        /// Files member.
        /// </summary>
        [DataMember]
        public List<string> Files { get; set; }
    }
}
