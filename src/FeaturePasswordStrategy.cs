using CommLayer;
using DeviceLayerInterface;
using FeaturesHandler;
using NetworkLayout;
using Security;
using SecurityInterface;
using System.Collections.Generic;
using System.Linq;
using Utility;

/// <summary>
/// Verifies by reading the password from the device and comparing it with the expected one; nothing
/// is written to the device and EndCommunication does nothing.
/// </summary>
internal class FeaturePasswordStrategy : OwpStrategy
{
    private readonly List<IFeatureInfo> _featureInfos;

    private OwpSecurityHandler _owpSecurityHandler;
    private byte[] _passwordToCheck;

    public FeaturePasswordStrategy(int featureVersion, List<IFeatureInfo> featureInfos)
    {
        FeatureVersion = featureVersion;
        _featureInfos = featureInfos;
    }

    protected int FeatureVersion { get; private set; }

    /// <summary>
    /// Check and authenticate the password to the device
    /// </summary>
    /// <param name="password">Password to authenticate</param>
    /// <param name="commManager">Communication Manager to use</param>
    /// <param name="profile">profile for the application with which to login</param>
    /// <param name="setPassword">State if the password should be checked against the device.</param>
    public override void VerifyPassword(byte[] password, ApplicationProfile profile, ICommunicationManager commManager
        , bool setPassword, NetworkNode node)
    {
        // QM succeeds at once with no device traffic.
        if (profile == ApplicationProfile.QM)
        {
            InvokePasswordVerified(OemProtectionStatus.Succeed, string.Empty);
            return;
        }

        // With setPassword false, _passwordToCheck keeps its value from an earlier call on this
        // instance, possibly null, and that decides the outcome below.
        if (setPassword)
            _passwordToCheck = password;

        // A new handler per call; each completion detaches from the handler that raised it.
        _owpSecurityHandler = new OwpSecurityHandler(commManager);
        _owpSecurityHandler.PasswordReadCompleted += OnPasswordReadCompleted;
        _owpSecurityHandler.Init(node, _featureInfos, FeatureVersion);
    }
    /// <summary>
    /// Authenticate the string password to the device
    /// </summary>
    /// <param name="password">Password string to authenticate</param>
    /// <param name="commManager">Communication Manager to use</param>
    /// <param name="profile">profile for the application with which to login</param>
    /// <param name="setPassword">State if the password should be checked against the device.</param>
    public override void VerifyPassword(string password, ApplicationProfile profile, ICommunicationManager commManager
        , bool setPassword, NetworkNode node)
    {
        byte[] passwordDc = null;

        if (!string.IsNullOrEmpty(password))
            passwordDc = ConversionWrapper.ConversionDllWrapper.DeConvert(password);

        VerifyPassword(passwordDc, profile, commManager, setPassword, node);
    }
    /// <summary>
    /// Closing off Communication
    /// </summary>
    /// <param name="commManager">Communication Manager in use to close down</param>
    /// <param name="devLayer">deviceLayer in use to close down</param>
    public override void EndCommunication(ICommunicationManager commManager, IDeviceLayer devLayer)
    {
    }

    private void OnPasswordReadCompleted(object sender, OwpEventArgs owpEventArgs)
    {
        ((OwpSecurityHandler)sender).PasswordReadCompleted -= OnPasswordReadCompleted;

        var state = OemProtectionStatus.Succeed;

        string message = string.Empty;

        // Checks run in order and the first match wins: read failure, device has a password but
        // none is expected, mismatch, then password expected but disabled on the device. A null
        // PasswordData with password enabled counts as success.
        if (!owpEventArgs.Success)
        {
            state = OemProtectionStatus.OemNotFailed;
            message = Strings.text_enter_new_oem_pin;
        }
        // Password response received but no password to check
        else if (owpEventArgs.PasswordData != null && _passwordToCheck == null)
        {
            state = OemProtectionStatus.OemFailed;
            message = Strings.text_hide_oem_pin;
        }
        // Password response received and it differs from the password to check
        else if (owpEventArgs.PasswordData != null && !owpEventArgs.PasswordData.SequenceEqual(_passwordToCheck))
        {
            state = OemProtectionStatus.OemFailed;
            message = Strings.text_show_oem_pin;
        }
        else if (!owpEventArgs.PasswordEnabled && _passwordToCheck != null)
        {
            state = OemProtectionStatus.RequiredPasswordNotPresented;
            message = Strings.tab_title_show_oem_pin;
        }

        InvokePasswordVerified(state, message);

    }
}
