/*
 * Tests drive the OWP password activities end to end. Each test builds content with
 * Program.CreateContent from a link type, a password, a device pin and, optionally, a version and
 * feature settings. Some tests then change the write device's node (Answers, OwpEnabled,
 * OwpEnabledFeatureIds) or its feature list. Run executes the activity and returns the purpose it
 * reported. AssertEnded then checks that purpose and, on failure, the exit code and the message
 * shown to the user.
 */
using System;
using System.Linq;
using ActivitiesInterface;
using CommLayerInterface;
using Example;
using FeaturesHandler;
using Languages.Resources;
using Security.Activity;
using Xunit;

// The stand-in's AccessControl raises one static event for every strategy.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class OwpActivityTests
    {
        /// <summary>
        /// These are resource names taken with nameof, so AssertEnded can resolve them through
        /// ComponentStrings.ResourceManager; they are const because InlineData only accepts
        /// constants.
        /// </summary>
        private const string Failure = nameof(ComponentStrings.FeaturesHandler_Activity_HandleOWPActivity_Failure);
        private const string NotRequired = nameof(ComponentStrings.FeaturesHandler_Activity_HandleOWPActivity_PasswordNotRequired);
        private const string Mismatch = nameof(ComponentStrings.FeaturesHandler_Activity_HandleOWPActivity_Error);

        /// <summary>
        /// A selected feature with id "A" that is marked OEM write protectable; the version-aware
        /// cases pass it to CreateContent, and the "A" in their enabled-id lists refers to it.
        /// </summary>
        private static readonly FeatureSettings Protectable =
            new FeatureSettings { FeatureId = "A", Selected = true, IsOemWriteProtectable = true };

        /// <summary>
        /// Both handlers are attached before Run so that the result is captured as the activity
        /// runs; if Done is never raised, the method returns null.
        /// </summary>
        private static ActivityPurpose Run(ActivitiesInterface.Activity activity, OwpActivityContent content,
            UserAction answer = UserAction.None)
        {
            ActivityPurpose purpose = null;
            activity.Done += p => purpose = p;
            // Any interaction request is answered by writing the chosen action into the content;
            // with the default None this only matters for activities built to ask the user.
            activity.UserInteractionRequested += (sender, e) => content.UserAction = answer;
            activity.Run();
            return purpose;
        }

        private static void AssertEnded(ActivityPurpose purpose, OwpActivityContent content, string messageKey)
        {
            // A null key means success is expected, so neither the exit code nor the message is
            // checked.
            if (messageKey == null)
            {
                Assert.IsType<SuccessPurpose>(purpose);
                return;
            }

            Assert.IsType<FailurePurpose>(purpose);
            Assert.Equal(ExitCode.Failure, content.LastExitCode);
            // Item2 of StepAndGuiMessage holds the message text, which must equal the localized
            // string for the key, not the key itself.
            Assert.Equal(ComponentStrings.ResourceManager.GetString(messageKey), content.StepAndGuiMessage.Item2);
        }

        /// <summary>
        /// A matching pin succeeds, a wrong one fails, no password with no pin succeeds, a pin
        /// without a password fails, and a password without a pin reports that none is needed.
        /// </summary>
        [Theory]
        [InlineData("1234", "1234", null)]
        [InlineData("9999", "1234", Failure)]
        [InlineData(null, null, null)]
        [InlineData(null, "1234", Failure)]
        [InlineData("1234", null, NotRequired)]
        public void Serial_VerifiesThePasswordAgainstTheDevicePin(string password, string pin, string messageKey)
        {
            var content = Program.CreateContent(CommType.Serial, password, pin);
            AssertEnded(Run(new HandleOwpActivity(content, false), content), content, messageKey);
        }

        [Theory]
        [InlineData(FeatureSet.Owp.FeatureId, null)]
        [InlineData("A", NotRequired)]
        [InlineData("", NotRequired)]
        public void Serial_V2_ReadsThePinOnlyWhenTheDeviceListsOwpAsEnabled(string enabledIds, string messageKey)
        {
            var content = Program.CreateContent(CommType.Serial, "1234", "1234", 3, Protectable);
            // With RemoveEmptyEntries an empty string yields an empty list, so the "" case means
            // the device lists no enabled features.
            content.WriteDevice.Node.OwpEnabledFeatureIds = enabledIds.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            AssertEnded(Run(new HandleOwpActivity(content, false), content), content, messageKey);
        }

        [Fact]
        public void Serial_DeviceThatDoesNotAnswerFails()
        {
            var content = Program.CreateContent(CommType.Serial, "1234", "1234");
            content.WriteDevice.Node.Answers = false;
            Assert.IsType<FailurePurpose>(Run(new HandleOwpActivity(content, false), content));
        }

        [Fact]
        public void Serial_DeviceWithoutOwpFeatureFails()
        {
            var content = Program.CreateContent(CommType.Serial, "1234", "1234");
            content.WriteDevice.Features.Clear();
            AssertEnded(Run(new HandleOwpActivity(content, false), content), content, Failure);
        }

        /// <summary>
        /// With true as the second constructor argument, a failed check asks the user, and the
        /// purpose follows the answer: Cancel gives CancelPurpose and Retry gives RetryPurpose.
        /// </summary>
        [Theory]
        [InlineData(UserAction.Cancel, typeof(CancelPurpose))]
        [InlineData(UserAction.Retry, typeof(RetryPurpose))]
        public void Serial_FailureAsksTheUser(UserAction answer, Type expected)
        {
            var content = Program.CreateContent(CommType.Serial, "9999", "1234");
            Assert.IsType(expected, Run(new HandleOwpActivity(content, true), content, answer));
        }

        [Fact]
        public void Tcp_PasswordLogsInAtTheOemAccessLevel()
        {
            var content = Program.CreateContent(CommType.Tcp, "1234", "1234");
            AssertEnded(Run(new HandleOwpActivity(content, false), content), content, null);
            Assert.Equal(0x0C, content.WriteDevice.Node.AccessLevel.Id);
            // The expected password is the raw bytes of 1234 as a uint; on a little-endian machine
            // that is 0xD2, 0x04, 0, 0.
            Assert.Equal(BitConverter.GetBytes(1234u), content.WriteDevice.Node.AccessLevel.Password.Password);
        }

        [Fact]
        public void OtherLink_SucceedsWithNoDeviceTraffic()
        {
            // The password is wrong here, yet the run still succeeds and no access level is set,
            // because only Serial and Tcp links are checked.
            var content = Program.CreateContent(CommType.Usb, "9999", "1234");
            AssertEnded(Run(new HandleOwpActivity(content, false), content), content, null);
            Assert.Null(content.WriteDevice.Node.AccessLevel);
        }

        /// <summary>
        /// Without a password, version 3 only compares the enabled flag against the project.
        /// Version 5 also requires the enabled ids to equal the protectable selection "A", so an
        /// empty list or an extra "B" is a mismatch. In every case the node must end up
        /// initialized.
        /// </summary>
        [Theory]
        [InlineData(3, true, "", Mismatch)]
        [InlineData(3, false, "", null)]
        [InlineData(5, true, "A", null)]
        [InlineData(5, true, "", Mismatch)]
        [InlineData(5, true, "A,B", Mismatch)]
        [InlineData(3, false, "", null, "B")]
        public void Tcp_WithoutPassword_HoldsTheDeviceOwpStateAgainstTheProject(int version, bool enabled, string enabledIds,
            string messageKey, string projectFeatureMissingOnDevice = null)
        {
            var content = Program.CreateContent(CommType.Tcp, null, null, version, Protectable);
            if (projectFeatureMissingOnDevice != null)
            {
                // The unselected feature is inserted ahead of Protectable; with the device's OWP
                // disabled the run must still succeed.
                content.ConvertedFeatureConfigFileData.Insert(0, new FeatureSettings { FeatureId = projectFeatureMissingOnDevice });
            }
            content.WriteDevice.Node.OwpEnabled = enabled;
            content.WriteDevice.Node.OwpEnabledFeatureIds = enabledIds.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            AssertEnded(Run(new HandleOwpActivity(content, false), content), content, messageKey);
            Assert.True(content.WriteDevice.Node.Initialized);
        }

        [Fact]
        public void Tcp_WithoutPassword_InitializationFailureAborts()
        {
            var content = Program.CreateContent(CommType.Tcp, null, null, 3, Protectable);
            content.WriteDevice.Node.Answers = false;
            Assert.IsType<FailurePurpose>(Run(new HandleOwpActivity(content, false), content));
            // An initialization failure ends with Aborted rather than Failure, which is why
            // AssertEnded is not used here.
            Assert.Equal(ExitCode.Aborted, content.LastExitCode);
        }

        [Fact]
        public void Simplified_InitializesAndRunsTheOwpFeature()
        {
            var content = Program.CreateContent(CommType.Tcp, null, null, 3, Protectable);
            AssertEnded(Run(new HandleOwpSimplifiedWorkflowActivity(content, false), content), content, null);
            Assert.True(content.WriteDevice.Node.Initialized);
        }

        [Fact]
        public void Simplified_ConnectionFailureEndsAtConnectDevice()
        {
            var content = Program.CreateContent(CommType.Tcp, null, null, 3, Protectable);
            content.WriteDevice.Node.Answers = false;
            Assert.IsType<FailurePurpose>(Run(new HandleOwpSimplifiedWorkflowActivity(content, false), content));
            Assert.Equal(ExitCode.ConnectionToDeviceFailed, content.LastExitCode);
            // Item1 records the step that failed, compared here by the step's enum name.
            Assert.Equal(nameof(HandleOwpActivityStep.ConnectDevice), content.StepAndGuiMessage.Item1);
        }
    }
}
