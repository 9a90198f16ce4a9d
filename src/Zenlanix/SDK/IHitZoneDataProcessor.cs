/*
 * Contract that turns device status and hit-zone data into Unity-space values, using the device
 * model when processing zones and zone types.
 */
using FSS;
using UnityEngine;

namespace Zenlanix.SDK
{
    public interface IHitZoneDataProcessor
    {
        void SubscribeStatusDataProcess(bool subscribe, System.Action<object,StatusData> function);
        /// <summary>
        /// Maps one device pixel point to a Unity Vector2.
        /// </summary>
        Vector2 ConvertPixelPoint(HitZoneData.PixelPoint pixelPoint);
        Vector2 GetHitZoneDimensions();
        void CreateGC2HitZoneData();
        void ProcessHitZoneData(HitZoneData hitZoneData, ScreenAPI.Model deviceModel);
        void ProcessZoneType(StatusData.ClubMode clubMode, ScreenAPI.Model deviceModel);
        void ProcessBallStatus(StatusData.BallStatus ballStatus);
    }
}
