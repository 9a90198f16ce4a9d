/*
 * Extension methods that read FSSDeviceInfo.DeviceObject, which holds either a Device or a
 * GC2Device, and give both kinds a common name, connection type and flags. GetName,
 * GetConnectionType and IsHMTConnected each test for Device first and then GC2Device. They throw
 * ArgumentException for any other object, including a null DeviceObject. IsGC2 instead returns
 * false for anything that is not a GC2Device.
 */
using FSS;
using Zenlanix.SDK.GC2;
using static Zenlanix.SDK.SDKDataModel;
using ConnectionType = FSS.ConnectionType;
using System;

namespace Assets.Scripts.Zenlanix.Extensions
{
    public static class SDKDataModelExtensions
    {
        private const string DeviceNameGC2 = "GC2"; // HMT/GC2 has no returnable name from the system, so we made one up here.
        /// <summary>
        /// Every GC2Device yields the same fixed name, so two GC2 units can't be told apart by this
        /// value.
        /// </summary>
        public static string GetName(this FSSDeviceInfo info)
        {
            object obj = info.DeviceObject;
            if (obj is Device device)
            {
                return device.Name;
            }
            if (obj is GC2Device gc2Device)
            {
                return DeviceNameGC2;
            }
            throw new ArgumentException("deviceObject is not an object of types: Device, GC2Device");
        }

        public static ConnectionType GetConnectionType(this FSSDeviceInfo info)
        {
            object obj = info.DeviceObject;
            if (obj is Device device)
            {
                return device.ConnectionType;
            }
            if (obj is GC2Device gc2)
            {
                // Maps the GC2 enum onto the FSS ConnectionType. CONNECTION_UNDEFINED and any
                // value not listed both give CTUnknown.
                switch (gc2.mConnectionType)
                {
                    case GC2Device.ConnectionType.WIFI_CONNECTION:
                        return ConnectionType.CTWiFi;
                    case GC2Device.ConnectionType.USB_CONNECTION:
                        return ConnectionType.CTUsb;
                    case GC2Device.ConnectionType.ETHERNET_CONNECTION:
                        return ConnectionType.CTNone;
                    case GC2Device.ConnectionType.BLUETOOTH_CONNECTION:
                        return ConnectionType.CTBluetooth;
                    case GC2Device.ConnectionType.CONNECTION_UNDEFINED:
                    default:
                        return ConnectionType.CTUnknown;
                }
            }
            throw new ArgumentException("deviceObject is not an object of types: Device, GC2Device");
        }

        public static bool IsGC2(this FSSDeviceInfo info)
        {
            if (info.DeviceObject is GC2Device) return true;
            return false;
        }

        /// <summary>
        /// A plain Device always reports false. Only a GC2Device reports its own HMTConnected flag.
        /// </summary>
        public static bool IsHMTConnected(this FSSDeviceInfo info)
        {
            object obj = info.DeviceObject;
            if (obj is Device device)
            {
                return false;
            }
            if (obj is GC2Device gc2)
            {
                return gc2.HMTConnected;
            }
            throw new ArgumentException("deviceObject is not an object of types: Device, GC2Device");
        }
    }
}
