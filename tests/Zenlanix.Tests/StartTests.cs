/*
 * Tests of what the scene's start sets up and how a launch monitor's reports reach the shot
 * processing system. The Connect helper runs a first frame, clears any devices left plugged in,
 * plugs in a simulated quad and connects it through the SDK facade. After that, launch and club
 * reports are fed in, frames are run, and the tests read the shots raised by OnShotTaken and
 * OnClubProcessed. The last test checks the two-frame switch to the background camera and that
 * re-initialising or reloading the scene does not add event handlers.
 */
using System.Collections.Generic;
using FSS;
using Range;
using UnityEngine;
using Xunit;
using Zenlanix.EventSystem;
using Zenlanix.Flight;
using Zenlanix.SDK;
using Zenlanix.ShotProcessing;
using Zenlanix.Tools;

namespace Zenlanix.Tests
{
    /// <summary>The scene as the start builds it, and a launch monitor's shot reaching it.</summary>
    public class StartTests
    {
        private readonly RangeScene _scene = RangeScene.Load();

        private Device Connect()
        {
            EngineLoop.RunFrame();
            // Unplugging first means only the quad created here can be found and connected.
            FSS.SDK.UnplugAll();
            var device = new Device("Quad", "Q-1", DeviceInfo.DeviceTypes.GCQ, ConnectionType.CTUsb);
            FSS.SDK.PlugIn(device);
            var facade = (SDKFacade)CoreServiceLocator.Instance.SDKDataSource;
            // Blocks on the connect task and fails the test if the device did not report as
            // connected.
            Assert.True(facade.ConnectDevice(new SDKDataModel.FSSDeviceInfo(device)).Result.deviceConnected);
            // Two frames let the connection settle before any report is sent.
            EngineLoop.RunFrames(2);
            return device;
        }

        [Fact]
        public void StartPublishesServicesAndPlacesTheHittingCamera()
        {
            EngineLoop.RunFrame();
            var services = CoreServiceLocator.Instance;
            Assert.NotNull(services.ShotProcessingSystem.flightProcessor);
            Assert.IsType<UpdateLoop>(services.Updater);
            Assert.Same(_scene.Flight, FlightSimulation.Instance);

            var camera = _scene.HittingCamera.GetComponent<Camera>();
            var source = services.SDKDataSource;
            // The hitting camera sits at half the screen height, checked to 4 decimal places.
            Assert.Equal(source.ScreenHeight / 2f, camera.transform.position.y, 4);
            // The sensor size is the screen's width and height, each multiplied by 10.
            Assert.Equal(new Vector2(source.ScreenWidth, source.ScreenHeight) * 10f, camera.sensorSize);
        }

        [Fact]
        public void LaunchReachesOnShotTakenWithItsNumbers()
        {
            var device = Connect();
            var shots = new List<IShot>();
            CoreServiceLocator.Instance.ShotProcessingSystem.OnShotTaken += shots.Add;

            device.ReportLaunch(150f, 12f, 2f);
            EngineLoop.RunFrames(5);

            var shot = Assert.Single(shots);
            // The expected carry comes from running the same launch through the GCQuad flight
            // equation directly.
            var expected = new GCQuadFlightEquation().GetTrajectory(new BallLaunch { BallSpeedMPH = 150f, LaunchAngleDeg = 12f, AzimuthDeg = 2f }, 0, 0, 14.696);
            // 0.44704 converts mph to m/s, so 150 mph becomes 67.056 m/s.
            Assert.Equal(150f * 0.44704f, shot.BallData.BallSpeed_MS, 3);
            Assert.Equal(12f, shot.BallData.Elevation_DEG);
            Assert.Equal(2f, shot.BallData.Azimuth_DEG);
            Assert.Equal(expected.carry, shot.BallData.FlightCarryDistance_M, 2);
            var positions = shot.ProjectilePositions;
            // Offline distance is the x gap between the first and last projectile positions.
            Assert.Equal(positions[positions.Count - 1].x - positions[0].x, shot.BallData.FlightOfflineDistance_M, 4);
            Assert.True(shot.BallData.FlightOfflineDistance_M > 0f, "a launch to the right lands right of the start");
        }

        [Fact]
        public void ClubDataReachesOnClubProcessedWithEfficiencyAndFaceToPath()
        {
            var device = Connect();
            var clubs = new List<IShot>();
            CoreServiceLocator.Instance.ShotProcessingSystem.OnClubProcessed += clubs.Add;

            device.ReportLaunch(150f, 12f, 0f);
            EngineLoop.RunFrames(5);
            // The club report arrives after the launch, and the test expects a single club event
            // for that shot.
            device.ReportClub(new ClubData { ClubSpeedMPH = 100f, FaceAngleDeg = 1f, HorizontalPathDeg = 3.5f });
            EngineLoop.RunFrames(5);

            var shot = Assert.Single(clubs);
            // Efficiency is ball speed over club speed: 150 / 100 = 1.5.
            Assert.Equal(1.5f, shot.ClubData.Efficiency, 4);
            Assert.Equal(100f * 0.44704f, shot.ClubData.ClubSpeed_MS, 3);
            // Face-to-path is face angle minus path: 1 − 3.5 = −2.5.
            Assert.Equal(-2.5f, shot.FaceToPath, 4);
        }

        [Fact]
        public void CameraResizeSwitchesToTheBackgroundCameraAfterTwoFrames()
        {
            EngineLoop.RunFrame();
            var camera = _scene.HittingCamera.GetComponent<Camera>();
            Assert.False(_scene.BackgroundCamera.gameObject.activeSelf);

            EventManager.Instance.GetEvent<OnCameraResizerEvent>().InvokeBool(true);
            // The far clip plane changes as soon as the event is raised, before any frame runs.
            Assert.Equal(4f, camera.farClipPlane);
            EngineLoop.RunFrame();
            // After one frame the hitting camera is still on; the switch only happens on the
            // second frame.
            Assert.True(camera.enabled);
            EngineLoop.RunFrame();
            Assert.False(camera.enabled);
            Assert.True(_scene.BackgroundCamera.gameObject.activeSelf);

            // A second initialization adds no handler, and a reloaded scene's handlers replace the old ones.
            int Handlers() => EventManager.Instance.GetEvent<OnCameraResizerEvent>().boolEvent.GetInvocationList().Length;
            int handlers = Handlers();
            // Calling initialization a second time and reloading the scene must leave the handler
            // count where it was.
            _scene.HittingCamera.InitializeAsync();
            RangeScene.Load();
            EngineLoop.RunFrame();
            Assert.Equal(handlers, Handlers());
        }
    }
}
