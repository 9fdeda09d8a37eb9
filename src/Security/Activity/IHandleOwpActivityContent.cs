using Utility;
using ActivitiesInterface;
using System.Collections.Generic;
using FeatureGenerics.DataHandler;
using CommLayer;
using DeviceLayerInterface;
using System;
using FeaturesHandler;
using FeaturesHandler.MasterFeatureHandler;

namespace Security.Activity
{
    /// <summary>
    /// IHandleOwpActivityContent
    /// </summary>
    public interface IHandleOwpActivityContent : IActivityContent
    {

        /// <summary>
        /// The standard feature data that has been loaded for this product variant.
        /// </summary>
        List<IFeatureSettings> ConvertedFeatureConfigFileData
        {
            get;
            set;
        }

        /// <summary>
        /// This property can be used to wrap owp data.
        /// </summary>
        OemWriteProtection OemWriteProtection
        {
            // Carries the protection state and password used by this step.
            get;
            set;
        }

        /// <summary>
        /// This property can be used to wrap functionality for communicating with 
        /// the chosen lump on the target device
        /// </summary>
        ICommunicationManager CommunicationManager
        {
            // Connection used for the target device; it must be set before the step talks to the
            // device.
            get;
            set;
        }

        /// <summary>
        /// The device selected to write to
        /// </summary>
        IDevice WriteDevice
        {
            // Also serves as a key into DeviceFeatures, so the same instance should be used in
            // both places.
            get;
            set;
        }

        /// <summary>
        /// Tuple containing current step and GUI message to be displayed.
        /// </summary>
        Tuple<string, string> StepAndGuiMessage { get; set; }

        /// <summary>
        /// Tuple containing Step model, Gui Message and list of Params .
        /// </summary>
        Tuple<string, string, Object[]> StepAndGuiMessageParams { get; set; }

        /// <summary>
        /// Contains the list of features for each device and master feature id
        /// </summary>
        List<IFeatureInfo> FeatureInfos { get; }

        /// <summary>
        /// This is the main list of Features where the element's key is
        /// the device coresponding to that feature, where the value is a LinkedList
        /// </summary>
        Dictionary<IDevice, LinkedList<IMasterFeatureHandler>> DeviceFeatures { get; set; }

        /// <summary>
        /// This method will be invoked when you want to set a specific step.
        /// </summary>
        /// <param name="step">Step to set</param>
        void SetCurrentStep(string step);
    }
}
