using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using UnityEngine;
using Zenlanix.SDK;
using Zenlanix.SDK.GC2;
using Zenlanix.Tools;

namespace Range
{
    /// <summary>
    /// The GC2 runs of the example. kind=gc2: the iOS plugin's part, sending the device's messages to the
    /// GC2DeviceManager object by SendMessage for the device that GC2Manager.Scan finds. kind=gc2-usb: the
    /// native library's part, searching and connecting through SDKFacade, then raising the shot's events
    /// in the native library stand-in.
    /// </summary>
    public static class Gc2Example
    {
        private const double MphPerMetrePerSecond = 2.23694;

        /// <summary>The native library stand-in's host export: hands an event record to the registered callback.</summary>
        [DllImport("ZenlanixAccessDLL")]
        private static extern int FS_Test_RaiseEvent(byte[] buffer, int size);

        public static void RunIosBridge(Dictionary<string, string> options)
        {
            PrintSpin();
            GC2Manager.Scan();
            Console.WriteLine("GC2 devices: " + string.Join(", ", GC2Manager.devices.Select(d => d.Serial)));
            var device = GC2Manager.devices[0];
            CoreServiceLocator.Instance.SDKDataSource.SetRightDevice(Info(device));

            // The plugin's messages carry the accessory as it pairs (name "Zenlanix_GC2 <serial>") and the
            // device's text.
            var bridge = GameObject.Find("GC2DeviceManager");
            var accessory = new { name = "Zenlanix_GC2 " + device.Serial, modelNumber = "1.0.0", serialNumber = device.Serial };
            bridge.SendMessage("OnReceivedStringFromIOS", JsonConvert.SerializeObject(new
            {
                accessory,
                str = Text(("SN", device.Serial), ("ID", "1"), ("SP", options["speed"]), ("EL", options["launch"]), ("AZ", Value(options, "azimuth")),
                           ("BS", Value(options, "backspin")), ("SS", Value(options, "sidespin")))
            }));
            EngineLoop.RunFrames(5);
            if (options.ContainsKey("club"))
            {
                bridge.SendMessage("OnReceivedClubDataFromIOS", JsonConvert.SerializeObject(new
                {
                    accessory,
                    str = Text(("SN", device.Serial), ("ID", "1"), ("CS", options["club"]), ("SI", options["club"]), ("FC", Value(options, "face")),
                               ("HP", Value(options, "path")), ("VP", Value(options, "attack")), ("LF", Value(options, "loft")))
                }));
                EngineLoop.RunFrames(5);
            }
        }

        public static void RunUsb(Dictionary<string, string> options)
        {
            PrintSpin();
            var facade = (SDKFacade)CoreServiceLocator.Instance.SDKDataSource;
            facade.OnDeviceConnected += info => Console.WriteLine($"Connected: {info.DeviceSerial}");
            facade.OnStatusDataRecieved += (sender, status) => Console.WriteLine($"Status: ball {status.Status}, {status.Handedness}");
            facade.OnDeviceDisconnected += (sender, args) => Console.WriteLine($"Disconnected: {((GC2Device)sender).Serial}");

            var found = facade.SearchForDevicesGC2().Result;
            Console.WriteLine("GC2 devices: " + string.Join(", ", found.Select(d => $"{d.Serial} firmware {d.Firmware}")));
            var info = Info(found[0]);
            facade.SetRightDevice(info);
            facade.ConnectDeviceGC2(info);
            EngineLoop.RunFrames(2);

            // The device's events, laid out as the library's packed records: each starts with its event id.
            Raise(SDKGC2.SimulatorEventId.BallPlacement, w => { w.Write(0x7u); w.Write(1); w.Write(new byte[5 * 12]); });
            Raise(SDKGC2.SimulatorEventId.ShotReceived, w =>
            {
                Doubles(w, 0, 0, 0, Get(options, "azimuth"), Get(options, "launch"), Get(options, "speed") / MphPerMetrePerSecond,
                        Get(options, "backspin"), Get(options, "sidespin"), 0, 0);
                w.Write(1); w.Write(0);
            });
            Raise(SDKGC2.SimulatorEventId.SpinReceived, w => { Doubles(w, Get(options, "backspin"), Get(options, "sidespin"), 0); w.Write(1); w.Write(0); });
            if (options.ContainsKey("club"))
            {
                Raise(SDKGC2.SimulatorEventId.HmtDataReceived, w =>
                {
                    Doubles(w, Get(options, "club"), Get(options, "attack"), Get(options, "path"), Get(options, "face"), 0, Get(options, "loft"));
                    Doubles(w, new double[13]);
                    Doubles(w, Get(options, "club"));
                    w.Write(1); w.Write(0);
                });
            }
            Raise(SDKGC2.SimulatorEventId.LaunchMonitorStatusChanged, w => { });
        }

        /// <summary>The spin the shot carries from its launch, and the spin processed after it.</summary>
        private static void PrintSpin()
        {
            var shots = CoreServiceLocator.Instance.ShotProcessingSystem;
            shots.OnShotTaken += s => Console.WriteLine($"Shot spin: back {s.BallData.BackSpin_RPM:0} rpm, side {s.BallData.SideSpin_RPM:0} rpm");
            shots.OnSpinProcessed += s => Console.WriteLine(
                $"Spin: total {s.BallData.TotalSpin_RPM:0} rpm, spin axis {s.SpinAxisDegrees:0.0} deg, carry {s.BallData.FlightCarryDistance_M:0.0} m");
        }

        public static SDKDataModel.FSSDeviceInfo Info(GC2Device device) =>
            new SDKDataModel.FSSDeviceInfo { DeviceObject = device, FSSDeviceType = SDKDataModel.DeviceType.GC2, DeviceSerial = device.Serial };

        /// <summary>Hands the event record (its id, then what body writes) to the library's callback and runs a few frames.</summary>
        public static int Raise(SDKGC2.SimulatorEventId id, Action<BinaryWriter> body)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((int)id);
            body(writer);
            var buffer = stream.ToArray();
            var result = FS_Test_RaiseEvent(buffer, buffer.Length);
            EngineLoop.RunFrames(5);
            return result;
        }

        public static void Doubles(BinaryWriter writer, params double[] values)
        {
            foreach (var value in values) writer.Write(value);
        }

        private static string Text(params (string Key, string Value)[] pairs) => string.Join(",", pairs.Select(p => p.Key + "=" + p.Value));

        private static string Value(Dictionary<string, string> options, string key) => options.TryGetValue(key, out var v) ? v : "0";

        private static double Get(Dictionary<string, string> options, string key) => double.Parse(Value(options, key), CultureInfo.InvariantCulture);
    }
}
