using System;
using UnityEngine;

/// <summary>
/// Adapts Unity collision callbacks into the FSX wrappers and forwards them to whatever listeners
/// are assigned.
/// </summary>
public class BallPhysicsDetectionUnity : MonoBehaviour, IBallPhysicsDetection
{
    #region Properties
    
    /// <summary>
    /// An Action delegate that listens to a collision event when the ball enters a surface, and delivers a CollisionFSX object.
    /// </summary>
    public Action<CollisionFSX> CollisionEnterListener { get; set; }

    /// <summary>
    /// An Action delegate that listens to a collision event when the ball enters a trigger, and delivers a ColliderFSX object.
    /// </summary>
    public Action<ColliderFSX> TriggerEnterListener { get; set; }
    
    /// <summary>
    /// An Action delegate that listens to a collision event when the ball leaves a surface, and delivers a CollisionFSX object.
    /// </summary>
    public Action<CollisionFSX> CollisionExitListener { get; set; }

    /// <summary>
    /// An Action delegate that listens to a collision event when the ball is rolling on a surface, and delivers a CollisionFSX object.
    /// </summary>
    public Action<CollisionFSX> OnGroundRollingListener { get; set; }

    /// <summary>
    /// An Action delegate that listens to a collision event when the ball is currently impacting a trigger, and delivers a ColliderFSX object.
    /// </summary>
    public Action<ColliderFSX> OnTriggerStayListener { get; set; }

    /// <summary>
    /// An Action delegate that listens to when the ball is no longer touching any surface or trigger.
    /// </summary>
    public Action OnAirListener { get; set; }

    #endregion

    #region UnityCollider Actions

    /// <summary>
    /// Executes when the ball object enters a surface collider.
    /// </summary>
    /// <param name="collision"></param>
    void OnCollisionEnter( Collision collision )
    {
        // Listeners are optional; with none assigned the event is dropped.
        CollisionEnterListener?.Invoke( WrapUnityCollisionToCollisionFSX( collision ) );
    }
    
    /// <summary>
    /// Executes when the ball object enters a trigger collider.
    /// </summary>
    /// <param name="other"></param>
    void OnTriggerEnter( Collider other )
    {
        TriggerEnterListener?.Invoke( WrapUnityColliderToColliderFSX( other ) );
    }
    
    /// <summary>
    /// Executes when the ball object exits a surface collider.
    /// </summary>
    /// <param name="collision"></param>
    void OnCollisionExit( Collision collision )
    {
        CollisionExitListener?.Invoke( WrapUnityCollisionToCollisionFSX( collision ) );
    }
    
    /// <summary>
    /// Executes when the ball object is rolling on a surface collider.
    /// </summary>
    /// <param name="collision"></param>
    void OnCollisionStay( Collision collision )
    {
        // Fires every physics step while in contact, not only once the ball is truly rolling.
        OnGroundRollingListener?.Invoke( WrapUnityCollisionToCollisionFSX( collision ) );
    }

    /// <summary>
    /// Executes when the ball object is impacting a trigger collider.
    /// </summary>
    /// <param name="other"></param>
    void OnTriggerStay( Collider other )
    {
        OnTriggerStayListener?.Invoke( WrapUnityColliderToColliderFSX( other ) );
    }
    
    /// <summary>
    /// Executes when the ball object no longer has a collider touching it.
    /// </summary>
    void OnAir()
    {
        OnAirListener?.Invoke();
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Transforms a UnityCollision object into a CollisionFSX object.
    /// </summary>
    /// <param name="unityCollision"></param>
    /// <returns></returns>
    CollisionFSX WrapUnityCollisionToCollisionFSX( Collision unityCollision )
    {
        // Collisions with no contacts give zero point and normal, so consumers must tolerate a
        // zero normal.
        return new CollisionFSX(
            (unityCollision.contactCount > 0 ? unityCollision.contacts[0].point : Vector3.zero),
            (unityCollision.contactCount > 0 ? unityCollision.contacts[0].normal : Vector3.zero),
            unityCollision.collider.gameObject,
            unityCollision.relativeVelocity );
    }

    /// <summary>
    /// Transforms a UnityCollider object into a ColliderFSX object.
    /// </summary>
    /// <param name="unityCollider"></param>
    /// <returns></returns>
    ColliderFSX WrapUnityColliderToColliderFSX( Collider unityCollider )
    {
        return new ColliderFSX(
            unityCollider.gameObject );
    }
    #endregion
}
