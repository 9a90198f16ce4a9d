/*
 * Drives a chase camera that follows a ball through a shot and then returns to a fixed resting
 * pose. Events wire it up: a flight-simulator init event supplies the ball's Transform, a move
 * event calls StartFollow with the shot azimuth and a realtime flag, and a physics event sets
 * ShotHit. Control passes through a chain of coroutines. FollowCoroutine tracks the ball until
 * ShotHit is true, ZoomOnBall then closes in on it, and BackToStartPosition restores the recorded
 * pose and hands the view back to the hitting camera. ChangeState(true) must come first, since
 * StartFollow does nothing while the view is inactive.
 */
using Zenlanix.EventSystem;
using System.Collections;
using UnityEngine;

namespace Zenlanix.Flight
{
    public class BallChaseView : MonoBehaviour
    {
        /// <summary>
        /// Seconds that a realtime follow spends only turning toward the ball before the camera
        /// starts moving.
        /// </summary>
        private const float initialTimerConst = 0.5f;
        /// <summary>
        /// Starting interpolation factor per frame for a realtime follow; simulated follows use 1
        /// instead, which puts the camera on its target every frame.
        /// </summary>
        private const float realtimeFollowSpeedConst = 0.1f;
        private const float simulationFollowSpeedConst = 1f;
        private const float startDelayConst = 0.3f;
        /// <summary>
        /// Multiples of baseOffset.z at which the chase offset stops growing, 2.5 while the ball
        /// rises and 4 while it falls; with a base z of -2 the limits are -5 and -8, and with a
        /// positive base z the check fails at once and the offset stays fixed.
        /// </summary>
        private const float positiveOffsetLimitConst = 2.5f;
        private const float negativeOffsetLimitConst = 4f;
        /// <summary>
        /// Floors for LookOffset.y while rising and falling; the look point is lowered only while
        /// it is above these.
        /// </summary>
        private const float positiveLookOffsetLimitConst = -100;
        private const float negativeLookOffsetLimitConst = -360;
        private const float followSpeedIncrementConst = 0.01f;
        private const float offsetMultiplierConstX = 0.001f;
        private const float offestMultiplierPositiveConstY = 0.3f;
        private const float offsetMultiplierConstZ = -0.3f;
        private const float offsetMultiplierNegativeConstY = 0.6f;
        private const float lookOffsetMultiplierPositiveConstY = 260;
        private const float lookOffsetMultiplierNegativeConstY = 300;
        private const int zoomSpeeMultiplerConst = 15;
        [HideInInspector]
        public enum AZIMUTH
        {
            ZERO,
            POSITIVE,
            NEGATIVE
        }

        [SerializeField]
        private Camera hittingView;
        [SerializeField]
        private Camera isometricCamera;


        /// <summary>
        /// World point that the look direction aims at during a follow, together with LookOffset,
        /// and that the camera looks at while returning to its start.
        /// </summary>
        private Vector3 lookTarget = new Vector3(430f, 0, 679f);
        public bool IsChaseCameraForMainScreenEnabled { get; set; } = false;
        public Vector3 LookOffset;
        public Vector3 Offset;
        /// <summary>
        /// Ends the follow loop when true; it is set through the physics event and cleared whenever
        /// a follow starts, a reset runs or a return finishes.
        /// </summary>
        [HideInInspector]
        public bool ShotHit;
        private Transform target;
        private Camera camera;
        private Vector3 startPos;
        private Vector3 startRotation;
        /// <summary>
        /// Copy of zoomTimer's starting value, kept because ZoomOnBall scales the field and counts
        /// it down.
        /// </summary>
        private float initialTimerValue;
        private float smoothTime = 2f;
        private Vector3 velocity = Vector3.zero;
        private float returnDelay = 1f;
        private float returnPositionApproximator = 0.8f;
        private float cameraResetRotationSpeed = 2f;
        private float zoomTimer = 0.2f;
        private bool isActive = false;
        /// <summary>
        /// Inspector values of Offset and LookOffset, restored before each follow because the
        /// follow loop drifts both.
        /// </summary>
        private Vector3 baseOffset;
        private Vector3 baseLookOffest;

        private void OnEnable()
        {
            EventManager.Instance.GetEvent<OnFlightSimulatorInit>().objectEvent += SetTarget;
            EventManager.Instance.GetEvent<OnChaseCameraMoveSimulation>().shotSimulationEvent += StartFollow;
            EventManager.Instance.GetEvent<OnChaseCameraSwitchOnPhysics>().boolEvent += SetShotHit;
        }
        private void OnDisable()
        {
            EventManager.Instance.GetEvent<OnFlightSimulatorInit>().objectEvent -= SetTarget;
            EventManager.Instance.GetEvent<OnChaseCameraMoveSimulation>().shotSimulationEvent -= StartFollow;
            EventManager.Instance.GetEvent<OnChaseCameraSwitchOnPhysics>().boolEvent -= SetShotHit;
        }

        private void SetShotHit(bool hit) => ShotHit = hit;
        
