using CapabilitiesModule;
using CommLayer;
using DeviceLayerInterface;
using NetworkLayout;
using SecurityInterface;
using Utility;

/// <summary>
/// Logs in by setting an access level on the node, and logs out by setting the not-logged-in level.
/// Success is reported when the device raises AccessLevelSet, whatever its arguments.
/// </summary>
internal class ZentevikPasswordStrategy : OwpStrategy
{
    private const byte ZENTEVIK_ACCESS_LEVEL_ID = 0x0A;
    private const byte OEM_ACCESS_LEVEL_ID = 0x0C;
    private const byte NOT_LOGGED_IN_ACCESS_LEVEL_ID = 0xFF;

    private static readonly byte[] _readManufacturerPassword = { 0x00, 0x00, 0x00, 0x00 };
    private static readonly byte[] _notLoggedInPassword = { 0x00 };

    /// <summary>
    /// Check and authenticate the password to the device
    /// </summary>
    /// <param name="password">Password to authenticate</param>
    /// <param name="commManager">Communication Manager to use</param>
    /// <param name="profile">profile for the application with which to login</param>
    public override void VerifyPassword(byte[] password, ApplicationProfile profile, ICommunicationManager commManager,
        bool setPassword, NetworkNode node)
    {
        // QM logs in at ZENTEVIK_ACCESS_LEVEL_ID (0x0A) with the manufacturer password, while all
        // other profiles use OEM_ACCESS_LEVEL_ID (0x0C) with the user's password.
        byte accessLevelId = OEM_ACCESS_LEVEL_ID;
        byte[] passwordToUse = password;
        if (profile == ApplicationProfile.QM)
        {
            accessLevelId = ZENTEVIK_ACCESS_LEVEL_ID;
            passwordToUse = _readManufacturerPassword;
        }

        // A missing user password is not an error here: the single-byte not-logged-in password is
        // sent instead, still at the chosen level.
        if (passwordToUse == null)
            passwordToUse = _notLoggedInPassword;

        ExtendedAccessLevelPassword pass = new ExtendedAccessLevelPassword(passwordToUse);
        AccessLevel accessLevel = new AccessLevel(accessLevelId, ResourceLookup.cs(7526), pass, false);

        // Attached before the request so the reply cannot arrive unobserved; each call adds one
        // subscription that the handler removes once.
        AccessControl.AccessLevelSet += HandleAccessLevelSet_VerifyPassword;

        // Log In
        AccessControl.SetCustomAccessLevel(accessLevel, node);
    }
    /// <summary>
    /// Authenticate the string password to the device
    /// </summary>
    /// <param name="password">Password string to authenticate</param>
    /// <param name="commManager">Communication Manager to use</param>
    /// <param name="profile">profile for the application with which to login</param>
    public override void VerifyPassword(string password, ApplicationProfile profile, ICommunicationManager commManager
        , bool setPassword, NetworkNode node)
    {
        byte[] passwordDc = null;

        // Null or empty text stays null and is then replaced by the not-logged-in password in the
        // byte overload.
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
        // Logging out means selecting level 0xFF with the not-logged-in password on the currently
        // selected device's node.
        AccessLevel lvl = new AccessLevel(NOT_LOGGED_IN_ACCESS_LEVEL_ID, ResourceLookup.cs(7526),
            new ExtendedAccessLevelPassword(_notLoggedInPassword), false);

        // Shares the verify handler, so a logout completion is also reported through
        // InvokePasswordVerified as Succeed.
        AccessControl.AccessLevelSet += HandleAccessLevelSet_VerifyPassword;

        AccessControl.SetCustomAccessLevel(lvl, devLayer.SelectedDevice.Node);
    }

    private void HandleAccessLevelSet_VerifyPassword(object sender, AccessLevelSetEventArgs e)
    {
        AccessControl.AccessLevelSet -= HandleAccessLevelSet_VerifyPassword;

        InvokePasswordVerified(OemProtectionStatus.Succeed, string.Empty);
    }
}
