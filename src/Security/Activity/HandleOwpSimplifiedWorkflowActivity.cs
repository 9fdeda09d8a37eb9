/*
 * Writes the Owp feature to the device being written, after communication with it has been set up,
 * if the device has Owp and any selected feature is OEM write-protectable. Control moves through
 * events. RunActivity either finishes at once or waits for CommInitializationDone. That handler
 * ends with cancel, failure or success, or calls WriteOwpFeature. WriteOwpFeature starts a master
 * feature handler, and its ActionDone either writes again or finishes. The fields are set during
 * the run and read by these later callbacks.
 */
namespace Security.Activity
{
    using System;
    using System.Linq;
    using System.Globalization;
    using System.Collections.Generic;
    using ActivitiesInterface;
    using static ActivitiesInterface.LoggableEventArgs;
    using CommLayerInterface;
    using CommLayer.InterfaceProxy;
    using DeviceLayerInterface;
    using FeatureGenerics;
    using FeatureOwp;
    using FeaturesHandler;
    using FeaturesHandler.FeatureFactories;
    using FeaturesHandler.MasterFeatureHandler;
    using Languages.Resources;
    using Utility;

    public class HandleOwpSimplifiedWorkflowActivity : Activity
    {
        private readonly IHandleOwpActivityContent _activityContent;
        /// <summary>
        /// Created anew on each run, so every run gets a fresh proxy and its own event
        /// subscription.
        /// </summary>
        private CommInitializationProxy _proxy;
        private MasterFeatureHandlerBase _masterFeatureHandler;
        private IFeatureInfo _owpFeatureInfo;

        public HandleOwpSimplifiedWorkflowActivity(IHandleOwpActivityContent activityContent, bool waitForUserInput)
            : base(activityContent, waitForUserInput)
        {
            _activityContent = activityContent;
        }

        public override string Name => Strings.tab_title_hide_oem_pin;

        protected override void ResetActivity()
        {
            // The step is stored as the enum member's name, the same form later used for
            // StepAndGuiMessage.
            _activityContent.SetCurrentStep(Enum.GetName(typeof(HandleOwpActivityStep), HandleOwpActivityStep.None));
        }

        protected override void RunActivity()
        {
            _proxy = new CommInitializationProxy(_activityContent.CommunicationManager);
            // If the device has no Owp feature, or its node needs no initialization, the activity
            // finishes with success and writes nothing.
            if (
                _activityContent.WriteDevice.Features.Any(
                    f => f.FeatureId == FeatureSet.Owp.FeatureId))
            {
                if (_proxy.InitializationRequired(_activityContent.WriteDevice.Node))
                {
                    // Subscribing before the call means a completion raised while
                    // InitializeCommunication is still running is not missed.
                    _proxy.CommInitializationDone += OnCommInitializationDone;
                    _proxy.InitializeCommunication(_activityContent.WriteDevice.Node,
                        ReadWriteStatus.Write,
                        _activityContent.RetryFailedComPorts);
                    // Returning here leaves completion to OnCommInitializationDone.
                    return;
                }
            }

            InvokeDone(new SuccessPurpose());
        }

        private void OnCommInitializationDone(object sender, StatusEventArgs eventArgs)
        {
            // Detaching first makes this handler run once for the subscription made in
            // RunActivity.
            _proxy.CommInitializationDone -= OnCommInitializationDone;

            if (eventArgs.Cancelled)
            {
                InvokeDone(new CancelPurpose());
                return;
            }

            if (eventArgs.Result)
            {
                // If the event args are not OwpInitializeEventArgs, owp is null, the write is
                // skipped and the activity ends with success.
                var owp = eventArgs as OwpInitializeEventArgs;
                var selectedFeatures = ListSelectedFeatures();
                if (owp?.FeatureResult != null && selectedFeatures.Exists(f => f.IsOemWriteProtectable))
                {
                    WriteOwpFeature(owp.FeatureResult);
                    return;
                }
                InvokeDone(new SuccessPurpose());
                return;
            }

            // On a failed initialization that was not cancelled, this sets the exit code, the step
            // and message pair, and a log entry, then finishes as unsuccessful.
            _activityContent.LastExitCode = ExitCode.ConnectionToDeviceFailed;

            _activityContent.StepAndGuiMessage = new Tuple<string, string>(
                Enum.GetName(typeof(HandleOwpActivityStep), HandleOwpActivityStep.ConnectDevice),
                HandleOwpActivityStep.ConnectDevice.ToString());

            InvokeLoggableEvent(
                ComponentStrings.ResourceManager.GetString("HandleOwpConnectionToDeviceFailedStatus",
                CultureInfo.CreateSpecificCulture("en-us")), Levels.Medium);

            FinishAsUnsuccessful();
        }

        private void WriteOwpFeature(FeatureResult owp)
        {
            var featureFactory = FeatureFactoryFactory.GetFeatureFactory(ApplicationProfile.Mes);

            var features = featureFactory.InitializeFeatures(_activityContent.WriteDevice.Features, _activityContent.WriteDevice).
                ToList();

            // This is null if the Mes factory returns no feature with the Owp id.
            _owpFeatureInfo = features.FirstOrDefault(x => x.Feature.FeatureId == FeatureSet.Owp.FeatureId);

            IFeaturesHandlerInitializers initializers = new FeaturesHandlerInitializers();
            initializers.InitDataHandlerScript(_activityContent.WriteDevice, _owpFeatureInfo, owp.FeatureScript);

            // A new handler is built on each call and holds only the Owp feature info.
            _masterFeatureHandler = new MasterFeatureHandlerBase();
            _masterFeatureHandler.AddFeatureInfo(_owpFeatureInfo);
            _masterFeatureHandler.SetDataHandlerFacadeEvents(_owpFeatureInfo, null, null);
            _masterFeatureHandler.ActionDone += MasterFeatureHandler_ActionDone;

            _masterFeatureHandler.HandleFeatureInfos(ReadWriteStatus.Write, false, false, false, false);
        }

        private void MasterFeatureHandler_ActionDone(object sender, MasterFeatureHandlerResultEventArgs e)
        {
            // A non-empty result other than DataReadFailed starts another write with that result.
            // A null result, an empty one or DataReadFailed ends the activity with success.
            if (e.Result != null && e.Result.Length > 0 && e.Result != FeatureResult.DataReadFailed)
            {
                WriteOwpFeature(e.Result);
                return;
            }
            
            InvokeDone(new SuccessPurpose());
        }

        private List<IFeatureInfo> ListSelectedFeatures()
        {
            // Each value in DeviceFeatures is a collection of master feature handlers, so two
            // flattening steps reach the feature infos. If there are none, the list is empty and
            // the Exists check fails.
            var masterFeatureHandlerList =
                _activityContent.DeviceFeatures.Values.SelectMany(masterFeatureHandler => masterFeatureHandler);

            var featureInfos = masterFeatureHandlerList.SelectMany(masterFeatureHandler => masterFeatureHandler.FeatureInfos);

            return featureInfos.Where(featureInfo => featureInfo.Selected).ToList();
        }
    }
}
