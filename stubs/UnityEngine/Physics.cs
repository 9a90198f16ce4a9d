// Stand-in for the Unity engine's physics: plain, not a physics engine. Gravity, linear drag, ball-like
// bodies (radius half the x scale) against static box colliders, collision and trigger messages, raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Simulate moves each non-kinematic Rigidbody, pushes it out of usable colliders that have no
    /// Rigidbody, keeps its contacts in touching and sends enter, stay and exit messages through
    /// Notify. Raycast returns the nearest hit among box and sphere colliders only, since the base
    /// Collider never reports a hit.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public class PhysicMaterial : Object
    {
    }

    public class Collider : Component
    {
        private bool _enabled = true;

        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger { get; set; }
        /// <summary>
        /// Only the collider's own object is searched, whereas Unity also finds a Rigidbody on a
        /// parent object.
        /// </summary>
        public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal bool Usable => _enabled && !destroyed && gameObject.activeInHierarchy;

        /// <summary>The point of the collider nearest to p (p itself when inside).</summary>
        internal virtual Vector3 ClosestPoint(Vector3 p) => transform.position;

        /// <summary>For a point inside: the nearest point of the surface and the outward normal there.</summary>
        internal virtual Vector3 NearestSurfacePoint(Vector3 p, out Vector3 normal)
        {
            normal = Vector3.up;
            return p;
        }

        internal virtual bool Raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        private Vector3 HalfExtents => Vector3.Scale(size, transform.lossyScale) * 0.5f;
        private Vector3 WorldCenter => transform.position + transform.rotation * Vector3.Scale(center, transform.lossyScale);

        public override Bounds bounds
        {
            get
            {
                var half = HalfExtents;
                var b = new Bounds(WorldCenter, Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    b.Encapsulate(WorldCenter + transform.rotation * corner);
                }
                return b;
            }
        }

        private Vector3 ToLocal(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - WorldCenter);

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            var local = ToLocal(p);
            var half = HalfExtents;
            var clamped = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return WorldCenter + transform.rotation * clamped;
        }

        internal override Vector3 NearestSurfacePoint(Vector3 p, out Vector3 normal)
        {
            var local = ToLocal(p);
            var half = HalfExtents;
            int axis = 0;
            float depth = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float d = half[i] - Mathf.Abs(local[i]);
                if (d < depth)
                {
                    depth = d;
                    axis = i;
                }
            }
            var localNormal = Vector3.zero;
            localNormal[axis] = local[axis] < 0f ? -1f : 1f;
            local[axis] = localNormal[axis] * half[axis];
            normal = transform.rotation * localNormal;
            return WorldCenter + transform.rotation * local;
        }

        internal override bool Raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            var origin = ToLocal(ray.origin);
            var dir = Quaternion.Inverse(transform.rotation) * ray.direction;
            var half = HalfExtents;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            var localNormal = Vector3.zero;
            distance = 0f;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = dir[axis], h = half[axis];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < -h || o > h) return false;
                    continue;
                }
                float t1 = (-h - o) / d, t2 = (h - o) / d;
                var n = Vector3.zero;
                n[axis] = d > 0 ? -1f : 1f;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    localNormal = n;
                }
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            if (near < 0f) return false;
            distance = near;
            if (distance > maxDistance) return false;
            normal = transform.rotation * localNormal;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        /// <summary>
        /// Only the x scale counts here, whereas Unity scales a sphere's radius by the largest
        /// absolute axis of the lossy scale; this stub also has no center offset.
        /// </summary>
        private float WorldRadius => radius * transform.lossyScale.x;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            var offset = p - transform.position;
            return offset.magnitude <= WorldRadius ? p : transform.position + offset.normalized * WorldRadius;
        }

        internal override bool Raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            var toCenter = transform.position - ray.origin;
            float along = Vector3.Dot(toCenter, ray.direction);
            float miss = toCenter.sqrMagnitude - along * along;
            float r2 = WorldRadius * WorldRadius;
            distance = along - Mathf.Sqrt(Mathf.Max(r2 - miss, 0f));
            normal = (ray.GetPoint(distance) - transform.position).normalized;
            return miss <= r2 && toCenter.sqrMagnitude > r2 && along > 0f && distance <= maxDistance;
        }
    }

    /// <summary>
    /// Holds no mass or forces, and Simulate never reads angularVelocity, angularDrag or
    /// maxAngularVelocity, so bodies never turn, unlike in Unity.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        internal readonly HashSet<Collider> touching = new HashSet<Collider>();
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = Array.Empty<ContactPoint>();
        public int contactCount => contacts.Length;
        public GameObject gameObject => collider != null ? collider.gameObject : rigidbody?.gameObject;
        public Transform transform => gameObject?.transform;
    }

    public struct Ray
    {
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get => _direction; set => _direction = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + _direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool autoSimulation { get; set; } = true;
        public static bool queriesHitTriggers { get; set; } = true;

        static Physics()
        {
            EngineLoop.PhysicsStep = Simulate;
        }

        private static IEnumerable<Collider> Colliders() =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Usable).ToList();

        /// <summary>Steps every non-kinematic body once; kinematic ones are left where they are.</summary>
        public static void Simulate(float step)
        {
            var colliders = Colliders().Where(c => c.attachedRigidbody == null).ToList();
            var bodies = GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList();
            foreach (var body in bodies)
            {
                if (body.destroyed) continue;
                // Unity still sends trigger messages to kinematic bodies and lets them push
                // dynamic ones; here a kinematic body gets only exit messages for the contacts it
                // already had.
                if (body.isKinematic)
                {
                    // A kinematic body touches nothing: the contacts it had end at the next step.
                    foreach (var other in body.touching.ToList()) Leave(body, other);
                    continue;
                }
                var v = body.velocity;
                if (body.useGravity) v += gravity * step;
                v *= Mathf.Clamp01(1f - body.drag * step);
                body.transform.position += v * step;
                body.velocity = v;
                // Whatever collider the body carries, its shape here is a sphere of half its x
                // scale. Only colliders without a Rigidbody are tested, so two bodies never
                // collide, unlike in Unity.
                float radius = body.transform.lossyScale.x * 0.5f;
                var own = body.GetComponent<Collider>();
                foreach (var other in colliders)
                {
                    var center = body.transform.position;
                    var closest = other.ClosestPoint(center);
                    var offset = center - closest;
                    float distance = offset.magnitude;
                    bool inside = distance < 1e-6f;
                    bool touchingNow = distance <= radius + 1e-4f;
                    bool wasTouching = body.touching.Contains(other);
                    if (!touchingNow)
                    {
                        if (wasTouching) Leave(body, other);
                        continue;
                    }
                    if (other.isTrigger)
                    {
                        body.touching.Add(other);
                        Notify(body, own, other, wasTouching ? "OnTriggerStay" : "OnTriggerEnter", null);
                        continue;
                    }
                    var normal = offset / distance;
                    if (inside) closest = other.NearestSurfacePoint(center, out normal);
                    var relative = body.velocity;
                    body.transform.position = closest + normal * radius;
                    float into = Vector3.Dot(body.velocity, normal);
                    if (into < 0f) body.velocity -= normal * into;
                    body.touching.Add(other);
                    // Every Collision built here carries exactly one contact point, where Unity
                    // can report several.
                    Notify(body, own, other, wasTouching ? "OnCollisionStay" : "OnCollisionEnter", MakeCollision(body, other, closest, normal, relative));
                }
            }
        }

        private static void Leave(Rigidbody body, Collider other)
        {
            body.touching.Remove(other);
            var own = body.GetComponent<Collider>();
            if (other.isTrigger) Notify(body, own, other, "OnTriggerExit", null);
            else Notify(body, own, other, "OnCollisionExit", MakeCollision(body, other, other.ClosestPoint(body.transform.position), Vector3.up, body.velocity));
        }

        private static Collision MakeCollision(Rigidbody body, Collider other, Vector3 point, Vector3 normal, Vector3 relative) =>
            new Collision
            {
                collider = other,
                relativeVelocity = relative,
                contacts = new[] { new ContactPoint { point = point, normal = normal } }
            };

        private static void Notify(Rigidbody body, Collider own, Collider other, string message, Collision collision)
        {
            foreach (var mb in body.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                EngineLoop.Send(mb, message, collision ?? (object)other);
            }
            if (own == null) return;
            var reverse = collision == null ? null : new Collision { collider = own, rigidbody = body, relativeVelocity = collision.relativeVelocity, contacts = collision.contacts };
            foreach (var mb in other.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                EngineLoop.Send(mb, message, reverse ?? (object)own);
            }
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool hitTriggers = queryTriggerInteraction == QueryTriggerInteraction.Collide ||
                               queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            float best = float.PositiveInfinity;
            foreach (var collider in Colliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0 || collider.isTrigger && !hitTriggers) continue;
                if (collider.Raycast(ray, maxDistance, out float distance, out var normal) && distance < best)
                {
                    best = distance;
                    hitInfo = new RaycastHit { collider = collider, distance = distance, normal = normal, point = ray.GetPoint(distance) };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
