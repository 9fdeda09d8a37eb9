/*
 * Tests call the ORP and OWP strategies from OemProtectionStrategyFactory directly. Each test
 * pairs a strategy with a CommunicationManager of one link type and a fresh NetworkNode. It
 * subscribes to one event of the strategy, keeps the last event args and calls a single method. It
 * then checks the reported status and the access level left on the node.
 */
using System;
using CapabilitiesModule;
using CommLayer;
using CommLayerInterface;
using DeviceLayerInterface;
using NetworkLayout;
using Security.Factory;
using SecurityInterface;
using Utility;
using Xunit;

namespace Tests
{
    public class StrategyTests
    {
        /// <summary>
        /// Elmerex stores level 0x0B with the given bytes, QM stores level 10 with four zero bytes,
        /// and a null password reports OemNotFailed and sets no level.
        /// </summary>
        [Theory]
        [InlineData(ApplicationProfile.Elmerex, new byte[] { 1, 2, 3, 4 }, OemProtectionStatus.Succeed, 0x0B, new byte[] { 1, 2, 3, 4 })]
        [InlineData(ApplicationProfile.QM, new byte[] { 1, 2, 3, 4 }, OemProtectionStatus.Succeed, 10, new byte[] { 0, 0, 0, 0 })]
        [InlineData(ApplicationProfile.Elmerex, null, OemProtectionStatus.OemNotFailed, null, null)]
        public void Orp_SetPasswordSetsTheAccessLevelOnTheNode(ApplicationProfile profile, byte[] password,
            OemProtectionStatus status, int? levelId, byte[] levelPassword)
        {
            var node = new NetworkNode();
            var strategy = OemProtectionStrategyFactory.GetOrpStrategy(new CommunicationManager(CommType.Tcp));
            OemProtectionEventArgs result = null;
            strategy.PasswordSet += (sender, e) => result = e;

            strategy.SetPassword(0x0B, password, profile, node);

            Assert.Equal(status, result.Status);
            Assert.Equal(levelId, (int?)node.AccessLevel?.Id);
            Assert.Equal(levelPassword, node.AccessLevel?.Password.Password);
            // In these cases only QM is expected not to ask the user for a password.
            Assert.Equal(profile != ApplicationProfile.QM, strategy.UserNeedToPresentPassword(profile));
        }

        [Theory]
        [InlineData(CommType.Tcp, new byte[] { 5 }, OemProtectionStatus.Succeed)]
        [InlineData(CommType.Tcp, null, OemProtectionStatus.OemNotFailed)]
        [InlineData(CommType.Usb, new byte[] { 5 }, OemProtectionStatus.Succeed)]
        public void Orp_SetAccessLevel(CommType link, byte[] password, OemProtectionStatus status)
        {
            var node = new NetworkNode();
            var strategy = OemProtectionStrategyFactory.GetOrpStrategy(new CommunicationManager(link));
            OemProtectionEventArgs result = null;
            strategy.PasswordSet += (sender, e) => result = e;
            var level = new AccessLevel(0x0B, "level", password == null ? null : new ExtendedAccessLevelPassword(password), false);

            strategy.SetPassword(level, node);

            Assert.Equal(status, result.Status);
            // Only a Tcp link with a password puts the passed level on the node; Usb still reports
            // Succeed but leaves AccessLevel null.
            Assert.Equal(link == CommType.Tcp && password != null ? level : null, node.AccessLevel);
        }

        [Theory]
        [InlineData(CommType.Tcp, 0xFF)]
        [InlineData(CommType.Usb, null)]
        public void EndCommunication_LogsOutOfTheSelectedDevice(CommType link, int? levelId)
        {
            var node = new NetworkNode();
            var commManager = new CommunicationManager(link);
            var strategy = OemProtectionStrategyFactory.GetOwpStrategy(commManager, 1, null);
            OemProtectionEventArgs result = null;
            strategy.PasswordVerified += (sender, e) => result = e;

            // The node is reached through the device layer's SelectedDevice, so that is the device
            // whose access level changes.
            strategy.EndCommunication(commManager, new DeviceLayer { SelectedDevice = new Device { Node = node } });

            Assert.Equal(levelId, (int?)node.AccessLevel?.Id);
            // On Usb no PasswordVerified event is raised, so result stays null and the expected
            // status is null.
            Assert.Equal(levelId.HasValue ? OemProtectionStatus.Succeed : (OemProtectionStatus?)null, result?.Status);
        }
    }
}
