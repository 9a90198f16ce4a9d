using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FSS;
using UniRx;
using UnityEngine;
using Zenlanix.Flight;
using Zenlanix.SDK;
using Zenlanix.Tools;

namespace Range
{
    /// <summary>
    /// The host: loads the range scene, plugs in a stand-in launch monitor, hits the shot given on
    /// the command line (name=value pairs) and prints what the scene's events deliver.
    /// </summary>
    public static class Program
    {
        public const string Usage = "usage: Range speed=<mph> launch=<deg> [azimuth=<deg>] [backspin=<rpm> sidespin=<rpm>] " +
                                    "[club=<mph> face=<deg> path=<deg> attack=<deg> loft=<deg>] [device=<name>] [kind=gc2|gc2-usb]";

        /// <summary>Frames (0.02 s each) a shot may take to come to rest.</summary>
        private const int MaxShotFrames = 5000;

        public static int Main(string[] args)
        {
            var options = args.Where(a => a.Contains('=')).ToDictionary(a => a.Split('=')[0], a => a.Substring(a.IndexOf('=') + 1));
            if (!options.ContainsKey("speed") || !options.ContainsKey("launch") || options.Values.Any(v => v.Length == 0))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            RangeScene.Load();
            EngineLoop.RunFrame();
            PrintShotEvents();
            switch (options.TryGetValue("kind", out var kind) ? kind : "")
            {
                case "gc2": Gc2Example.RunIosBridge(options); break;
                case "gc2-usb": Gc2Example.RunUsb(options); break;
                default: RunLaunchMonitor(options); break;
            }
            return 0;
        }

        private static void PrintShotEvents()
        {
            var shots = CoreServiceLocator.Instance.ShotProcessingSystem;
            shots.OnShotTaken += s => Console.WriteLine(
                $"Shot: ball speed {s.BallData.BallSpeed_MS:0.00} m/s, launch {s.BallData.Elevation_DEG:0.0} deg, azimuth {s.BallData.Azimuth_DEG:0.0} deg, " +
                $"carry {s.BallData.FlightCarryDistance_M:0.0} m, apex {s.BallData.FlightMaxHeight_M:0.0} m, offline {s.BallData.FlightOfflineDistance_M:0.0} m");
            shots.OnClubProcessed += s => Console.WriteLine(
                $"Club: club speed {s.ClubData.ClubSpeed_MS:0.00} m/s, smash factor {s.ClubData.Efficiency:0.00}, face to path {s.FaceToPath:0.0} deg");
        }

        private static void RunLaunchMonitor(Dictionary<string, string> options)
        {
            var facade = (SDKFacade)CoreServiceLocator.Instance.SDKDataSource;
            var device = ConnectLaunchMonitor(facade, options);
            if (device == null)
            {
                SDK.UnplugAll();
                Environment.Exit(2);
            }
            HitShot(device, options);
            facade.OnDeviceDisconnected += (sender, e) => Console.WriteLine("Disconnected: " + ((Device)sender).Name);
            facade.DisconnectDevice(new SDKDataModel.FSSDeviceInfo(device));
            EngineLoop.RunFrames(2);
            SDK.UnplugAll();
        }

        /// <summary>
        /// Plugs in the stand-in launch monitors (a GCQuad, then a GCHawk, each seeing a locked ball), lists
        /// what the search finds and connects the first one, or the one named with device=, through
        /// SDKFacade; prints its info and the status the hit-zone processor makes of it. Null when no
        /// device has that name.
        /// </summary>
        private static Device ConnectLaunchMonitor(SDKFacade facade, Dictionary<string, string> options)
        {
            var quad = new Device("GCQuad", "GCQ-0001", DeviceInfo.DeviceTypes.GCQ, ConnectionType.CTUsb);
            var hawk = new Device("GCHawk", "GCH-0001", DeviceInfo.DeviceTypes.GCH, ConnectionType.CTBluetooth);
            foreach (var plugged in new[] { quad, hawk })
            {
                plugged.ReportStatus(StatusData.BallStatus.Locked, 200, 150);
                SDK.PlugIn(plugged);
            }

            var found = facade.SearchForDevices().Result;
            Console.WriteLine("Devices: " + string.Join(", ", found.Select(d => $"{d.Name} {d.Serial}")));
            var device = options.TryGetValue("device", out var name)
                ? found.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase))
                : found.FirstOrDefault();
            if (device == null)
            {
                Console.Error.WriteLine($"No device named {name}");
                return null;
            }

