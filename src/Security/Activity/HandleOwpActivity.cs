/*
 * Checks OEM write protection (OWP) before a device is written, along one of two paths. With no
 * password on a Tcp connection, it starts a communication initialization through
 * CommInitializationProxy if the device has the OWP feature and the proxy says the node needs it;
 * the completion handler may then run the OWP feature through a MasterFeatureHandlerBase and judge
 * the resulting view model. Otherwise an OwpStrategy from the factory verifies the password and
 * reports back through PasswordVerified. The initialization and feature-handler subscriptions are
 * removed when their handlers run, and every failure records an exit code and a step/message pair
 * on the activity content before finishing.
 */
using ActivitiesInterface;
using CommLayerInterface;
using FeaturesHandler;
using FeaturesHandler.FeatureFactories;
using FeaturesHandler.InterfaceFunctions;
using FeatureGenerics;
using FeatureGenerics.InterfaceFunctions;
using FeatureOwp;
using Languages.Resources;
using Security.Factory;
using SecurityInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using CommLayer.InterfaceProxy;
using Languages;
using System.Globalization;
using FeaturesHandler.MasterFeatureHandler;
using Utility;
using Utility.Types;

namespace Security.Activity
{
    /// <summary>
    /// This activity verifies the OEM write protection password on the device. If no password is given,
    /// the OWP state of the connected device is checked after the communication initialization.
    /// </summary>
    public partial class HandleOwpActivity : ActivitiesInterface.Activity
    {
        #region Member Variables
        /// <summary>
        /// The activity content
        /// </summary>
        private readonly IHandleOwpActivityContent _activityContent;

        /// <summary>
        /// Keep an instance of available proxy to call InitializeCommunication() and check if initialization is needed.
        /// </summary>
        private CommInitializationProxy _proxy;

        /// <summary>
        /// Token used to request the cancellation of the activity.
        /// </summary>
        private CancellationToken _cancellationToken;

        /// <summary>
        /// Created in HandleSiliconDevices; its ActionDone event leads to HandleOwpOldDevices,
        /// which unhooks the events from it again.
        /// </summary>
        private MasterFeatureHandlerBase _masterFeatureHandler;

        /// <summary>
        /// OWP feature info found in HandleSiliconDevices; HandleOwpOldDevices reads its ViewModel,
        /// so it must be set before that handler runs.
        /// </summary>
        private IFeatureInfo _owpFeatureInfo;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor which calls the base class constructor
        /// </summary>
        /// <param name="activityContent">The activity content instance implementing the IHandleOwpActivityContent interface.
        /// It must be non-null.</param>
        public HandleOwpActivity(IHandleOwpActivityContent activityContent, bool waitForUserInput)
            : base(activityContent, waitForUserInput)
        {
            _activityContent = activityContent;
        }
        #endregion

        /// <summary>
        /// Name of the Activity. It tells message need to show to GUI to reflect current step of activity.
        /// </summary>
        public override string Name
        {
            get { return Strings.reset_oem_pin_message; }
        }

        #region Protected Methods
        /// <summary>
        /// Resets the current step of the activity.
        /// </summary>
        protected override void ResetActivity()
        {
            // Puts the step back to HandleOwp, the same step name that every failure path sets.
            _activityContent.SetCurrentStep(Enum.GetName(typeof(HandleOwpActivityStep),
                HandleOwpActivityStep.HandleOwp));
        }

