/*
 * Tracks the hit zone of the connected launch monitor and the ball's lock and view state. The
 * constructor attaches handlers to the device's connection and status events. Each event picks a
 * device model, stores that device's hit zone data in one of two slots (Hawk/Falcon or all other
 * FSS models), sets SelectedZoneType from the model and club mode, updates the ball flags and then
 * raises OnHitZoneStatusProcessed. A non-FSS device gets a fixed GC2 zone built from constants
 * instead. ConvertPixelPoint and GetHitZoneDimensions then read whichever stored data
 * SelectedZoneType points to, so that data must be stored before they are called.
 */
using FSS;
using Zenlanix.Tools;
using System;
using UnityEngine;
using static FSS.HitZoneData;

namespace Zenlanix.SDK
{
    /// <summary>
    /// Hit-Zone Data Processing class which houses multiple GC2, GCQuad, GCHawk instantiations for processing.
    /// </summary>
    public class HitZoneDataProcessor : IHitZoneDataProcessor
    {
        /// <summary>
        /// Raised with the sender device and its status once the status has been applied;
        /// SubscribeStatusDataProcess attaches and detaches handlers.
        /// </summary>
        public Action<object, StatusData> OnHitZoneStatusProcessed;

        /// <summary>
        /// Set by ProcessHitZoneData for GCHawk and Falcon models only; every other model writes to
        /// _hitZoneDataGCQ.
        /// </summary>
        private FSS.HitZoneData _hitZoneDataGCH;
        private FSS.HitZoneData _hitZoneDataGCQ;
        private FSS.HitZoneData _hitZoneDataGC2;
        /// <summary>
        /// Last hit zone data read from an FSS device; status events reuse it until the reported
        /// handedness changes.
        /// </summary>
        private FSS.HitZoneData _currentHitzoneData;
        private IDeviceEvents _deviceEvents;
        /// <summary>
        /// Starts at the enum's default value, so the first status with any other handedness
        /// triggers a fresh read.
        /// </summary>
        private FSS.StatusData.ShotDirection _previousShotDirection;
        /// <summary>
        /// Extra vertical shift applied only in the GC2 branch of ConvertPixelPoint.
        /// </summary>
        private const float ScreenPixelPointOffsetY = 140f;
        /// <summary>
        /// GC2 has no device-supplied hit zone data, so CreateGC2HitZoneData builds its ball-only
        /// zone from these two sizes.
        /// </summary>
        private const int BallOnlyZoneDimentionsX = 240;
        private const int BallOnlyZoneDimentionsY = 120;

        public enum ZoneType
        {
            BallAndClub,
            Ball,
            Hawk,
            Falcon,
            GC2,
            GC3
        }

        /// <summary>
        /// Decides which stored data, and whether its ball-only or ball-and-club dimensions, the
        /// conversion and dimension methods read.
        /// </summary>
        public ZoneType SelectedZoneType { get; private set; }
        public StatusData.ClubMode ClubTrackingType { get; private set; }

        public bool IsBallLocked { get; private set; }

        public bool IsBallInView { get; private set; }

        /// <summary>
        /// Specifically resets the hit zone dimensions as GC2
        /// </summary>
        public void SetGC2ZoneType()
        {
            SelectedZoneType = ZoneType.GC2;
        }

        /// <summary>
        /// The handlers are attached here, so connection and status events reach this instance from
        /// construction on.
        /// </summary>
        public HitZoneDataProcessor(IDeviceEvents deviceEvents)
        {
            _deviceEvents = deviceEvents;
            _deviceEvents.OnStatusDataRecieved += HandleStatusData;
            _deviceEvents.OnDeviceConnected += HandleDeviceConnection;
        }

        /// <summary>
        /// Removing a handler that was never added leaves the delegate unchanged, as with any C#
        /// delegate.
        /// </summary>
        public void SubscribeStatusDataProcess(bool subscribe, Action<object, StatusData> statusProcessedAction)
        {
            if (subscribe)
                OnHitZoneStatusProcessed += statusProcessedAction;
            else
                OnHitZoneStatusProcessed -= statusProcessedAction;
        }

