/*
 * Tests the GC2 launch monitor on its text path and its USB path. On the text path, `GC2Parser`
 * reads comma-separated KEY=VALUE messages, the iOS bridge receives JSON through `SendMessage` on
 * scene objects, and `GC2Manager` emulates scans and shots. On the USB path, `Gc2Example.Raise`
 * writes an event payload and hands it to the library's callback. The constructor loads the scene
 * and appends each shot raised by `OnShotTaken`, `OnSpinProcessed` and `OnClubProcessed` to its
 * own list. Tests then assert how many shots reached each stage. Devices sit in the facade's left
 * and right slots; bridge messages are dropped until a slot holds the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Zenlanix.Extensions;
using FSS;
using Newtonsoft.Json;
using Range;
using UnityEngine;
using Xunit;
using Zenlanix.SDK;
using Zenlanix.SDK.GC2;
using Zenlanix.ShotProcessing;
using Zenlanix.Tools;
using EventId = Zenlanix.SDK.GC2.SDKGC2.SimulatorEventId;

namespace Zenlanix.Tests
{
    /// <summary>GC2 over the iOS bridge (messages, parser, emulation) and over USB (the native library).</summary>
    public class GC2Tests
    {
        private readonly SDKFacade _facade;
        private readonly ShotProcessingSystem _shots;
        /// <summary>
        /// Lists of shots in arrival order, one per event; `Assert.Single` on them checks that an
        /// event fired exactly once.
        /// </summary>
        private readonly List<IShot> _taken = new List<IShot>(), _spun = new List<IShot>(), _clubbed = new List<IShot>();

        public GC2Tests()
        {
            RangeScene.Load();
            EngineLoop.RunFrame();
            _facade = (SDKFacade)CoreServiceLocator.Instance.SDKDataSource;
            _shots = CoreServiceLocator.Instance.ShotProcessingSystem;
            _shots.OnShotTaken += _taken.Add;
            _shots.OnSpinProcessed += _spun.Add;
            _shots.OnClubProcessed += _clubbed.Add;
        }

        [Fact]
        public void FullMessageGivesLaunchSpinAndClub()
        {
            // Going by the asserts, ID maps to the shot number, SP/EL/AZ to ball speed, launch and
            // azimuth, BS/SS to back and side spin, and CS/HP/FA to club speed, horizontal path
            // and FAxis.
            bool ok = GC2Parser.GetShotData("SN=1234,ID=7,SP=150.5,EL=12.25,AZ=-1.5,BS=3000,SS=-250,CS=105,HP=2.5,FC=1,FA=16.04", out var ball, out var spin, out var club);

            Assert.True(ok);
            Assert.Equal(150.5f, ball.Data.BallSpeedMPH);
            Assert.Equal(12.25f, ball.Data.LaunchAngleDeg);
            Assert.Equal(-1.5f, ball.Data.AzimuthDeg);
            Assert.Equal(7u, ball.Data.ShotNumber);
            Assert.Equal(3000f, spin.Data.BackSpinRPM);
            Assert.Equal(-250f, spin.Data.SideSpinRPM);
            Assert.Equal(105f, club.Data.ClubSpeedMPH);
            Assert.Equal(2.5f, club.Data.HorizontalPathDeg);
            Assert.Equal(16.04f, club.Data.FAxisDeg);
            // Fields the message leaves out stand at the "not measured" value.
            Assert.Equal(CoreServiceLocator.Instance.SDKDataSource.MaxFloat, club.Data.LoftDeg);
        }

        [Fact]
        public void MessageWithoutSerialFailsAndWithoutClubHasNoClub()
        {
            // Without SN the parse reports failure, yet the ball data is still filled. Spin and
            // club are null because the message has no spin or club keys.
            bool ok = GC2Parser.GetShotData("ID=8,SP=120,EL=15,AZ=0", out var ball, out var spin, out var club);

            Assert.False(ok);
            Assert.Equal(120f, ball.Data.BallSpeedMPH);
            Assert.Null(spin);
            Assert.Null(club);
        }

        [Fact]
        public void NotAvailableValueIsMaxFloatAndDuplicateKeyThrows()
        {
            // A field given as 16777215 reads back as `MaxFloat`; a message whose only club field
            // carries that value yields no club data.
            Assert.True(GC2Parser.GetShotData("SN=5,SP=120,EL=16777215,AZ=0,CS=16777215", out var ball, out _, out var club));
            Assert.Equal(_facade.MaxFloat, ball.Data.LaunchAngleDeg);
            // A club value that is only "not available" does not count as club data.
            Assert.Null(club);

            // A key that appears twice throws `ArgumentException` rather than one value overriding
            // the other.
            Assert.Throws<ArgumentException>(() => GC2Parser.GetShotData("SN=5,SP=120,SP=121", out _, out _, out _));
        }

        /// <summary>
        /// Serialises to {"accessory":{"name":...},"str":...}, the shape the bridge handlers parse.
        /// </summary>
        private static string IosJson(string name, string str) => JsonConvert.SerializeObject(new { accessory = new { name }, str });

        [Fact]
        public void IosMessagesReachShotProcessingOnlyWhileADeviceIsConnected()
        {
            var bridge = GameObject.Find("GC2DeviceManager");
            var shot = IosJson("Zenlanix_GC2 1234", "SN=1234,ID=1,SP=150,EL=12,AZ=1.5,BS=3000,SS=-250");
            // `Scan` fills `GC2Manager.devices`, but no slot holds a device yet, so this first
            // message produces no shot.
            GC2Manager.Scan();
            bridge.SendMessage("OnReceivedStringFromIOS", shot);
            EngineLoop.RunFrames(5);
            Assert.Empty(_taken);

            // With the first scanned device in the right slot, the same message is taken as a
            // shot.
            _facade.SetRightDevice(Gc2Example.Info(GC2Manager.devices[0]));
            bridge.SendMessage("OnReceivedStringFromIOS", shot);
            EngineLoop.RunFrames(5);
            // Club data comes on its own message carrying the same serial and ID.
            bridge.SendMessage("OnReceivedClubDataFromIOS", IosJson("Zenlanix_GC2 1234", "SN=1234,ID=1,CS=105,HP=2.5,FC=1"));
            EngineLoop.RunFrames(5);

            var taken = Assert.Single(_taken);
            // Speeds arrive in mph and are stored in m/s at 0.44704 per mph, so 150 mph gives
            // 67.056 m/s.
            Assert.Equal(150f * 0.44704f, taken.BallData.BallSpeed_MS, 2);
            Assert.Equal(12f, taken.BallData.Elevation_DEG);
            Assert.Equal(3000f, taken.BallData.BackSpin_RPM);
            // A positive carry shows a flight was computed for the taken shot.
            Assert.True(taken.BallData.FlightCarryDistance_M > 0);
            Assert.Equal(105f * 0.44704f, Assert.Single(_clubbed).ClubData.ClubSpeed_MS, 2);

            // Bad JSON is only logged.
            bridge.SendMessage("OnReceivedStringFromIOS", "{not json");
            // Malformed JSON and a message without an accessory both leave the counts at one shot
            // and one club.
            bridge.SendMessage("OnReceivedClubDataFromIOS", "{\"str\":\"SN=1\"}");
            EngineLoop.RunFrames(5);
            Assert.Single(_taken);
            Assert.Single(_clubbed);
        }

        [Fact]
        public void EmulatedScanListsTwoDevicesAndItsShotReachesOnShotTaken()
        {
            GC2Manager.Scan();
            // The emulated scan returns two devices, serials 1234 and 456789, both over Bluetooth.
            Assert.Equal(new[] { "1234", "456789" }, GC2Manager.devices.Select(d => d.Serial));
            Assert.All(GC2Manager.devices, d => Assert.Equal(GC2Device.ConnectionType.BLUETOOTH_CONNECTION, d.mConnectionType));

            GC2Manager.Connect(GC2Manager.devices[0]);
            _facade.SetRightDevice(Gc2Example.Info(GC2Manager.devices[0]));
            // `EmulateShot` goes to the manager object; the wait ends once club data arrives, or
            // after 200.
            GameObject.Find("GC2Manager").SendMessage("EmulateShot");
            EngineLoop.RunUntil(() => _clubbed.Count > 0, 200);

            Assert.Equal(24.06f * 0.44704f, Assert.Single(_taken).BallData.BallSpeed_MS, 2);
            Assert.Equal(7.57f * 0.44704f, Assert.Single(_clubbed).ClubData.ClubSpeed_MS, 2);
        }

        [Fact]
        public void ShutdownEmptiesOnlyTheSlotHoldingTheDevice()
        {
            GC2Manager.Scan();
            _facade.SetLeftDevice(Gc2Example.Info(GC2Manager.devices[1]));
            _facade.SetRightDevice(Gc2Example.Info(GC2Manager.devices[0]));

            // The name carries serial 1234, so only the right slot, holding `devices[0]`, is
            // cleared; the left slot and the connected flag stay.
            GC2Manager.Shutdown("Zenlanix_GC2 1234");

            Assert.Null(_facade.RightDevice.DeviceObject);
            Assert.Same(GC2Manager.devices[1], _facade.LeftDevice.DeviceObject);
            Assert.True(GC2Manager.connected);
        }

        [Fact]
        public void DeviceInfoExtensionsTellGC2FromDevicesAndRejectOthers()
        {
            var gc2 = new GC2Device { HMTConnected = true };
            // `Info` wraps the GC2 device; the loop below changes the device afterwards and `info`
            // follows, so it reads the live device.
            var info = Gc2Example.Info(gc2);
            Assert.Equal("GC2", info.GetName());
            Assert.True(info.IsGC2());
            Assert.True(info.IsHMTConnected());
            // Ethernet maps to `CTNone`, not to a network type.
            var kinds = new Dictionary<GC2Device.ConnectionType, ConnectionType>
            {
                [GC2Device.ConnectionType.USB_CONNECTION] = ConnectionType.CTUsb,
                [GC2Device.ConnectionType.WIFI_CONNECTION] = ConnectionType.CTWiFi,
                [GC2Device.ConnectionType.ETHERNET_CONNECTION] = ConnectionType.CTNone,
                [GC2Device.ConnectionType.BLUETOOTH_CONNECTION] = ConnectionType.CTBluetooth,
                [GC2Device.ConnectionType.CONNECTION_UNDEFINED] = ConnectionType.CTUnknown,
            };
            foreach (var kind in kinds)
            {
                gc2.mConnectionType = kind.Key;
                Assert.Equal(kind.Value, info.GetConnectionType());
            }

            var device = new SDKDataModel.FSSDeviceInfo(new Device("Quad", "Q-1", DeviceInfo.DeviceTypes.GCQ, ConnectionType.CTUsb));
            Assert.Equal("Quad", device.GetName());
            Assert.Equal(ConnectionType.CTUsb, device.GetConnectionType());
            Assert.False(device.IsGC2());
            Assert.False(device.IsHMTConnected());

            // With a `DeviceObject` that is neither kind, `IsGC2` returns false but the other
            // three throw `ArgumentException`.
            var other = new SDKDataModel.FSSDeviceInfo { DeviceObject = "other" };
            Assert.Throws<ArgumentException>(() => other.GetName());
            Assert.Throws<ArgumentException>(() => other.GetConnectionType());
            Assert.Throws<ArgumentException>(() => other.IsHMTConnected());
            Assert.False(other.IsGC2());
        }

        private GC2Device ConnectUsb(List<SDKDataModel.FSSDeviceInfo> connected = null)
        {
            // The USB search must find exactly one monitor.
            var device = _facade.SearchForDevicesGC2().Result.Single();
            // The handler is attached before connecting so the event is not missed; a null list
            // ignores it.
            _facade.OnDeviceConnected += info => connected?.Add(info);
            // The right slot is set before `ConnectDeviceGC2`, as in the iOS path.
            _facade.SetRightDevice(Gc2Example.Info(device));
            Assert.True(_facade.ConnectDeviceGC2(Gc2Example.Info(device)));
            EngineLoop.RunFrames(2);
            return device;
        }

        [Fact]
        public void UsbSearchListsTheMonitorAndConnectRaisesOnDeviceConnected()
        {
            var connected = new List<SDKDataModel.FSSDeviceInfo>();
            var device = ConnectUsb(connected);

            // The library's monitor reports this serial, firmware and USB link, with HMT
            // connected.
            Assert.Equal("GC2-10001", device.Serial);
            Assert.Equal("4.0.0", device.Firmware);
            Assert.Equal(GC2Device.ConnectionType.USB_CONNECTION, device.mConnectionType);
            Assert.True(device.HMTConnected);
            Assert.Same(device, Assert.Single(connected).DeviceObject);
        }

        [Fact]
        public void UsbShotSpinAndClubReachShotProcessingAndStatusChangeDisconnects()
        {
            var device = ConnectUsb();
            var disconnected = new List<object>();
            _facade.OnDeviceDisconnected += (sender, _) => disconnected.Add(sender);

            // The payload is ten doubles then two ints. Going by the asserts, the fourth, fifth
            // and sixth doubles are azimuth, elevation and ball speed, the speed already in m/s.
            Gc2Example.Raise(EventId.ShotReceived, w => { Gc2Example.Doubles(w, 0, 0, 0, 1.5, 12, 60, 3000, -250, 0, 0); w.Write(1); w.Write(0); });
            Gc2Example.Raise(EventId.SpinReceived, w => { Gc2Example.Doubles(w, 3000, -250, 0); w.Write(1); w.Write(0); });
            // An HMT payload of twenty doubles with the first at 100 gives a club speed of 100
            // mph, 44.704 m/s.
            Gc2Example.Raise(EventId.HmtDataReceived, w => { Gc2Example.Doubles(w, new double[20].Select((_, i) => i == 0 ? 100.0 : 0).ToArray()); w.Write(1); w.Write(0); });

            var shot = Assert.Single(_taken);
            Assert.Equal(60f, shot.BallData.BallSpeed_MS, 2);
            Assert.Equal(12f, shot.BallData.Elevation_DEG);
            Assert.Equal(1.5f, shot.BallData.Azimuth_DEG);
            // Total spin is checked against `DataProcessor.GetTotalSpin` rather than a fixed
            // number.
            Assert.Equal(Zenlanix.SDK.Utility.DataProcessor.GetTotalSpin(3000, -250), Assert.Single(_spun).BallData.TotalSpin_RPM);
            Assert.Equal(100f * 0.44704f, Assert.Single(_clubbed).ClubData.ClubSpeed_MS, 2);

            // A status change with an empty payload disconnects: the device is the sender of
            // `OnDeviceDisconnected` and is no longer logically connected.
            Gc2Example.Raise(EventId.LaunchMonitorStatusChanged, w => { });
            Assert.Same(device, Assert.Single(disconnected));
            Assert.False(device.mGC2USBLogicallyConnected);
            // The callback is unregistered, so the library has nobody to hand events to.
            Assert.Equal(-5, Gc2Example.Raise(EventId.ShotReceived, w => { }));
        }

        [Fact]
        public void UsbPlacementSetsBallStatusAndHandedness()
        {
            var device = ConnectUsb();
            var statuses = new List<StatusData>();
            _facade.OnStatusDataRecieved += (_, status) => statuses.Add(status);
            // Each payload is a uint of flags, an int ball count and 60 zero bytes.
            foreach (var (flags, balls) in new[] { (0xFu, 1), (0x3u, 1), (0x1u, 1), (0x0u, 0) })
            {
                Gc2Example.Raise(EventId.BallPlacement, w => { w.Write(flags); w.Write(balls); w.Write(new byte[5 * 12]); });
            }

            // Going by the expected results, 0xF locks right-handed, 0x3 locks left-handed, 0x1 is
            // seen but not locked, and zero flags with zero balls is not detected.
            Assert.Equal(new[] { StatusData.BallStatus.Locked, StatusData.BallStatus.Locked, StatusData.BallStatus.NotLocked, StatusData.BallStatus.NotDetected },
                         statuses.Select(s => s.Status));
            // Without a lock the last locked handedness stands.
            Assert.Equal(new[] { StatusData.ShotDirection.RightHanded, StatusData.ShotDirection.LeftHanded, StatusData.ShotDirection.LeftHanded, StatusData.ShotDirection.LeftHanded },
                         statuses.Select(s => s.Handedness));
            // After these placements `HMTConnected` reads false, though right after a USB connect
            // it reads true.
            Assert.False(device.HMTConnected);
        }
    }
}