        /// <summary>
        /// Runs the HandleOwpActivity activity
        /// </summary>
        protected override void RunActivity()
        {
            //Without password the OWP state of the device is checked after the communication initialization
            if ((_activityContent.OemWriteProtection?.Password == null &&
                 _activityContent.ConvertedFeatureConfigFileData.All(f => f.FeatureId != FeatureSet.Owp.FeatureId) &&
                 _activityContent.CommunicationManager.CurrentCommType == CommType.Tcp) ||
                (_activityContent.OemWriteProtection?.Password == null &&
                 _activityContent.CommunicationManager.CurrentCommType == CommType.Tcp))
            {
                // The branch is taken whenever no password is present, including when
                // OemWriteProtection is null, and the connection is Tcp. The second clause alone
                // already matches these cases, so the feature config check in the first clause
                // never changes the outcome. The proxy is kept in a field so
                // OnCommInitializationDone can unsubscribe from it.
                _proxy = new CommInitializationProxy(_activityContent.CommunicationManager);

                // Initialization starts only if both hold: the device lists the OWP feature, and
                // the proxy says the node needs initialization. Otherwise, for example on a device
                // without OWP, the activity succeeds at once.
                if (_activityContent.WriteDevice.Features.Any(f => f.FeatureId == FeatureSet.Owp.FeatureId) &&
                    _proxy.InitializationRequired(_activityContent.WriteDevice.Node))
                {
                    // A new token is made on each run, so a cancel request from an earlier run
                    // does not carry over. OnStorageChanged sets its flag.
                    _cancellationToken = new CancellationToken();
                    // The handlers are hooked before InitializeCommunication, so a completion or a
                    // storage change raised during that call still reaches them.
                    _activityContent.StorageChangedEvent += OnStorageChanged;
                    _proxy.CommInitializationDone += OnCommInitializationDone;
                    _proxy.InitializeCommunication(_activityContent.WriteDevice.Node,
                        ReadWriteStatus.Write,
                        false,
                        _cancellationToken);

                    // Returns without finishing; OnCommInitializationDone completes the activity
                    // later.
                    return;
                }

                InvokeDone(new SuccessPurpose());
            }
            else
            {
                // Reached when a password is present or the connection is not Tcp; the OWP
                // feature's version picks the strategy.
                IFeatureSettings owpFeature = _activityContent.WriteDevice.Features.FirstOrDefault(f => f.FeatureId == FeatureSet.Owp.FeatureId);
                if (owpFeature == null)
                {
                    // A device without the OWP feature counts as a failure.
                    // HandleUserActionOnOwpFailed then lets the user retry or cancel if the
                    // activity waits for input.
                    _activityContent.LastExitCode = ExitCode.Failure;
                    _activityContent.StepAndGuiMessage = new Tuple<string, string>(Enum.GetName(typeof(HandleOwpActivityStep),
                        HandleOwpActivityStep.HandleOwp), Languages.Languages.PrefixWithErrorNumber(ComponentStrings.FeaturesHandler_Activity_HandleOWPActivity_Failure));
                    _activityContent.SetCurrentStep(Enum.GetName(typeof(HandleOwpActivityStep),
                        HandleOwpActivityStep.HandleOwp));
                    HandleUserActionOnOwpFailed();
                    return;
                }
                // The result does not come back from the call; it arrives through
                // PasswordVerified, which OnPasswordVerified handles.
                OwpStrategy owpStrategy = OemProtectionStrategyFactory.GetOwpStrategy(_activityContent.CommunicationManager, owpFeature.FeatureVersion, _activityContent.FeatureInfos);
                owpStrategy.PasswordVerified += OnPasswordVerified;
                // On a non-Tcp connection the password can still be null, and it is passed on
                // unchanged.
                owpStrategy.VerifyPassword(_activityContent.OemWriteProtection?.Password, ApplicationProfile.Elmerex, _activityContent.CommunicationManager, true, _activityContent.WriteDevice.Node);
            }
        }
        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Requests the cancellation if the user cancelled the activity
        /// </summary>
        /// <param name="sender">object which invokes this function</param>
        /// <param name="e">EventArgs e</param>
        private void OnStorageChanged(object sender, EventArgs e)
        {
            // Only Cancel requests cancellation; any other user action leaves the token as it is.
            if (_activityContent.UserAction == UserAction.Cancel)
            {
                // Sets the flag on the token object that was handed to InitializeCommunication.
                _cancellationToken.IsCancellationRequested = true;
            }
        }

        /// <summary>
        /// Only Succeed finishes successfully; every other status, including ones not matched
        /// below, goes to HandleUserActionOnOwpFailed.
        /// </summary>
        private void OnPasswordVerified(object sender, OemProtectionEventArgs e)
        {
            // Succeed finishes at once and leaves the exit code and message untouched.
            if (e.Status == OemProtectionStatus.Succeed)
            {
                OnSuccessfulPasswordVerification();
                return;
            }

            // RequiredPasswordNotPresented gets its own message, while OemFailed and Locked share
            // the generic failure message.
            if (e.Status == OemProtectionStatus.RequiredPasswordNotPresented)
            {
                _activityContent.LastExitCode = ExitCode.Failure;
                _activityContent.StepAndGuiMessage = new Tuple<string, string>(Enum.GetName(typeof(HandleOwpActivityStep),
                    HandleOwpActivityStep.HandleOwp), Languages.Languages.PrefixWithErrorNumber(ComponentStrings.FeaturesHandler_Activity_HandleOWPActivity_PasswordNotRequired));
                _activityContent.SetCurrentStep(Enum.GetName(typeof(HandleOwpActivityStep),
                    HandleOwpActivityStep.HandleOwp));
            }
            else if (e.Status == OemProtectionStatus.OemFailed || e.Status == OemProtectionStatus.Locked)
            {
                _activityContent.LastExitCode = ExitCode.Failure;
                _activityContent.StepAndGuiMessage = new Tuple<string, string>(Enum.GetName(typeof(HandleOwpActivityStep),
                    HandleOwpActivityStep.HandleOwp), Languages.Languages.PrefixWithErrorNumber(ComponentStrings.FeaturesHandler_Activity_HandleOWPActivity_Failure));
                _activityContent.SetCurrentStep(Enum.GetName(typeof(HandleOwpActivityStep),
                    HandleOwpActivityStep.HandleOwp));
            }

            // For a status other than RequiredPasswordNotPresented, OemFailed or Locked, the exit
            // code and message set earlier are left unchanged.
            HandleUserActionOnOwpFailed();
        }

