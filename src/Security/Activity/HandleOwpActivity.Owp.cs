using System.Linq;

namespace Security.Activity
{
    public partial class HandleOwpActivity
    {
        /// <summary>
        /// True when the feature ids that the device holds OWP-protected differ, either way, from
        /// the project's selected features that can be OEM write protected.
        /// </summary>
        private bool HandleNewlyEnabledOrDisabledOwp()
        {
            var deviceFeatureIds = _owpFeatureInfo.ViewModel.EnabledFeatures ?? Enumerable.Empty<string>();
            var projectFeatureIds = _activityContent.FeatureInfos
                .Where(f => f.Selected && f.IsOemWriteProtectable)
                .Select(f => f.Feature.FeatureId);
            return !deviceFeatureIds.ToHashSet().SetEquals(projectFeatureIds);
        }
    }
}
