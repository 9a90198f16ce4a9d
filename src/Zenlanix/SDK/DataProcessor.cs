using UnityEngine;

namespace Zenlanix.SDK.Utility
{
    /// <summary>
    /// The shot arithmetic: distances in meters, angles in degrees, spin in rpm.
    /// </summary>
    public static class DataProcessor
    {
        /// <summary>Sideways distance from the start, positive to the right.</summary>
        public static float GetOffline(float startX, float endX)
        {
            return endX - startX;
        }

        /// <summary>Distance along the ground, height left out.</summary>
        public static float GetTotalDistance(Vector3 start, Vector3 end)
        {
            return Vector2.Distance(new Vector2(start.x, start.z), new Vector2(end.x, end.z));
        }

        /// <summary>Smash factor: ball speed per unit of club speed.</summary>
        public static float GetClubEfficiency(float ballSpeed, float clubSpeed)
        {
            return ballSpeed / clubSpeed;
        }

        public static float GetFaceToPath(float faceAngle, float clubPath)
        {
            return faceAngle - clubPath;
        }

        /// <summary>Tilt of the spin axis, positive when side spin is positive.</summary>
        public static float GetSpinAxis(float sideSpin, float backSpin)
        {
            return Mathf.Atan2(sideSpin, backSpin) * Mathf.Rad2Deg;
        }

        public static float GetTotalSpin(float backSpin, float sideSpin)
        {
            return Mathf.Sqrt(backSpin * backSpin + sideSpin * sideSpin);
        }
    }
}
