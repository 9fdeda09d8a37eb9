/*
 * Sets a device access-level password through AccessControl and reports the outcome with
 * InvokePasswordSet. For the QM profile the caller's level and password are replaced by level 10
 * and a fixed four-byte password. A null password reports OemNotFailed at once; otherwise the
 * strategy subscribes to AccessLevelSet, calls SetCustomAccessLevel, and the handler reports
 * Succeed.
 */
using CapabilitiesModule;
using CommLayer;
using DeviceLayerInterface;
using NetworkLayout;
using Security;
using SecurityInterface;
using Utility;

internal class OemPasswordStrategy : OrpStrategy
{
    private const byte ZENTEVIK_ACCESS_LEVEL_ID = 10;
    private static readonly byte[] _readManufacturerPassword = { 0x00, 0x00, 0x00, 0x00 };

    public override bool UserNeedToPresentPassword(ApplicationProfile profile)
    {
        // QM is the only profile exempt, because SetPassword supplies its password itself.
        return profile != ApplicationProfile.QM;
    }
    public override void SetPassword(byte accessLevelId, byte[] password, ApplicationProfile profile, NetworkNode node)
    {
        byte accessLevelIdToUse = accessLevelId;
        byte[] passwordToUse = password;
        if (profile == ApplicationProfile.QM)
        {
            accessLevelIdToUse = ZENTEVIK_ACCESS_LEVEL_ID;
            passwordToUse = _readManufacturerPassword;
        }

        // For QM the substituted password is never null, so only other profiles can reach this
        // branch.
        if (passwordToUse == null)
        {
            InvokePasswordSet(OemProtectionStatus.OemNotFailed, Strings.text_enter_new_oem_pin);
            return;
        }

        ExtendedAccessLevelPassword pass = new ExtendedAccessLevelPassword(passwordToUse);

        AccessLevel accessLevel = new AccessLevel(accessLevelIdToUse, ResourceLookup.cs(7545), pass, false);

        // Subscribing before the call means a completion raised during SetCustomAccessLevel is
        // still caught.
        AccessControl.AccessLevelSet += HandleAccessLevelSet_Set;
        AccessControl.SetCustomAccessLevel(accessLevel, node);
    }
    public override void SetPassword(AccessLevel accessLevel, NetworkNode node)
    {
        if (accessLevel.Password == null)
        {
            InvokePasswordSet(OemProtectionStatus.OemNotFailed, Strings.text_enter_new_oem_pin);
            return;
        }
        AccessControl.AccessLevelSet += HandleAccessLevelSet_Set;
        AccessControl.SetCustomAccessLevel(accessLevel, node);
    }
    private void HandleAccessLevelSet_Set(object sender, AccessLevelSetEventArgs e)
    {
        // Detaching first ties each subscription to one completion; every later set subscribes
        // again.
        AccessControl.AccessLevelSet -= HandleAccessLevelSet_Set;
        InvokePasswordSet(OemProtectionStatus.Succeed, string.Empty);
    }
}
