/*
 * Plain data fields that ScreenImpactDisplayController reads and writes.
 */
using UnityEngine;

public class ScreenImpactDisplayModel
{
    public bool IsTracerCulled;
    public Vector3 LastCulledTracerPosition;
    public Vector3 ScreenImpactBoxColliderDimensions;
}