            var hitZones = (HitZoneDataProcessor)CoreServiceLocator.Instance.HitZoneDataProcessor;
            bool printed = false;
            hitZones.SubscribeStatusDataProcess(true, (sender, status) =>
            {
                if (printed) return;
                printed = true;
                Console.WriteLine(
                    $"Status: zone {hitZones.SelectedZoneType}, ball in view {hitZones.IsBallInView}, locked {hitZones.IsBallLocked}, " +
                    $"club mode {status.BallClubMode}, {status.Handedness}" +
                    (status.Balls.Count > 0 ? $", ball at {hitZones.ConvertPixelPoint(status.Balls[0])} in the zone" : ""));
            });
            var connected = facade.ConnectDevice(new SDKDataModel.FSSDeviceInfo(device)).Result;
            Console.WriteLine($"Connected: {connected.deviceConnected} {device.Name} {connected.fssDeviceInfo.DeviceSerial} " +
                              $"({connected.fssDeviceInfo.FSSDeviceType}, {device.ConnectionType}), altimeter {device.GetAltimeter()}");
            EngineLoop.RunFrames(2);
            return device;
        }

        /// <summary>
        /// The device reports the shot: launch, then spin, then club data, each followed by a few frames;
        /// with the chase camera on, frames run until the ball comes to rest (or the frame limit).
        /// </summary>
        private static void HitShot(Device device, Dictionary<string, string> options)
        {
            var shots = CoreServiceLocator.Instance.ShotProcessingSystem;
            shots.OnSpinProcessed += s => Console.WriteLine(
                $"Spin: carry {s.BallData.FlightCarryDistance_M:0.0} m, apex {s.BallData.FlightMaxHeight_M:0.0} m, back {s.BallData.BackSpin_RPM:0} rpm, side {s.BallData.SideSpin_RPM:0} rpm, spin axis {s.SpinAxisDegrees:0.0} deg, total spin {s.BallData.TotalSpin_RPM:0} rpm");
            shots.OnSimulatedTotalDistanceProcessed += s => Console.WriteLine(
                $"Predicted: total distance {s.BallData.FlightTotalDistance_M:0.0} m, offline {s.BallData.FlightTotalOfflineDistance_M:0.0} m");
            var ended = false;
            using var subscription = FlightSimulation.OnShotEndedObservable.Subscribe(_ => ended = true);
            UnityEngine.Object.FindObjectOfType<BallChaseView>().ChangeState(true);

            device.ReportLaunch(Get(options, "speed"), Get(options, "launch"), Get(options, "azimuth"), Get(options, "backspin"), Get(options, "sidespin"));
            EngineLoop.RunFrames(5);
            device.ReportSpin(Get(options, "backspin"), Get(options, "sidespin"));
            EngineLoop.RunFrames(5);
            if (options.ContainsKey("club"))
            {
                device.ReportClub(new ClubData
                {
                    ClubSpeedMPH = Get(options, "club"),
                    ClubSpeedAtImpactMPH = Get(options, "club"),
                    FaceAngleDeg = Get(options, "face"),
                    HorizontalPathDeg = Get(options, "path"),
                    VerticalPathDeg = Get(options, "attack"),
                    LoftDeg = Get(options, "loft")
                });
                EngineLoop.RunFrames(5);
            }
            if (!EngineLoop.RunUntil(() => ended, MaxShotFrames))
            {
                Console.WriteLine($"The ball did not come to rest within {MaxShotFrames} frames.");
                return;
            }
            Console.WriteLine($"Rest: ball at {GameObject.Find("PhysicsProjectile").transform.position}");
            var chase = UnityEngine.Object.FindObjectOfType<BallChaseView>().GetComponent<Camera>();
            EngineLoop.RunUntil(() => !chase.enabled, MaxShotFrames);
            Console.WriteLine($"Chase camera: at {chase.transform.position}, {(chase.enabled ? "still following" : "back at its start")}");
        }

        private static float Get(Dictionary<string, string> options, string key) =>
            options.TryGetValue(key, out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : 0f;
    }
}
