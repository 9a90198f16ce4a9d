using UnityEngine;

/// <summary>
/// Interface for ball physics strategies since there are two modes rollout&general and putting
/// </summary>
public interface IPhysicsBehaviourStrategy
{
    /// <summary>
    /// Called first so later Execute calls can reach the shared controller.
    /// </summary>
    void SetBallPhysicsController(BallPhysicsController ballPhysicsController);
    /// <summary>
    /// collisionCount is passed in by the caller, so a strategy can treat the first bounce
    /// differently from later ones.
    /// </summary>
    void ExecuteCollisionEnter(CollisionFSX collision, int collisionCount, Rigidbody ballRigidbody);
    void ExecuteCollisionExit(CollisionFSX collision, int collisionCount, Rigidbody ballRigidbody);
    /// <summary>
    /// Unlike enter and exit this gets no count; it is handled the same on every call while
    /// rolling.
    /// </summary>
    void ExecuteOnGroundRolling(CollisionFSX collision, Rigidbody ballRigidbody);
    void ExecuteTriggerEnter(ColliderFSX collider, Rigidbody ballRigidbody);
    void ExecuteOnTriggerStay(ColliderFSX collider, Rigidbody ballRigidbody);
    /// <summary>
    /// Resets per-shot state on the rigidbody before the next launch; call it between shots.
    /// </summary>
    void SetupNewShot(Rigidbody ballRigidbody);
}
