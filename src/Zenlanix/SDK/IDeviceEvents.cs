/*
 * Callback slots for results derived from SDK events. Because each is a settable Action property,
 * a subscriber can replace the whole handler or combine several with +=.
 */
using FSS;
using static Zenlanix.SDK.SDKDataModel;
using System;
namespace Zenlanix.SDK
{
    /// <summary>
    /// This interface handles all the callbacks receieved from the SDK
    /// </summary>
    public interface IDeviceEvents
    {
        public Action<object, EventArgs> OnDeviceDisconnected { get; set; }
        public Action<FSSDeviceInfo> OnDeviceConnected { get; set; }
        public Action<object, StatusData> OnStatusDataRecieved { get; set; }
        public Action<DeviceAssertDataArgs> OnHandleOnDeviceAssertData { get; set; }
        public Action<HitZoneData.PixelPoint> OnHitZoneDataRecieved { get; set; }
        /// <summary>
        /// Impact, spin, club and launch results all share the ProjectileData type, so one handler
        /// method can be assigned to any of them.
        /// </summary>
        public Action<ProjectileData> OnScreenImpactCalculated { get; set; }
        public Action<ProjectileData> OnSpinDataCalculated { get; set; }
        public Action<ProjectileData> OnClubDataCalculated { get; set; }
        public Action<ProjectileData> OnBallLaunchCalculated { get; set; }
    }
}
