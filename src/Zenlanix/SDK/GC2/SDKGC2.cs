/*
 * Wraps a native launch-monitor library loaded from ZenlanixAccessDLL. The SDKGC2 constructor
 * initializes the library and registers a shutdown for when the application quits.
 * SearchForDevices lists attached monitors on a worker thread as GC2Device objects, and
 * ConnectDevice registers the native event callback for the chosen device. Native events arrive in
 * GC2Callback, which reads the event ID at the start of each packed struct, converts the data to
 * FSS types and passes them to the IDeviceEventHandler given at construction. The class keeps a
 * single GCHandle, so each connect or disconnect frees the handle of the device registered before.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using UnityEngine;
using FSS;
using Zenlanix.Tools;
using System.Reflection;
using Zenlanix.SDK.GC2;
using System.ComponentModel;

using Debug = UnityEngine.Debug;
using Logger = Zenlanix.Tools.Logger;

namespace Zenlanix.SDK.GC2
{
    /// <summary>
    /// Describes one monitor found by a search. For USB monitors, mConnectionToken points to an
    /// unmanaged copy of the monitor's FS_LMON_STATUS record, which SDKGC2 unmarshals again in
    /// Connect and GetSerialNumber. Listeners watch HMTConnected through PropertyChanged and
    /// disconnection through OnDisconnect.
    /// </summary>
    public class GC2Device : INotifyPropertyChanged
    {
        /// <summary>
        /// SDKGC2 acts only on USB_CONNECTION. A Bluetooth device always connects as false and
        /// keeps the serial UNAVAILABLE.
        /// </summary>
        public enum ConnectionType
        {
            USB_CONNECTION = 0,
            ETHERNET_CONNECTION,
            WIFI_CONNECTION,
            BLUETOOTH_CONNECTION,
            CONNECTION_UNDEFINED
        };

        public ConnectionType mConnectionType;
        /// <summary>
        /// IntPtr.Zero means no status record is attached; SDKGC2's Connect and Disconnect return
        /// at once for such a device.
        /// </summary>
        public IntPtr mConnectionToken;
        public bool mBTConnectionPending;

        public delegate void StatusCallback(STATUS_EVENTS event_id, IntPtr user_data);
        public StatusCallback mStatusCallback;
        public IntPtr mStatusCallbackUserData;


        /// <summary>
        /// Raised by Disconnect below, which SDKGC2.Disconnect calls after it has notified the
        /// device event handler.
        /// </summary>
        public event EventHandler OnDisconnect;

        public bool m_bJustConnected;
        public bool m_bJustDisconnected;
        /// <summary>
        /// Set by SDKGC2.Connect from the record's status bits and cleared by SDKGC2.Disconnect.
        /// </summary>
        public bool mGC2USBLogicallyConnected;
        public void Disconnect()
        {
            // The null check is needed because invoking an event that has no subscribers throws.
            if (OnDisconnect != null) OnDisconnect(this, new EventArgs());
        }


        private bool _hmtConnected;

        public bool HMTConnected
        {
            get
            {
                return _hmtConnected;
            }
            set
            {
                // The old value is compared before assigning, so PropertyChanged fires only on a
                // real change; setting true twice in a row raises it once.
                var wasChanged = _hmtConnected != value;
                _hmtConnected = value;
                if (wasChanged)
                    OnPropertyChanged("HMTConnected");
            }
        }


        public enum STATUS_EVENTS
        {
            CONNECTION_STATUS_CHANGED,
            RECEIVING_STATUS_CHANGED,
            HMT_STATUS_CHANGED
        }

        public string Serial;
        /// <summary>
        /// Copied from the native record's LMIndex during a search; Connect passes it when asking
        /// for the HMT serial.
        /// </summary>
        public int LMindex;

        public string Firmware;

        /// <summary>
        /// Every new instance has an undefined connection type and a zero token, so Connect rejects
        /// it until a search fills these in.
        /// </summary>
        public GC2Device()
        {
            mConnectionType = ConnectionType.CONNECTION_UNDEFINED;
            mConnectionToken = IntPtr.Zero;
            mBTConnectionPending = false;
            mStatusCallback = null;
            mStatusCallbackUserData = IntPtr.Zero;
            m_bJustConnected = false;
            m_bJustDisconnected = false;
            LMindex = 0;
            Serial = string.Empty;
            m_bJustConnected = false;
            m_bJustDisconnected = false;
            mGC2USBLogicallyConnected = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class SDKGC2
    {
        public const double GC2NotAvailable = 0xFFFFFF;
        /// <summary>
        /// Handle to the connected device, passed to the library as the callback context. A default
        /// GCHandle is unallocated, so every Free is guarded by IsAllocated.
        /// </summary>
        private GCHandle _gc2Pointer;
        /// <summary>
        /// Each search replaces this list as a whole; it is not modified in place.
        /// </summary>
        private List<GC2Device> _devicesGC2;
        /// <summary>
        /// The delegate handed to native code is kept in this field, so the garbage collector does
        /// not reclaim it while the library can still call it.
        /// </summary>
        private FsEventCallback _fsLibEventCb;
        /// <summary>
        /// Sequential layout with Pack = 1 places the fields one after another with no padding. The
        /// fixed string lengths match FS_MAX_FIRMWARE_VER, FS_MAX_SERIAL_NUM and FS_MAX_HW_VER.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FS_LMON_STATUS
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string FirmwareVers;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public string SerialNum;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string HardwareVers;

            /// <summary>
            /// Tested against LM_STATUS_CONNECTED and LM_STATUS_DISCONNECTED, both during the
            /// search and on connect.
            /// </summary>
            public uint StatusFlags;

            public int LMIndex;
        }

        /// <summary>
        /// These are the first four bytes of every event struct below, and GC2Callback reads them
        /// to pick the struct to unmarshal. Unknown, ScreenImpact and any unlisted value fall to
        /// the default case and are ignored.
        /// </summary>
        public enum SimulatorEventId
        {
            Unknown = 0,
            ShotReceived = 1,
            ScreenImpact = 2,
            SpinReceived = 3,
            LaunchMonitorStatusChanged = 4,
            HmtDataReceived = 5,
            BallPlacement = 6
        };

        /// <summary>
        /// The library calls this with a pointer to the event struct and the context pointer that
        /// was given to FS_SetEventCallback. GC2Callback answers FS_SUCCESS or FS_ERROR.
        /// </summary>
        public delegate int FsEventCallback(IntPtr pEventInfo, IntPtr pContext);
        private IDeviceEventHandler _deviceEventHandler;

        [DllImport("ZenlanixAccessDLL", EntryPoint = "FS_SetEventCallback")]
        public static extern int FS_SetEventCallback(FsEventCallback eventCallack, IntPtr pContext);

        /// <summary>
        /// CharSet.Unicode makes the StringBuilder arguments cross as UTF-16 strings.
        /// </summary>
        [DllImport("ZenlanixAccessDLL", EntryPoint = "FS_Initialize", CharSet = CharSet.Unicode)]
        private static extern int FS_Initialize(StringBuilder configDirPath, uint flags, StringBuilder username, StringBuilder password);

        [DllImport("ZenlanixAccessDLL", EntryPoint = "FS_IsInitialized", CharSet = CharSet.Unicode)]
        private static extern bool FS_IsInitialized(ulong res);

        [DllImport("ZenlanixAccessDLL", EntryPoint = "FS_Shutdown")]
        private static extern int FS_Shutdown(uint reserved);

        [DllImport("ZenlanixAccessDLL", EntryPoint = "FS_SetBallFlightEnvironment")]
        private static extern int FS_SetBallFlightEnvironment(float windSpeedInMetersPerSec, float windDirDeg, float airPressure);

        [DllImport("ZenlanixAccessDLL", EntryPoint = "FS_StartBallFlight")]
        private static extern int FS_StartBallFlight(IntPtr ballFlightStart);

        [DllImport("ZenlanixAccessDLL", EntryPoint = "FS_GetBallFlightSegment")]
        private static extern int FS_GetBallFlightSegment(double requestedStartTimeInSec,
            double timeIncrementInSec,
            [In, Out] BallPosition[] outputArray,
            int nBallsRequested,
            ref int pNumberBallPositionsReturned);

        // =================================================================================================
        //Current LM functions
        [DllImport("ZenlanixAccessDLL", EntryPoint = "FS_GetLaunchMonitors")]
        private static extern int FS_GetLaunchMonitors([Out] IntPtr pLaunchMonInfo,
    int MaxLaunchMons,
    ref int pNumLaunchMons);

        /// <summary>
        /// SDKGC2 reads only element zero of the array it passes in.
        /// </summary>
        [DllImport("ZenlanixAccessDLL", EntryPoint = "FS_GetLaunchMonitorStatus")]
        private static extern int FS_GetLaunchMonitorStatus(int LMIndex, [In, Out] FS_LMON_STATUS[] pLmStatus);

        /// <summary>
        /// GetHMTSerialNumber treats any out value above zero as an attached HMT.
        /// </summary>
        [DllImport("ZenlanixAccessDLL", EntryPoint = "FS_GetHMTSerialNumber", CharSet = CharSet.Unicode)]
        private static extern int FS_GetHMTSerialNumber(int LMIndex, out int hmtSerialNumber);

        // =================================================================================================
        // 'FS_Xxx' functions return unsigned 32-bit integer 'FS_Result' type.
        // If the value returned is one of the listed LM_Status_Info and
        // HMT_Status_Info values, the value does not indicate an error.
        const int MaxLaunchMonitors = 8;
        const int FS_SUCCESS = 0;      // The function completed successfully.
        const int FS_ERROR = -1;     // An error occurred.
        const int FS_NOT_INITALIZED = -2;     // The library has not been initalized.
        const int FS_INITIALIZE_FAILED = -3;     // Library initialization failed.
        const int FS_NOT_IMPLEMENTED = -4;     // The function is not implemented.
        const int FS_NO_LAUNCH_MON = -5;     // The Launch Monitor is not connected
        const int FS_INVALID_ARGUMENTS = -6;     // One or more arguments passed to the function are invalid.
        const int FS_TIMED_OUT = -7;     // The timeout time has elapsed.
        const int FS_CALL_BUSY = -8;     // Cannot process the call to function in current state.
        const int FS_INSTANCE_RUNNING = -9;     // An instance of the calling module is already running.

        /// <summary>
        /// Both are single bits, so a record can carry neither, one or both of them.
        /// </summary>
        const uint LM_STATUS_CONNECTED = 0x00000001;
        const uint LM_STATUS_DISCONNECTED = 0x00000002;

        const int FS_MAX_SERIAL_NUM = 30;
        const int FS_MAX_FIRMWARE_VER = 20;
        const int FS_MAX_HW_VER = 10;

        /// <summary>
        /// Bit masks with values 1, 2, 4 and 8, tested against BallPlacementState.Flags in
        /// ParseStatus.
        /// </summary>
        const byte FS_GC2_TRACKER_ENABLED = (1 << 0);
        const byte FS_GC2_TRACKER_LOCKED = (1 << 1);
        const byte FS_GC2_RIGHT_BALL_LOCKED = (1 << 2);
        const byte FS_GC2_HMT_CONNECTED_FLAG = (1 << 3);

        const string ZenlanixAccessDLLName = "ZenlanixAccessDLL";

        /// <summary>
        /// Last handedness seen while the ball was locked, keyed by device serial. This lets an
        /// unlocked status still report the side that last locked.
        /// </summary>
        Dictionary<string, FSS.StatusData.ShotDirection> history = new Dictionary<string, FSS.StatusData.ShotDirection>();
        /// <summary>
        /// A nonzero result from FS_Initialize is only logged as a warning; construction continues
        /// regardless.
        /// </summary>
        public SDKGC2(IDeviceEventHandler deviceEventHandler)
        {
            // In C# "\\Zenlanix" is the path \Zenlanix with a single backslash.
            StringBuilder configDirPath = new StringBuilder("\\Zenlanix");
            StringBuilder username = new StringBuilder("");
            StringBuilder password = new StringBuilder("");
            var res = FS_Initialize(configDirPath, 0, username, password);
            if (res != 0)
            {
                Logger.LogWarning($"Error when Initializing Zenlanix GC2 SDK: {res}",Logger.LogPrefixEnum.NONE);
            }

            _devicesGC2 = new List<GC2Device>();
            // Assigning the method group creates one delegate instance, and every connect reuses
            // it.
            _fsLibEventCb = GC2Callback;
            _deviceEventHandler = deviceEventHandler;

            // FS_Shutdown runs when Unity quits. Subscribing to this static event keeps the object
            // reachable for the life of the application.
            Application.quitting += Shutdown;
        }

        bool _isRefreshing = false;
        public async Task<List<GC2Device>> SearchForDevices()
        {
            // A call during a running search returns the previous search's list at once; the
            // running search fills a list of its own.
            if (_isRefreshing)
            {
                return _devicesGC2;
            }
            _isRefreshing = true;
            try
            {
                // FindGC2Devices blocks inside native calls, so it runs on a thread-pool thread
                // and the calling thread is not held while it awaits.
                await Task.Run(() =>
                {
                    FindGC2Devices();
                });
            }
            catch(Exception e)
            {
                // A failed search is only logged. _devicesGC2 changes only when a search
                // completes, so the list from the last completed search is returned.
                Logger.Log(e.ToString());
            }
            finally
            {
                _isRefreshing = false;
            }

            // Callers receive this search's list; the next search builds a new one.
            return _devicesGC2;
        }

        /// <summary>
        /// Casts the argument. Any object that is not a GC2Device throws InvalidCastException, and
        /// a null argument passes the cast and then throws in Connect when its fields are read.
        /// </summary>
        public bool ConnectDevice(object dev){
            var device = (GC2Device)dev;
            return Connect(device);
        }

        /// <summary>
        /// Same cast as ConnectDevice, so the same exceptions apply for a wrong type or null.
        /// </summary>
        public void DisconnectDevice(object dev){
            var device = (GC2Device)dev;
            Disconnect(device);
        }

        private void Shutdown()
        {
            FS_Shutdown(0);
        }

        /// <summary>
        /// Asks GC2Manager to scan, then takes its device list as the current result.
        /// </summary>
        private void FindGC2DevicesMobile()
        {
            GC2Manager.Scan();
            _devicesGC2 = GC2Manager.devices;
        }

        /// <summary>
        /// The native result code is ignored and the out value is logged and returned as is. The
        /// method returns -1 only when the call throws, for example when the library cannot be
        /// loaded.
        /// </summary>
        int GetHMTSerialNumber(int LMIndex)
        {
            try
            {
                int res;
                FS_GetHMTSerialNumber(LMIndex, out res);
                Logger.Log($"serial {res}");
                return res;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return -1;
        }

        /// <summary>
        /// Builds a GC2Device for every monitor the library reports, except those whose status is
        /// only disconnected.
        /// </summary>
        private void FindGC2Devices()
        {
            // Filled apart and swapped in at the end, so a list handed to a caller never changes.
            var foundDevices = new List<GC2Device>();

            FS_LMON_STATUS[] lmMonStatus = new FS_LMON_STATUS[8];
            int numberOfQuads = 0;
            // Room for eight records, matching the MaxLaunchMonitors capacity passed to
            // FS_GetLaunchMonitors, which writes the number of monitors found into numberOfQuads.
            IntPtr pLaunchMonitors = Marshal.AllocHGlobal(8 * Marshal.SizeOf(typeof(FS_LMON_STATUS)));

            // The buffer starts as the empty records, copied one struct at a time.
            for (int i = 0; i < lmMonStatus.Length; i++)
                Marshal.StructureToPtr(lmMonStatus[i], pLaunchMonitors + i * Marshal.SizeOf(typeof(FS_LMON_STATUS)), false);

            FS_GetLaunchMonitors(pLaunchMonitors, MaxLaunchMonitors, ref numberOfQuads);

            FS_LMON_STATUS[] devices = new FS_LMON_STATUS[MaxLaunchMonitors];
            // Each monitor index is queried on its own and only element zero of the answer is
            // kept. An index whose call fails leaves its entry in devices zeroed.
            for (int i = 0; i < numberOfQuads; i++)
            {
                FS_LMON_STATUS[] lmMonStatus2 = new FS_LMON_STATUS[MaxLaunchMonitors];
                if (FS_GetLaunchMonitorStatus(i, lmMonStatus2) == FS_SUCCESS)
                {
                    devices[i] = lmMonStatus2[0];

                }

            }

            for (int i = 0; i < numberOfQuads; ++i)
            {
                // This is an equality test, so only flags exactly equal to LM_STATUS_DISCONNECTED
                // are skipped. For example, flags 3 (both bits set) or 0 (a zeroed record) pass
                // and produce a device.
                if (devices[i].StatusFlags == SDKGC2.LM_STATUS_DISCONNECTED)
                {
                    continue;
                }

                var device = new GC2Device();

                device.mConnectionType = GC2Device.ConnectionType.USB_CONNECTION;

                // The record is copied into a block of its own so the device keeps it after this
                // method returns; that block becomes the connection token.
                var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(devices[i]));
                Marshal.StructureToPtr(devices[i], ptr, false);

                device.mConnectionToken = ptr;
                // GetSerialNumber reads from mConnectionToken, so this call has to come after the
                // token is assigned.
                device.Serial = GetSerialNumber(device);
                // The HMT serial is asked for by loop position i here, while Connect later asks by
                // the record's LMIndex.
                device.HMTConnected = GetHMTSerialNumber(i) > 0;
                device.LMindex = devices[i].LMIndex;
                device.Firmware = devices[i].FirmwareVers;
                foundDevices.Add(device);
            }
            // Only the shared query buffer is freed here; each device's block stays allocated as
            // its token.
            Marshal.FreeHGlobal(pLaunchMonitors);
            _devicesGC2 = foundDevices;
        }

        /// <summary>
        /// PtrToStructure copies fields by position, so the order, types and packing must match the
        /// native shot event byte for byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ShotData
        {
            public SimulatorEventId EventID;
            public double XstartMeters;
            public double YstartMeters;
            public double ZstartMeters;
            public double AzimuthDegrees;
            public double ElevationDegrees;
            public double SpeedMPS;
            public double BackSpinRpm;
            public double SideSpinRpm;
            public double TotalSpinRpm;
            public double SecondsSinceContact;
            public int ShotID;
            public int LMIndex;
        }

        /// <summary>
        /// Layout of the spin-only event, read directly from the event pointer in the same packed
        /// way.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct SpinData
        {
            public SimulatorEventId EventID;
            public double BackSpinRpm;
            public double SideSpinRpm;
            public double TotalSpinRpm;
            public int ShotID;
            public int LMIndex;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Point2D
        {
            public Int32 X;       // signed 32-bit X coordinate
            public Int32 Y;       // signed 32-bit Y coordinate
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BallStruct
        {
            public Point2D Center;  // center of ball
            public Int32 Diameter;  // diameter of ball in pixels
        }
        /// <summary>
        /// Balls marshals as five BallStruct entries stored inline; ParseStatus reads only the
        /// first of them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BallPlacementState
        {
            public SimulatorEventId EventID;
            // Show ball locations flags
            public uint Flags;
            public int NumberOfBalls;
            // element zero is right ball, one is left ball
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public BallStruct[] Balls;
        }


        /// <summary>
        /// Layout of the HMT club event. ParseClubDataReceived copies only some of these fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ClubData
        {
            public SimulatorEventId EventID;
            public double ClubSpeedMPH;
            public double VerticalPathDeg;
            public double HorizontalPathDeg;
            public double FaceAngleDeg;
            public double LieDeg;
            public double LoftDeg;
            public double HorizontalImpact_mm;
            public double VerticalImpact_mm;
            public double FAxisDeg;
            public double StableTopXMm; //HMT-R only
            public double StableTopYMm;
            public double StableMidXMm;
            public double StableMidYMm;
            public double StableBotXMm;
            public double StableBotYMm;
            public double StableHeelXMm;
            public double StableHeelYMm;
            public double EffectiveLoftDeg;  //used for spin calc
            public double ClosingRateDegSec; //for club face
            public double ClubSpeedAtImpactMPH;
            public int ShotID;
            public int LMIndex;
        }

        /// <summary>
        /// Converts meters to millimetres and meters per second to miles per hour. For example, 70
        /// m/s gives about 156.59 mph, XstartMeters 0.5 gives 500 mm, and 0.2505 s since contact
        /// gives 250 ms, since the uint cast drops the fraction. TotalSpinRpm and LMIndex are not
        /// copied.
        /// </summary>
        private FSS.BallLaunch ParseShotReceived(IntPtr pEventInfo)
        {
            ShotData shotData = (ShotData)Marshal.PtrToStructure(pEventInfo, typeof(ShotData));

            return new BallLaunch()
            {
                AzimuthDeg = (float)shotData.AzimuthDegrees,
                BackSpinRPM = (float)shotData.BackSpinRpm,
                BallSpeedMPH = (float)shotData.SpeedMPS * 2.23694f,
                LaunchAngleDeg = (float)shotData.ElevationDegrees,
                ShotNumber = (uint)shotData.ShotID,
                SideSpinRPM = (float)shotData.SideSpinRpm,
                TimeSinceContact_ms = (uint)(shotData.SecondsSinceContact*1000),
                WorldStartXmm = (float)shotData.XstartMeters * 1000,
                WorldStartYmm = (float)shotData.YstartMeters * 1000,
                WorldStartZmm = (float)shotData.ZstartMeters * 1000
            };
        }

        /// <summary>
        /// The spin event carries no contact time, so TimeSinceContact_ms is set to zero.
        /// </summary>
        private FSS.SpinData ParseSpinReceived(IntPtr pEventInfo)
        {
            var spinData = (SpinData)Marshal.PtrToStructure(pEventInfo, typeof(SpinData));

            return new FSS.SpinData()
            {
                BackSpinRPM = (float)spinData.BackSpinRpm,
                ShotNumber = (uint)spinData.ShotID,
                SideSpinRPM = (float)spinData.SideSpinRpm,
                TimeSinceContact_ms = 0
            };
        }

        /// <summary>
        /// The Stable position fields, the shot's LMIndex and the EventID are not copied into the
        /// FSS result.
        /// </summary>
        private FSS.ClubData ParseClubDataReceived(IntPtr pEventInfo)
        {
            var clubData = (ClubData)Marshal.PtrToStructure(pEventInfo, typeof(ClubData));

            return new FSS.ClubData()
            {
                ClubSpeedMPH = (float)clubData.ClubSpeedMPH,
                VerticalPathDeg = (float)clubData.VerticalPathDeg,
                HorizontalPathDeg = (float)clubData.HorizontalPathDeg,
                FaceAngleDeg = (float)clubData.FaceAngleDeg,
                LieDeg = (float)clubData.LieDeg,
                LoftDeg = (float)clubData.LoftDeg,
                HorizontalImpact_mm = (float)clubData.HorizontalImpact_mm,
                VerticalImpact_mm = (float)clubData.VerticalImpact_mm,
                FAxisDeg = (float)clubData.FAxisDeg,
                EffectiveLoftDeg = (float)clubData.EffectiveLoftDeg,
                ClosingRateDegSec = (float)clubData.ClosingRateDegSec,
                ClubSpeedAtImpactMPH = (float)clubData.ClubSpeedAtImpactMPH,
                ShotNumber = (uint)clubData.ShotID
            };
        }

        /// <summary>
        /// Turns a ball-placement event into FSS.StatusData. As a side effect it updates the
        /// device's HMTConnected flag and the handedness history. Only ball zero is reported.
        /// </summary>
        private FSS.StatusData ParseStatus(GC2Device device, IntPtr pEventInfo)
        {
            var bp = Marshal.PtrToStructure<BallPlacementState>(pEventInfo);
            Logger.Log($"GC2 SDK - ballPlacementState {bp.EventID} {bp.NumberOfBalls}");
            var ball = new FSS.HitZoneData.PixelPoint();
            // The UInt16 cast keeps the low 16 bits, so 70000 becomes 4464 and -1 becomes 65535.
            ball.X = (UInt16)bp.Balls[0].Center.X;
            ball.Y = (UInt16)bp.Balls[0].Center.Y;
            var ret = new FSS.StatusData ();
            ret.Balls = new List<HitZoneData.PixelPoint>();
            ret.Balls.Add(ball);

            // Worked example with flags 11 (1 + 2 + 8): the HMT is set, the tracker is locked and
            // the right-ball bit is clear, so the result is Locked and LeftHanded, and the history
            // for this serial becomes LeftHanded.
            device.HMTConnected = (bp.Flags & FS_GC2_HMT_CONNECTED_FLAG) != 0;

            if ((bp.Flags & FS_GC2_TRACKER_LOCKED)!=0)
            {
                ret.Status = FSS.StatusData.BallStatus.Locked;
                if ((bp.Flags & FS_GC2_RIGHT_BALL_LOCKED)!=0)
                {
                    Logger.Log(1,$"GC2 SDK - RightHanded {bp.Flags}");
                    ret.Handedness = FSS.StatusData.ShotDirection.RightHanded;
                    history[device.Serial] = FSS.StatusData.ShotDirection.RightHanded;
                }
                else
                {
                    Logger.Log(1,$"GC2 SDK - LeftHanded {bp.Flags}");
                    ret.Handedness = FSS.StatusData.ShotDirection.LeftHanded;
                    history[device.Serial] = FSS.StatusData.ShotDirection.LeftHanded;
                }
            } else
            {
                // When the ball is not locked, Handedness comes from history if this serial has
                // ever locked; otherwise it keeps its default value.
                if (history.ContainsKey(device.Serial))
                    ret.Handedness = history[device.Serial];

                // The status is NotLocked when any ball is reported and NotDetected when the count
                // is zero or less.
                if (bp.NumberOfBalls>0)
                    ret.Status = FSS.StatusData.BallStatus.NotLocked;
                else
                    ret.Status = FSS.StatusData.BallStatus.NotDetected;
            }
            return ret;
        }


        /// <summary>
        /// Returns the status flags of monitor index zero, or 999 when the status call fails.
        /// Connect calls this and does not use the result.
        /// </summary>
        ulong CheckGC2Status()
        {
            FS_LMON_STATUS[] lmMonStatus = new FS_LMON_STATUS[MaxLaunchMonitors];

            if (FS_GetLaunchMonitorStatus(0, lmMonStatus) == FS_SUCCESS)
            {
                return lmMonStatus[0].StatusFlags;
            }
            return 999;
        }

        /// <summary>
        /// Each call frees the previous handle and sets _gc2Pointer to a new handle for sender. The
        /// handle keeps the device reachable while the library holds its IntPtr.
        /// </summary>
        private int SetEventCallback(FsEventCallback eventCallback, GC2Device sender)
        {
            if (_gc2Pointer.IsAllocated)
                _gc2Pointer.Free();
            _gc2Pointer = GCHandle.Alloc(sender);
            return FS_SetEventCallback(eventCallback, (IntPtr)_gc2Pointer);
        }

        private int GC2Callback(IntPtr pEventInfo, IntPtr context)
        {
            try
            {   //  Pointer to FS_Event_Info.
                // context is the IntPtr made from _gc2Pointer in SetEventCallback. Converting it
                // back gives the registered device, and as yields null when the target is not a
                // GC2Device.
                GCHandle gch = (GCHandle)context;
                GC2Device device = gch.Target as GC2Device;

                // Every event struct starts with its SimulatorEventId as a 32-bit value, so
                // reading it first tells which struct to unmarshal.
                var eventInfo = (SimulatorEventId)Marshal.ReadInt32(pEventInfo);
                switch (eventInfo)
                {
                    case SimulatorEventId.ShotReceived:
                        FSS.BallLaunchArgs launchArgs = new FSS.BallLaunchArgs(ParseShotReceived(pEventInfo));
                        _deviceEventHandler.HandleOnBallLaunch(device, launchArgs);
                        break;
                    case SimulatorEventId.SpinReceived:
                        FSS.SpinDataArgs spinArgs = new FSS.SpinDataArgs(ParseSpinReceived(pEventInfo));
                        _deviceEventHandler.HandleOnSpinData(device, spinArgs);
                        break;

                    case SimulatorEventId.BallPlacement:
                        FSS.StatusDataArgs statusArgs = new FSS.StatusDataArgs(ParseStatus(device, pEventInfo));
                        _deviceEventHandler.HandleOnStatusData(device, statusArgs);
                        break;

                    case SimulatorEventId.HmtDataReceived:
                        FSS.ClubDataArgs clubArgs = new FSS.ClubDataArgs(ParseClubDataReceived(pEventInfo));
                        _deviceEventHandler.HandleOnClubData(device, clubArgs);

                        break;

                    // A status change is handled as a disconnection: the callback is cleared, the
                    // handle is freed and the handler is notified.
                    case SimulatorEventId.LaunchMonitorStatusChanged:
                        Disconnect(device);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions are caught here so none cross back into the native caller; the
                // library receives FS_ERROR instead.
                Debug.LogError("Error: " + e.ToString());
                return FS_ERROR;
            }

            return FS_SUCCESS;
        }

        /// <summary>
        /// Needs a token set by a search; otherwise it returns false without touching the library.
        /// </summary>
        private bool Connect(GC2Device device)
        {
            if (device.mConnectionToken == System.IntPtr.Zero)
                return false;

            bool deviceConnected = false;

            switch (device.mConnectionType)
            {
                case GC2Device.ConnectionType.USB_CONNECTION:
                    FS_LMON_STATUS launchMonitorStatus = (FS_LMON_STATUS)
                                    Marshal.PtrToStructure(device.mConnectionToken, typeof(FS_LMON_STATUS));

                    // The device counts as logically connected when either status bit is set. A
                    // zeroed record with flags 0 gives false, and then no callback is registered.
                    device.mGC2USBLogicallyConnected = (launchMonitorStatus.StatusFlags & (LM_STATUS_DISCONNECTED | LM_STATUS_CONNECTED)) != 0;

                    if (device.mGC2USBLogicallyConnected)
                    {
                        // The callback is registered before HandleOnConnect runs, so the handler
                        // is told only after events are routed to this device.
                        SetEventCallback(_fsLibEventCb, device);
                        CheckGC2Status();
                        // Only a positive HMT serial counts as connected, as in the search.
                        device.HMTConnected = GetHMTSerialNumber(device.LMindex)>0;
                        EventArgs eargs = new EventArgs();
                        _deviceEventHandler.HandleOnConnect(device, eargs);
                    }

                    deviceConnected = device.mGC2USBLogicallyConnected;
                    break;

                case GC2Device.ConnectionType.BLUETOOTH_CONNECTION:
                    break;
            }

            return deviceConnected;
        }

        /// <summary>
        /// Only USB devices are handled; a device with any other type, or with a zero token,
        /// returns without notifying anyone.
        /// </summary>
        private void Disconnect(GC2Device device)
        {
            if (device.mConnectionToken == System.IntPtr.Zero)
                return;

            switch (device.mConnectionType)
            {
                case GC2Device.ConnectionType.USB_CONNECTION:

                    device.mGC2USBLogicallyConnected = false;
                    // The native callback is cleared before the handle is freed, so the library no
                    // longer holds the context when it becomes invalid.
                    FS_SetEventCallback(null, System.IntPtr.Zero);
                    if (_gc2Pointer.IsAllocated)
                        _gc2Pointer.Free();
                    // The device event handler is notified first, then the device raises its own
                    // OnDisconnect.
                    _deviceEventHandler.HandleOnDisconnect(device, new EventArgs());
                    device.Disconnect();
                    break;
            }
        }

        /// <summary>
        /// Tries to get the Serial Number for the connected device.
        /// </summary>
        string GetSerialNumber(GC2Device device)
        {
            // Stays as the result for every connection type except USB.
            string sSerialNumber = "UNAVAILABLE";

            switch (device.mConnectionType)
            {
                case GC2Device.ConnectionType.USB_CONNECTION:
                    FS_LMON_STATUS launchMonitorStatus = (FS_LMON_STATUS)
                                    Marshal.PtrToStructure(device.mConnectionToken, typeof(FS_LMON_STATUS));

                    sSerialNumber = (launchMonitorStatus.SerialNum);
                    break;

                case GC2Device.ConnectionType.BLUETOOTH_CONNECTION:
                    break;
            }

            return sSerialNumber;
        }
    }
}
