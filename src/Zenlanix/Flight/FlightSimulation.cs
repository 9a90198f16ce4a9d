/*
 * Replays a shot's recorded flight samples on a display ball, then hands the ball to Unity physics
 * to bounce and roll until it nearly stops, drawing tracer lines on two displays and a ground
 * shadow along the way. Separately, BeginSimulation first runs a synchronous "single frame" pass
 * that steps physics by hand on a hidden ball to predict where it comes to rest, then starts the
 * live replay unless a normalization shot was flagged. Shot data comes from the shot processing
 * system's current shot; results go back to it as total distances and out through static UniRx
 * subjects and EventManager events. FixedUpdate drives the live replay while
 * _isInitialFlightInProgress is set; SwitchToPhysics and the CheckRigidbody coroutine finish it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenlanix.EventSystem;
using Zenlanix.Extensions;
using Zenlanix.ShotProcessing;
using Zenlanix.Tools;
using FSXLiveClient.Models;
using UniRx;
using UnityEngine;

namespace Zenlanix.Flight
{
        // NOTE: Choppy performance may be due to not maintaining constant frame-rate
    public class FlightSimulation : MonoBehaviour
    {
        /// <summary>
        /// Samples advanced per second of replay: FixedUpdate and SetLineRendererPositions turn
        /// elapsed _projectileTime into a sample index by multiplying by this.
        /// </summary>
        [SerializeField] protected float TimeSkipFactor = 75f;
        
        /// <summary>
        /// Set by SetInstance during Awake, so with several instances the one that woke last is the
        /// one stored.
        /// </summary>
        public static FlightSimulation Instance;

        /// <summary>
        /// The subjects behind these streams are static, so every instance publishes into the same
        /// streams and subscribers need no reference to an instance.
        /// </summary>
        public static IObservable<IShot> OnFlightStartedObservable => _onFlightStartedSubject.AsObservable();
        public static IObservable<IShot> OnFlightEndedObservable => _onFlightEndedSubject.AsObservable();
        public static IObservable<IShot> OnShotEndedObservable => _onShotEndedSubject.AsObservable();
        public static IObservable<IShot> OnSingleFrameSimulationCompleteObservable => _onSingleFrameSimulationCompleteSubject.AsObservable();
        protected static Subject<IShot> _onFlightStartedSubject = new Subject<IShot>();
        protected static Subject<IShot> _onFlightEndedSubject = new Subject<IShot>();
        protected static Subject<IShot> _onShotEndedSubject = new Subject<IShot>();
        /// <summary>
        /// These three streams are assigned outside this class and subscribed in Awake, so they
        /// must be set before any instance wakes.
        /// </summary>
        public static IObservable<IShot> OnBallLaunchObservable;
        public static IObservable<IShot> OnSpinProcessedObservable;
        private static Subject<IShot> _onSingleFrameSimulationCompleteSubject = new Subject<IShot>();
        public static IObservable<IShot> OnClubProcessedObservable;
        /// <summary>
        /// Read live from the shot processing system on each access, so it reflects whatever shot
        /// is being processed at that moment, not necessarily the shot passed into a method.
        /// </summary>
        protected IShot _currentShot => _shotProcessingSystem.ShotBeingProcessed;
        /// <summary>
        /// The projectile is the ball moved along the recorded samples, the physics projectile
        /// takes over when the samples run out, and the simulated projectile is stepped by hand in
        /// the single-frame pass.
        /// </summary>
        [SerializeField] protected GameObject _projectileGameObject;
        [SerializeField] protected GameObject _physicsProjectileGameObject;
        [SerializeField] protected GameObject _simulatedProjectileGameObject;
        [SerializeField] protected LineRenderingComponent _lineRenderingComponentDisplay1;
        [SerializeField] protected LineRenderingComponent _lineRenderingComponentDisplay2;
        [SerializeField] protected LineRenderingComponent _projectionLineRenderingComponent;
        [SerializeField] protected ShotPredictionController _singleFrameShotPredictionController;

        private AnimationCurve _lineWidthCurve = new AnimationCurve(new Keyframe(0f, 0.125f), new Keyframe(0.75f, 0.5f), new Keyframe(0.9f, .55f));
        private IColorProvider _colorProvider;
        private BoxCollider _display2ScreenImpactBoxCollider;
        private BoxCollider _terrainBoxCollider = null;
        private ScreenImpactDisplayFacade _screenImpactDisplayFacade;
        /// <summary>
        /// Captured in Awake and restored by OnEndSession so the physics ball starts each session
        /// in the same place.
        /// </summary>
        private Vector3 _physicsProjectileStartingPosition;

        /// <summary>
        /// This component's own position at Awake; the simulated ball is sent back here after every
        /// single-frame pass.
        /// </summary>
        private Vector3 _physicsObjectStartPos;
        
        protected LineRenderer _lineRendererDisplay1;
        protected LineRenderer _lineRendererDisplay1Shadow;
        protected LineRenderer _lineRendererDisplay2;
        /// <summary>
        /// Parallel lists indexed by the same sample number: FixedUpdate bounds the index by the
        /// velocity count but reads positions with it, so both must be the same length.
        /// </summary>
        protected List<SerializableVector3> _positions;
        protected List<SerializableVector3> _velocities;
        protected Rigidbody _projectileRigidbody;
        protected Rigidbody _physicsProjectileRigidbody;
        protected Rigidbody _simulatedRigidBody;
        protected Camera _flightCamera;
        protected Coroutine _checkRigidBodyRoutine;
        protected Transform _projectileTransform;
        protected Transform _simulatedTransform;
        /// <summary>
        /// While true, FixedUpdate replays samples; cleared when the samples run out or the session
        /// ends.
        /// </summary>
        protected bool _isInitialFlightInProgress;
        protected bool _isSingleFrameInitialFlightInProgress;
        protected bool _isSingleFrameRolling;
        protected bool _isSingleDisplayDevice;
        /// <summary>
        /// Seconds of replay since InitiateFlight zeroed it.
        /// </summary>
        protected float _projectileTime;

        protected const bool DebugCollisionRay = false;
        protected const bool WaitForSpin = true;
        private const float TracerStartGradientPoint = 0.05f;
        private const float LineStartThickness = 0.125f;
        private const float LineMidThickness = 0.5f;
        private const float LineEndThickness = 0.55f;
        private const float LineStartPoint = 0.00f;
        private const float LineMidPoint = 0.75f;
        private const float LineEndPoint = 0.9f;
        private const float ShadowWidthAdjustment = 0.25f;
        protected const float ConvertMPHToMPS = 0.44704f;
        protected const float ConvertMPStoMPH = 2.23693629f;
        protected const float SimulationStepValue = 0.02f;
        protected const float AngularVelocityFactor = 0.10472f;
        protected const float RollThreshold = 0.1f;
        protected const float GrassImpulseStrength = 2f;
        protected const float VelocityModMax = 5f;
        protected const float InitialMaxAngularVelocity = 0.01f;
        protected const float LandRotationSpeed = 10;
        protected const float BallOnGroundRadius = 0.01f;
        protected const float CastRadiansPerSecond = 9.549296f;
        private const float ChaseCamLineWidth = 0.35f;
        private const float NormalLineWidth = 0.85f;
        private const float ThicknessAdjustment = 0.5f;
        private const float AnimationCurveHalfTime = .5f;
        protected BallInGroundChecker _ballInGroundChecker = new BallInGroundChecker();
        protected const int MaxAngularVelocity = 2000;
        protected const int SingleFrameTimeSkipFactor = 1;
        protected const int RayTerrainDistance = 5;
        protected const int RayMaxDistance = 5;
        protected const int DebugRayDuration = 5;
        protected const int MaxSingleFrameRollSteps = 3000;

        /// <summary>
        /// Kept in a field so OnShotTaken can stop an earlier roll monitor before a new shot
        /// begins.
        /// </summary>
        protected IDisposable _monitorBallRollDisposable = null;
        
        protected ShotProcessingSystem _shotProcessingSystem;
        /// <summary>
        /// Set by the normalization event and read once by BeginSimulation, which clears it again,
        /// so it suppresses the live flight of exactly one shot.
        /// </summary>
        protected bool IsNormalizedShot;
        protected bool _isChaseCameraDisplay1Enabled;
        private Coroutine _coroutineCache;
        
        private void OnValidate()
        {
            this.CheckForSerializeFieldNulls(true);
        }
        
        /// <summary>
        /// Caches the components and start positions, bridges the shot streams and EventManager
        /// events to handlers for this object's lifetime, and leaves the physics ball at rest.
        /// </summary>
        private void Awake()
        {
            SetInstance();
            _shotProcessingSystem = CoreServiceLocator.Instance.ShotProcessingSystem;
            _projectileTransform = _projectileGameObject.transform;
            _projectileRigidbody = _projectileGameObject.GetComponent<Rigidbody>();
            _physicsProjectileRigidbody = _physicsProjectileGameObject.GetComponent<Rigidbody>();
            _physicsObjectStartPos = transform.position;
            _physicsProjectileStartingPosition = _physicsProjectileRigidbody.position;
            
            OnBallLaunchObservable
                .ObserveOnMainThread()
                .Subscribe(OnShotTaken)
                .AddTo(this);
            OnSpinProcessedObservable
                .ObserveOnMainThread()
                .Subscribe(OnSpinProcessed)
                .AddTo(this);
            OnClubProcessedObservable
                .ObserveOnMainThread()
                .Subscribe(OnClubProcessed)
                .AddTo(this);

            // The conversion ignores the observer's callback and returns the handler method
            // itself, so the add and remove lambdas attach and detach that method directly;
            // Subscribe performs the attach and AddTo detaches it when this GameObject is
            // destroyed.
            Observable.FromEvent<Action>(handler => OnEndSession, h => EventManager.Instance.GetEvent<OnDrivingRangeUnloadedEvent>().simpleEvent += h, h => EventManager.Instance.GetEvent<OnDrivingRangeUnloadedEvent>().simpleEvent -= h)
                .Subscribe()
                .AddTo(this);
            Observable.FromEvent<Action<object>>(handler => SetDisplay2ScreenImpactBoxCollider, h => EventManager.Instance.GetEvent<OnDeclareDisplay2ScreenImpactBoxColliderEvent>().objectEvent += h, h => EventManager.Instance.GetEvent<OnDeclareDisplay2ScreenImpactBoxColliderEvent>().objectEvent -= h)
                .Subscribe()
                .AddTo(this);
            Observable.FromEvent<Action<object>>(handler => SetTerrainBoxCollider, h => EventManager.Instance.GetEvent<OnDeclareTerrainBoxColliderEvent>().objectEvent += h, h => EventManager.Instance.GetEvent<OnDeclareTerrainBoxColliderEvent>().objectEvent -= h)
                .Subscribe()
                .AddTo(this);
            Observable.FromEvent<Action<object, float, float, float>>(handler => SimulateNormalizationShotsHandler, h => EventManager.Instance.GetEvent<SimulateNormalizationShot>().shotEvent += h, h => EventManager.Instance.GetEvent<SimulateNormalizationShot>().shotEvent -= h)
                .Subscribe()
                .AddTo(this);
            Observable.FromEvent<Action<bool>>(handler => OnChaseCamToggle, h => EventManager.Instance.GetEvent<OnActivateChaseForMainScreen>().boolEvent += h, h => EventManager.Instance.GetEvent<OnActivateChaseForMainScreen>().boolEvent -= h)
                .Subscribe()
                .AddTo(this);
            
            // Starts the physics ball kinematic with gravity off so it sits still until a shot
            // hands off to it.
            ResetPhysics();
        }

        /// <summary>
        /// Virtual so a subclass can keep its own singleton instead of replacing this one.
        /// </summary>
        protected virtual void SetInstance()
        {
            Instance = this;
        }
        
        private void OnEnable()
        {
            // Awake runs before OnEnable on the same object, so these caches exist before any shot
            // reaches the single-frame pass.
            _simulatedRigidBody = _simulatedProjectileGameObject.GetComponent<Rigidbody>();
            _simulatedTransform = _simulatedProjectileGameObject.transform;
        }

        /// <summary>
        /// With thickness 1 and chase camera off the curve is 1, 1, 0.85 from start to end and the
        /// shadow runs from 0.5 to 0.2125; with chase camera on both ends become 0.35.
        /// </summary>
        public void SetLineThickness(float thickness)
        {
            InitializeLineRenderers();
            _lineRendererDisplay1.widthCurve = new AnimationCurve(
                new Keyframe(0f, thickness),
                new Keyframe(AnimationCurveHalfTime, thickness),
                new Keyframe(1f, thickness * (_isChaseCameraDisplay1Enabled ? ChaseCamLineWidth : NormalLineWidth))
            );
            
            _lineRendererDisplay1Shadow.startWidth = thickness * ThicknessAdjustment;
            // The multiplication binds tighter than the conditional, so the shadow-only 0.25
            // factor applies only when the chase camera is off.
            _lineRendererDisplay1Shadow.endWidth = thickness * (_isChaseCameraDisplay1Enabled ? ChaseCamLineWidth : NormalLineWidth * ShadowWidthAdjustment);
        }

        public void SetLineThicknessDisplay2(float thickness)
        {
            InitializeLineRenderers();
            // Display 2 always tapers to the chase camera factor, e.g. thickness 2 ends at 0.7.
            _lineRendererDisplay2.widthCurve = new AnimationCurve(
                new Keyframe(0f, thickness),
                new Keyframe(AnimationCurveHalfTime, thickness),
                new Keyframe(1f, thickness * ChaseCamLineWidth)
            );
        }

        private void OnChaseCamToggle(bool isActive) => _isChaseCameraDisplay1Enabled = isActive;

        private void InitializeLineRenderers()
        {
            _lineRendererDisplay1 = _lineRenderingComponentDisplay1.GetLineRenderer();
            _lineRendererDisplay1Shadow = _projectionLineRenderingComponent.GetLineRenderer();
            _lineRendererDisplay2 = _lineRenderingComponentDisplay2.GetLineRenderer();
        }

        /// <summary>
        /// Only the flag is used; the shot and its launch values are carried elsewhere.
        /// </summary>
        private void SimulateNormalizationShotsHandler(object performanceShot, float ballSpeed, float ballBackspin, float ballLaunchAngle)
        {
            IsNormalizedShot = true;
        }
        
        /// <summary>
        /// Runs only during the replay stage: each fixed step maps elapsed time to a sample, moves
        /// the ball there and appends that sample to the tracers, and when time passes the last
        /// sample it hands off to physics.
        /// </summary>
        private void FixedUpdate()
        {
            if (!_isInitialFlightInProgress)
                return;

            _projectileTime += 1 * Time.fixedDeltaTime;

            // With TimeSkipFactor 75 and a 0.02 s fixed step the index goes 1, 3, 4, 6 and so on,
            // skipping some samples; with 100 samples the hand-off comes once the product exceeds
            // 99, after about 1.34 s.
            var index = (int)(_projectileTime * TimeSkipFactor);
            if (index > _velocities.Count - 1)
            {
                if (index > _velocities.Count - 1)
                    index = _velocities.Count - 1;
                
                // The flag is cleared before SwitchToPhysics so no further fixed step replays
                // samples while physics runs.
                _isInitialFlightInProgress = false;
                RenderLines(index);
                SwitchToPhysics(index);
            }
            else
            {
                if (!_isSingleDisplayDevice)
                {
                    // Skipped on single-display devices, where no display 2 impact collider is
                    // needed.
                    CheckContainsScreenImpact(_projectileRigidbody, _display2ScreenImpactBoxCollider);
                }
                
                // Moves the ball to the recorded sample and faces it along the recorded velocity;
                // a zero velocity vector here gives LookRotation no direction.
                _projectileTransform.position = _positions[index];
                _projectileTransform.rotation = Quaternion.Euler(Quaternion.LookRotation(_velocities[index]).eulerAngles);
                RenderLines(index);
            }
        }

        /// <summary>
        /// Must run before a flight starts, because SetLineRendererPositions reads the color
        /// provider stored here.
        /// </summary>
        public void Initialize(IColorProvider colorProvider)
        {
            _lineRendererDisplay1 = _lineRenderingComponentDisplay1.GetLineRenderer();
            _lineRendererDisplay1Shadow = _projectionLineRenderingComponent.GetLineRenderer();
            _lineRendererDisplay2 = _lineRenderingComponentDisplay2.GetLineRenderer();
            _colorProvider = colorProvider;
        }

        public void SetFlightCamera(Camera camera)
        {
            _flightCamera = camera;
        }

        /// <summary>
        /// Stops a previous shot's roll coroutine and monitor first so they cannot reset physics or
        /// report a distance in the middle of the new shot.
        /// </summary>
        protected virtual void OnShotTaken(IShot shot)
        {
            if (_checkRigidBodyRoutine != null)
                StopCoroutine(_checkRigidBodyRoutine);

            _monitorBallRollDisposable?.Dispose();

            ResetPhysics();

            // Get the new shot values
            _positions = _currentShot.ProjectilePositions;
            // Takes the sample lists from the processing system's current shot, not from the shot
            // argument.
            _velocities = _currentShot.ProjectileVelocities;
        }
        
        protected virtual void OnSpinProcessed(IShot shot)
        {
        }

        protected virtual void OnClubProcessed(IShot shot)
        {
        }

        /// <summary>
        /// The single-frame pass is built to run synchronously and complete, and the live flight
        /// starts only in the completion callback, so the prediction finishes before any replay
        /// begins.
        /// </summary>
        protected virtual void BeginSimulation(IShot shot)
        {
            // Get the new shot values
            _positions = shot.ProjectilePositions;
            _velocities = shot.ProjectileVelocities;
            
            SetTrailsVisibility(false);
            // The tracers are hidden during the prediction and shown again by
            // BeginFlightSimulation.
            SingleFrameSimulation().ObserveOnMainThread().Subscribe(_ => { }, () => {
                if (!IsNormalizedShot)
                {
                    // Begin performance flight simulation
                    BeginFlightSimulation(shot);
                    _onFlightStartedSubject.OnNext(shot);
                }
                IsNormalizedShot = false;
            });
        }

        protected void BeginFlightSimulation(IShot shot)
        {
            Tools.Logger.Log($"[<color=#FFFFFF>{shot.Guid.ToString().Substring(0, 8)}</color>] BeginFlightSimulation Called *********");
            SetTrailsVisibility(true);
            // InitiateFlight zeroes _projectileTime, so the following position setup starts from
            // an empty trail and mainly applies the color gradients.
            InitiateFlight(shot.BallData, shot.ImpactOffset);
            SetLineRendererPositions();
        }

        /// <summary>
        /// Places the display ball and switches it to kinematic so FixedUpdate can move it
        /// directly, then resets trails and replay time and tells listeners the ball is in its
        /// replay stage.
        /// </summary>
        protected virtual void InitiateFlight(BallData ballData, Vector3 impactOffset)
        {
            _isInitialFlightInProgress = true;
            _projectileRigidbody.isKinematic = true;

            // This check is for when we used to have the shot's Y position from the CSV data recorded at 5y (if impact actually occurred)
            // We still have this code in case another CSV is sent with the shot impacting the ground
            if (impactOffset.y > 0) 
            {
                _projectileTransform.position = impactOffset;
            }
            else
            {
                _projectileTransform.position = impactOffset;
                // Pitch is the negated elevation because a positive X rotation in Unity tips the
                // forward vector downward; combining with the camera rotation makes the launch
                // direction relative to the flight camera.
                var ballDataDirection = new Vector3(-ballData.Elevation_DEG, ballData.Azimuth_DEG, 0f);
                var flightCameraQuaternion = _flightCamera.transform.rotation;
                var newProjectileDirection = flightCameraQuaternion * Quaternion.Euler(ballDataDirection);
                // Speed is converted to mph here and back to m/s inside ProjectilePhysicsLaunch,
                // e.g. 60 m/s becomes about 134.2 mph and then 60.0 m/s again.
                ProjectilePhysicsLaunch(ballData.BallSpeed_MS * ConvertMPStoMPH, newProjectileDirection.eulerAngles);
            }

            ResetTrails();
            _projectileTime = 0;
            EventManager.Instance.GetEvent<OnFlightStatusEvent>().InvokeBool(false);
            EventManager.Instance.GetEvent<OnChaseCameraMoveSimulation>().shotSimulationEvent.Invoke(ballData.Azimuth_DEG, true);
        }

        protected void ProjectilePhysicsLaunch(float ballSpeedMPH, Vector3 projectileDirection)
        {
            _projectileTransform.rotation = Quaternion.Euler(projectileDirection);
            // The forward vector after the rotation above gives the launch direction; speed is
            // scaled back to metres per second.
            _projectileRigidbody.velocity = _projectileTransform.forward * (ballSpeedMPH * ConvertMPHToMPS);
        }

        protected virtual void SwitchToPhysics(int index)
        {
            // Makes the physics ball dynamic with gravity so Unity carries the motion on from the
            // recorded hand-off sample.
            _physicsProjectileRigidbody.isKinematic = false;
            _physicsProjectileRigidbody.useGravity = true;
            // The physics ball continues from the recorded position and velocity at the hand-off
            // sample so the motion carries on without a jump.
            _physicsProjectileRigidbody.transform.position = _positions[index];
            _physicsProjectileRigidbody.velocity = _velocities[index];

            // At the last sample there is nothing left to replay, so the replay flag is cleared.
            if (index == _positions.Count - 1)
            {
                _isInitialFlightInProgress = false;
            }

            // The cap is raised so the spin set below is not clamped by the rigidbody's default
            // limit.
            _physicsProjectileRigidbody.maxAngularVelocity = MaxAngularVelocity;
            var backspin = 0f;
            var sideSpin = 0f;
            if(_currentShot.BallData != null)
            {
                backspin = _currentShot.BallData.BackSpin_RPM;
                sideSpin = _currentShot.BallData.SideSpin_RPM;
            }
            // Back spin drives rotation about X and side spin about Y, both negated and scaled by
            // AngularVelocityFactor; with no ball data both are zero and the ball leaves without
            // spin.
            _physicsProjectileRigidbody.angularVelocity = new Vector3(
                AngularVelocityFactor * -backspin, 
                AngularVelocityFactor * -sideSpin,
                0);
            // True marks the change from replayed samples to live physics, matching the false sent
            // by InitiateFlight.
            EventManager.Instance.GetEvent<OnFlightStatusEvent>().InvokeBool(true);
            EventManager.Instance.InvokeBool<OnChaseCameraSwitchOnPhysics>(true);

            // Finish handling waits until the physics ball, now moving, slows under the roll
            // threshold.
            _checkRigidBodyRoutine = StartCoroutine(CheckRigidbody());
        }

        /// <summary>
        /// Cold observable that on subscription polls every millisecond, emits each tick, and on
        /// the first tick where the ball has slowed below the roll threshold freezes physics, moves
        /// the display ball to the rest point, clears trails and completes.
        /// </summary>
        protected IObservable<Unit> MonitorBallRoll()
        {
            return Observable.Create<Unit>(observer =>
            {
                _monitorBallRollDisposable = Observable.Interval(TimeSpan.FromMilliseconds(1))
                    .Subscribe(_ =>
                    {
                        observer.OnNext(Unit.Default);

                        if (IsBallFinishedRolling())
                        {
                            ResetPhysics();
                            _projectileRigidbody.gameObject.transform.position = _physicsProjectileRigidbody.gameObject.transform.position;
                            
                            ResetTrails();
                            observer.OnCompleted();
                        }
                    });

                // Disposing the subscription stops the polling interval held in the field.
                return Disposable.Create(() =>
                {
                    _monitorBallRollDisposable?.Dispose();
                });
            });
        }

        protected IEnumerator CheckRigidbody()
        {
            // WaitUntil checks once per frame; if the hand-off velocity is already under the
            // threshold, the wait ends on the first check.
            yield return new WaitUntil(IsBallFinishedRolling);
            ResetPhysics();
            OnBallFinishedRolling();
            _projectileRigidbody.isKinematic = true;
            // ResetPhysics does not move the physics ball, so its rest position is still valid
            // here for placing the display ball and reporting total distance.
            _projectileRigidbody.gameObject.transform.position = _physicsProjectileRigidbody.gameObject.transform.position;
            _shotProcessingSystem.ProcessTotalDistance(_physicsProjectileRigidbody.transform.position);
            ResetTrails();
        }

        protected virtual void OnBallFinishedRolling()
        {
        }

        protected virtual bool IsBallFinishedRolling()
        {
            // Speed only, with no ground test, so a ball near the top of its arc could also pass
            // if it is slow enough.
            return _physicsProjectileRigidbody.velocity.magnitude < RollThreshold;
        }

        protected virtual bool IsBallOnGround(Rigidbody rigidBody)
        {
            // Ray length is half the X scale plus 0.01, e.g. 0.0315 for a scale of 0.043, reaching
            // just past the bottom of a sphere whose diameter equals its scale; trigger hits do
            // not count as ground.
            double rayDistance = rigidBody.transform.localScale.x * 0.5f + 0.01f; // radius components factor on ground comparison

            return Physics.Raycast(new Ray(rigidBody.transform.position, Vector3.down), out var ballRay, (float)rayDistance)
                && ballRay.collider != null 
                && !ballRay.collider.isTrigger;
        }

        private void CheckContainsScreenImpact(Rigidbody rigidBody, BoxCollider boxCollider)
        {
            var projectilePosition = rigidBody.transform.position;
            // Fires on every fixed step the ball stays outside the box, not only on the first
            // exit.
            if (!boxCollider.bounds.Contains(projectilePosition))
            {
                EventManager.Instance.GetEvent<OnBallLeftDisplay2CullingBoxEvent>().InvokeObject(projectilePosition);
            }
        }

        #region Line Rendering

        /// <summary>
        /// Both displays get the same sample; display 1 also gets a flattened shadow point.
        /// </summary>
        private void RenderLines(int index)
        {
            var pos = _positions[index];
            RenderDisplay1Line(pos);
            RenderDisplay2Line(pos);
        }

        private void RenderDisplay1Line(Vector3 pos)
        {
            // Grows the line by one point per call, so the tracer length follows the number of
            // fixed steps rather than the sample index.
            _lineRendererDisplay1.positionCount++;
            _lineRendererDisplay1.SetPosition(_lineRendererDisplay1.positionCount - 1, pos);

            _lineRendererDisplay1Shadow.positionCount = _lineRendererDisplay1.positionCount;
            // The shadow keeps the same point count and places each point at y 0, projecting the
            // path onto the ground plane.
            _lineRendererDisplay1Shadow.SetPosition(_lineRendererDisplay1.positionCount - 1, new Vector3(pos.x, 0f, pos.z));
        }

        private void RenderDisplay2Line(Vector3 pos)
        {
            // Display 2 draws nothing until a screen impact facade has been found, and stops
            // growing once that facade reports the tracer as culled.
            if (_screenImpactDisplayFacade != null &&
                    !_screenImpactDisplayFacade.IsTracerCulled())
            {
                _lineRendererDisplay2.positionCount++;
                _lineRendererDisplay2.SetPosition(_lineRendererDisplay2.positionCount - 1, pos);
            }
        }

        /// <summary>
        /// Toggles the GameObjects rather than the renderers, so point data survives while hidden.
        /// </summary>
        private void SetTrailsVisibility(bool isVisible)
        {
            _lineRenderingComponentDisplay1.gameObject.SetActive(isVisible);
            _projectionLineRenderingComponent.gameObject.SetActive(isVisible);
            _lineRenderingComponentDisplay2.gameObject.SetActive(isVisible);
        }
        
        /// <summary>
        /// Empties all three lines by setting their point counts to zero.
        /// </summary>
        private void ResetTrails()
        {
            _lineRendererDisplay1.positionCount = 0;
            _lineRendererDisplay1Shadow.positionCount = 0;
            _lineRendererDisplay2.positionCount = 0;
        }
        
        // Set all trail values before simulation and assign points for optimal performance
        private void SetLineRendererPositions()
        {
            var lineGradients = Utils.LineRenderingUtils.GetGradientsForLineRenderers(true, false, false, (Color)_colorProvider.Color);
            _lineRendererDisplay1.colorGradient = lineGradients.Item1;        
            _lineRendererDisplay1Shadow.colorGradient = lineGradients.Item2;        
            _lineRendererDisplay2.colorGradient = lineGradients.Item1;        
            // Fills the lines with the samples already passed at this moment, clamped to the
            // sample count; with _projectileTime at 0 no points are set.
            var positionIndex = (int)Mathf.Min(_projectileTime * TimeSkipFactor, _positions.Count);
            _lineRendererDisplay1.positionCount = positionIndex;
            _lineRendererDisplay1Shadow.positionCount = positionIndex;
            _lineRendererDisplay2.positionCount = positionIndex;
            for (var i = 0; i < positionIndex; i++)
            {
                var pos = _positions[i];
                _lineRendererDisplay1.SetPosition(i, pos);
                _lineRendererDisplay1Shadow.SetPosition(i, new Vector3(pos.x, 0f, pos.z));
                _lineRendererDisplay2.SetPosition(i, pos);
            }
        }

        #endregion

        /// <summary>
        /// Freezes the physics ball as kinematic with no motion, rotation or gravity, and clears
        /// display 2 culling so the next tracer can render again.
        /// </summary>
        private void ResetPhysics()
        {
            _physicsProjectileRigidbody.velocity = Vector3.zero;
            _physicsProjectileRigidbody.angularVelocity = Vector3.zero;
            _physicsProjectileRigidbody.rotation = Quaternion.identity;
            _physicsProjectileRigidbody.useGravity = false;
            _physicsProjectileRigidbody.isKinematic = true;
            _screenImpactDisplayFacade?.ResetCulling();
        }

        #region Single Frame Physics

        /// <summary>
        /// Runs the whole prediction inside the subscribe call: automatic physics is switched off,
        /// the simulated ball follows the samples and then rolls under manually stepped physics,
        /// the rest point is reported, and automatic physics is restored before one value and
        /// completion are emitted.
        /// </summary>
        private IObservable<Unit> SingleFrameSimulation()
        {
            return Observable.Create<Unit>(observer =>
            {
                // Automatic simulation must be off so that only the Physics.Simulate calls below
                // advance the world during this pass.
                Physics.autoSimulation = false;
                
                var updateIndex = 0f;
                _isSingleFrameInitialFlightInProgress = true;
                _simulatedRigidBody.isKinematic = true;
                while (_isSingleFrameInitialFlightInProgress)  
                {   
                    updateIndex += 1;
                    
                    // One sample per loop with a factor of 1: with 50 samples loops 1 to 49 follow
                    // samples 1 to 49, and loop 50 gives index 50, which is clamped to 49 and
                    // triggers the hand-off.
                    var index = (int)Mathf.Min(updateIndex * SingleFrameTimeSkipFactor, _velocities.Count);
                    if (index > _velocities.Count - 1)
                    {
                        index = _velocities.Count - 1;
                        // Clears the flight flag and sets the rolling flag, which ends this loop
                        // and starts the next one.
                        SingleFrameSwitchToPhysics(index, _simulatedRigidBody);
                    }

                    if (_isSingleFrameInitialFlightInProgress)
                    {
                        // Each step moves the ball along the samples and advances the whole
                        // physics world by one 0.02 s step.
                        LerpProjectileTransform(_simulatedTransform, index, updateIndex);
                        Physics.Simulate(SimulationStepValue);
                    }
                    else
                    {
                        // Reached only on the hand-off loop, switching the ball to gravity-driven
                        // dynamics before rolling.
                        _simulatedRigidBody.useGravity = true;
                        _simulatedRigidBody.isKinematic = false;
                    }
                }

                // Steps until the ground checker reports contact and speed drops under
                // RollThreshold, or for at most MaxSingleFrameRollSteps steps (60 s) when that is
                // never reached, e.g. when the ball rolls off the terrain.
                var rollSteps = 0;
                while (_isSingleFrameRolling) 
                {
                    if (SingleFrameIsBallFinishedRolling(_simulatedRigidBody) || ++rollSteps > MaxSingleFrameRollSteps)
                    {
                        _isSingleFrameRolling = false; 
                    }
                    
                    Physics.Simulate(SimulationStepValue);
                }
                
                // Stops the simulated ball before its rest position is reported as the
                // single-frame total distance.
                _simulatedRigidBody.velocity = Vector3.zero;
                _simulatedRigidBody.angularVelocity = Vector3.zero;
                _simulatedRigidBody.useGravity = false;
                _shotProcessingSystem.ProcessSingleFrameTotalDistance(_simulatedRigidBody.transform.position);
                _onSingleFrameSimulationCompleteSubject.OnNext(_shotProcessingSystem.ShotBeingProcessed as IShot);

                // The distance was taken above, so moving the ball away afterwards does not change
                // the result.
                ResetPositionToOrigin(_simulatedRigidBody); // Set back after simulation - will go back to position when simulated next time 
                ResetTrails();
                ResetPhysics();
                // Restored before the observer is notified, so completion handlers such as the one
                // in BeginSimulation start the live flight with normal physics.
                Physics.autoSimulation = true;
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
                // Everything has already run by this point, so there is nothing left to cancel on
                // dispose.
                return Disposable.Empty;
            });
        }

        private void ResetPositionToOrigin(Rigidbody simulatedRigidBody)
        {
            simulatedRigidBody.transform.position = _physicsObjectStartPos;
        }

        /// <summary>
        /// The hand-off sample comes from the prediction controller's SwitchPhysicsIndex, clamped
        /// to the last sample, e.g. 120 with 100 samples becomes 99; the ball takes that sample's
        /// position and velocity.
        /// </summary>
        private void SingleFrameSwitchToPhysics(int index, Rigidbody rigidBody)
        {
            var i = _singleFrameShotPredictionController.SwitchPhysicsIndex;
            if (i >= _positions.Count)
                i = _positions.Count - 1;
            
            rigidBody.isKinematic = false;

            // Set final flight x and y in case frames are skipped
            rigidBody.transform.position = _positions[i];
            rigidBody.velocity = _velocities[i];
            
            rigidBody.maxAngularVelocity = MaxAngularVelocity;
            if (_coroutineCache != null)
            {
                StopCoroutine(_coroutineCache);
            }
            // StartCoroutine runs the body up to its first yield at once, so only the first
            // turnover rotation happens inside the synchronous rolling loop; later rotations
            // happen on later fixed updates.
            _coroutineCache = StartCoroutine(SingleframeTurnoverIncrease());

            // These two flags steer the loops in SingleFrameSimulation.
            _isSingleFrameInitialFlightInProgress = false;
            _isSingleFrameRolling = true;
        }

        private void LerpProjectileTransform(Transform transform, int index, float time)
        {
            // Lerp clamps its factor to 1, so once speed times loop count reaches 1, e.g. 40 m/s
            // at loop 3 gives 120, the ball jumps straight onto the sample.
            transform.position = Vector3.Lerp(transform.position, _positions[index],
                _velocities[index].Magnitude() * time);

            var i = Quaternion.LookRotation(_velocities[index]).eulerAngles;
            transform.rotation = Quaternion.Euler(i);
        }

        private bool SingleFrameIsBallFinishedRolling(Rigidbody rigidBody)
        {
            // The ground checker must report the ball as settled before speed is tested at all.
            var isGrounded = _ballInGroundChecker.IsBallFinishedRolling(rigidBody, RollThreshold);
            if (isGrounded)
            {
                return rigidBody.velocity.magnitude < RollThreshold;
            }

            return false;
        }

        // Turnover on land
        private IEnumerator SingleframeTurnoverIncrease()
        {
            // While the simulated ball rolls, it is rotated by hand about a horizontal axis at
            // right angles to its direction of travel, at a rate proportional to its ground speed.
            while (!SingleFrameIsBallFinishedRolling(_simulatedRigidBody))
            {
                // Don't allow changes in forward spin
                _simulatedRigidBody.maxAngularVelocity = InitialMaxAngularVelocity;

                // Angular velocity formula normalizing X and Z axis
                var ballSpeed = new Vector3(_simulatedRigidBody.velocity.x, 0f, _simulatedRigidBody.velocity.z).magnitude;
                var ballForward = _simulatedRigidBody.velocity.normalized;
                ballForward.y = 0;

                // Get cross product of velocity to determine spin axis normal to travel direction
                var spinDirection = new Vector3(ballForward.z, 0, -ballForward.x);
                // With travel along +Z at 2 m/s the vector is (20, 0, 0), which Rotate applies as
                // a 20 degree world X rotation for this step.
                spinDirection *= ballSpeed * LandRotationSpeed;
                // Rotate the ball
                _simulatedRigidBody.transform.Rotate(spinDirection, Space.World);

                // Waits for the next physics step before turning the ball again.
                yield return new WaitForFixedUpdate();
            }

            yield return null;
        }

        #endregion

        /// <summary>
        /// Stores the display 2 box and, when a screen impact facade exists in the scene, sizes the
        /// box now and again on every room configuration update.
        /// </summary>
        private void SetDisplay2ScreenImpactBoxCollider(object boxCollider)
        {
            _display2ScreenImpactBoxCollider = boxCollider as BoxCollider;
            _screenImpactDisplayFacade = FindObjectOfType<ScreenImpactDisplayFacade>();
            if (_screenImpactDisplayFacade != null)
            {            
                HandleRoomConfigValuesUpdated();

                Observable.FromEvent<Action>(handler => HandleRoomConfigValuesUpdated, h => EventManager.Instance.GetEvent<OnRoomConfigUpdatedEvent>().simpleEvent += h, h => EventManager.Instance.GetEvent<OnRoomConfigUpdatedEvent>().simpleEvent -= h)
                    .ObserveOnMainThread()
                    .Subscribe()
                    .AddTo(this);
            }
        }

        private void HandleRoomConfigValuesUpdated()
        {
            var roomConfig = FSS.ScreenAPI.GetRoomConfigCurrent();
            // NOTE: ProjectionSimulation always uses the right GC2 config values
            _screenImpactDisplayFacade.SetupScreenImpactBoxCollderDimensions(
                (float) roomConfig.ScreenWidth_m, (float) roomConfig.ScreenHeight_m, Math.Abs((float) roomConfig.GC2Config.RightHandRoomOffset_m.Z));
            // The facade computes the box dimensions from screen width, height and the absolute
            // right-hand room Z offset, e.g. -3.2 becomes 3.2, and the collider takes them.
            _display2ScreenImpactBoxCollider.size = _screenImpactDisplayFacade.GetScreenImpactBoxColliderDimensions();
        }

        /// <summary>
        /// A non-BoxCollider argument stores null.
        /// </summary>
        private void SetTerrainBoxCollider(object boxCollider) => _terrainBoxCollider = boxCollider as BoxCollider;
        
        /// <summary>
        /// Clears all three progress flags so no replay or rolling continues into the next session,
        /// then freezes physics and clears trails.
        /// </summary>
        private void OnEndSession()
        {
            _isInitialFlightInProgress = false;
            _isSingleFrameInitialFlightInProgress = false;
            _isSingleFrameRolling = false;
            
            ResetPhysics();
            ResetTrails();
            // Returns the physics ball to the position captured in Awake.
            _physicsProjectileGameObject.transform.position = _physicsProjectileStartingPosition;
        }
    }
}
