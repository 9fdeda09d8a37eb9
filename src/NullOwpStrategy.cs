using CommLayer;
using DeviceLayerInterface;
using NetworkLayout;
using SecurityInterface;
using Utility;

/// <summary>
/// For links that are neither TCP nor serial: every password is verified at once with no device
/// traffic, and EndCommunication does nothing.
/// </summary>
internal class NullOwpStrategy : OwpStrategy
{
    public override void VerifyPassword(byte[] password, ApplicationProfile profile, ICommunicationManager commManager,
        bool setPassword, NetworkNode node)
    {
        InvokePasswordVerified(OemProtectionStatus.Succeed, string.Empty);
    }

    public override void VerifyPassword(string password, ApplicationProfile profile, ICommunicationManager commManager,
        bool setPassword, NetworkNode node)
    {
        InvokePasswordVerified(OemProtectionStatus.Succeed, string.Empty);
    }

    public override void EndCommunication(ICommunicationManager commManager, IDeviceLayer devLayer)
    {
    }
}