        /// <summary>
        /// Called when CommInitialization done
        /// </summary>
        /// <param name="sender">object which invokes this function</param>
        /// <param name="eventArgs">The status of the communication initialization</param>
        private void OnCommInitializationDone(object sender, StatusEventArgs eventArgs)
        {
            // Both subscriptions are removed before the outcome is examined, so later storage
            // changes no longer touch the token and the proxy event does not call this handler
            // again.
            _proxy.CommInitializationDone -= OnCommInitializationDone;
            _activityContent.StorageChangedEvent -= OnStorageChanged;
            // Cancelled is checked before Result, so a cancelled initialization ends as a cancel
            // whatever Result holds.
            if (eventArgs.Cancelled)
            {
                InvokeDone(new CancelPurpose());
            }
            else if (eventArgs.Result)
            {
                // The cast gives null when the args are not OwpInitializeEventArgs. That case,
                // like a null FeatureResult, finishes as success.
                OwpInitializeEventArgs owpInitializeEventArgs = eventArgs as OwpInitializeEventArgs;
                IFeatureFactory featureFactory = FeatureFactoryFactory.GetWorkflowFeatureFactory();
                // Uses the workflow factory here, while HandleSiliconDevices uses the factory for
                // the Elmerex profile.
                List<IFeatureInfo> featuresInDevices = featureFactory.InitializeFeatures(_activityContent.WriteDevice.Features, _activityContent.WriteDevice);
                // Configured features the device does not have are left out.
                List<IFeatureInfo> configuredFeatures = _activityContent.ConvertedFeatureConfigFileData.Select(feature => featuresInDevices.Find(ff => ff.Feature.FeatureId == feature.FeatureId)).Where(f => f != null).ToList();

                if (owpInitializeEventArgs?.FeatureResult != null)
                {
                    // The OWP result is handled only if at least one configured feature that the
                    // device has is OEM write protectable. An empty configured list finishes as
                    // success.
                    if (configuredFeatures.Exists(f => f.IsOemWriteProtectable))
                    {
                        HandleSiliconDevices(owpInitializeEventArgs.FeatureResult);
                    }
                    else
                    {
                        //Device silicon is not yet enabled with OWP on this device
                        InvokeDone(new SuccessPurpose());
                    }
                }
                else
                {
                    InvokeDone(new SuccessPurpose());
                }
            }
            else
            {
                // An initialization that was neither cancelled nor successful aborts the activity
                // and logs an error using the en-us culture.
                _activityContent.LastExitCode = ExitCode.Aborted;
                _activityContent.StepAndGuiMessage = new Tuple<string, string>(Enum.GetName(typeof(HandleOwpActivityStep),
                    HandleOwpActivityStep.HandleOwp), Languages.Languages.PrefixWithErrorNumber(ComponentStrings.FeaturesHandler_Activity_HandleOWPActivity_Device_Owp_Initialization_Failed));
                InvokeLoggableEvent(ComponentStrings.ResourceManager.GetString(ResourceLookup.cs(7999), CultureInfo.CreateSpecificCulture("en-us")), LoggableEventArgs.Levels.Error);
                FinishAsUnsuccessful();
            }
        }
        #endregion

        #region Private Methods

