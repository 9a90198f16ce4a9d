/*
 * Holds SDK state shared across the session: tracking mode, ball type, handedness and launch
 * flags, the current shot id, the left and right device entries, and per-shot projectile data
 * keyed by Guid. The constructor sets the default flags and then asks ScreenAPI, for each
 * ScreenAPI.Model value, for the device and camera positions on both the left and right side. Each
 * position pair is stored as a two-entry list with left at index 0 and right at index 1. Screen
 * width and height and eye height are read once, and their getters fall back to fixed defaults
 * when the stored value is zero.
 */
using FSS;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenlanix.SDK
{
    public class SDKDataModel
    {
        public TrackingMode SelectedTrackingMode { get; set; }
        public BallType SelectedBallType { get; set; }
        public ScreenAPI.Model LastStatusDeviceModel { get; set; }
        public bool IsDeviceRightHanded { get; set; }
        public bool IsAcceptingLaunches { get; set; }
        public bool IsUsingScreenImpact { get; set; }
        public Guid CurrentShotGuid { get; set; }

        private ScreenAPI screenAPI;
        private FSSDeviceInfo leftDevice;
        private FSSDeviceInfo rightDevice;

        /// <summary>
        /// Keyed by shot Guid and created empty in the constructor.
        /// </summary>
        public Dictionary<Guid, ProjectileData> ProjectileDataDictionary { get; }
        /// <summary>
        /// Each list holds two positions in metres: index 0 for the left side and index 1 for the
        /// right side.
        /// </summary>
        public Dictionary<ScreenAPI.Model, List<Vector3>> ProjectileOrigins { get; }
        public Dictionary<ScreenAPI.Model, List<Vector3>> CameraOrigins { get; }
        /// <summary>
        /// Exposed through GetMaxFloatSubstitute.
        /// </summary>
        private const float maxFloatSubstitute = -99999.9f;

        private float screenWidth;
        private float screenHeight;
        private float eyeHeight;

        public enum ConnectionType
        {
            left,
            right,
            dual
        }

        public enum DeviceType
        {
            GCH,
            GCQ,
            GC2,
            GC3,
            GC3S,
            LPi,
            LaunchPro,
            QUADMAX,
            Falcon
        }

        public struct ProjectileData
        {
            public Guid Guid;
            public BallLaunch BallLaunch;
            public ClubData ClubData;
            public AltimeterData AltimeterData;
            public SpinData SpinData;
            public ImpactData ImpactData;
            public IFlightEquation FlightEquation;
            public BallPosition[] FlightWithSpin;
            public BallPosition[] FlightWithoutSpin;
            public DeviceType FSSDeviceType;
        };

        public SDKDataModel(ScreenAPI api)
        {
            screenAPI = api;

            ProjectileDataDictionary = new Dictionary<System.Guid, ProjectileData>();
            ProjectileOrigins = new Dictionary<ScreenAPI.Model, List<Vector3>>();
            CameraOrigins = new Dictionary<ScreenAPI.Model, List<Vector3>>();

            // Defaults are right-handed, accepting launches and using screen impact.
            IsDeviceRightHanded = true;
            IsAcceptingLaunches = true;
            IsUsingScreenImpact = true;

            // Initialize reads screenAPI, so it must run after the field is assigned.
            Initialize();
        }

        public void SetLeftDevice(FSSDeviceInfo deviceInfo)
        {
            leftDevice = deviceInfo;
        }

        public void SetRightDevice(FSSDeviceInfo deviceInfo)
        {
            rightDevice = deviceInfo;
        }

        public FSSDeviceInfo GetLeftDevice => leftDevice;
        public FSSDeviceInfo GetRightDevice => rightDevice;
        public float GetMaxFloatSubstitute => maxFloatSubstitute;
        /// <summary>
        /// A stored zero means no usable value, so a fixed default in metres is returned instead.
        /// </summary>
        public float GetScreenWidth => screenWidth == 0 ? 4.2672f : screenWidth;
        public float GetScreenHeight => screenHeight == 0 ? 2.5908f : screenHeight;
        public float GetEyeHeight => eyeHeight == 0 ? 1.6764f : eyeHeight;

        private void Initialize()
        {
            // Casting 0 to size-1 relies on ScreenAPI.Model values being consecutive from zero; a
            // value outside that range would get no entry.
            int size = Enum.GetValues(typeof(ScreenAPI.Model)).Length;

            for (int i = 0; i < size; i++)
            {
                ScreenAPI.Model model = (ScreenAPI.Model)i;

                List<Vector3> vectors = new List<Vector3>();
                // The boolean true asks for the right side, so the left result is added first to
                // sit at index 0.
                double[] rigth = screenAPI.DevicePositionMeters(model, true);
                double[] left = screenAPI.DevicePositionMeters(model, false);
                vectors.Add(ConvertDoubleArrayToVector3(left));
                vectors.Add(ConvertDoubleArrayToVector3(rigth));
                ProjectileOrigins[model] = vectors;

                List<Vector3> camVectors = new List<Vector3>();
                double[] rightCam = screenAPI.CameraPositonMeters(model, true);
                double[] leftCam = screenAPI.CameraPositonMeters(model, false);
                camVectors.Add(ConvertDoubleArrayToVector3(leftCam));
                camVectors.Add(ConvertDoubleArrayToVector3(rightCam));
                CameraOrigins[model] = camVectors;
            }

            screenWidth = (float)screenAPI?.ScreenWidthMeters();
            screenHeight = (float)screenAPI?.ScreenHeightMeters();
            // Eye height comes from the static room configuration, not from the screenAPI
            // instance.
            eyeHeight = (float)ScreenAPI.GetRoomConfigCurrent().GolferEyeHeight_m;
        }

        private Vector3 ConvertDoubleArrayToVector3(double[] convert)
        {
            // Reads the first three elements only, so the array needs at least three; any further
            // elements are ignored.
            return new Vector3((float)convert[0], (float)convert[1], (float)convert[2]);
        }

        /// <summary>
        /// DeviceObject is typed as object, so consumers test its type, as HitZoneDataProcessor
        /// does before casting to FSS.Device.
        /// </summary>
        public struct FSSDeviceInfo
        {
            public object DeviceObject;
            public DeviceType FSSDeviceType;
            public string DeviceSerial;
            public FSSDeviceInfo(Device device)
            {
                DeviceObject = device;
                // The SDK device type is translated by SDKFacade.DetermineDeviceType into this
                // model's DeviceType.
                FSSDeviceType = SDKFacade.DetermineDeviceType(device.DeviceType);
                DeviceSerial = device.Serial;
            }
        }

    }
}
