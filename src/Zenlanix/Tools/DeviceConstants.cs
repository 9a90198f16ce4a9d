/*
 * Holds fixed hitting-zone offsets for each device model and mode, given as X, Y and Z values.
 * Right and left variants of a model share Y and Z and differ only in the sign of X. Every group
 * here uses 0 for Y and the same Z value. The GC2 pair sits at ±0.251, every GCQuad and GC3 group
 * at ±0.559, and the Hawk group has a single X of 0.305.
 */
namespace Zenlanix.Tools
{
    public class DeviceConstants
    {
        /// <summary>
        /// Paired with GC2LeftHittingZoneKX below, which has the same magnitude and the opposite
        /// sign.
        /// </summary>
        public const float GC2RightHittingZoneKX = 0.251f;
        public const float GC2HittingZoneKY = 0.0f;
        public const float GC2HittingZoneKZ = -3.7084f;
        public const float GC2LeftHittingZoneKX = -0.251f;

        public const float GCQuadRightOnlyHittingZoneKX = 0.559f;
        public const float GCQuadOnlyHittingZoneKY = 0.0f;
        public const float GCQuadOnlyHittingZoneKZ = -3.7084f;
        public const float GCQuadLeftOnlyHittingZoneKX = -0.559f;

        public const float GCQuadRightClubHittingZoneKX = 0.559f;
        public const float GCQuadClubHittingZoneKY = 0.0f;
        public const float GCQuadClubHittingZoneKZ = -3.7084f;
        public const float GCQuadLeftClubHittingZoneKX = -0.559f;

        public const float GCQuadRightPuttingHittingZoneKX = 0.559f;
        public const float GCQuadPuttingHittingZoneKY = 0.0f;
        public const float GCQuadPuttingHittingZoneKZ = -3.7084f;
        public const float GCQuadLeftPuttingHittingZoneKX = -0.559f;

        public const float GC3RightOnlyHittingZoneKX = 0.559f;
        public const float GC3OnlyHittingZoneKY = 0.0f;
        public const float GC3OnlyHittingZoneKZ = -3.7084f;
        public const float GC3LeftOnlyHittingZoneKX = -0.559f;

        public const float GC3RightClubHittingZoneKX = 0.559f;
        public const float GC3ClubHittingZoneKY = 0.0f;
        public const float GC3ClubHittingZoneKZ = -3.7084f;
        public const float GC3LeftClubHittingZoneKX = -0.559f;

        public const float GC3RightPuttingHittingZoneKX = 0.559f;
        public const float GC3PuttingHittingZoneKY = 0.0f;
        public const float GC3PuttingHittingZoneKZ = -3.7084f;
        public const float GC3LeftPuttingHittingZoneKX = -0.559f;

        /// <summary>
        /// The only group with a single X and no left or right variant.
        /// </summary>
        public const float GCHawkHittingZoneKX = 0.305f;
        public const float GCHawkHittingZoneKY = 0.0f;
        public const float GCHawkHittingZoneKZ = -3.7084f;
    }
}