        private void HandleSiliconDevices(FeatureResult owp)
        {
            // Features are initialized again, this time by the Elmerex profile factory, and the
            // first info with the OWP feature id is taken.
            IFeatureFactory featureFactory = FeatureFactoryFactory.GetFeatureFactory(ApplicationProfile.Elmerex);
            List<IFeatureInfo> featureInfos = featureFactory.InitializeFeatures(_activityContent.WriteDevice.Features,
                                                        _activityContent.WriteDevice).ToList();
            _owpFeatureInfo = featureInfos.Where(f => f.Feature.FeatureId == FeatureSet.Owp.FeatureId).FirstOrDefault();
            if (_owpFeatureInfo != null)
            {
                IFeaturesHandlerInitializers initializers = 
                    new FeaturesHandlerInitializers();
                // Loads the script from the initialization result into the OWP feature's data
                // handler before the master handler processes it.
                initializers.InitDataHandlerScript(_activityContent.WriteDevice,
                        _owpFeatureInfo,
                        owp.FeatureScript);

                _masterFeatureHandler = new MasterFeatureHandlerBase();
                _masterFeatureHandler.AddFeatureInfo(_owpFeatureInfo);
                _masterFeatureHandler.SetDataHandlerFacadeEvents(_owpFeatureInfo, null, null);
                _masterFeatureHandler.ActionDone += HandleOwpOldDevices;
                // Only the OWP feature info was added, so the write pass processes only that
                // feature; ActionDone then calls HandleOwpOldDevices.
                _masterFeatureHandler.HandleFeatureInfos(ReadWriteStatus.Write, false, false, false, false);
            }
            else
            {
                // Initialization returned an OWP result but the Elmerex factory gave no OWP info,
                // which is a failure with a logged error.
                _activityContent.LastExitCode = ExitCode.Failure;
                _activityContent.StepAndGuiMessage = new Tuple<string, string>(Enum.GetName(typeof(HandleOwpActivityStep),
                    HandleOwpActivityStep.HandleOwp), Languages.Languages.PrefixWithErrorNumber(ComponentStrings.FeaturesHandler_Activity_HandleOWPActivity_OWP_Is_Not_Enabled_In_Connected_Device));
                InvokeLoggableEvent(ComponentStrings.ResourceManager.GetString(ResourceLookup.cs(8041), CultureInfo.CreateSpecificCulture("en-us")), LoggableEventArgs.Levels.Error);

                FinishAsUnsuccessful();
            }
        }

        private void HandleOwpOldDevices(object sender, MasterFeatureHandlerResultEventArgs masterFeatureHandlerResultEventArgs)
        {
            // Undoes the two subscriptions made in HandleSiliconDevices before the view model is
            // read.
            _masterFeatureHandler.ActionDone -= HandleOwpOldDevices;
            _masterFeatureHandler.RemoveDataHandlerFacadeEvents(_owpFeatureInfo, null, null);

            // Fails when the version is at most 4 and OWP is enabled, or when the version is above
            // 4 and HandleNewlyEnabledOrDisabledOwp returns true. For example, version 3 enabled
            // fails and version 3 disabled succeeds. Version 5 depends only on that method, not on
            // FeatureEnabled.
            if ((_owpFeatureInfo.ViewModel.FeatureVersion <= 4 && _owpFeatureInfo.ViewModel.FeatureEnabled) || (_owpFeatureInfo.ViewModel.FeatureVersion > 4 && HandleNewlyEnabledOrDisabledOwp()))
            {
                _activityContent.LastExitCode = ExitCode.Failure;

                _activityContent.StepAndGuiMessage = new Tuple<string, string>(Enum.GetName(typeof(HandleOwpActivityStep),
                            HandleOwpActivityStep.HandleOwp), Languages.Languages.PrefixWithErrorNumber(ComponentStrings.FeaturesHandler_Activity_HandleOWPActivity_Error));

                InvokeLoggableEvent(ComponentStrings.ResourceManager.GetString("FeaturesHandler_Activity_HandleOWPActivity_Poject_Rebuilt_And_Generated_Output", CultureInfo.CreateSpecificCulture("en-us")), LoggableEventArgs.Levels.Error);

                FinishAsUnsuccessful();
            }
            else
            {

                InvokeDone(new SuccessPurpose());
            }
        }

        /// <summary>
        /// This will finish activity in successful state
        /// </summary>
        void OnSuccessfulPasswordVerification()
        {
            InvokeDone(new SuccessPurpose());
        }

        /// <summary>
        /// Decides next step based on user action
        /// </summary>
        void HandleUserActionOnOwpFailed()
        {
            // When waiting for input, it blocks in WaitForUserToCompleteInteraction. Termination
            // then takes priority over the user's choice, Cancel cancels, and any other action
            // retries.
            if (WaitForUserInput)
            {
                WaitForUserToCompleteInteraction();
                if (Terminating)
                {
                    InvokeDone(new TerminatedPurpose());
                    return;
                }
                if (_activityContent.UserAction == UserAction.Cancel)
                {
                    InvokeDone(new CancelPurpose());
                    return;
                }
                InvokeDone(new RetryPurpose());
                return;
            }

            // Without user input there is no retry: termination takes priority, and otherwise the
            // activity fails.
            if (Terminating)
            {
                InvokeDone(new TerminatedPurpose());
            }
            else
            {
                InvokeDone(new FailurePurpose());
            }
        }
        #endregion
    }
}
