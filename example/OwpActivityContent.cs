/*
 * Carries the state that the host and HandleOwpActivity share for one run: the link, the device to
 * write, the OEM password, the feature infos with each device's master handlers, and the exit
 * code, step and message left at the end. Program fills it before Run and reads it afterwards.
 */
using System;
using System.Collections.Generic;
using ActivitiesInterface;
using CommLayer;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeaturesHandler;
using FeaturesHandler.MasterFeatureHandler;
using Security.Activity;

namespace Example
{
    /// <summary>
    /// The host's content for the OWP activities.
    /// </summary>
    public class OwpActivityContent : IHandleOwpActivityContent
    {
        private UserAction _userAction;

        public event EventHandler StorageChangedEvent;

        public ExitCode LastExitCode { get; set; }

        public UserAction UserAction
        {
            get { return _userAction; }
            set
            {
                _userAction = value;
                // Raised on every set, even when the new value equals the old one.
                StorageChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool RetryFailedComPorts { get; set; }
        public List<IFeatureSettings> ConvertedFeatureConfigFileData { get; set; }
        public OemWriteProtection OemWriteProtection { get; set; }
        public ICommunicationManager CommunicationManager { get; set; }
        public IDevice WriteDevice { get; set; }
        public Tuple<string, string> StepAndGuiMessage { get; set; }
        public Tuple<string, string, object[]> StepAndGuiMessageParams { get; set; }
        /// <summary>
        /// Get-only, so callers fill this one list in place, as CreateContent does with AddRange.
        /// </summary>
        public List<IFeatureInfo> FeatureInfos { get; } = new List<IFeatureInfo>();
        public Dictionary<IDevice, LinkedList<IMasterFeatureHandler>> DeviceFeatures { get; set; } =
            new Dictionary<IDevice, LinkedList<IMasterFeatureHandler>>();
        public string CurrentStep { get; private set; }

        public void SetCurrentStep(string step)
        {
            CurrentStep = step;
        }
    }
}