        /// <summary>
        /// Moves the origin to the zone centre and flips Y to point up by subtracting half the zone
        /// size and negating Y. Example for a 240x120 Ball zone: pixel (100, 30) becomes (-20, 30).
        /// The Hawk/Falcon and GCQ branches read data that only ProcessHitZoneData stores, so it
        /// must have run first.
        /// </summary>
        public Vector2 ConvertPixelPoint(PixelPoint pixelPoint)
        {
            float calculatedPoingXPosition = 0;
            float calculatedPoingYPosition = 0;

            switch (SelectedZoneType)
            {
                case ZoneType.Hawk:
                case ZoneType.Falcon:
                    calculatedPoingXPosition = pixelPoint.X - (_hitZoneDataGCH.BallOnlyZoneDimensions.X / 2f);
                    calculatedPoingYPosition = -(pixelPoint.Y - (_hitZoneDataGCH.BallOnlyZoneDimensions.Y / 2f));
                    break;
                case ZoneType.BallAndClub:
                case ZoneType.GC3:
                    calculatedPoingXPosition = pixelPoint.X - (_hitZoneDataGCQ.BallAndClubZoneDimensions.X / 2f);
                    calculatedPoingYPosition = -(pixelPoint.Y - (_hitZoneDataGCQ.BallAndClubZoneDimensions.Y / 2f));
                    break;
                case ZoneType.Ball:
                    calculatedPoingXPosition = pixelPoint.X - (_hitZoneDataGCQ.BallOnlyZoneDimensions.X / 2f);
                    calculatedPoingYPosition = -(pixelPoint.Y - (_hitZoneDataGCQ.BallOnlyZoneDimensions.Y / 2f));
                    break;
                // Covers GC2 and any value not listed above, and reads the data that
                // CreateGC2HitZoneData builds.
                default:
                    calculatedPoingXPosition = pixelPoint.X - (_hitZoneDataGC2.BallOnlyZoneDimensions.X / 2f);
                    // Worked GC2 example: for pixel (120, 200) with a 240x120 zone, X = 120 - 120
                    // = 0 and Y = -(200 - 140 - 60) = 0.
                    calculatedPoingYPosition = -(pixelPoint.Y - ScreenPixelPointOffsetY - (_hitZoneDataGC2.BallOnlyZoneDimensions.Y / 2f));
                    break;
            }

            return new Vector2(calculatedPoingXPosition, calculatedPoingYPosition);
        }

        /// <summary>
        /// Returns the width and height of the selected zone, or (0, 0) with a warning for an
        /// unmatched type. The GC2 data is created on demand here, keeping the selected type.
        /// </summary>
        public Vector2 GetHitZoneDimensions()
        {

            var calculatedHitZones = Vector2.zero;

            // CreateGC2HitZoneData also switches the selection to GC2, so the current type is
            // saved and restored to keep an FSS selection intact.
            var zoneType = SelectedZoneType;
            if (_hitZoneDataGC2 == null)
                CreateGC2HitZoneData();
            SelectedZoneType = zoneType;

            Zenlanix.Tools.Logger.Log($"HitzoneProcessor - GetHitZoneDimesions {SelectedZoneType} hitzoneZoneDataGCQ is null {_hitZoneDataGCQ == null} ");

            switch (SelectedZoneType)
            {
                case ZoneType.Hawk:
                case ZoneType.Falcon:
                    calculatedHitZones = new Vector2(_hitZoneDataGCH.BallOnlyZoneDimensions.X, _hitZoneDataGCH.BallOnlyZoneDimensions.Y);
                    break;
                case ZoneType.BallAndClub:
                case ZoneType.GC3:
                    calculatedHitZones = new Vector2(_hitZoneDataGCQ.BallAndClubZoneDimensions.X, _hitZoneDataGCQ.BallAndClubZoneDimensions.Y);
                    break;
                case ZoneType.GC2:
                    calculatedHitZones = new Vector2(_hitZoneDataGC2.BallOnlyZoneDimensions.X, _hitZoneDataGC2.BallOnlyZoneDimensions.Y);
                    break;
                case ZoneType.Ball:
                    calculatedHitZones = new Vector2(_hitZoneDataGCQ.BallOnlyZoneDimensions.X, _hitZoneDataGCQ.BallOnlyZoneDimensions.Y);
                    break;
                // All six ZoneType members are matched above, so this is reached only for a value
                // cast from outside the enum.
                default:
                    Tools.Logger.LogWarning("in HitZoneDataProcessor: not hitzone");
                    break;
            }
            return calculatedHitZones;
        }

