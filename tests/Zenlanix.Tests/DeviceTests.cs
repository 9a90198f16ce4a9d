/*
 * Drives FSS.SDK devices through the SDKFacade and HitZoneDataProcessor that the loaded range
 * scene registers in CoreServiceLocator. Each test plugs devices in and connects them through the
 * facade. The devices then report status, launches, spin or screen impacts, and engine frames are
 * run so that work handed to the main thread is finished before asserting. Data is followed in
 * both directions: status and shots from the device to the app, and club mode and handedness
 * commands from the app to each connected device. Shot tests hook the shot processing system
 * through RecordShots only after the launch frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using FSS;
using Range;
using UniRx;
using UnityEngine;
using Xunit;
using Zenlanix.Extensions;
using Zenlanix.SDK;
using Zenlanix.ShotProcessing;
using Zenlanix.Tools;
using BallData = FSXLiveClient.Models.BallData;

namespace Zenlanix.Tests
{
    /// <summary>Stand-in launch monitors found, connected and reporting through SDKFacade as the start creates it.</summary>
    public class DeviceTests
    {
        private readonly SDKFacade _facade;
        private readonly HitZoneDataProcessor _hitZones;

        public DeviceTests()
        {
            RangeScene.Load();
            EngineLoop.RunFrame();
            // Devices connected by earlier tests leave the facade's shared connected list.
            FSS.SDK.UnplugAll();
            // One more frame runs after UnplugAll before the services are read, as after every
            // device change in these tests.
            EngineLoop.RunFrame();
            // These casts throw InvalidCastException if the scene registers other implementations.
            _facade = (SDKFacade)CoreServiceLocator.Instance.SDKDataSource;
            _hitZones = (HitZoneDataProcessor)CoreServiceLocator.Instance.HitZoneDataProcessor;
        }

        /// <summary>
        /// Adds a USB device to the SDK, with serial name + "-1"; it is not connected. The connect
        /// test expects a Hawk to read the first size pair (200x100) and a club-mode Quad the
        /// second (600x400).
        /// </summary>
        private Device Plug(string name, DeviceInfo.DeviceTypes type)
        {
            var device = new Device(name, name + "-1", type, ConnectionType.CTUsb);
            device.SetHitZoneSizes(200, 100, 600, 400);
            FSS.SDK.PlugIn(device);
            return device;
        }

        /// <summary>
        /// Blocks on the facade's connect result and fails the test unless it reports the device as
        /// connected. Two frames then let the connection's follow-up work run.
        /// </summary>
        private Device Connect(Device device)
        {
            Assert.True(_facade.ConnectDevice(new SDKDataModel.FSSDeviceInfo(device)).Result.deviceConnected);
            EngineLoop.RunFrames(2);
            return device;
        }

        /// <summary>
        /// The expected points equal the reported ball at (150, 20) measured from the zone centre
        /// with y flipped. For a 200x100 zone that is (150 - 100, 50 - 20) = (50, 30); for 600x400
        /// it is (150 - 300, 200 - 20) = (-150, 180).
        /// </summary>
        [Theory]
        [InlineData("GCHawk", DeviceInfo.DeviceTypes.GCH, false, HitZoneDataProcessor.ZoneType.Hawk, 200, 100, 50, 30)]
        [InlineData("GCQuad", DeviceInfo.DeviceTypes.GCQ, true, HitZoneDataProcessor.ZoneType.BallAndClub, 600, 400, -150, 180)]
        public async Task ConnectAndStatusGiveZoneTypeDimensionsAndPixelPoint(string name, DeviceInfo.DeviceTypes type, bool clubMode,
            HitZoneDataProcessor.ZoneType zone, int width, int height, float x, float y)
        {
            var device = Plug(name, type);
            // Club mode is set on the device before it is found or connected, so the zone type
            // comes from the device's own state.
            await device.SetClubModeAsync(clubMode);
            Assert.Contains(device, await _facade.SearchForDevices());
            var statuses = new List<StatusData>();
            // Subscribed before connecting, so the status sent during connection is recorded, as
            // the NotEmpty check shows.
            _hitZones.SubscribeStatusDataProcess(true, (sender, status) => statuses.Add(status));

            Connect(device);
            Assert.NotEmpty(statuses);
            // Straight after connecting the ball is not in view; only the Locked status below puts
            // it there.
            Assert.False(_hitZones.IsBallInView);

            device.ReportStatus(StatusData.BallStatus.Locked, 150, 20);
            EngineLoop.RunFrame();

            Assert.Equal(zone, _hitZones.SelectedZoneType);
            Assert.True(_hitZones.IsBallInView && _hitZones.IsBallLocked);
            Assert.Equal(new Vector2(width, height), _hitZones.GetHitZoneDimensions());
            Assert.Equal(zone, _hitZones.SelectedZoneType);
            // The last recorded status is the one from ReportStatus(Locked, 150, 20).
            Assert.Equal(new Vector2(x, y), _hitZones.ConvertPixelPoint(statuses[statuses.Count - 1].Balls[0]));
            // The facade keeps the model of the device whose status came last.
            Assert.Equal(SDKFacade.DetermineDeviceModel(type), _facade.LastStatusDeviceModel);
        }

        [Fact]
        public void StatusChangesOfClubModeAndHandednessAreFollowed()
        {
            var device = Connect(Plug("GCQuad", DeviceInfo.DeviceTypes.GCQ));
            var clubModes = new List<bool>();
            // The subscription ends after the loop, so the handedness steps below add nothing to
            // clubModes.
            using (SDKFacade.OnClubModeStatusUpdateObservable.Subscribe(clubModes.Add))
            {
                // Clear drops whatever the subscription delivered at once, so only the loop's
                // changes are counted.
                clubModes.Clear();
                // Reporting true, true, false yields [true, false]: a repeated mode is not passed
                // on.
                foreach (bool on in new[] { true, true, false })
                {
                    device.SetClubModeAsync(on);
                    device.ReportStatus();
                    EngineLoop.RunFrame();
                }
            }
            Assert.Equal(new[] { true, false }, clubModes);
            // With club mode off, a Quad's zone is Ball, against BallAndClub with it on in the
            // connect test.
            Assert.Equal(HitZoneDataProcessor.ZoneType.Ball, _hitZones.SelectedZoneType);

            // New zone sizes are read only when the handedness changes.
            device.SetHitZoneSizes(100, 50, 300, 200);
            device.ReportStatus();
            EngineLoop.RunFrame();
            // The sizes stay at Plug's 200x100 while the handedness is unchanged.
            Assert.Equal(new Vector2(200, 100), _hitZones.GetHitZoneDimensions());
            Assert.True(_facade.IsDeviceRightHanded);

            device.SetHandednessAsync(false);
            device.ReportStatus();
            EngineLoop.RunFrame();
            Assert.False(_facade.IsDeviceRightHanded);
            // After the switch to left-handed the new first pair, 100x50, is read for the Ball
            // zone.
            Assert.Equal(new Vector2(100, 50), _hitZones.GetHitZoneDimensions());
        }

        [Fact]
        public async Task ClubModeAndHandednessCommandsReachEveryConnectedDevice()
        {
            var quad = Connect(Plug("GCQuad", DeviceInfo.DeviceTypes.GCQ));
            // Connecting a Hawk turns club mode on for every connected device.
            var hawk = Connect(Plug("GCHawk", DeviceInfo.DeviceTypes.GCH));
            // Plugged but never connected; the commands below must not reach it.
            var unconnected = Plug("Other", DeviceInfo.DeviceTypes.GCQ);
            // Its club mode is turned on here, so a BallOnly command would show if it arrived.
            await unconnected.SetClubModeAsync(true);
            Assert.Equal(StatusData.ClubMode.ClubBall, quad.GetStatus(false).BallClubMode);
            // The club mode observable follows the modes the app sends.
            var clubModes = new List<bool>();
            using var subscription = SDKFacade.OnClubModeStatusUpdateObservable.Subscribe(clubModes.Add);

            await SDKFacade.UpdateClubModeStatusAppToDeviceAsync(StatusData.ClubMode.BallOnly);
            // One mode is sent, yet two values arrive: true, the mode that was on, then false for
            // BallOnly.
            Assert.Equal(new[] { true, false }, clubModes);
            await SDKFacade.UpdateSetHandednessStatusAsync(StatusData.ShotDirection.LeftHanded);
            // Both connected devices carry both commands, while the unconnected one keeps ClubBall
            // and right-handed.
            foreach (var device in new[] { quad, hawk })
            {
                Assert.Equal(StatusData.ClubMode.BallOnly, device.GetStatus(false).BallClubMode);
                Assert.Equal(StatusData.ShotDirection.LeftHanded, device.GetStatus(false).Handedness);
            }
            Assert.Equal(StatusData.ClubMode.ClubBall, unconnected.GetStatus(false).BallClubMode);
            Assert.Equal(StatusData.ShotDirection.RightHanded, unconnected.GetStatus(false).Handedness);

            // A repeat of the mode last sent is not sent again.
            await quad.SetClubModeAsync(true);
            // The Quad was put back to ClubBall on the device itself, but BallOnly equals the last
            // mode the facade sent, so nothing reaches the Quad.
            await SDKFacade.UpdateClubModeStatusAppToDeviceAsync(StatusData.ClubMode.BallOnly);
            Assert.Equal(StatusData.ClubMode.ClubBall, quad.GetStatus(false).BallClubMode);
        }

        /// <summary>
        /// Hooks three lists to the shot processing system's events and returns them. The tests
        /// call it after the launch frames, so only what the screen impact raises is recorded.
        /// </summary>
        private (List<IShot> shots, List<IShot> spins, List<IShot> clubs) RecordShots()
        {
            var system = CoreServiceLocator.Instance.ShotProcessingSystem;
            var record = (new List<IShot>(), new List<IShot>(), new List<IShot>());
            system.OnShotTaken += record.Item1.Add;
            system.OnSpinProcessed += record.Item2.Add;
            system.OnClubProcessed += record.Item3.Add;
            return record;
        }

        [Fact]
        public void ScreenImpactAfterLaunchBuildsOneShotWithSpinClubAndTheConnectionsAltimeter()
        {
            var device = Plug("GCQuad", DeviceInfo.DeviceTypes.GCQ);
            // The shot's altimeter data takes its pressure and temperature from the second and
            // third values, 950 and 30.
            device.SetAltimeter(1200f, 950f, 30f);
            Connect(device);
            device.ReportShot(150f, 12f, 1.5f, 3000f, -400f, new ClubData { ClubSpeedMPH = 105f, FaceAngleDeg = 1f, HorizontalPathDeg = 2.5f });
            // Five frames let the launch, spin and club data be taken in before the recorders are
            // hooked.
            EngineLoop.RunFrames(5);
            var (shots, spins, clubs) = RecordShots();

            Assert.True(device.ReportImpact());
            EngineLoop.RunFrames(3);

            var shot = Assert.Single(shots);
            // One shot object is raised by all three events and is also the one the system is
            // processing.
            Assert.Same(shot, Assert.Single(spins));
            Assert.Same(shot, Assert.Single(clubs));
            Assert.Same(shot, CoreServiceLocator.Instance.ShotProcessingSystem.ShotBeingProcessed);
            Assert.Equal(3000f, shot.BallData.BackSpin_RPM);
            Assert.Equal(-400f, shot.BallData.SideSpin_RPM);
            // Converted from mph at 0.44704 m/s each: 105 mph ≈ 46.939 m/s.
            Assert.Equal(105f * 0.44704f, shot.ClubData.ClubSpeed_MS, 3);
            // Face angle minus path: 1 - 2.5 = -1.5 degrees.
            Assert.Equal(-1.5f, shot.FaceToPath, 3);
            Assert.Equal(30f, shot.AltimeterData.TemperatureDegC);
            Assert.Equal(950f, shot.AltimeterData.PressureMbar);
        }

        [Theory]
        [InlineData(BallType.BALL_TYPE__PRACTICE, 3500f)]
        [InlineData(BallType.BALL_TYPE__PREMIUM, 500f)]
        public void ScreenImpactWithoutSpinAssumesTheBallTypesBackSpin(BallType ballType, float backSpin)
        {
            // The ball type is set on the facade before connecting. A launch with no spin then
            // gets 3500 rpm for practice balls and 500 for premium.
            _facade.SetBallType(ballType);
            var device = Connect(Plug("GCQuad", DeviceInfo.DeviceTypes.GCQ));
            device.ReportLaunch(140f, 14f, 0f);
            EngineLoop.RunFrames(5);
            var (shots, spins, clubs) = RecordShots();

            device.ReportImpact();
            EngineLoop.RunFrames(3);

            var shot = Assert.Single(shots);
            Assert.Equal(backSpin, shot.BallData.BackSpin_RPM);
            // No spin or club event is raised when the device sent neither.
            Assert.Empty(spins);
            Assert.Empty(clubs);
        }

        [Fact]
        public void StoredShotGetsItsPositionsBackOnlyWhenItHasNone()
        {
            Connect(Plug("GCQuad", DeviceInfo.DeviceTypes.GCQ));
            // Shots with speed, elevation and backspin but no positions.
            Shot Stored() => new Shot { BallData = new BallData { BallSpeed_MS = 65f, Elevation_DEG = 12f, BackSpin_RPM = 3000f } };
            var withPositions = Stored();
            var kept = new List<SerializableVector3> { new SerializableVector3(1f, 2f, 3f) };
            withPositions.ProjectilePositions = kept;
            var fromData = Stored();
            var fromPositions = Stored();
            var delivered = new List<IShot>();

            // fromData has no positions and gets computed ones; withPositions keeps its own list.
            _facade.SetShotData(fromData).Subscribe(delivered.Add);
            _facade.SetShotData(withPositions).Subscribe(delivered.Add);
            // SetShotVectorPositions fills this shot in place without an observable. Since its
            // ball data matches fromData, it gets the same positions.
            _facade.SetShotVectorPositions(fromPositions);
            EngineLoop.RunFrames(3);

            // Both shots are delivered, in the order they were sent.
            Assert.Equal(new IShot[] { fromData, withPositions }, delivered);
            Assert.Same(kept, withPositions.ProjectilePositions);
            // More than two points, and one velocity for each position.
            Assert.True(fromData.ProjectilePositions.Count > 2);
            Assert.Equal(fromData.ProjectilePositions.Count, fromData.ProjectileVelocities.Count);
            Assert.Equal(fromData.ProjectilePositions, fromPositions.ProjectilePositions);
        }

        [Fact]
        public void EachLaunchGetsItsOwnIdentifierAndSpinJoinsTheLatestLaunch()
        {
            var device = Connect(Plug("GCQuad", DeviceInfo.DeviceTypes.GCQ));
            var launches = new List<Guid>();
            var spins = new List<Guid>();
            _facade.OnBallLaunchCalculated += data => launches.Add(data.Guid);
            _facade.OnSpinDataCalculated += data => spins.Add(data.Guid);

            // Two launches, each followed by five frames. The spin reported after them carries
            // only the second launch's identifier.
            device.ReportLaunch(150f, 12f, 0f);
            EngineLoop.RunFrames(5);
            device.ReportLaunch(120f, 16f, 0f);
            EngineLoop.RunFrames(5);
            device.ReportSpin(3000f, 0f);
            EngineLoop.RunFrames(3);

            Assert.Equal(2, launches.Count);
            // Each launch gets a real identifier, never Guid.Empty.
            Assert.DoesNotContain(Guid.Empty, launches);
            Assert.NotEqual(launches[0], launches[1]);
            Assert.Equal(new[] { launches[1] }, spins);
        }

        [Fact]
        public async Task DisconnectRaisesOnDeviceDisconnectedAndEmptiesTheConnectedList()
        {
            var quad = Connect(Plug("GCQuad", DeviceInfo.DeviceTypes.GCQ));
            var hawk = Connect(Plug("GCHawk", DeviceInfo.DeviceTypes.GCH));
            var disconnected = new List<object>();
            // Records each disconnect's sender; the test expects the Device objects themselves, in
            // disconnect order.
            _facade.OnDeviceDisconnected += (sender, args) => disconnected.Add(sender);

            _facade.DisconnectDevice(new SDKDataModel.FSSDeviceInfo(quad));
            _facade.DisconnectDevice(new SDKDataModel.FSSDeviceInfo(hawk));
            EngineLoop.RunFrame();

            Assert.Equal(new object[] { quad, hawk }, disconnected);
            Assert.False(quad.IsConnected || hawk.IsConnected);
            // A handedness command after disconnecting reaches neither device, so both stay
            // right-handed and the connected list is empty.
            await SDKFacade.UpdateSetHandednessStatusAsync(StatusData.ShotDirection.LeftHanded);
            Assert.Equal(StatusData.ShotDirection.RightHanded, quad.GetStatus(false).Handedness);
            Assert.Equal(StatusData.ShotDirection.RightHanded, hawk.GetStatus(false).Handedness);
        }

        [Fact]
        public void StatusFromUnknownSenderOrWithoutArgsFailsOnTheMainThread()
        {
            var device = Connect(Plug("GCQuad", DeviceInfo.DeviceTypes.GCQ));
            // HandleOnStatusData does not throw to the test. The exceptions appear in standard
            // error only after a frame runs, so standard error is captured and restored in finally
            // even if an assert fails.
            var errors = new StringWriter();
            var console = Console.Error;
            Console.SetError(errors);
            try
            {
                // A sender that is not a Device gives NotSupportedException naming its type,
                // System.Object.
                _facade.HandleOnStatusData(new object(), new StatusDataArgs(device.GetStatus(false)));
                EngineLoop.RunFrame();
                Assert.Contains("NotSupportedException: Unable to connect to this device: System.Object", errors.ToString());

                // Null args from a known device give ArgumentNullException.
                _facade.HandleOnStatusData(device, null);
                EngineLoop.RunFrame();
                Assert.Contains("ArgumentNullException", errors.ToString());
            }
            finally
            {
                Console.SetError(console);
            }
        }
    }
}
