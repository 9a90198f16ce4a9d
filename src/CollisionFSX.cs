using UnityEngine;

/// <summary>
/// Class that holds collision data between the ball and a surface collider.
/// This class is used to decouple unity collider references in the FlightSimulation
/// </summary>
public class CollisionFSX
{
    /// <summary>
    /// Holds the first contact only; further contact points of the collision are not kept.
    /// </summary>
    public Vector3 point;
    public Vector3 normal;
    public Vector3 relativeVelocity;
    public GameObject colliderGameObject;
    /// <summary>
    /// Keeps only plain values and the hit object, so simulation code does not depend on Unity's
    /// Collision type.
    /// </summary>
    public CollisionFSX(Vector3 point, Vector3 normal, GameObject colliderGameObject,
        Vector3 relativeVelocity)
    {
        this.point = point;
        this.normal = normal;
        this.colliderGameObject = colliderGameObject;
        this.relativeVelocity = relativeVelocity;
    }
}
