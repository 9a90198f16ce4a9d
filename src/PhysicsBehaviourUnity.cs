/*
 * Applies bounce, backspin, drag and rolling rules to the ball rigidbody in response to collision
 * events forwarded by the strategy context. On enter and exit, only colliders whose GameObject has
 * a BoxCollider change anything, while rolling contacts are checked on every stay event. The calls
 * are linked by state carried between events: the last contact normal, the last perpendicular
 * impact and its facing, the remaining backspin and the surface flag. SetupNewShot resets the drag
 * and the surface flag for each shot.
 */
using UnityEngine;

public class PhysicsBehaviourUnity : IPhysicsBehaviourStrategy
{
    private BallPhysicsController _ballphysicsController;
    private bool _isOnSurface;
    private float _targetDrag;
    private float _ballbackspin;

    private const float BackSpinThreshold = 120f;
    private const float BackspinReductionFactor = 0.0001f;

    //Check if the ball is bouncing on the same collision
    private float _lastPerpendicularForceFacing;
    private Vector3 _lastCollisionNormal;
    private Vector3 _lastPerpendicualrForce;

    // Check if the ball is start to roll on the ground.
    private const float PerpendicularMagnitudeThreshold = 0.01f;

    private const float MinRealBounceMagnitudeThreshold = 1.2f;

    private const float MinSlopeAngle = 20f;  

    //RollDown
    private const float RollThreshold = 0.1f;
    
    /// <summary>
    /// Each bounce keeps 1/4.9 of the backspin it used; see ApplyBackspinVelocity.
    /// </summary>
    private float _backspinReduction = 1f / 4.9f;
        
    private const float BackSpinFactor = 0.00049f;  //this multiplier controls the BackSpinDirection.
    private const float SurfaceDrag = 0.3f;         //surface Drag based on min [0.001,0.6]
    private const float SurfaceBounce = 0.41f;      //surface Bounce based on min [0.001,1]

    private const float DragForBall = 1.2f;        //drag in the air
    private const float AirDrag = 0.3f; 

    private const float FirstBounceFactor = 0.56f;  //Reduce the VectorForce on the first bounce
    
    public void SetBallPhysicsController(BallPhysicsController ballPhysicsController)
    {
        _ballphysicsController = ballPhysicsController;
    }

    public void ExecuteCollisionEnter( CollisionFSX collision, int collisionCount, Rigidbody ballRigidbody )
    {
        _lastCollisionNormal = collision.normal;
        
        // Sets the target drag to DragForBall and adds backspin velocity; collisionCount also
        // includes trigger entries counted by the controller.
        if ( collision.colliderGameObject.GetComponent<BoxCollider>() != null )
        {
            CollisionBegins( DragForBall ); // More Drag in the air
            ApplyBackspinVelocity( collisionCount, ballRigidbody );
        }
    }

    public void ExecuteCollisionExit( CollisionFSX collision, int collisionCount, Rigidbody ballRigidbody )
    {
        if ( collision.colliderGameObject.GetComponent<BoxCollider>() != null )
        {
            CollisionEnds( DragForBall, ballRigidbody ); // Less Drag in the air
            // Scales velocity by 0.56 when leaving the first counted contact with a speed of at
            // least 1.2 along the stored normal. An exit velocity of (2,3,0) off an upward normal
            // projects to 3, so it becomes (1.12,1.68,0).
            if ( Vector3.Project( ballRigidbody.velocity, _lastCollisionNormal ).magnitude >= MinRealBounceMagnitudeThreshold && collisionCount <= 1 )
            {
                FixFirstBounce( ballRigidbody );
            }
        }
    }

    public void ExecuteOnGroundRolling( CollisionFSX collision, Rigidbody ballRigidbody )
    {
        // The normal component of velocity scaled by 0.41. Its dot product with the normal is
        // negative when the ball moves into the surface, and 0 when the component is zero.
        var perpendicularForce = GetPerpendicularImpact(ballRigidbody.velocity, collision.normal, SurfaceBounce);
        var isNewBounce = false;

        var currentPerpendicularShootingFacing = Vector3.Dot(perpendicularForce.normalized, collision.normal.normalized);

        // A new bounce means the ball pressed into the surface on both this and the previous stay
        // event, and the normal impact did not grow.
        if (_lastPerpendicularForceFacing <= 0f && currentPerpendicularShootingFacing <= 0f && _lastPerpendicualrForce.sqrMagnitude >= perpendicularForce.sqrMagnitude)
            isNewBounce = true;

        // Grounds the ball when drag is not already 0.3 and the scaled normal impact is under 0.1
        // in length. For example, a normal speed of 0.2 gives 0.082, which squares to about
        // 0.0067, below 0.01.
        if (ballRigidbody.drag != SurfaceDrag && perpendicularForce.sqrMagnitude < PerpendicularMagnitudeThreshold && isNewBounce)
        {           
            GrassRollReduction(ballRigidbody);
            _isOnSurface = true;
        }

        _lastPerpendicularForceFacing = Vector3.Dot(perpendicularForce.normalized, collision.normal.normalized);
        _lastPerpendicualrForce = perpendicularForce;

        //Rolling Behaviour
        if ( _isOnSurface )
        {
            // The angle between the contact normal and straight up; 0 on flat ground.
            float slopeAngle = Vector3.Angle( collision.normal, Vector3.up );
            NormalRollingDown( ballRigidbody, slopeAngle );
        }
    }