        void Awake()
        {
            camera = gameObject.GetComponent<Camera>();
            // The pose recorded here is the one that BackToStartPosition and ResetPosition return
            // to.
            startPos = gameObject.transform.position;
            startRotation = gameObject.transform.localEulerAngles;
            initialTimerValue = zoomTimer;
            baseOffset = Offset;
            baseLookOffest = LookOffset;
            // Subscribed in Awake and removed in OnDestroy, unlike the other events, so camera
            // resize requests still arrive while the component is disabled.
            EventManager.Instance.GetEvent<OnCameraResizerEvent>().boolEvent += HandleEvent;
        }

        private void OnDestroy()
        {
            EventManager.Instance.GetEvent<OnCameraResizerEvent>().boolEvent -= HandleEvent;
        }

        private void HandleEvent(bool state)
        {
            StartCoroutine(ClearCameraView(state));
        }

        /// <summary>
        /// True shrinks the far clip plane to 0.1 and clears to solid black, so no scene geometry
        /// is drawn; false restores a 10000 far plane and the skybox. Either way the camera is
        /// turned off after two end-of-frame waits, which leaves two rendered frames with the new
        /// settings.
        /// </summary>
        IEnumerator ClearCameraView(bool state)
        {
            camera.farClipPlane = state ? 0.1f : 10000;
            camera.backgroundColor = Color.black;
            camera.clearFlags = state ? CameraClearFlags.SolidColor : CameraClearFlags.Skybox;
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            camera.enabled = false;
        }

        public void ResetPosition()
        {
            isometricCamera.enabled = false;
            EventManager.Instance.InvokeBool<OnShowIsometricCameraChaseFlight>(false);
            StopAllCoroutines();
            ShotHit = false;
            gameObject.transform.position = startPos;
            gameObject.transform.localEulerAngles = startRotation;
            // The localPosition write comes last, so the object ends at its parent's origin rather
            // than at startPos.
            gameObject.transform.localPosition = Vector3.zero;
        }

        public void ChangeState(bool value)
        {
            isActive = value;
            if (!isActive)
            {
                StopAllCoroutines();
                // A smoothing multiplier of 100 instead of the default 5 makes the return almost
                // immediate: at 60 fps the Slerp factor is 1/60 / 2 × 100 ≈ 0.83, and it is
                // clamped to at most 1.
                StartCoroutine(BackToStartPosition(100));
            }
        }

        public void StartFollow(float shotAzimuth, bool realtime)
        {
            if (!isActive)
            {
                return;
            }
            hittingView.enabled = false;
            // Any running follow, zoom or return is stopped, so only one chain of coroutines moves
            // the camera.
            StopAllCoroutines();
            ShotHit = false;
            camera.enabled = true;
            if (IsChaseCameraForMainScreenEnabled)
            {
                isometricCamera.enabled = true;
                EventManager.Instance.InvokeBool<OnShowIsometricCameraChaseFlight>(true);
            }
            // Unity cannot start a coroutine on an inactive object, so in that case the cameras
            // are switched but no follow runs.
            if (gameObject.activeSelf)
            { 
                StartCoroutine(FollowCoroutine(shotAzimuth, realtime));
            }


        }

        private void SetTarget(object target)
        {
            Transform tempTransform = target as Transform;
            // A null or non-Transform argument makes the cast yield null, and this line then
            // throws.
            this.target = tempTransform.transform;
        }

        private void ResetValues()
        {
            // Without this reset, zoomTimer would stay at or below zero after the first zoom, and
            // every later ZoomOnBall loop would be skipped.
            zoomTimer = initialTimerValue;
            Offset = baseOffset;
            LookOffset = baseLookOffest;
        }

        IEnumerator FollowCoroutine(float shotAzimuth, bool realtime )
        {
            float initialTimer = initialTimerConst;
            float followSpeed = realtimeFollowSpeedConst;

            Vector3 lastPosition = Vector3.zero;

            ResetValues();

            // Realtime shots wait 0.3 s, then only rotate toward the ball for 0.5 s at a Slerp
            // factor of 0.1 per frame; simulated shots skip this and follow with factor 1.
            if (realtime)
            {
                yield return new WaitForSeconds(startDelayConst);
              
                while (initialTimer > 0)
                {
                    Quaternion tempRot = Quaternion.LookRotation(target.position - transform.position, Vector3.up);
                    transform.rotation = Quaternion.Slerp(transform.rotation, tempRot, followSpeed);
                    initialTimer -= Time.deltaTime;
                    yield return null;
                }
            }
                 else  
            {
                followSpeed = simulationFollowSpeedConst;
            }

            // Sign of the azimuth, used to shift Offset.x by 0.001 per frame in that direction; a
            // zero azimuth gives no sideways drift.
            int offsetType;

            if (shotAzimuth == 0)
            {
                offsetType = 0;
            }
            else if (shotAzimuth > 0)
            {
                offsetType = 1;
            }
            else
            {
                offsetType = -1;
            }

            while (!ShotHit)
            {
                
                // Per-frame change in the ball's height; on the first frame lastPosition is zero,
                // so this equals the ball's full height.
                float ySpeed = target.position.y - lastPosition.y;

                Vector3 target_position = target.position + Offset;
                gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, target_position, followSpeed);
              
                // The look direction runs from the ball to lookTarget + LookOffset, not from the
                // camera, so lowering LookOffset.y pitches the view downward.
                Quaternion target_rotation =  Quaternion.LookRotation(lookTarget + LookOffset - target.position, Vector3.up);
                gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation, target_rotation, followSpeed);
                
