// Stand-in for the device's access control (CapabilitiesModule): setting an access level stores it
// on the NetworkNode stand-in and reports it.
using System;
using NetworkLayout;

namespace CapabilitiesModule
{
    public class ExtendedAccessLevelPassword
    {
        public ExtendedAccessLevelPassword(byte[] password)
        {
            Password = password;
        }

        public byte[] Password { get; private set; }
    }

    public class AccessLevel
    {
        public AccessLevel(byte id, string name, ExtendedAccessLevelPassword password, bool predefined)
        {
            Id = id;
            Name = name;
            Password = password;
        }

        public byte Id { get; private set; }
        public string Name { get; private set; }
        public ExtendedAccessLevelPassword Password { get; private set; }
    }

    /// <summary>
    /// Reports that an access level was set; Security reads nothing from it.
    /// </summary>
    public class AccessLevelSetEventArgs : EventArgs
    {
    }

    public static class AccessControl
    {
        public static event EventHandler<AccessLevelSetEventArgs> AccessLevelSet;

        public static void SetCustomAccessLevel(AccessLevel accessLevel, NetworkNode node)
        {
            node.AccessLevel = accessLevel;
            AccessLevelSet?.Invoke(null, new AccessLevelSetEventArgs());
        }
    }
}
