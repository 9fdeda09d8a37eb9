/*
 * Base for per-link password checkers: callers subscribe to PasswordVerified, then call a
 * VerifyPassword overload with the password as bytes or as text, and a subclass reports through
 * InvokePasswordVerified. EndCommunication is a separate call, which does nothing in
 * NullOwpStrategy.
 */
using System;
using CommLayer;
using DeviceLayerInterface;
using NetworkLayout;
using Utility;

namespace SecurityInterface
{
    /// <summary>
    /// Verifies the OEM write protection password of a device; the result comes through
    /// PasswordVerified.
    /// </summary>
    public abstract class OwpStrategy
    {
        public event EventHandler<OemProtectionEventArgs> PasswordVerified;

        public abstract void VerifyPassword(byte[] password, ApplicationProfile profile, ICommunicationManager commManager,
            bool setPassword, NetworkNode node);

        public abstract void VerifyPassword(string password, ApplicationProfile profile, ICommunicationManager commManager,
            bool setPassword, NetworkNode node);

        public abstract void EndCommunication(ICommunicationManager commManager, IDeviceLayer devLayer);

        /// <summary>
        /// Raises the event only when someone has subscribed; NullOwpStrategy calls it before
        /// VerifyPassword returns, so a later subscriber misses the result.
        /// </summary>
        protected void InvokePasswordVerified(OemProtectionStatus status, string message)
        {
            PasswordVerified?.Invoke(this, new OemProtectionEventArgs(status, message));
        }
    }
}
