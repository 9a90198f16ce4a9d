/*
 * Turns a projectile's sampled ball states into world-space position and velocity lists for a
 * flight path. ProcessFlight first computes an impact offset from the camera and the screen
 * height, then converts the spin flight or, if that is null, the no-spin flight. ProcessSpin
 * converts only the spin flight and reuses the offset from the latest ProcessFlight call, so it
 * should be called after it. SetCameraData must be called beforehand, or every conversion returns
 * empty lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Tools = Zenlanix.Tools;
using SDKDataModel = Zenlanix.SDK.SDKDataModel;

namespace Zenlanix.Flight
{
    public class FlightProcessor
    {
        private Camera _flightCamera;
        private Vector3 _impactOffset;
        private Transform _ballStartPoint;
        
        private const float ImpactOffsetY = 0.0508f;
        /// <summary>
        /// Sampling target; long paths are thinned by an integer stride, so the result can hold up
        /// to just under twice this count.
        /// </summary>
        private const int MaxPoints = 700;

        public void SetCameraData(Camera camera) => _flightCamera = camera;

        public (List<Vector3> flightPath, List<Vector3> velocities, Vector3 impactOffset) ProcessFlight(
            SDKDataModel.ProjectileData projectileData)
        {
            _impactOffset = CalculateImpactOffset();

            return ConvertToVector3(
                projectileData.FlightWithSpin ?? projectileData.FlightWithoutSpin);
        }

        public (List<Vector3> spinPath, List<Vector3> velocities, Vector3 impactOffset) ProcessSpin(
            SDKDataModel.ProjectileData projectileData)
        {
            return ConvertToVector3(projectileData.FlightWithSpin);
        }

        private (List<Vector3> positions, List<Vector3> velocities, Vector3 impactOffset) ConvertToVector3(FSS.BallPosition[] positions)
        {
            if (positions == null || positions.Length == 0 || _flightCamera == null)
                return (new List<Vector3>(), new List<Vector3>(), Vector3.zero);

            var cameraRotation = Quaternion.Euler(_flightCamera.transform.eulerAngles);
            
            var vector3Positions = new List<Vector3>();
            var vector3Behaviors = new List<Vector3>();
            
            // Example: 1500 samples give a stride of 2 and 750 points, while 1399 samples give a
            // stride of 1 and keep every one.
            int step = Mathf.Max(positions.Length / MaxPoints, 1);

            for (int i = 0; i < positions.Length; i += step)
            {
                Vector3 position = new Vector3(
                    (float)positions[i].X_meters,
                    (float)positions[i].Y_meters,
                    (float)positions[i].Z_meters
                );

                Vector3 velocity = new Vector3(
                    (float)positions[i].Vx_mps,
                    (float)positions[i].Vy_mps,
                    (float)positions[i].Vz_mps
                );

                // Rotate by the camera's orientation
                position = cameraRotation * position;
                // Velocities are rotated like positions but are not shifted by the impact offset.
                velocity = cameraRotation * velocity;

                if (_impactOffset != Vector3.zero)
                    position += _impactOffset;

                // The path ends at the first kept sample below ground after the shift, and later
                // samples are not examined.
                if (position.y < 0)
                    break;

                vector3Positions.Add(position);
                vector3Behaviors.Add(velocity);
            }

            return (vector3Positions, vector3Behaviors, _impactOffset);
        }


        private Vector3 CalculateImpactOffset()
        {
            // Without a camera there is nothing to start from; ConvertToVector3 then returns an
            // empty result.
            if (!_flightCamera)
                return Vector3.zero;

            // Once set, the start point is not replaced, even if SetCameraData later supplies
            // another camera.
            if (!_ballStartPoint)
                _ballStartPoint = _flightCamera.transform;
            
            // A separate start point is detached from its parent; a camera used as the start point
            // stays on its rig.
            if (!_ballStartPoint.GetComponent<Camera>())
                _ballStartPoint.parent = null;

            // Example: a start point at y 1.5 with a screen height of 2 gives 1.5 - 1 + 0.0508 =
            // 0.5508; x and z come straight from the start point.
            float impactY = (_ballStartPoint.position.y - (Tools.CoreServiceLocator.Instance.SDKDataSource.ScreenHeight *0.5f)) + ImpactOffsetY;
            return new Vector3(
                _ballStartPoint.position.x,
                impactY, 
                _ballStartPoint.position.z
            );
        }
    }
}