        /// <summary>
        /// Replaces any earlier GC2 data with a new object whose ball-only size is 240x120, and
        /// selects the GC2 zone type.
        /// </summary>
        public void CreateGC2HitZoneData()
        {
            _hitZoneDataGC2 = new HitZoneData();
            _hitZoneDataGC2.BallOnlyZoneDimensions.X = BallOnlyZoneDimentionsX;
            _hitZoneDataGC2.BallOnlyZoneDimensions.Y = BallOnlyZoneDimentionsY;
            SelectedZoneType = ZoneType.GC2;
        }

        /// <summary>
        /// Overwrites the previous data in the chosen slot; any model other than GCHawk and Falcon,
        /// including GC3 and None, goes to the GCQ slot.
        /// </summary>
        public void ProcessHitZoneData(HitZoneData hitZoneData, ScreenAPI.Model deviceModel)
        {
            if (deviceModel == ScreenAPI.Model.GCHawk || deviceModel == ScreenAPI.Model.Falcon)
            {
                _hitZoneDataGCH = hitZoneData;
            }
            else
            {
                _hitZoneDataGCQ = hitZoneData;
            }
        }

        /// <summary>
        /// The device model alone fixes the type for Falcon, GCHawk and GC3; for any other model
        /// the club mode decides, e.g. GCQuad with ClubBall gives BallAndClub and any other mode
        /// gives Ball.
        /// </summary>
        public void ProcessZoneType(StatusData.ClubMode clubMode, ScreenAPI.Model deviceModel)
        {
            ClubTrackingType = clubMode;

            switch (deviceModel)
            {
                case ScreenAPI.Model.Falcon:
                    SelectedZoneType = ZoneType.Falcon;
                    break;
                case ScreenAPI.Model.GCHawk:
                    SelectedZoneType = ZoneType.Hawk;
                    break;
                case ScreenAPI.Model.GC3:
                    SelectedZoneType = ZoneType.GC3;
                    break;
                default:
                    if (clubMode == StatusData.ClubMode.ClubBall)
                        SelectedZoneType = ZoneType.BallAndClub;
                    else
                        SelectedZoneType = ZoneType.Ball;
                    break;
            }
        }

        /// <summary>
        /// BallLocked sets both flags, BallNone clears the in-view flag, and any other status means
        /// in view but not locked; the second check alone decides IsBallInView.
        /// </summary>
        public void ProcessBallStatus(StatusData.BallStatus ballStatus)
        {
            if (ballStatus == StatusData.BallStatus.BallLocked)
            {
                IsBallInView = true;
                IsBallLocked = true;
            }
            else
            {
                IsBallLocked = false;
            }

            if (ballStatus == StatusData.BallStatus.BallNone)
                IsBallInView = false;
            else
                IsBallInView = true;
        }

