using System.Collections.Generic;
using UnityEngine;
using System;

using Zenlanix.Tools;
using System.Linq;

using Logger = Zenlanix.Tools.Logger;
/**
 * Device Manager receives all the messages from
 * the native plugins and sends to specific classes.
 */
namespace Zenlanix.SDK.GC2
{
    /// <summary>
    /// Receives messages from the iOS native side. Inside this class GC2Device means the nested
    /// serializable type, not the GC2Device in SDKGC2.cs, and the two are not interchangeable.
    /// </summary>
    public class GC2DeviceManager : MonoBehaviour
    {
        /// <summary>
        /// All the GC2 devices from this list are the ones that are currently paired (paired in iOS native side)
        /// </summary>
        public static List<GC2Device> GC2_Devices = new List<GC2Device>();

        /// <summary>
        /// GC2Device class could be genertated directly from the JSON object structure arriving from iOS
        /// https://docs.unity3d.com/ScriptReference/JsonUtility.html
        /// https://stackoverflow.com/questions/36239705/serialize-and-deserialize-json-and-json-array-in-unity
        /// </summary>
        [Serializable]
        public class GC2Device
        {
            // Public accesible from Native iOS Land
            public string name;             // name of the device assigned by the user (e.g. GC2-1)
            public string modelNumber;      // model number of the device (e.g. 1.0.0)
            public string serialNumber;     // serial number of the device (e.g. Q5431)
            public string firmwareRevision; // firmware revision of the device (e.g. 28.2.0)
            public string hardwareRevision; // hardware revision of the device (e.g. 1.6.0)
        }

        /// <summary>
        /// JsonUtility cannot parse a top-level JSON array, so the device array must arrive wrapped
        /// in an object with a devices field.
        /// </summary>
        [Serializable]
        public class GC2DeviceList
        {
            public GC2Device[] devices;
        }

        /// <summary>
        /// JsonUtility fills public fields by name, so the JSON keys must be exactly accessory and
        /// str.
        /// </summary>
        [Serializable]
        public class GC2DeviceData
        {
            public GC2Device accessory;
            public string str;
        }

        /// <summary>
        /// Set in Awake. It is null until a GC2DeviceManager has woken, and the last one to wake
        /// replaces it.
        /// </summary>
        private static GC2DeviceManager _instance;
        public static GC2DeviceManager Instance { get { return _instance; } }

