/*
 * Tracks whether the tracer is culled and the size of the screen-impact box, keeping both in a
 * ScreenImpactDisplayModel. Setup must run first: it creates the model, marks the tracer as culled
 * and subscribes to the ball-left-culling-box event. That event's handler clears the flag and
 * records the position, and TearDown removes the subscription.
 */
using UnityEngine;

public class ScreenImpactDisplayController
{
    #region Model

    private ScreenImpactDisplayModel _model;

    #endregion

    private const int BoxCollderSizeModifier = 2;
    private const int DefaultDimensions = 3;

    public int GetDefaultDimensions => DefaultDimensions;
    public int GetBoxColliderSizeModifier => BoxCollderSizeModifier;

    
    public void Setup()
    {
        _model = new ScreenImpactDisplayModel();
        // Runs after the model is created, because ResetCulling writes to it.
        ResetCulling();

        var isTracerCulledEvent = Zenlanix.EventSystem.EventManager.Instance.GetEvent<OnBallLeftDisplay2CullingBoxEvent>();        
        isTracerCulledEvent.objectEvent += HandleTracerNoLongerCulled;
    }

    public void TearDown()
    {
        var isTracerCulledEvent = Zenlanix.EventSystem.EventManager.Instance.GetEvent<OnBallLeftDisplay2CullingBoxEvent>();
        isTracerCulledEvent.objectEvent -= HandleTracerNoLongerCulled;
    }

    public void SetupScreenImpactBoxCollderDimensions(float width, float height, float depth)
    {
        _model.ScreenImpactBoxColliderDimensions = GenerateValidDimensions(width, height, depth);
    }

    public bool IsTracerCulled()
    {
        return _model.IsTracerCulled;
    }

    public void ResetCulling()
    {
        _model.IsTracerCulled = true;
    }

    public Vector3 GetLastCulledBallPosition()
    {
        return _model.LastCulledTracerPosition;
    }

    public Vector3 GetScreenImpactBoxColliderDimensions()
    {
        return _model.ScreenImpactBoxColliderDimensions;
    }

    #region Event Methods

    private void HandleTracerNoLongerCulled(object positionObject)
    {
        _model.IsTracerCulled = false;

        // A payload that is not a Vector3 still clears the flag but leaves the last position
        // unchanged.
        if (positionObject is Vector3)
        {
            Vector3 position = (Vector3)positionObject;
            _model.LastCulledTracerPosition = position;
        }
    }

    #endregion


    #region Conditional Getters/Setters

    /*
     * Clip-space ortho match is exactly 3x3x3 for defaults
     * This dimension should always be 6x6x6 for generating a valid and proper clip-space ortho match
     */
    private Vector3 GenerateValidDimensions(float width, float height, float depth)
    {
        // Each side is raised to at least 3 and the result doubled: (2,5,1) becomes (3,5,3), then
        // (6,10,6).
        width = Mathf.Max(width, DefaultDimensions);
        height = Mathf.Max(height, DefaultDimensions);
        depth = Mathf.Max(depth, DefaultDimensions);

        return new Vector3(width, height, depth) * BoxCollderSizeModifier;
    }

    #endregion
}
