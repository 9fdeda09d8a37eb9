// Stand-in for the program's OWP feature (FeatureOwp): its scripts read the OWP state and PIN from
// the NetworkNode stand-in, and the initialization result that names the device's script.
using System;
using System.Collections.Generic;
using System.Data;
using CommLayer;
using CommLayer.InterfaceProxy;
using FeatureGenerics;
using FeatureGenerics.Scripts;
using FeaturesHandler;
using NetworkLayout;

namespace FeatureOwp
{
    public class FeatureOwp
    {
        /// <summary>
        /// The V1 script for OWP_V0 and OWP_V1 script names, a V2 script for the later ones.
        /// </summary>
        public OwpScript GetScript(string scriptName, ICommunicationManager commManager)
        {
            var version = int.Parse(scriptName.Split('_')[1].Substring(1));
            return version < 2 ? new OwpScriptV1() : new OwpScriptV2();
        }
    }

    public class OwpScript
    {
        private readonly Dictionary<string, DataTable> _data = new Dictionary<string, DataTable>();

        public event EventHandler<FeatureEventArgs> FeatureReceived;

        /// <summary>
        /// A one-row table of the last value read under that name, or null before one was read.
        /// </summary>
        public DataTable GetData(string name)
        {
            DataTable table;
            return _data.TryGetValue(name, out table) ? table : null;
        }

        public void ReadPassword(NetworkNode node)
        {
            Read(node, FeatureSet.Owp.Password, node.Pin);
        }

        protected void Read(NetworkNode node, string name, object value)
        {
            if (node.Answers)
            {
                var table = new DataTable();
                table.Columns.Add(name, typeof(object));
                table.Rows.Add(value);
                _data[name] = table;
            }

            FeatureReceived?.Invoke(this, new FeatureEventArgs(node.Answers));
        }
    }

    public class OwpScriptV1 : OwpScript
    {
        public void ReadEnabled(NetworkNode node)
        {
            Read(node, FeatureSet.Owp.Enabled, node.OwpEnabled);
        }
    }

    public class OwpScriptV2 : OwpScriptV1
    {
        public void ReadEnabledFeatures(NetworkNode node)
        {
            Read(node, FeatureSet.Owp.EnabledFeatures, node.OwpEnabledFeatureIds);
        }
    }

    public class OwpInitializeEventArgs : StatusEventArgs
    {
        public OwpInitializeEventArgs(FeatureResult featureResult)
            : base(true, false)
        {
            FeatureResult = featureResult;
        }

        public FeatureResult FeatureResult { get; private set; }
    }
}
