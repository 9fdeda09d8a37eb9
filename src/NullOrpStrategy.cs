using CapabilitiesModule;
using NetworkLayout;
using SecurityInterface;
using Utility;

/// <summary>
/// For links other than TCP: no password is needed and every set succeeds at once with no device
/// traffic.
/// </summary>
internal class NullOrpStrategy : OrpStrategy
{
    public override bool UserNeedToPresentPassword(ApplicationProfile profile)
    {
        return false;
    }

    public override void SetPassword(byte accessLevelId, byte[] password, ApplicationProfile profile, NetworkNode node)
    {
        InvokePasswordSet(OemProtectionStatus.Succeed, string.Empty);
    }

    public override void SetPassword(AccessLevel accessLevel, NetworkNode node)
    {
        InvokePasswordSet(OemProtectionStatus.Succeed, string.Empty);
    }
}
