/*
 * Holds one IPhysicsBehaviourStrategy and forwards each collision, trigger and shot-setup call to
 * it unchanged. SetPhysicsBehaviourStrategy must run before any Execute or SetupNewShot call,
 * because _strategy starts out null.
 */
using UnityEngine;

public class PhysicsBehaviourStrategyContext
{
    private IPhysicsBehaviourStrategy _strategy;
    
    /// <summary>
    /// This function is called when initializing the system.
    /// </summary>
    /// <param name="selectedStrategy"></param>
    /// <param name="ballPhysicsControlelr"></param>
    public void SetPhysicsBehaviourStrategy(IPhysicsBehaviourStrategy selectedStrategy, BallPhysicsController ballPhysicsControlelr)
    {
        _strategy = selectedStrategy;
        // Gives the strategy the controller so it can read the initial backspin and backwards
        // direction when collisions happen.
        _strategy.SetBallPhysicsController(ballPhysicsControlelr);
    }

    public void ExecuteCollisionEnter( CollisionFSX collision, int collisionCount, Rigidbody ballRigidbody )
    {
        _strategy.ExecuteCollisionEnter( collision, collisionCount, ballRigidbody );
    }

    public void ExecuteCollisionExit( CollisionFSX collision, int collisionCount, Rigidbody ballRigidbody )
    {
        _strategy.ExecuteCollisionExit( collision, collisionCount, ballRigidbody );
    }
    
    public void ExecuteOnGroundRolling( CollisionFSX collision, Rigidbody ballRigidbody )
    {
        _strategy.ExecuteOnGroundRolling( collision, ballRigidbody );
    }

    public void ExecuteTriggerEnter( ColliderFSX collider, Rigidbody ballRigidbody )
    {
        _strategy.ExecuteTriggerEnter( collider, ballRigidbody );
    }

    public void ExecuteOnTriggerStay(ColliderFSX collider, Rigidbody ballRigidbody)
    {
        _strategy.ExecuteOnTriggerStay( collider, ballRigidbody );
    }

    public void SetupNewShot( Rigidbody ballRigidbody )
    {
        _strategy.SetupNewShot( ballRigidbody );
    }

}
