// Stand-in for the program's features handler (FeaturesHandler, its FeatureFactories,
// InterfaceFunctions and MasterFeatureHandler): feature settings and infos, the OWP feature's
// names, and a master handler that runs an info's OWP script against the device node.
using System;
using System.Collections.Generic;
using System.Linq;
using CommLayerInterface;
using DeviceLayerInterface;
using FeatureGenerics;
using FeatureGenerics.InterfaceFunctions;
using FeatureGenerics.Scripts;
using FeatureOwp;
using NetworkLayout;
using Utility;

namespace FeaturesHandler
{
    public interface IFeatureSettings
    {
        string FeatureId { get; }
        int FeatureVersion { get; }
    }

    /// <summary>
    /// A feature as the project configures it.
    /// </summary>
    public class FeatureSettings : IFeatureSettings
    {
        public string FeatureId { get; set; }
        public int FeatureVersion { get; set; }
        public bool Selected { get; set; }
        public bool IsOemWriteProtectable { get; set; }
    }

    public interface IFeatureInfo
    {
        IFeatureSettings Feature { get; }
        bool Selected { get; }
        bool IsOemWriteProtectable { get; }
        FeatureViewModel ViewModel { get; }

        /// <summary>
        /// The script and node given by InitDataHandlerScript.
        /// </summary>
        OwpScript Script { get; set; }
        NetworkNode Node { get; set; }
    }

    public class FeatureInfo : IFeatureInfo
    {
        public FeatureInfo(FeatureSettings feature)
        {
            Feature = feature;
            Selected = feature.Selected;
            IsOemWriteProtectable = feature.IsOemWriteProtectable;
        }

        public IFeatureSettings Feature { get; private set; }
        public bool Selected { get; private set; }
        public bool IsOemWriteProtectable { get; private set; }
        public FeatureViewModel ViewModel { get; } = new FeatureViewModel();
        public OwpScript Script { get; set; }
        public NetworkNode Node { get; set; }
    }

    public static class FeatureSet
    {
        public static class Owp
        {
            public const string FeatureId = "Owp";
            public const string Enabled = "OwpEnabled";
            public const string EnabledFeatures = "OwpEnabledFeatures";
            public const string Password = "OwpPassword";
        }
    }

    public interface IFeaturesHandlerInitializers
    {
        void InitDataHandlerScript(IDevice device, IFeatureInfo featureInfo, string featureScript);
    }

    public class FeaturesHandlerInitializers : IFeaturesHandlerInitializers
    {
        public void InitDataHandlerScript(IDevice device, IFeatureInfo featureInfo, string featureScript)
        {
            featureInfo.Script = new FeatureOwp.FeatureOwp().GetScript(featureScript, null);
            featureInfo.Node = device.Node;
        }
    }
}

namespace FeaturesHandler.InterfaceFunctions
{
    public interface IFeatureFactory
    {
        List<IFeatureInfo> InitializeFeatures(List<IFeatureSettings> features, IDevice device);
    }
}

namespace FeaturesHandler.FeatureFactories
{
    using FeaturesHandler.InterfaceFunctions;

    public static class FeatureFactoryFactory
    {
        public static IFeatureFactory GetWorkflowFeatureFactory()
        {
            return new FeatureFactory();
        }

        public static IFeatureFactory GetFeatureFactory(ApplicationProfile profile)
        {
            return new FeatureFactory();
        }

        /// <summary>
        /// One info per feature settings.
        /// </summary>
        private class FeatureFactory : IFeatureFactory
        {
            public List<IFeatureInfo> InitializeFeatures(List<IFeatureSettings> features, IDevice device)
            {
                return features.Select(f => (IFeatureInfo)new FeatureInfo((FeatureSettings)f)).ToList();
            }
        }
    }
}

namespace FeaturesHandler.MasterFeatureHandler
{
    public class MasterFeatureHandlerResultEventArgs : EventArgs
    {
        public MasterFeatureHandlerResultEventArgs(FeatureResult result)
        {
            Result = result;
        }

        /// <summary>
        /// A further script to run, or DataReadFailed.
        /// </summary>
        public FeatureResult Result { get; private set; }
    }

    public interface IMasterFeatureHandler
    {
        List<IFeatureInfo> FeatureInfos { get; }
    }

    public class MasterFeatureHandlerBase : IMasterFeatureHandler
    {
        public event EventHandler<MasterFeatureHandlerResultEventArgs> ActionDone;

        public List<IFeatureInfo> FeatureInfos { get; } = new List<IFeatureInfo>();

        public void AddFeatureInfo(IFeatureInfo featureInfo)
        {
            FeatureInfos.Add(featureInfo);
        }

        /// <summary>
        /// The stand-in's scripts only read, so featureWritten is never raised.
        /// </summary>
        public void SetDataHandlerFacadeEvents(IFeatureInfo featureInfo, EventHandler<FeatureEventArgs> featureReceived,
            EventHandler<FeatureEventArgs> featureWritten)
        {
            featureInfo.Script.FeatureReceived += featureReceived;
        }

        public void RemoveDataHandlerFacadeEvents(IFeatureInfo featureInfo, EventHandler<FeatureEventArgs> featureReceived,
            EventHandler<FeatureEventArgs> featureWritten)
        {
            featureInfo.Script.FeatureReceived -= featureReceived;
        }

        /// <summary>
        /// Reads each info's OWP state through its script into its view model, then raises
        /// ActionDone once. The stand-in ignores the options.
        /// </summary>
        public void HandleFeatureInfos(ReadWriteStatus status, params bool[] options)
        {
            var answered = true;
            EventHandler<FeatureEventArgs> received = (sender, e) => answered &= e.Result;
            foreach (var featureInfo in FeatureInfos)
            {
                var script = (OwpScriptV1)featureInfo.Script;
                script.FeatureReceived += received;
                script.ReadEnabled(featureInfo.Node);
                (script as OwpScriptV2)?.ReadEnabledFeatures(featureInfo.Node);
                script.FeatureReceived -= received;

                featureInfo.ViewModel.FeatureVersion = featureInfo.Feature.FeatureVersion;
                if (answered)
                {
                    featureInfo.ViewModel.FeatureEnabled = (bool)script.GetData(FeatureSet.Owp.Enabled).Rows[0][0];
                    featureInfo.ViewModel.EnabledFeatures = (List<string>)script.GetData(FeatureSet.Owp.EnabledFeatures)?.Rows[0][0];
                }
            }

            ActionDone?.Invoke(this, new MasterFeatureHandlerResultEventArgs(answered ? null : FeatureResult.DataReadFailed));
        }
    }
}