        /// <summary>
        /// Returns the first index with this name. An unknown name also returns 0, the first
        /// device's index.
        /// </summary>
        public static int GetID(string name)
        {
            for (int i = 0; i < GC2_Devices.Count; ++i)
            {
                if (GC2_Devices[i].name == name)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// Only logs; the flag has no other effect.
        /// </summary>
        public static void ConnectionCallback(bool b)
        {
            Logger.Log($"ConnectionCallback connected = {b}");
        }
        
        private void Awake()
        {
            _instance = this;
        }

        public static string GetConnectedGC2Devices()
        {
            return "";
        }

        public static void ConnectDevice(string name)
        {
        }

        public static void DisconnectDevice(string name)
        {
        }

        public static void SetDevices()
        {
        }

        /// <summary>
        /// Keeps the first device for each name in input order and drops later duplicates. Empty
        /// input gives an empty list, and null input throws.
        /// </summary>
        static List<GC2Device> AdjustList(List<GC2Device> devices)
        {
            List<string> names = new List<string>();
            List<GC2Device> newDevices = new List<GC2Device>();

            if (devices.Count > 0)
            {
                foreach (var s in devices)
                {
                    if (!names.Contains(s.name))
                    {
                        names.Add(s.name);
                        newDevices.Add(s);
                    }
                }
            }
            return newDevices;
        }

        /// <summary>
        /// Get Connected devices on the device (iOS). Usefull on application start
        /// The idea is that on XCODE code GetConnectedDevices function with the
        /// same data stucture as GC2Device class (string name, string modelNumber, etc.  Look the struct name CBPeripheral) and return the collection
        /// as a Json object array string (e.g. [{"name","GC2-1"},{"modelNumber","1.0.0"} ...] becomes {"key": "value"},...]).
        /// Then convert this objects to GC2Device and add to the Collection
        /// 
        /// https://stackoverflow.com/questions/36239705/serialize-and-deserialize-json-and-json-array-in-unity
        /// </summary>
        public static List<GC2Device> GetConnectedDevices()
        {
            Zenlanix.Tools.Logger.Log("Try Get Devices");
            GC2DeviceList list;
            // Any parse failure falls back to an empty list instead of throwing.
            try
            {
                string json = GetConnectedGC2Devices();
                Logger.Log(1, "GC2-DEBUG " + json);
                list = UnityEngine.JsonUtility.FromJson<GC2DeviceList>(json);
            }
            catch
            {
                Logger.Log(1, "unable to parse json");
                list = new GC2DeviceList();
            }

            // Callers always get a list, never null.
            if (list == null || list.devices == null)
                return new List<GC2Device>();
            return list.devices.ToList();
        }

        /// <summary>
        /// iOS native code calls this function for notifying when the GC2 sends data
        /// use Action delegates in C# https://msdn.microsoft.com/en-us/library/system.action.aspx
        /// instead: https://docs.unity3d.com/ScriptReference/MonoBehaviour.SendMessage.html
        /// This method receives the string version of a JSon object (device)
        ///    {"device" :  {"name": "GC2-1",modelNumber" : "1.0.0" ... }, "data" : "123456" }
        /// </summary>
        /// <param name="str">iOS JSON object with the GC2Device object and the data from the device</param>
        public void OnReceivedStringFromIOS(string str)
        {
            // Bad JSON or a null accessory throws inside the try and is only logged, the same as
            // in the other FromIOS handlers.
            try
            {
                var item = UnityEngine.JsonUtility.FromJson<GC2DeviceData>(str);
                OnReceivedString(item.accessory.name, item.str);
            }
            catch
            {
                Logger.Log("  OnReceivedStringFromIOS unable to parse json");
            }
        }

        /// <summary>
        /// iOS native code calls this function for notifying when the GC2 sends ball data
        /// </summary>
        /// <param name="deviceName">GC2 deviceName usually GC2-X where X is an integer</param>
        /// <param name="message">String with the data from the device</param>
        public void OnReceivedString(string deviceName, string message)
        {
            Logger.Log("GC2-DEBUG On Received Ball Data from " + deviceName + ":" + message);
            GC2Manager.instance.HandleMessage(GetID(deviceName), message);
        }

        /// <summary>
        /// iOS native code calls this function for notifying when the GC2 sends club data
        /// </summary>
        /// <param name="str">json string with device Info and the club data</param>
        public void OnReceivedClubDataFromIOS(string str)
        {
            try
            {
                var item = UnityEngine.JsonUtility.FromJson<GC2DeviceData>(str);
                OnReceivedClubData(item.accessory.name, item.str);
            }
            catch
            {
                Logger.Log(" OnReceivedClubDataFromIOS unable to parse json");
            }
        }


        /// <summary>
        /// iOS native code calls this function for notifying when the GC2 sends club data
        /// </summary>
        /// <param name="deviceName">name of the device responding</param>
        /// <param name="message">message with Club data in json format</param>
        public void OnReceivedClubData(string deviceName, string message)
        {
            Logger.Log("GC2_DEBUG On Received Club Data from " + deviceName + ":" + message);
            GC2Manager.instance.HandleClubData(GetID(deviceName), message);
        }

        /// <summary>
        /// When the state of the central 
        /// </summary>
        /// <param name="state">String with the state of the central manager</param>
        /// <see cref="https://developer.apple.com/documentation/corebluetooth/cbcentralmanagerstate">Apple docs</see>
        public void OnStateChanged(string state)
        {
            Logger.Log("On State Changed " + state);
        }

        /// <summary>
        /// Method to be called by iOS Native plugin when a device is connected 
        /// </summary>
        /// <param name="device">name of the device usually GC2-x</param>
        public void OnDeviceConnected(string device)
        {
            Logger.Log("On Device Connected " + device);
        }

        /// <summary>
        /// Method to be called by iOS Native plugin when a device is disconnected 
        /// </summary>
        /// <param name="device">name of the device usually GC2-x</param>
        public void OnDeviceDisconnected(string device)
        {
            Logger.Log("On Device Disonnected " + device);
        }

        /// <summary>
        ///  Method to be called by iOS Native plugin when a connection error occurs
        /// </summary>
        /// <param name="str">JSON String with the device object and the error</param>
        public void OnDeviceConnectErrorFromIOS(string str)
        {
            try
            {
                var item = UnityEngine.JsonUtility.FromJson<GC2DeviceData>(str);
                OnDeviceConnectError(item.accessory.name, item.str);
            }
            catch
            {
                Logger.Log("DeviceConnectErrorFromIOS unable to parse json");
            }
        }

        /// <summary>
        /// Method to be called by iOS Native plugin when a connection error occurs
        /// </summary>
        /// <param name="device">name of the device</param>
        /// <param name="message">error message</param>
        public void OnDeviceConnectError(string device, string message)
        {
            Logger.Log("On Device Conenct Error " + device + " msg " + message);
        }

        /// <summary>
        /// Method to be called by iOS Native plugin when a device is paired
        /// </summary>
        /// <param name="device">name of the device (GC2-1)</param>
        public void OnDevicePaired(string device)
        {
            Logger.Log("Device Paired " + device);
        }

        /// <summary>
        /// Method to be called by iOS Native plugin when a device is UnPaired
        /// </summary>
        /// <param name="device">name of the device (GC2-1)</param>
        public void onDeviceUnPaired(string device)
        {
            Logger.Log("Unpaired " + device);
        }

        /// <summary>
        /// Public Friendly method for Connecting a device in C#. iOS will call
        /// this function after user clicks in any Lauch Monitor Button.
        /// </summary>
        /// <param name="id">Local ID generated when receiving the connected GC2 Device</param> 
        public static void Connect(int id)
        {
            // id indexes GC2_Devices, so an id outside it throws ArgumentOutOfRangeException. With
            // an empty list even GetID's fallback of 0 throws.
            string name = GC2_Devices[id].name;
            Logger.Log("Connect to device:" + name);
            ConnectDevice(name);
        }

        /// <summary>
        /// Public Friendly method for Disconnecting a device in C#. iOS will call
        /// this function after user clicks in any Lauch Monitor Button.
        /// </summary>
        /// <param name="id">Local ID generated when receiving the connected GC2 Device</param>
        public static void Disconnect(int id)
        {
            string name = GC2_Devices[id].name;
            Logger.Log("Disconnect to device:" + name);
            DisconnectDevice(name);
        }
    }
}
