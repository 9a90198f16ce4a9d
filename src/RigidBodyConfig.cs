/// <summary>
/// Plain holder for a rigidbody's mass, linear drag and angular drag.
/// </summary>
public class RigidBodyConfig {
	public float mass;
	public float drag;
	public float angularDrag;
}
