/*
 * Command-line host that builds an OwpActivityContent for one device on the chosen link type, runs
 * HandleOwpActivity and reports how it ended. The Done event records the purpose, which picks the
 * process exit code: 0 for success, 1 otherwise, 2 for bad arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActivitiesInterface;
using CommLayer;
using CommLayerInterface;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeaturesHandler;
using FeaturesHandler.FeatureFactories;
using FeaturesHandler.MasterFeatureHandler;
using NetworkLayout;
using Security.Activity;

namespace Example
{
    /// <summary>
    /// The host's part: builds a link and a device with the OWP feature, runs HandleOwpActivity and
    /// prints how it ended.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            CommType link;
            // The parse ignores case, so "TCP" also works; a name outside CommType, no arguments
            // or more than three all give exit code 2.
            if (args.Length < 1 || args.Length > 3 || !Enum.TryParse(args[0], true, out link))
            {
                Console.Error.WriteLine("usage: example <serial|tcp|usb> [password|-] [device PIN]");
                return 2;
            }

            // "-" means no password and still lets a PIN follow; "tcp - 1234" gives a null
            // password and PIN "1234".
            var password = args.Length > 1 && args[1] != "-" ? args[1] : null;
            var content = CreateContent(link, password, args.Length > 2 ? args[2] : null);
            // Stays null if Done has not been raised by the time Run returns, which prints
            // "nothing" and returns 1.
            ActivityPurpose purpose = null;
            var activity = new HandleOwpActivity(content, false);
            activity.Done += p => purpose = p;
            activity.Run();

            Console.WriteLine("HandleOwpActivity ended in {0}; exit code {1}",
                purpose == null ? "nothing" : purpose.GetType().Name.Replace("Purpose", string.Empty), content.LastExitCode);
            if (content.StepAndGuiMessage != null)
            {
                Console.WriteLine("step {0}: {1}", content.StepAndGuiMessage.Item1, content.StepAndGuiMessage.Item2);
            }

            return purpose is SuccessPurpose ? 0 : 1;
        }

        /// <summary>
        /// A device with the OWP feature of the given version (enabled when it has a PIN) and the
        /// other features, which the project configures as the device holds them.
        /// </summary>
        public static OwpActivityContent CreateContent(CommType link, string password, string pin, int owpVersion = 1,
            params FeatureSettings[] otherFeatures)
        {
            // The OWP feature always comes first and selected; its version also goes on the node,
            // which reports OWP enabled only when a PIN was given.
            var owp = new FeatureSettings { FeatureId = FeatureSet.Owp.FeatureId, FeatureVersion = owpVersion, Selected = true };
            var features = new List<IFeatureSettings> { owp };
            features.AddRange(otherFeatures);
            var device = new Device
            {
                Features = features,
                Node = new NetworkNode { OwpVersion = owpVersion, OwpEnabled = pin != null, Pin = pin },
            };

            // ToList gives ConvertedFeatureConfigFileData its own list, so later changes to it do
            // not reach the device's Features list.
            var content = new OwpActivityContent
            {
                CommunicationManager = new CommunicationManager(link),
                WriteDevice = device,
                OemWriteProtection = new OemWriteProtection { Password = password },
                ConvertedFeatureConfigFileData = features.ToList(),
            };
            content.FeatureInfos.AddRange(FeatureFactoryFactory.GetWorkflowFeatureFactory().InitializeFeatures(features, device));
            var handler = new MasterFeatureHandlerBase();
            content.FeatureInfos.ForEach(handler.AddFeatureInfo);
            // Each device maps to a chain of master handlers; here a single handler holds every
            // feature info.
            content.DeviceFeatures[device] = new LinkedList<IMasterFeatureHandler>(new[] { handler });
            return content;
        }
    }
}