                // Realtime follows start at 0.1 and reach 1 after 90 frames; from then on Lerp
                // clamps its factor and the camera sits exactly at target + Offset.
                followSpeed += followSpeedIncrementConst;

                if (ySpeed > 0)
                {

                    // Example: with a base z of -2 and a rise of 0.1 per frame, Offset changes by
                    // (±0.001, +0.03, -0.03) each frame until z passes -5. The check runs before
                    // the add, so z can overshoot by one step.
                    if (Offset.z > baseOffset.z * positiveOffsetLimitConst)
                    {
                        Offset += new Vector3(offsetType * offsetMultiplierConstX, offestMultiplierPositiveConstY * Mathf.Abs(ySpeed), offsetMultiplierConstZ * Mathf.Abs(ySpeed));
                    }

                    if (LookOffset.y > positiveLookOffsetLimitConst)
                    {
                        LookOffset -= new Vector3(0, Time.deltaTime * Mathf.Abs(ySpeed) * lookOffsetMultiplierPositiveConstY, 0);
                    }
                }

                 // Falling frames use the magnitude of ySpeed, so Offset.y still rises, at twice
                 // the rising rate (0.6 against 0.3), and z may reach four times the base z; a
                 // zero ySpeed changes only x.
                 if (ySpeed <= 0)
                {
                    if (Offset.z > baseOffset.z * negativeOffsetLimitConst)
                    {
                        Offset += new Vector3(offsetType * offsetMultiplierConstX, offsetMultiplierNegativeConstY * Mathf.Abs(ySpeed), offsetMultiplierConstZ * Mathf.Abs(ySpeed));
                    }

                    if (LookOffset.y > negativeLookOffsetLimitConst)
                    {
                        LookOffset -= new Vector3(0, Time.deltaTime * Mathf.Abs(ySpeed) * lookOffsetMultiplierNegativeConstY, 0);
                    }
                }

                lastPosition = target.position;
                yield return null;
            }

            // Once the ball has hit, control passes to the zoom and the follow coroutine ends.
            StartCoroutine(ZoomOnBall (offsetType));
        }

        IEnumerator ZoomOnBall(int offset)
        {

            Vector3 zoomOffset = new Vector3(0, 0.2f, -2f);
            // The duration scales with distance. The reset value 0.2 times a 10-unit gap to the
            // point 2 units back along z and 0.2 above the ball gives a 2 s zoom.
            zoomTimer *= Vector3.Distance(gameObject.transform.position, target.position + zoomOffset);
            while (zoomTimer > 0)
            {
                Quaternion initialRotation = gameObject.transform.rotation;
                Vector3 target_position = Vector3.MoveTowards(gameObject.transform.position, target.position + zoomOffset, Time.deltaTime * zoomTimer * zoomSpeeMultiplerConst);
                // Slerp clamps its factor to 1, so while the gap is large (at 60 fps, over about 4
                // units) the camera jumps straight to the MoveTowards step, and it only eases in
                // when close.
                gameObject.transform.position = Vector3.Slerp(gameObject.transform.position, target_position, Time.deltaTime * zoomSpeeMultiplerConst * Vector3.Distance(gameObject.transform.position, target.position + zoomOffset));
                Vector3 targetPos = target.position;
                targetPos.y = 0.5f;
                gameObject.transform.LookAt(target.transform.position);
                zoomTimer -= Time.deltaTime;
                yield return null;
            }
            
            StartCoroutine(BackToStartPosition());
        }

        IEnumerator BackToStartPosition (int smoothSpeedAdjuster = 5) {

            yield return new WaitForSeconds (returnDelay);

            // Only the z distance is tested; once it is within 0.8, the snap below closes the
            // remaining gap in every axis.
            while (Mathf.Abs(gameObject.transform.position.z - startPos.z) > returnPositionApproximator)
            {
                // With the default multiplier of 5 and smoothTime 2, the factor is 2.5 ×
                // deltaTime, about 0.04 at 60 fps.
                gameObject.transform.position = Vector3.Slerp(gameObject.transform.position, startPos, Time.deltaTime /smoothTime * smoothSpeedAdjuster);
                gameObject.transform.LookAt(lookTarget);
                yield return null;
            }

            ShotHit = false;
            gameObject.transform.position = startPos;
            gameObject.transform.localEulerAngles = startRotation;
            // Gives the view back to the hitting camera and hides the isometric view, reversing
            // what StartFollow switched on.
            camera.enabled = false;
            hittingView.enabled = true;
            isometricCamera.enabled = false;
            EventManager.Instance.InvokeBool<OnShowIsometricCameraChaseFlight>(false);
        }
    }
}
