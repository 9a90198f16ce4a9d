/*
 * Attaches a ScreenImpactDisplayController to a GameObject. Awake creates the controller and
 * subscribes it, Start announces this object's culling BoxCollider through an event, and OnDestroy
 * unsubscribes. The public methods forward directly to the controller.
 */
using Zenlanix.EventSystem;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ScreenImpactDisplayFacade : MonoBehaviour
{
    [SerializeField] private BoxCollider _screenImpactCullingBoxCollider;
    

    private ScreenImpactDisplayController _controller;
    

    #region Unity Methods

    void Awake()
    {
        _controller = new ScreenImpactDisplayController();
        _controller.Setup();
    }

    void Start()
    {
        // Sent in Start, after Awake, so listeners set up in Awake can receive the collider.
        EventManager.Instance.GetEvent<OnDeclareDisplay2ScreenImpactBoxColliderEvent>().InvokeObject(_screenImpactCullingBoxCollider);
    }

    void OnDestroy()
    {
        _controller.TearDown();
    }
    
    #endregion

    public bool IsTracerCulled()
    {
        return _controller.IsTracerCulled();
    }

    public void ResetCulling()
    {
        _controller.ResetCulling();
    }

    public void SetupScreenImpactBoxCollderDimensions(float width, float height, float depth)
    {
        _controller.SetupScreenImpactBoxCollderDimensions(width, height, depth);
    }

    public Vector3 GetScreenImpactBoxColliderDimensions()
    {
        return _controller.GetScreenImpactBoxColliderDimensions();
    }
}
