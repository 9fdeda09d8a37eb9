// Stand-in for the program's device layer (DeviceLayerInterface): a device with its features and
// node, and the selected device.
using System.Collections.Generic;
using FeaturesHandler;
using NetworkLayout;

namespace DeviceLayerInterface
{
    public interface IDevice
    {
        List<IFeatureSettings> Features { get; }
        NetworkNode Node { get; }
    }

    public interface IDeviceLayer
    {
        IDevice SelectedDevice { get; }
    }

    public class Device : IDevice
    {
        public List<IFeatureSettings> Features { get; set; } = new List<IFeatureSettings>();
        public NetworkNode Node { get; set; }
    }

    public class DeviceLayer : IDeviceLayer
    {
        public IDevice SelectedDevice { get; set; }
    }
}
