using UnityEngine;

/// <summary>
/// Class that holds collider data between the ball and a trigger collider.
/// This class is used to decouple unity collider references in the FlightSimulation
/// </summary>
public class ColliderFSX
{
    /// <summary>
    /// The GameObject of the trigger that was touched.
    /// </summary>
    public GameObject colliderGameObject;
    public ColliderFSX(GameObject colliderGameObject)
    {
        this.colliderGameObject = colliderGameObject;
    }
}
