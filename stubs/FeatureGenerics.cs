// Stand-in for the program's generic feature types (FeatureGenerics and its Scripts, DataHandler
// and InterfaceFunctions): script results, script events, the OWP data and a feature's view model.
using System;
using System.Collections.Generic;

namespace FeatureGenerics
{
    /// <summary>
    /// The name of a feature script to run next.
    /// </summary>
    public class FeatureResult
    {
        public static readonly FeatureResult DataReadFailed = new FeatureResult(string.Empty);

        public FeatureResult(string featureScript)
        {
            FeatureScript = featureScript;
        }

        public string FeatureScript { get; private set; }

        public int Length
        {
            get { return FeatureScript.Length; }
        }
    }
}

namespace FeatureGenerics.Scripts
{
    public class FeatureEventArgs : EventArgs
    {
        public FeatureEventArgs(bool result)
        {
            Result = result;
        }

        /// <summary>
        /// True when the device answered.
        /// </summary>
        public bool Result { get; private set; }
    }
}

namespace FeatureGenerics.DataHandler
{
    public class OemWriteProtection
    {
        public string Password { get; set; }
    }
}

namespace FeatureGenerics.InterfaceFunctions
{
    public class FeatureViewModel
    {
        public int FeatureVersion { get; set; }
        public bool FeatureEnabled { get; set; }

        /// <summary>
        /// Ids of the features that the device holds OWP-protected.
        /// </summary>
        public List<string> EnabledFeatures { get; set; }
    }
}
