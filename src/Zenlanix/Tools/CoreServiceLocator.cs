/*
 * Holds the shared SDK and shot-processing services behind one static Instance, which stays null
 * until Initializer.Awake builds and assigns it.
 */
using Zenlanix.SDK;
using Zenlanix.ShotProcessing;

namespace Zenlanix.Tools
{
    public class CoreServiceLocator
    {
        public static CoreServiceLocator Instance;

        public ISDKDataSource SDKDataSource { get; set; }

        public IDeviceEvents DeviceEvents { get; set; }

        public IDeviceEventHandler DeviceEventHandler { get; set; }

        public IUpdater Updater { get; set; }

        public IHitZoneDataProcessor HitZoneDataProcessor { get; set; }

        public ShotProcessingSystem ShotProcessingSystem { get; set; }
    }
}
