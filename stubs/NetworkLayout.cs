// Stand-in for the device at a node's address (NetworkLayout): what it answers with and the access
// level last set on it.
using System.Collections.Generic;
using CapabilitiesModule;

namespace NetworkLayout
{
    public class NetworkNode
    {
        /// <summary>
        /// False for a device that does not answer on the link.
        /// </summary>
        public bool Answers { get; set; } = true;

        public bool Initialized { get; set; }

        /// <summary>
        /// Version of the device's OWP feature; null for a device without one.
        /// </summary>
        public int? OwpVersion { get; set; }

        public bool OwpEnabled { get; set; }

        public List<string> OwpEnabledFeatureIds { get; set; } = new List<string>();

        /// <summary>
        /// The OWP PIN as decimal text.
        /// </summary>
        public string Pin { get; set; }

        public AccessLevel AccessLevel { get; set; }
    }
}
