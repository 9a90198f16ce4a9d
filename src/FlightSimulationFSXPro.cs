/*
 * Moves the ball along a predicted trajectory frame by frame, then hands it to Unity physics and
 * follows its roll. OnShotTaken cancels the previous shot's roll monitoring and coroutines and
 * resets the stepping state. OnSpinProcessed then configures both BallPhysicsController instances,
 * runs the single-frame prediction, loads the first segment and begins the simulation. Each frame,
 * Update calls SimulateFlight to advance _time and _trajectoryIndex over the predicted points.
 * SwitchToPhysics launches the physics rigidbody from the prediction's switch index and emits
 * flight-ended; shot-ended follows when roll monitoring completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenlanix.EventSystem;
using Zenlanix.Extensions;
using Zenlanix.Flight;
using Zenlanix.ShotProcessing;
using UniRx;
using UnityEngine;

public class FlightSimulationFSXPro : FlightSimulation
{
    /// <summary>
    /// Reference for enabling tracer when transitioning to physics
    /// </summary>
    [SerializeField]
    private Transform _cameraTargetTransform;

    private BallPhysicsController _ballPhysicsController;
    private BallPhysicsController _singleFrameBallPhysicsController;

    private Coroutine _turnoverIncreaseRoutine;
    private Coroutine _predictFlightCollisionRoutine;
    private Coroutine _singleFramePredictFlightCollisionRoutine;

    private Vector3 _endPoint;
    private Vector3 _startPoint;

    /// <summary>
    /// Set when the flight reaches the prediction's switch index or when SwitchToPhysics runs, and
    /// cleared in InitiateShot, so the flight-status event in SimulateFlight fires once per shot.
    /// </summary>
    private bool _inFloor;

    public bool InFloor
    {
        get => _inFloor;
        set => _inFloor = value;
    }

    #region Configurable Speeds

    private const float RadiusFactor = 0.2f;
    const float ProjectileTimeFactor = 0.001f;

    #endregion
    
    /// <summary>
    /// _time holds the fraction of the current segment; each whole unit above 1 moves
    /// _trajectoryIndex one point forward.
    /// </summary>
    private float _time;
    private int _trajectoryIndex = 0;
    private int _finalShotTrajectoryPositionsCount = 0;
    
    private IDisposable _ballRollDisposable;
    /// <summary>
    /// If the roll subscription's completion callback runs after a new shot has disposed it, this
    /// flag makes the callback skip OnBallFinishedRolling.
    /// </summary>
    private bool _ballRollCancelled;

    #region Unity Methods
    void OnValidate()
    {
        this.CheckForSerializeFieldNulls();
    }

    protected override void SetInstance()
    {
        Instance = this;
    }

    private void Start()
    {
        // Keeps spin almost at zero while the ball follows the scripted trajectory;
        // SwitchToPhysics raises the limit to 2000.
        _physicsProjectileRigidbody.maxAngularVelocity = 0.01f;
        _singleFrameShotPredictionController.Initialize( SimulationStepValue );
        
        // Both projectiles carry a BallPhysicsController, and each receives the shot's backspin in
        // OnSpinProcessed.
        _ballPhysicsController = _physicsProjectileGameObject.GetComponent<BallPhysicsController>();
        _singleFrameBallPhysicsController = _simulatedProjectileGameObject.GetComponent<BallPhysicsController>();
        
        EventManager.Instance.GetEvent<OnFlightSimulatorInit>().InvokeObject( _physicsProjectileRigidbody.gameObject.transform );
        EventManager.Instance.GetEvent<OnFlightSimulatorInit>().InvokeGameObject(_cameraTargetTransform.gameObject);
    }

    void Update()
    {
        SimulateFlight();
        
        // Runs after SimulateFlight so the displayed projectile and the camera target follow the
        // position moved this frame.
        _projectileRigidbody.gameObject.transform.position = _physicsProjectileRigidbody.gameObject.transform.position;

        _cameraTargetTransform.position = _physicsProjectileGameObject.transform.position;
    }

    #endregion

    #region Shot Functions
    protected override void OnShotTaken( IShot shot )
    {
        // Cancels the previous shot's roll monitoring first; the flag stops its completion
        // callback from reporting that shot as ended.
        if (_ballRollDisposable != null)
        {
            _ballRollCancelled = true;
            _ballRollDisposable.Dispose();
        }

        // SimulateFlight does nothing while this is false.
        _isInitialFlightInProgress = false;

        if( _turnoverIncreaseRoutine != null )
        {
            StopCoroutine( _turnoverIncreaseRoutine );
        }

        if( _predictFlightCollisionRoutine != null )
        {
            StopCoroutine( _predictFlightCollisionRoutine );
        }

        if( _singleFramePredictFlightCollisionRoutine != null )
        {
            StopCoroutine( _singleFramePredictFlightCollisionRoutine );
        }

        InitiateShot( shot );
    }

    private void InitiateShot( IShot shot)
    {
        _trajectoryIndex = 0;                 
        InFloor = false;
        
        base.OnShotTaken( shot );

        // The displayed projectile has no collider or gravity during the scripted flight;
        // ResolvePredictionShot turns gravity back on at the last point.
        _projectileGameObject.GetComponent<Collider>().enabled = false;
        _projectileRigidbody.useGravity = false;
        _projectileRigidbody.maxAngularVelocity = 0.01f;
        _time = 0f;
        // Index 1 makes the first stepped segment run from point 0 to point 1, which matches the
        // _startPoint and _endPoint set in OnSpinProcessed.
        _trajectoryIndex = 1;
    }

    protected override void OnSpinProcessed( IShot shot )
    {
        base.OnSpinProcessed( shot );

        float newBackSpin = shot.BallData.BackSpin_RPM;
        float newSideSpin = shot.BallData.SideSpin_RPM;
        // Both physics controllers get the same backspin and reset their collision counts before
        // the prediction coroutine starts.
        _ballPhysicsController.SetupNewShot(newBackSpin);
        _singleFrameBallPhysicsController.SetupNewShot(newBackSpin);
        // StartCoroutine runs the routine up to its first yield before returning, so the
        // PredictionShotData read below holds whatever the routine produced by then.
        _singleFramePredictFlightCollisionRoutine = StartCoroutine( _singleFrameShotPredictionController.SingleFramePredictFlightCollisionCoroutine( shot.ProjectilePositions, shot.ProjectileVelocities, newBackSpin, newSideSpin, RollThreshold, 0.01f));
        // Adds the prediction's simulated time scaled by 0.001; for example, 2500 adds 2.5.
        _projectileTime += _singleFrameShotPredictionController.SimulationTimeMS * ProjectileTimeFactor;

        _finalShotTrajectoryPositionsCount = _singleFrameShotPredictionController.PredictionShotData.shotTrajectoryPositions.Count;
        // The first two predicted points form the first interpolation segment. A prediction with
        // only one point throws on index 1; the exception is logged and _endPoint keeps its
        // earlier value.
        _startPoint = (Vector3)_singleFrameShotPredictionController.PredictionShotData.shotTrajectoryPositions[0];                
        try
        {
            _endPoint = (Vector3)_singleFrameShotPredictionController.PredictionShotData.shotTrajectoryPositions[1];
        }
        catch (Exception e)
        {
            Zenlanix.Tools.Logger.Log($"{e}");
        }

        if ( shot.Guid == default)
        {
            shot.Guid = default;
        }
        
        BeginSimulation( shot );
    }

    protected override void OnClubProcessed( IShot shot )
    {
        base.OnClubProcessed( shot );

        if ( shot.Guid == default)
        {
            shot.Guid = default;
        }
    }
    #endregion

    #region Simulations and Aux Methods
    protected override bool IsBallFinishedRolling()
    {
        return _ballInGroundChecker.IsBallFinishedRolling(_physicsProjectileRigidbody, RollThreshold) && base.IsBallFinishedRolling();
    }

    void SimulateFlight()
    {
        if( !_isInitialFlightInProgress )
        {
            return;
        }

        _time += Time.deltaTime * TimeSkipFactor;

        // While _time is at most 1, the ball is placed between the current _startPoint and
        // _endPoint.
        if( _time <= 1.0f )
        {
            _physicsProjectileRigidbody.transform.position = Vector3.Lerp( _startPoint, _endPoint, _time );
        }
        else
        {
            // Carries whole units into the index: a _time of 2.3 gives timeFloor 2, so the index
            // moves two points ahead and _time becomes 0.3.
            int timeFloor = Mathf.FloorToInt( _time );
            _time -= timeFloor;
            _trajectoryIndex += timeFloor;

            // Past the last point the index is held at the final one, and the ball is not moved
            // this frame.
            if( _trajectoryIndex >= _finalShotTrajectoryPositionsCount )
            {
                _trajectoryIndex = _finalShotTrajectoryPositionsCount - 1;
            }
            else
            {
                // Without a current shot the segment comes from the prediction's points; otherwise
                // it comes from _positions, and if the index is beyond _positions the previous
                // segment is reused.
                if( _currentShot == null )
                {
                    _startPoint = (Vector3)_singleFrameShotPredictionController.PredictionShotData.shotTrajectoryPositions[_trajectoryIndex - 1];
                    _endPoint = (Vector3)_singleFrameShotPredictionController.PredictionShotData.shotTrajectoryPositions[_trajectoryIndex];
                }
                else
                {
                    if( _trajectoryIndex < _positions.Count )
                    {
                        // Taking the maximum with 1 keeps index - 1 from going below 0.
                        int index = Mathf.Max( _trajectoryIndex, 1 );
                        _startPoint = (Vector3)_positions[index - 1];
                        _endPoint = (Vector3)_positions[index];
                    }
                }

                _physicsProjectileRigidbody.transform.position = Vector3.Lerp( _startPoint, _endPoint, _time );
            }
        }

        if( !InFloor )
        {
            // Crossing the prediction's switch index marks the ball as grounded and raises the
            // flight-status event once.
            if ( _trajectoryIndex >= _singleFrameShotPredictionController.SwitchPhysicsIndex)
            {
                InFloor = true;
                EventManager.Instance.GetEvent<OnFlightStatusEvent>().InvokeBool(true);
            }
        }
        
        // Runs on every frame that the index sits at the last point while the flight is still in
        // progress.
        if (_trajectoryIndex >= _finalShotTrajectoryPositionsCount - 1)
        {
            ResolvePredictionShot();
        }
    }

    void ResolvePredictionShot()
    {
        _projectileTransform.GetComponent<Collider>().enabled = true;

        _projectileRigidbody.useGravity = true;
        // Kinematic, so the gravity enabled above does not move this body.
        _projectileRigidbody.isKinematic = true;
    }
    #endregion

    #region Turnover
    IEnumerator TurnoverIncrease()
    {
        // Rotates the physics ball on each fixed step until IsBallFinishedRolling reports true.
        while ( !IsBallFinishedRolling() )
        {
            Vector3 rotateVec;
            float angularVelocity = 0;
            if (angularVelocity != 0)
            {
                float angularVelocityRadians = angularVelocity / CastRadiansPerSecond;
                Vector3 direction = -_physicsProjectileRigidbody.velocity.normalized;

                Vector3 orthogonal = new Vector3(direction.z,0,-direction.x);
                orthogonal *= angularVelocityRadians;
                //update angular velocity
                _physicsProjectileRigidbody.transform.Rotate(orthogonal, Space.World);
            } 
            else
            {
                // Rotate treats the vector as Euler angles in degrees. A horizontal velocity of
                // (2,0,0) gives direction (1,0,0) and orthogonal (0,0,-1), scaled by 20, so the
                // ball turns -20 degrees about z each fixed step.
                float velocity = new Vector3(_physicsProjectileRigidbody.velocity.x, 0, _physicsProjectileRigidbody.velocity.z).magnitude;
                Vector3 direction = _physicsProjectileRigidbody.velocity.normalized;
                direction.y = 0;
                Vector3 orthogonal = new Vector3(direction.z,0,-direction.x);
                orthogonal *= velocity * 10;
                //update orientation
                _physicsProjectileRigidbody.transform.Rotate(orthogonal, Space.World);
            }
            yield return new WaitForFixedUpdate();
        }

        yield return null;
    }
    #endregion

    protected override bool IsBallOnGround( Rigidbody rigidBody )
    {
        // Reports not grounded whenever the physics projectile is inactive, whichever rigidbody is
        // passed in.
        if( !_physicsProjectileRigidbody.gameObject.activeSelf )
        {
            return false;
        }

        // Casts straight down at most 0.7 ball sizes (about 0.026 units), ignoring triggers. With
        // no hit, hit.collider is null and the result is false. Only a hit whose GameObject also
        // has a BoxCollider counts as ground.
        float ballSize = GameConstants.BallSize * 0.7f;
        RaycastHit hit;
        Physics.Raycast( new Ray( rigidBody.transform.position, Vector3.down ), out hit, ballSize, Physics.AllLayers, QueryTriggerInteraction.Ignore );
        return hit.collider?.gameObject.GetComponent<BoxCollider>() != null && !hit.collider.isTrigger ;
    }

    protected override void SwitchToPhysics( int index )
    {
        // Only the last position ends the scripted flight here; the physics launch below happens
        // for any index.
        if( index == _positions.Count - 1 )
        {
            _isInitialFlightInProgress = false;
        }

        InFloor = true;

        // The launch point comes from the prediction's switch index, clamped to the last entry of
        // _positions, not from the index argument.
        int currentPhysicsIndex = _singleFrameShotPredictionController.SwitchPhysicsIndex;

        if( currentPhysicsIndex >= _positions.Count )
        {
            currentPhysicsIndex = _positions.Count - 1;
        }

        // Hides the scripted projectile and launches the physics one with the stored position and
        // velocity at that index.
        _projectileRigidbody.gameObject.SetActive( false );
        _physicsProjectileRigidbody.transform.position = (Vector3)_positions[currentPhysicsIndex];
        _physicsProjectileRigidbody.velocity = (Vector3)_velocities[currentPhysicsIndex];
        _physicsProjectileRigidbody.isKinematic = false;
        _physicsProjectileRigidbody.useGravity = true;

        // Lifts the near-zero spin limit that was set for the scripted flight.
        _physicsProjectileRigidbody.maxAngularVelocity = 2000;

        _onFlightEndedSubject.OnNext( _currentShot );

        _ballRollCancelled = false;

        // Each roll-monitor update moves the camera target to the physics ball. On completion the
        // handle is cleared and, unless a newer shot cancelled it, the shot is reported as
        // finished.
        _ballRollDisposable = MonitorBallRoll().Subscribe( _ => _cameraTargetTransform.position = _physicsProjectileGameObject.transform.position, () =>
        {
            _ballRollDisposable = null;
            if ( _ballRollCancelled ) return;
            OnBallFinishedRolling();
        } );

        if( _turnoverIncreaseRoutine != null )
        {
            StopCoroutine( _turnoverIncreaseRoutine );
        }

        // Any earlier turnover coroutine is stopped first, so only one rotates the ball.
        _turnoverIncreaseRoutine = StartCoroutine( TurnoverIncrease() );
        
        EventManager.Instance.GetEvent<OnFlightStatusEvent>().InvokeBool(true);
        EventManager.Instance.InvokeBool<OnChaseCameraSwitchOnPhysics>(true);
    }

    protected override void OnBallFinishedRolling()
    {
        _onShotEndedSubject.OnNext( _currentShot );
    }
}
