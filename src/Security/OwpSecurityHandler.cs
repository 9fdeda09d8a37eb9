/*
 * Reads whether OWP password protection is enabled on a network node and, if it is, reads the PIN,
 * then reports the result through PasswordReadCompleted. Init must run first: it picks a script by
 * feature version, subscribes to the script's FeatureReceived event and starts the enabled-state
 * read for that script generation. Each handler detaches itself from FeatureReceived before it
 * acts, so it handles only one response. CheckPasswordEnabled starts a password read only when the
 * received state says the password is enabled. The enabled-state feature name chosen in Init
 * decides how the received table is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommLayer;
using CommLayerInterface;
using FeatureGenerics.Scripts;
using FeatureOwp;
using FeaturesHandler;
using NetworkLayout;
using Utility;

namespace Security
{
    internal class OwpSecurityHandler
    {
        // Members

        #region Private

        private readonly ICommunicationManager _commManager;
        private OwpScript _owpScript;
        private NetworkNode _node;
        private List<IFeatureInfo> _featureInfos;
        private readonly string _passwordFeatureName = FeatureSet.Owp.Password;
        /// <summary>
        /// Init resets this to match the script generation, and CheckPasswordEnabled compares it to
        /// choose how to parse the result table.
        /// </summary>
        private string _enabledName = FeatureSet.Owp.Enabled;

        #endregion

        #region Public

        public event EventHandler<OwpEventArgs> PasswordReadCompleted;

        #endregion


        // Constructor

        #region Public

        public OwpSecurityHandler(ICommunicationManager commManager)
        {
            _commManager = commManager;
        }

        #endregion


        // Methods

        #region Public

        public void Init(NetworkNode node, List<IFeatureInfo> featureInfos, int featureVersion)
        {
            _featureInfos = featureInfos;
            _node = node;
            _owpScript = GetNewScript(featureVersion);
            // The handler is subscribed before any read starts, so the first FeatureReceived
            // reaches CheckPasswordEnabled.
            _owpScript.FeatureReceived += CheckPasswordEnabled;

            // feature scripts V2 - ... all derive from OwpScriptV2
            var scriptV2 = _owpScript as OwpScriptV2;
            if (scriptV2 != null)
            {
                _enabledName = FeatureSet.Owp.EnabledFeatures;
                scriptV2.ReadEnabledFeatures(_node);
                // Returning here keeps a V2-derived script from also being tested as V1. A script
                // of neither type starts no read here.
                return;
            }

            var scriptV1 = _owpScript as OwpScriptV1;
            if (scriptV1 != null)
            {
                _enabledName = FeatureSet.Owp.Enabled;
                scriptV1.ReadEnabled(_node);
            }
        }

        #endregion


        // Private Methods

        #region Private

        private void CheckPasswordEnabled(object sender, FeatureEventArgs featureEventArgs)
        {
            // Unsubscribing first means a later FeatureReceived, such as the one from the password
            // read, does not re-enter this handler.
            _owpScript.FeatureReceived -= CheckPasswordEnabled;

            // the GET request is different in feature scripts V0 - V1 and V2 - ...
            var featureProperties = _owpScript.GetData(_enabledName);
            // A null table means the state was not read, which is reported as a failed read.
            if (featureProperties == null)
            {
                PasswordReadCompleted(this, new OwpEventArgs(false, false));
                return;
            }

            var passwordEnabled = false;
            if (_enabledName == FeatureSet.Owp.Enabled)
            {
                // feature scripts V0 - V1
                passwordEnabled = (bool)featureProperties.Rows[0][FeatureSet.Owp.Enabled];
            }
            else if (_enabledName == FeatureSet.Owp.EnabledFeatures)
            {
                // feature scripts V2 - ...
                var enabledFeatureIds = (List<string>) featureProperties.Rows[0][FeatureSet.Owp.EnabledFeatures];
                // The PIN is enabled only when the OWP feature itself is listed and its feature
                // info is selected. The break only leaves the inner loop.
                foreach (var enabledFeatureId in enabledFeatureIds)
                {
                    foreach (var featureInfo in _featureInfos)
                    {
                        // A match needs the listed ID to equal this feature info's ID and that ID
                        // to be the OWP feature ID; for example, a list holding only another
                        // feature's ID leaves passwordEnabled false.
                        if (enabledFeatureId.Equals(featureInfo.Feature.FeatureId) &&
                            featureInfo.Feature.FeatureId == FeatureSet.Owp.FeatureId)
                        {
                            if (featureInfo.Selected)
                            {
                                passwordEnabled = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (passwordEnabled)
            {
                // ReadPassword is attached before the read starts, so the password response goes
                // to it and not to this handler, which is already detached.
                _owpScript.FeatureReceived += ReadPassword;
                _owpScript.ReadPassword(_node);
            }
            else
            {
                // On the disabled path, the event reports the enabled-state read's own result,
                // with passwordEnabled false and no password data.
                PasswordReadCompleted(this, new OwpEventArgs(featureEventArgs.Result, passwordEnabled));
            }
        }

        private void ReadPassword(object sender, FeatureEventArgs featureEventArgs)
        {
            _owpScript.FeatureReceived -= ReadPassword;
            ReadPassword(featureEventArgs.Result);
        }

        /// <summary>
        /// The PIN text in the first row is parsed as an unsigned 32-bit integer and turned into 4
        /// bytes in the machine's byte order; for example, "1234" gives D2 04 00 00 on a
        /// little-endian machine. A non-numeric or out-of-range value makes uint.Parse throw.
        /// </summary>
        private void ReadPassword(bool success)
        {
            byte[] password = null;
            if (success)
            {
                // pin
                password =
                    BitConverter.GetBytes(
                        uint.Parse(
                            _owpScript.GetData(_passwordFeatureName).Rows[0][_passwordFeatureName].ToString()));
            }

            // The event is raised only when a handler is subscribed, and password stays null when
            // the read failed.
            if (PasswordReadCompleted != null)
            {
                PasswordReadCompleted(this, new OwpEventArgs(success, true, password));
            }
        }

        /// <summary>
        /// Feature versions 0 and 1 map to the V1 script, and versions 2 through 7 map to the
        /// script of the same number. Any other value throws ArgumentException out of Init before
        /// any subscription is made.
        /// </summary>
        private OwpScript GetNewScript(int featureVersion)
        {
            switch (featureVersion)
            {
                case 0:
                case 1:
                    return new FeatureOwp.FeatureOwp().GetScript("OWP_V1_Script.lua", _commManager);
                case 2:
                    return new FeatureOwp.FeatureOwp().GetScript("OWP_V2_Script.lua", _commManager);
                case 3:
                    return new FeatureOwp.FeatureOwp().GetScript("OWP_V3_Script.lua", _commManager);
                case 4:
                    return new FeatureOwp.FeatureOwp().GetScript("OWP_V4_Script.lua", _commManager);
                case 5:
                    return new FeatureOwp.FeatureOwp().GetScript("OWP_V5_Script.lua", _commManager);
                case 6:
                    return new FeatureOwp.FeatureOwp().GetScript("OWP_V6_Script.lua", _commManager);
                case 7:
                    return new FeatureOwp.FeatureOwp().GetScript("OWP_V7_Script.lua", _commManager);
                default:
                    throw new ArgumentException(string.Format("No OWP script for FeatureVersion = {0}", featureVersion));
            }
        }

        #endregion
    }
}
