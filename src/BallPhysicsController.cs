/*
 * Connects collision detection to ball physics. On Start it points the detection component's five
 * listeners at its own handlers and installs the Unity physics strategy. From then on, each
 * collision or trigger event is counted, passed on through the public delegates, and forwarded to
 * the strategy along with the ball's rigidbody. SetupNewShot must run for each shot after Start:
 * it stores the initial backspin, resets the count and recomputes a horizontal backwards direction
 * from the chase camera. The strategy reads these back through the two properties.
 */
using System;
using UnityEngine;

public class BallPhysicsController : MonoBehaviour
{
    #region Fields
    [Header("Ball Physics Detection Interface")]
    [SerializeField] private BallPhysicsDetectionUnity _ballPhysicsDetectionUnity;
    [SerializeField] private Rigidbody _projectileRigidbody;
    [SerializeField] private GameObject _chaseCameraStorage;

    private Transform _chaseCameraTransform;
    private IBallPhysicsDetection _ballPhysicsDetection;
    
    #region Strategy Pattern
    private PhysicsBehaviourStrategyContext _physicsBehaviourStrategyContext;
    #endregion

    /// <summary>
    /// Counts collision and trigger entries since the last SetupNewShot; the strategy treats a
    /// count of 1 or less as the first bounce.
    /// </summary>
    private int _collisionCount;

    private readonly Vector3 _ballStartingPosition = new Vector3(
        x: 430f,
        y: 0f,
        z: 245f
    );

    private float _initialBackSpin; 

    private Vector3 _backwardsDirection;

    #endregion
    
    public Action<CollisionFSX> CollisionEnterDelegate;
    public Action<ColliderFSX> TriggerEnterDelegate;


    #region Properties

    public Vector3 BackwardsDirection => _backwardsDirection;
    public float InitialBackSpin => _initialBackSpin;

    #endregion

    #region Unity Methods

    void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Prepares the ball physics for a new shot.
    /// </summary>
    /// <param name="newShotInitialBackspin"></param>
    public void SetupNewShot( float newShotInitialBackspin )
    {
        _initialBackSpin = newShotInitialBackspin;
        // Reset so that the next contact is handled as the first bounce again.
        _collisionCount = 0;

        // Get Forward Vector from Chase Camera
        CalculateBackwardVector();

        // Lets the strategy reset the rigidbody's gravity, drag and surface state for the new
        // shot.
        _physicsBehaviourStrategyContext.SetupNewShot( _projectileRigidbody );
    }

    #endregion

    private void Initialize()
    {
        //Strategy
        _physicsBehaviourStrategyContext = new PhysicsBehaviourStrategyContext();
        _physicsBehaviourStrategyContext.SetPhysicsBehaviourStrategy(new PhysicsBehaviourUnity(),this);

        _ballPhysicsDetection = _ballPhysicsDetectionUnity;
        // These are assignments, not additions, so any listeners already on the detection
        // component are replaced.
        _ballPhysicsDetection.CollisionEnterListener = CollisionEnterListener;
        _ballPhysicsDetection.CollisionExitListener = CollisionExitListener;
        _ballPhysicsDetection.OnGroundRollingListener = OnGroundRollingListener;
        _ballPhysicsDetection.TriggerEnterListener = TriggerEnterListener;
        _ballPhysicsDetection.OnTriggerStayListener = OnTriggerStayListener;
        
        var chaseCameraComponents = _chaseCameraStorage.GetComponentsInChildren<Transform>();
        // GetComponentsInChildren includes the storage object itself, normally as the first entry,
        // so index 0 is the storage object's own Transform.
        _chaseCameraTransform = chaseCameraComponents[0];

        transform.position = _ballStartingPosition;
    }
    
    #region CollissionHandler

    private void CollisionEnterListener( CollisionFSX collisionFSX )
    {
        // Incremented before the strategy runs, so the strategy receives a count that includes
        // this contact.
        _collisionCount++;
        CollisionEnterDelegate?.Invoke( collisionFSX );
        _physicsBehaviourStrategyContext.ExecuteCollisionEnter( collisionFSX, _collisionCount, _projectileRigidbody );
    }

    private void CollisionExitListener( CollisionFSX collisionFSX )
    {
        _physicsBehaviourStrategyContext.ExecuteCollisionExit( collisionFSX, _collisionCount, _projectileRigidbody );
        
    }

    private void OnGroundRollingListener( CollisionFSX collisionFSX )
    {
        _physicsBehaviourStrategyContext.ExecuteOnGroundRolling( collisionFSX, _projectileRigidbody );
        
    }

    private void TriggerEnterListener( ColliderFSX collider )
    {
        // Trigger entries share the same counter, so passing through a trigger also uses up the
        // first-bounce count.
        _collisionCount++;
        TriggerEnterDelegate?.Invoke( collider );
        _physicsBehaviourStrategyContext.ExecuteTriggerEnter( collider, _projectileRigidbody );
    }

    private void OnTriggerStayListener( ColliderFSX collider )
    {
        _physicsBehaviourStrategyContext.ExecuteOnTriggerStay( collider, _projectileRigidbody );
        
    }
    #endregion
    
    #region Other Methods

    private void CalculateBackwardVector()
    {
        _backwardsDirection = _chaseCameraTransform.transform.forward;
        _backwardsDirection.Normalize();
        // The vector is normalized before y is cleared, so a tilted camera gives a shorter result:
        // forward (0,-0.6,0.8) becomes (0,0,-0.8).
        _backwardsDirection.y = 0;
        _backwardsDirection = _backwardsDirection * (-1);
    }

    #endregion
}
