/*
 * Carries the outcome of an OWP password read: whether it succeeded, whether the password is
 * enabled, and the password bytes, which default to null.
 */
using System;

namespace Security
{
    public class OwpEventArgs : EventArgs
    {
        public OwpEventArgs(bool success, bool passwordEnabled, byte[] passwordData = null)
        {
            Success = success;
            PasswordEnabled = passwordEnabled;
            PasswordData = passwordData;
        }

        public bool Success { get; private set; }
        public bool PasswordEnabled { get; private set; }
        public byte[] PasswordData { get; private set; }
    }
}