        /// <summary>
        /// Reads and stores the hit zone data synchronously, then awaits the status and queues the
        /// status-dependent updates and the event onto Unity's main thread through the dispatcher.
        /// </summary>
        private async void HandleDeviceConnection(SDKDataModel.FSSDeviceInfo deviceInfo)
        {
            Tools.Logger.Log($"HitzoneProcessor - HandleDeviceConnection - Start - {deviceInfo.DeviceSerial} {deviceInfo.DeviceObject}");
            object deviceObject = deviceInfo.DeviceObject;

            if (deviceObject is FSS.Device)
            {
                FSS.Device fssDevice = (FSS.Device)deviceObject;
                ScreenAPI.Model deviceModel;
                // GCQ and QUADMAX both map to GCQuad; any other device type, including GC2, GC3S,
                // LPi and LaunchPro, becomes GC3 and so uses the GCQ slot.
                switch (deviceInfo.FSSDeviceType)
                {
                    case SDKDataModel.DeviceType.GCH:
                        deviceModel = ScreenAPI.Model.GCHawk;
                        break;
                    case SDKDataModel.DeviceType.GCQ:
                    case SDKDataModel.DeviceType.QUADMAX:
                        deviceModel = ScreenAPI.Model.GCQuad;
                        break;
                    case SDKDataModel.DeviceType.Falcon:
                        deviceModel = ScreenAPI.Model.Falcon;
                        break;
                    default:
                        deviceModel = ScreenAPI.Model.GC3;
                        break;
                }

                Zenlanix.Tools.Logger.Log($"HitzoneProcessor - OnDeviceConnection - pre GetHitzoneData()");
                this._currentHitzoneData = fssDevice.GetHitZoneData();
                Zenlanix.Tools.Logger.Log($"HitzoneProcessor - OnDeviceConnection - pre GetStatus()");
                ProcessHitZoneData(_currentHitzoneData, deviceModel);
                var status = await fssDevice.GetStatusAsync();

                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    ProcessBallStatus(status.Status);
                    // Zone type is set after the ball flags, and both are set before subscribers
                    // are told through the event.
                    ProcessZoneType(status.BallClubMode, deviceModel);

                    OnHitZoneStatusProcessed?.Invoke(fssDevice, status);
                });
            }
            else
            {
                // Any non-FSS device object gets the fixed GC2 zone and GC2 selection; no event is
                // raised on this path.
                Tools.Logger.LogWarning($"HitzoneProcessor - HandleDeviceConnection - CreateGC2HitZoneData");
                CreateGC2HitZoneData();
            }

            Tools.Logger.LogWarning($"HitzoneProcessor - HandleDeviceConnection - end");
        }

        /// <summary>
        /// Senders that are neither FSS devices nor GC2 devices change no state; only the closing
        /// log runs for them.
        /// </summary>
        private void HandleStatusData(object sender, StatusData status)
        {
            ScreenAPI.Model deviceModel;

            if (sender is FSS.Device)
            {
                FSS.Device fssDevice = (FSS.Device)sender;
                var name = fssDevice.Info.Name;

                // The model comes from the device name; a name that is neither Hawk nor Falcon is
                // treated as GCQuad, so this path never selects the GC3 zone type.
                if (SDKFacade.IsGCHawk(name))
                    deviceModel = ScreenAPI.Model.GCHawk;
                else if (SDKFacade.IsFalcon(name))
                    deviceModel = ScreenAPI.Model.Falcon;
                else
                    deviceModel = ScreenAPI.Model.GCQuad;

                Zenlanix.Tools.Logger.Log("HitzoneProcessor - HandleStatusData - pre GetHitzoneData()");
                ProcessZoneType(status.BallClubMode, deviceModel);
                ProcessBallStatus(status.Status);
                
                // Fetching from the device happens only when handedness differs from the last
                // value seen; otherwise the stored data is reused.
                if (status.Handedness != _previousShotDirection)
                {
                    _currentHitzoneData = fssDevice.GetHitZoneData();
                    _previousShotDirection = status.Handedness;
                }
                // Stored on every status, because the model derived from the name chooses which
                // slot receives the data.
                ProcessHitZoneData(_currentHitzoneData, deviceModel);
                OnHitZoneStatusProcessed?.Invoke(sender, status);
            }
            else if (sender is GC2.GC2Device)
            {
                deviceModel = ScreenAPI.Model.None;
                // Only the zone type and ball flags change here; the GC2 dimensions come from
                // CreateGC2HitZoneData.
                SetGC2ZoneType();
                ProcessBallStatus(status.Status);

                OnHitZoneStatusProcessed?.Invoke(sender, status);
            }

            Zenlanix.Tools.Logger.Log($"HitzoneProcessor - HandleStatusData - end");
        }
    }
}
