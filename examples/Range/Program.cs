using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FSS;
using UnityEngine;
using Zenlanix.SDK;
using Zenlanix.ShotProcessing;
using Zenlanix.Tools;

namespace Range
{
    /// <summary>
    /// The host: loads the range scene, plugs in a stand-in launch monitor, hits the shot given on
    /// the command line (name=value pairs) and prints what the scene's events deliver.
    /// </summary>
    public static class Program
    {
        public const string Usage = "usage: Range speed=<mph> launch=<deg> azimuth=<deg> [backspin=<rpm> sidespin=<rpm>] " +
                                    "[club=<mph> face=<deg> path=<deg> attack=<deg> loft=<deg>]";

        public static int Main(string[] args)
        {
            Dictionary<string, float> shot;
            try
            {
                shot = args.Select(a => a.Split('=')).ToDictionary(p => p[0], p => float.Parse(p[1], CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            if (!shot.ContainsKey("speed") || !shot.ContainsKey("launch"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var scene = RangeScene.Load();
            EngineLoop.RunFrame();
            var shots = CoreServiceLocator.Instance.ShotProcessingSystem;
            shots.OnShotTaken += s => Console.WriteLine(
                $"Shot: ball speed {s.BallData.BallSpeed_MS:0.00} m/s, launch {s.BallData.Elevation_DEG:0.0} deg, azimuth {s.BallData.Azimuth_DEG:0.0} deg, " +
                $"carry {s.BallData.FlightCarryDistance_M:0.0} m, apex {s.BallData.FlightMaxHeight_M:0.0} m, offline {s.BallData.FlightOfflineDistance_M:0.0} m");
            shots.OnClubProcessed += s => Console.WriteLine(
                $"Club: club speed {s.ClubData.ClubSpeed_MS:0.00} m/s, smash factor {s.ClubData.Efficiency:0.00}, face to path {s.FaceToPath:0.0} deg");

            var device = new Device("GCQuad Range", "GCQ-0001", DeviceInfo.DeviceTypes.GCQ, ConnectionType.CTUsb);
            SDK.PlugIn(device);
            var facade = (SDKFacade)CoreServiceLocator.Instance.SDKDataSource;
            var found = facade.SearchForDevices().Result;
            Console.WriteLine("Devices: " + string.Join(", ", found.Select(d => d.Name + " " + d.Serial)));
            var connected = facade.ConnectDevice(new SDKDataModel.FSSDeviceInfo(found[0])).Result;
            Console.WriteLine($"Connected: {connected.deviceConnected} {connected.fssDeviceInfo.DeviceSerial}");
            EngineLoop.RunFrames(2);

            device.ReportLaunch(shot["speed"], shot["launch"], Get(shot, "azimuth"));
            EngineLoop.RunFrames(5);
            if (shot.ContainsKey("club"))
            {
                device.ReportClub(new ClubData
                {
                    ClubSpeedMPH = shot["club"],
                    ClubSpeedAtImpactMPH = shot["club"],
                    FaceAngleDeg = Get(shot, "face"),
                    HorizontalPathDeg = Get(shot, "path"),
                    VerticalPathDeg = Get(shot, "attack"),
                    LoftDeg = Get(shot, "loft")
                });
                EngineLoop.RunFrames(5);
            }

            SDK.UnplugAll();
            EngineLoop.RunFrames(2);
            return 0;
        }

        private static float Get(Dictionary<string, float> shot, string key) => shot.TryGetValue(key, out var v) ? v : 0f;
    }
}
