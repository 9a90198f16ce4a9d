/*
 * Judges when a ball has stopped: grounded means world y at most 0.1, and finished rolling adds
 * speed at most the given threshold.
 */
using UnityEngine;

public class BallInGroundChecker
{
    private const float GroundDistance = 0.1f;

    public bool IsBallOnGround(GameObject go)
    {
        if (go.transform.position.y <= GroundDistance)
        {
            return true;
        }

        return false;
    }

    public bool IsBallFinishedRolling(Rigidbody rb, float rollThreshold)
    {
        if (rb.velocity.magnitude <= rollThreshold && IsBallOnGround(rb.gameObject))
        {
            return true;
        }

        return false;
    }
}
