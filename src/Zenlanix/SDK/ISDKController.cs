/*
 * Contract for finding, connecting and disconnecting devices, with a separate set of methods for
 * GC2 devices.
 */
using static Zenlanix.SDK.SDKDataModel;
using FSS;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlanix.SDK.GC2;

namespace Zenlanix.SDK
{
    public interface ISDKController
    {
        Task<List<Device>> SearchForDevices();
        Task<List<GC2Device>> SearchForDevicesGC2();
        /// <summary>
        /// Awaiting the connect yields a success flag together with the device info for that
        /// connection.
        /// </summary>
        Task<(bool deviceConnected, FSSDeviceInfo fssDeviceInfo)> ConnectDevice(FSSDeviceInfo fssDeviceInfo);
        bool ConnectDeviceGC2(FSSDeviceInfo fssDeviceInfo);
        void DisconnectDevice(FSSDeviceInfo fssDeviceInfo);
        void DisconnectDeviceGC2(FSSDeviceInfo fssDeviceInfo);
    }
}
