/*
 * Bridges GC2 launch-monitor devices to the rest of the SDK: it keeps a static list of GC2Device
 * entries filled by a scan, tracks an active device, and turns raw device strings into ball, spin
 * and club events. Incoming text goes through HandleMessage or HandleClubData and is split by
 * GC2Parser. Shot then forwards each non-null result to CoreServiceLocator's DeviceEventHandler,
 * tagged with the list entry at the given index. Connection state is read from the left and right
 * device slots of the SDK data source, and Shutdown clears the slots that match. The Emulate
 * methods push fixed strings through GC2DeviceManager so the same path runs without hardware.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenlanix.Tools;
using FSS;
using Logger = Zenlanix.Tools.Logger;

namespace Zenlanix.SDK.GC2
{
    public class GC2Manager : MonoBehaviour
    {
        /// <summary>
        /// Replaced by a new list on each scan and in Start, so a reference taken from devices
        /// before a rescan still points at the old list; Shot indexes into it by device ID.
        /// </summary>
        private static List<GC2Device> _devices = new List<GC2Device>();
        public static List<GC2Device> devices { get { return _devices; } }
        /// <summary>
        /// True when either the left or the right slot of the SDK data source holds a device object
        /// of any kind, not only a GC2Device; both message handlers drop input while this is false.
        /// </summary>
        public static bool connected { get => CoreServiceLocator.Instance.SDKDataSource.RightDevice.DeviceObject != null || CoreServiceLocator.Instance.SDKDataSource.LeftDevice.DeviceObject != null; }
        /// <summary>
        /// Set by Connect, cleared by Disconnect and overwritten by Shot with the entry for the
        /// reporting device; the emulation methods read its Serial, so it must be set before they
        /// run.
        /// </summary>
        public static GC2Device device;

        /// <summary>
        /// Numbers emulated shots; it goes into the ID field of both the shot message and the
        /// matching club message, then advances.
        /// </summary>
        private int emulate_shot_number = 1;

        public GameObject shutDown;

        /// <summary>
        /// Assigned in Awake; Shutdown reaches the shutDown prefab through it, so a GC2Manager must
        /// exist in the scene before Shutdown is called.
        /// </summary>
        private static GC2Manager _instance;
        public static GC2Manager instance
        {
            get
            {
                return _instance;
            }
        }

        private void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// Runs the emulated scan, which fills the list with two fixed entries; RealScan is the
        /// path that asks GC2DeviceManager for its paired devices.
        /// </summary>
        public static void Scan()
        {
            EmulateScan();
        }

        private static void RealScan()
        {
            Logger.Log("GC2 Scan");
            _devices = new List<GC2Device>();

            // Refreshes GC2DeviceManager's device list before it is read; null entries in that
            // list are skipped.
            GC2DeviceManager.SetDevices();
            if(GC2DeviceManager.GC2_Devices != null && GC2DeviceManager.GC2_Devices.Count > 0)
            {
                foreach (GC2DeviceManager.GC2Device device in GC2DeviceManager.GC2_Devices)
                {
                    if(device != null)
                    {
                        Logger.Log("find device "+ device.name);
                        AddDevice(device);
                    }
                }
            }
        }

        static private void AddDevice(GC2DeviceManager.GC2Device device)
        {
            GC2Device gc2Device = new GC2Device();

            _devices.Add(gc2Device);

            // Strips the name prefix, e.g. "Zenlanix_GC2 1234" becomes "1234".
            gc2Device.Serial = FixDeviceName(device.name);
            // The ID comes from the unstripped name, while Serial holds the stripped one.
            gc2Device.LMindex = GC2DeviceManager.GetID(device.name);
            gc2Device.mConnectionType = GC2Device.ConnectionType.BLUETOOTH_CONNECTION;
        }

        public static void EmulateScan()
        {
            Logger.Log("Emulate GC2 Scan");

            _devices = new List<GC2Device>();

            EmulateAddDevice("1234");
            EmulateAddDevice("456789");
        }

        static private void EmulateAddDevice(string id = "")
        {
            GC2Device device = new GC2Device();

            _devices.Add(device);

            // Builds the same prefixed form a real device name has, so Serial ends up as just the
            // id, e.g. "456789".
            device.Serial = FixDeviceName("Zenlanix_GC2 " + id);
            device.mConnectionType = GC2Device.ConnectionType.BLUETOOTH_CONNECTION;
        }

        private static string FixDeviceName(string name)
        {
            return name.Replace("Zenlanix_GC2 ", "");
        }

        /// <summary>
        /// deviceName is stripped before the comparison, so either the full device name or the bare
        /// serial matches. Each slot holding a GC2Device with that serial is reset to an info whose
        /// DeviceObject is null, and connected turns false once both slots are empty. The shutDown
        /// prefab is instantiated whether or not any slot matched.
        /// </summary>
        public static void Shutdown(string deviceName)
        {
            SDKDataModel.FSSDeviceInfo left = new SDKDataModel.FSSDeviceInfo();
            left.DeviceObject = null;

            if(CoreServiceLocator.Instance.SDKDataSource.LeftDevice.DeviceObject is GC2Device && ((GC2Device)CoreServiceLocator.Instance.SDKDataSource.LeftDevice.DeviceObject).Serial == FixDeviceName(deviceName))
            {
                CoreServiceLocator.Instance.SDKDataSource.SetLeftDevice(left);
            }

            if (CoreServiceLocator.Instance.SDKDataSource.RightDevice.DeviceObject is GC2Device && ((GC2Device)CoreServiceLocator.Instance.SDKDataSource.RightDevice.DeviceObject).Serial == FixDeviceName(deviceName))
            {
                // The same empty info object that cleared the left slot clears the right one.
                CoreServiceLocator.Instance.SDKDataSource.SetRightDevice(left);
            }

            GameObject.Instantiate(instance.shutDown);
        }

        public static void Disconnect(int deviceID)
        {
            device = null;
            Logger.Log("GC2 Disconnect");
        }

        public static void Connect(GC2Device _device)
        {
            device = _device;
            Logger.Log("GC2 Connect");
        }

        /// <summary>
        /// Stands in for the hardware: after one second it reports a successful connection to
        /// GC2DeviceManager.
        /// </summary>
        private static IEnumerator EmulateConnectionCallback()
        {
            yield return new WaitForSeconds(1);

            GC2DeviceManager.ConnectionCallback(true);
        }

        private void Start()
        {
            // Discards any list filled before this component's Start runs, for example by a scan
            // started from another object's Awake.
            _devices = new List<GC2Device>();
        }

        private void EmulateShutdown()
        {
            Logger.Log("Emulate Shutdown");
            // Calls GC2DeviceManager's unpair handler with the active device's serial, so device
            // must be non-null.
            GC2DeviceManager.Instance.onDeviceUnPaired(device.Serial);
        }

        private void EmulateShot()
        {
            Logger.Log("Emulate Shot");
            string msg = "T=851004,SN=1234,HW=3,SW=4.0.0,ID=" + emulate_shot_number.ToString() + ",TM=762512,SP=24.06,AZ=39.60,EL=8.43,TS=12000.00,SS=-8272.00,BS=8625.00,CY=3.83,TL=2.85,SM=0.00,HMT=1";

            // The coroutine receives the number before the increment, so the club message sent
            // half a second later carries the same ID as this shot.
            StartCoroutine(EmulateClubData(emulate_shot_number));

            emulate_shot_number++;
            
            // Hands the text to GC2DeviceManager's receive handler under the active device's
            // serial; the message has no club keys, so GC2Parser yields null club data for it.
            GC2DeviceManager.Instance.OnReceivedString(device.Serial, msg);
        }

        IEnumerator EmulateClubData(int shot_number)
        {
            yield return new WaitForSeconds(0.5f);
            Logger.Log("Emulate CLub Data");

            string club_msg = "SN=1234,CS=7.57,VP=-7.35,HP=-7.70,FC=0.45,LI=-4.59,LF=28.99,HI=17.45,VI=-16.03,FA=16.04,LE=37.73,TX=-24.49,TY=22.31,MX=-24.56,MY=0.04,BX=-26.16,BY=-18.97,HX=24.56,HY=-0.04,CR=198.02,HR=255.34,SI=7.5,ID=" + shot_number.ToString();
            
            GC2DeviceManager.Instance.OnReceivedClubData(device.Serial, club_msg);
        }

        /// <summary>
        /// The whole message is parsed, and only the parts GC2Parser found data for are non-null;
        /// nothing is sent when the SN field is missing or not above zero.
        /// </summary>
        public void HandleMessage(int deviceID, string message)
        {
            if (!connected)
                return;

            Logger.Log("Handle Message: "+message);

            BallLaunchArgs ball_launch_args;
            SpinDataArgs spin_data_args;
            ClubDataArgs club_data_args;

            if (GC2Parser.GetShotData(message, out ball_launch_args, out spin_data_args, out club_data_args))
                Shot(deviceID, ball_launch_args, spin_data_args, club_data_args);
        }
        
        public void HandleClubData(int deviceID, string message)
        {
            if (!connected)
                return;

            Logger.Log("Handle Club Data: " + message);

            BallLaunchArgs ball_launch_args;
            SpinDataArgs spin_data_args;
            ClubDataArgs club_data_args;

            // Only the club part is forwarded, even when ball or spin keys were present in the
            // text.
            if (GC2Parser.GetShotData(message, out ball_launch_args, out spin_data_args, out club_data_args))
                Shot(deviceID, null, null, club_data_args);
        }

        private void Shot(int deviceID, BallLaunchArgs ball_args, SpinDataArgs spin_args, ClubDataArgs club_args)
        {
            // deviceID is an index into _devices, so it must be within the list's range; that
            // entry also becomes the active device.
            device = _devices[deviceID];

            Logger.Log(">>SHOT device id "+deviceID.ToString()+" serial "+device.Serial);

            // Each event is raised only for a part the parser filled, so a club-only message
            // raises just HandleOnClubData.
            if(ball_args != null)
                CoreServiceLocator.Instance.DeviceEventHandler.HandleOnBallLaunch(device, ball_args);

            if (spin_args != null)
                CoreServiceLocator.Instance.DeviceEventHandler.HandleOnSpinData(device, spin_args);

            if (club_args != null)
                CoreServiceLocator.Instance.DeviceEventHandler.HandleOnClubData(device, club_args);
        }
    }
}
