/*
 * Chooses OWP and ORP protection strategies from the communication manager's current transport
 * type. For OWP, TCP and serial each get their own password strategy, and the serial one is built
 * from the feature version and feature infos. For ORP, only TCP gets a real strategy, and every
 * other type gets a null strategy.
 */
using CommLayer;
using CommLayerInterface;
using FeaturesHandler;
using SecurityInterface;
using System.Collections.Generic;

namespace Security.Factory
{
    public static class OemProtectionStrategyFactory
    {
        public static OwpStrategy GetOwpStrategy(ICommunicationManager commManager, int featureVersion, List<IFeatureInfo> featureInfos)
        {
            var commType = commManager.CurrentCommType;

            switch(commType)
            {
                case CommType.Tcp:
                    return new ZentevikPasswordStrategy();
                case CommType.Serial:
                    // Only this serial case uses featureVersion and featureInfos; the other cases
                    // ignore them.
                    return new FeaturePasswordStrategy(featureVersion, featureInfos);
                default:
                    return new NullOwpStrategy();
            }
        }

        public static OrpStrategy GetOrpStrategy(ICommunicationManager commManager)
        {
            var commType = commManager.CurrentCommType;
            switch (commType)
            {
                case CommType.Tcp:
                    return new OemPasswordStrategy();
                default:
                    return new NullOrpStrategy();
            }
        }
    }
}