    public void ExecuteTriggerEnter( ColliderFSX collider, Rigidbody ballRigidbody )
    {
    }

    public void ExecuteOnTriggerStay( ColliderFSX collider, Rigidbody ballRigidbody )
    {
    }

    public void SetupNewShot( Rigidbody ballRigidbody )
    {
        // Per-shot reset: gravity on, surface flag cleared and drag set to 0.3; the bounce-history
        // fields keep their values.
        ballRigidbody.useGravity = true;
        _isOnSurface = false;
        ApplyDrag( SurfaceDrag, ballRigidbody );
    }

    private void CollisionBegins(float surfaceDrag)
    {
        _targetDrag = surfaceDrag;
    }
    
    private void CollisionEnds(float surfaceDrag, Rigidbody ballRigidboy)
    {
        // _targetDrag is only set on an enter with a BoxCollider, so before any such enter this
        // does nothing.
        if (_targetDrag == surfaceDrag)
        {
            _isOnSurface = false;
            ApplyDrag( SurfaceDrag, ballRigidboy );
        }
    }

    private void ApplyDrag(float dragValue, Rigidbody ballRigidbody)
    {
        ballRigidbody.drag = dragValue;
    }

    private void ApplyBackspinVelocity(int collisionCount, Rigidbody ballRigidbody)
    {
        float currentBallBackspin;

        // The first counted contact uses the shot's initial backspin; later contacts use what
        // remains from the previous bounce.
        if (collisionCount <= 1)
        {
            currentBallBackspin = _ballphysicsController.InitialBackSpin;
        }
        else
        {
            currentBallBackspin = _ballbackspin;
        }

        // Pushes velocity along the horizontal backwards direction. With an initial backspin of
        // 3000, it adds 1.47 and keeps 612.2. The next bounce adds 0.30 and keeps 124.9. The one
        // after adds 0.061 and keeps 25.5, which is below 120 and drops to 0.
        Vector3 vector = currentBallBackspin * BackSpinFactor * _ballphysicsController.BackwardsDirection;
        ballRigidbody.velocity += vector;

        currentBallBackspin *= _backspinReduction;

        if (currentBallBackspin < BackSpinThreshold)
        {
            currentBallBackspin = 0;
        }

        _ballbackspin = currentBallBackspin;
    }

    private void FixFirstBounce(Rigidbody ballRigidbody)
    {
        Vector3 adjustment = ballRigidbody.velocity;
        adjustment *= FirstBounceFactor;
        ballRigidbody.velocity = adjustment;
    }

    private void NormalRollingDown(Rigidbody ballRigidbody, float slopeAngle)
    {
        // when going down, and velocity is greatly reduced, grass spinny thingy effect and reduce drag. so ball rolls down instead of sticking half way.
        if (ballRigidbody.velocity.y <= 0f)
        {           
            // Applies only when the ball is not rising: below a speed of 0.1 on slopes under 20
            // degrees the ball is stopped; otherwise its drag is raised.
            if ( ballRigidbody.velocity.magnitude < RollThreshold && slopeAngle < MinSlopeAngle) // It will controle the Friction (Keep the ball into the surface) for the slopes less than 20
            {
                ballRigidbody.velocity = Vector3.zero;
            }
            else
            {
                var dragModifierByRub = 0f;
                dragModifierByRub = 1 - dragModifierByRub;

                // With the modifier at 1, the target is DragForBall, 1.2; the clamp only raises
                // values that fall below SurfaceDrag, 0.3.
                var targetDragForRoll = DragForBall * dragModifierByRub;
                targetDragForRoll = Mathf.Clamp(targetDragForRoll, SurfaceDrag, targetDragForRoll);
                ApplyDrag(targetDragForRoll, ballRigidbody);
            }  
        }  
    }

    private void GrassRollReduction(Rigidbody ballRigidbody)
    {
        ApplyDrag( SurfaceDrag, ballRigidbody );
    }

    private Vector3 GetPerpendicularImpact(Vector3 velocityVector, Vector3 normalVector, float bounciness)
    {
        var normalPerpendicularImpact = Vector3.Project(velocityVector, normalVector.normalized) * bounciness;
        return normalPerpendicularImpact;        
    }
}
