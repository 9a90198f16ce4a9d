using System;
using UnityEngine;

/// <summary>
/// Observer actions for the ball physics to subscribe subjects
/// </summary>
public interface IBallPhysicsDetection
{
    /// <summary>
    /// Single-delegate properties: assigning with = replaces every earlier subscriber, so use += to
    /// add one.
    /// </summary>
    Action<CollisionFSX> CollisionEnterListener { get; set; }
    Action<ColliderFSX> TriggerEnterListener { get; set; }
    Action<CollisionFSX> CollisionExitListener { get; set; }
    /// <summary>
    /// Enter and exit carry a collision, triggers carry only the collider; rolling uses the
    /// collision form.
    /// </summary>
    Action<CollisionFSX> OnGroundRollingListener { get; set; }
    Action<ColliderFSX> OnTriggerStayListener { get; set; }
    /// <summary>
    /// Takes no argument, so a subscriber gets no contact data while the ball is airborne.
    /// </summary>
    Action OnAirListener { get; set; }
}
