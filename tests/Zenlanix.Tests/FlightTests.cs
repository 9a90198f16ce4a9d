/*
 * Integration tests that load the range scene, step the engine loop frame by frame and push a shot
 * from an SDK device into the shot processing system. `HitShot` is the shared path: plug in a
 * device, search and connect through the facade, report the launch, wait for a shot being
 * processed, then report spin and wait until it is processed. On top of that, the tests check the
 * spin results, the single-frame total-distance prediction, the tracer, the ball coming to rest on
 * the terrain, and the chase camera. Each test gets a freshly loaded scene, and `Dispose` unplugs
 * every device.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FSS;
using Range;
using UniRx;
using UnityEngine;
using Xunit;
using Zenlanix.EventSystem;
using Zenlanix.Flight;
using Zenlanix.SDK;
using Zenlanix.ShotProcessing;
using Zenlanix.Tools;

namespace Zenlanix.Tests
{
    /// <summary>Jobs 3 and 12: a shot with spin through the scene, and the chase camera.</summary>
    public class FlightTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own scene.
        /// </summary>
        private readonly RangeScene _scene;

        public FlightTests()
        {
            _scene = RangeScene.Load();
            // One frame is run after loading so the scene's components have started before a test
            // touches them.
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Devices plugged in by `HitShot` would otherwise still be there in the next test, and its
        /// `Single()` over the search results would fail.
        /// </summary>
        public void Dispose() => FSS.SDK.UnplugAll();

        /// <summary>A connected stand-in launch monitor reports launch (150 mph, 12 deg), then spin.</summary>
        private Shot HitShot(float backSpin, float sideSpin)
        {
            var facade = (SDKFacade)CoreServiceLocator.Instance.SDKDataSource;
            var device = new Device("GCQuad", "GCQ-7", DeviceInfo.DeviceTypes.GCQ, ConnectionType.CTUsb);
            FSS.SDK.PlugIn(device);
            // Blocks on the search and connect tasks; `Single()` requires exactly one found
            // device, which holds only because `Dispose` unplugged the previous test's devices.
            facade.ConnectDevice(new SDKDataModel.FSSDeviceInfo(facade.SearchForDevices().Result.Single())).Wait();
            EngineLoop.RunFrames(2);
            var shots = CoreServiceLocator.Instance.ShotProcessingSystem;
            device.ReportLaunch(150f, 12f, 0f);
            // `RunUntil` returns false if the condition is not met within the limit of 50. The
            // shot must exist before spin is reported, because spin is attached to the shot being
            // processed.
            Assert.True(EngineLoop.RunUntil(() => shots.ShotBeingProcessed != null, 50));
            device.ReportSpin(backSpin, sideSpin);
            Assert.True(EngineLoop.RunUntil(() => shots.ShotBeingProcessed.SpinProcessed, 50));
            EngineLoop.RunFrame();
            // After spin the same object is still `ShotBeingProcessed`, so callers get the shot
            // whose launch and spin were both reported.
            return shots.ShotBeingProcessed;
        }

        [Fact]
        public void SpinReachesOnSpinProcessedWithSpinAxisAndTotalSpin()
        {
            IShot spun = null;
            // Subscribed before the shot is hit, so the event raised during `HitShot` is captured.
            CoreServiceLocator.Instance.ShotProcessingSystem.OnSpinProcessed += s => spun = s;

            var shot = HitShot(3000f, -400f);

            Assert.Same(shot, spun);
            Assert.True(shot.SpinProcessed);
            // The spin axis is atan2(side, back) in degrees, about -7.595 for (-400, 3000). Total
            // spin is sqrt(3000² + 400²) = sqrt(9,160,000), about 3026.5 rpm.
            Assert.Equal(Math.Atan2(-400, 3000) * 180 / Math.PI, shot.SpinAxisDegrees, 3);
            Assert.Equal(Math.Sqrt(3000 * 3000 + 400 * 400), shot.BallData.TotalSpin_RPM, 1);
            Assert.Equal(-400f, shot.BallData.SideSpin_RPM);
            // The spin trajectory carries further than the launch's first one.
            Assert.InRange(shot.BallData.FlightCarryDistance_M, 150f, 300f);
        }

        [Fact]
        public void SingleFrameSimulationPredictsTotalAndTheBallRestsOnTheTerrain()
        {
            IShot predicted = null, ended = null;
            CoreServiceLocator.Instance.ShotProcessingSystem.OnSimulatedTotalDistanceProcessed += s => predicted = s;
            // `using var` drops the subscription when the test ends.
            using var subscription = FlightSimulation.OnShotEndedObservable.Subscribe(s => ended = s);
            var chase = _scene.ChaseView.GetComponent<Camera>();
            // The chase view is switched on before the shot so that it is live for the whole
            // flight.
            _scene.ChaseView.ChangeState(true);

            var shot = HitShot(3000f, 0f);
            // The prediction may be raised some frames after `HitShot` returns, so it is waited
            // for.
            Assert.True(EngineLoop.RunUntil(() => predicted != null, 50));
            float total = shot.BallData.FlightTotalDistance_M;

            Assert.Same(shot, predicted);
            Assert.True(chase.enabled);
            // Total must exceed carry, since the prediction adds roll after landing; the message
            // prints both values when it fails.
            Assert.True(total > shot.BallData.FlightCarryDistance_M, $"total {total}, carry {shot.BallData.FlightCarryDistance_M}");
            // The tracer replays the flight, one sample per fixed step.
            var tracer = UnityEngine.Object.FindObjectsOfType<LineRenderingComponent>().Single(l => l.name == "TracerDisplay1").GetLineRenderer();
            // After 25 frames the tracer holds between 20 and 40 points.
            EngineLoop.RunFrames(25);
            Assert.InRange(tracer.positionCount, 20, 40);
            // The flight plus roll may take many frames, hence the limit of 5000.
            Assert.True(EngineLoop.RunUntil(() => ended != null, 5000));
            Assert.Same(shot, ended);
            var ball = _scene.PhysicsBall;
            Assert.True(ball.isKinematic);
            // At rest the ball is kinematic and its centre sits half a ball size above y = 0.
            Assert.Equal(GameConstants.BallSize / 2f, ball.position.y, 3);
            // A point one ball size below the centre lies inside the terrain bounds, which places
            // the ball on the terrain.
            Assert.True(_scene.Terrain.bounds.Contains(ball.position + Vector3.down * GameConstants.BallSize));
            // The physics ball took over with its angular velocity cap raised.
            Assert.Equal(2000f, ball.maxAngularVelocity);
            // The live roll ends where the single-frame prediction said, within a few metres.
            Assert.InRange(ball.position.z - RangeScene.BallStart.z, total - 5f, total + 5f);
            // The chase camera followed the flight and, once the ball went to physics, came back.
            Assert.True(EngineLoop.RunUntil(() => !chase.enabled, 2000));
            // The camera ends exactly at this fixed position once it has switched off.
            Assert.Equal(new Vector3(430f, 2f, 240f), chase.transform.position);
        }

        [Fact]
        public void PredictionEndsWhenTheBallRollsOffTheTerrain()
        {
            IShot predicted = null;
            CoreServiceLocator.Instance.ShotProcessingSystem.OnSimulatedTotalDistanceProcessed += s => predicted = s;
            // The terrain ends 250 m downrange: the ball lands on it and rolls off its end.
            _scene.Terrain.size = new Vector3(400f, 1f, 100f);

            // `HitShot` runs on a worker with a 60 s timeout, so a prediction that never stops
            // fails the test instead of hanging it.
            var shot = Task.Run(() => HitShot(3000f, 0f));
            Assert.True(shot.Wait(TimeSpan.FromSeconds(60)), "the single-frame prediction never ended");
            Assert.True(EngineLoop.RunUntil(() => predicted != null, 50));
            Assert.Same(shot.Result, predicted);
        }

        [Fact]
        public void FlightProcessorGivesNothingWithoutACameraAndLeavesTheCameraOnItsRig()
        {
            var launch = new BallLaunch { BallSpeedMPH = 150f, LaunchAngleDeg = 12f };
            // The projectile holds a trajectory from the synchronous equation with 1000 backspin
            // and -100 sidespin.
            var flight = new SDKDataModel.ProjectileData { FlightWithSpin = new FlightEquation().GetTrajectorySynchronous(launch, 1000, -100) };
            var processor = new FlightProcessor();
            // Without a camera set, `ProcessFlight` returns an empty path.
            Assert.Empty(processor.ProcessFlight(flight).flightPath);

            var camera = _scene.HittingCamera.GetComponent<Camera>();
            var rig = new GameObject("CameraRig");
            // The camera is parented to a rig so the test can check that processing leaves it
            // there.
            camera.transform.SetParent(rig.transform);
            processor.SetCameraData(camera);
            Assert.NotEmpty(processor.ProcessFlight(flight).flightPath);
            Assert.Same(rig.transform, camera.transform.parent);
        }

        [Fact]
        public void ChaseCameraFollowsAfterStartFollowAndReturnsAfterShotHit()
        {
            var chase = _scene.ChaseView;
            var camera = chase.GetComponent<Camera>();
            var start = chase.transform.position;
            var ball = _scene.PhysicsBall.transform;
            ball.position = RangeScene.BallStart + new Vector3(0f, 20f, 100f);
            chase.ChangeState(true);

            // Starts the chase; after three frames the camera sits at the ball position plus
            // `Offset`.
            EventManager.Instance.GetEvent<OnChaseCameraMoveSimulation>().shotSimulationEvent(0f, false);
            EngineLoop.RunFrames(3);

            Assert.True(camera.enabled);
            Assert.Equal(ball.position + chase.Offset, chase.transform.position);

            // `ShotHit` is set as soon as the event is invoked. Over later frames the camera
            // returns to its start, switches off, and `ShotHit` is cleared again.
            EventManager.Instance.InvokeBool<OnChaseCameraSwitchOnPhysics>(true);
            Assert.True(chase.ShotHit);
            Assert.True(EngineLoop.RunUntil(() => !camera.enabled, 2000));
            Assert.Equal(start, chase.transform.position);
            Assert.False(chase.ShotHit);
        }
    }
}
