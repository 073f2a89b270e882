// Plain stand-in, for this project, of Unity's physics and camera: bodies moved by their velocity
// (no gravity, spin or contact response), box colliders as world boxes, trigger and collision
// messages when two boxes start to overlap, raycasts, and a top-down camera's touch rays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public bool isKinematic { get; set; }
        public Vector3 centerOfMass { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void MovePosition(Vector3 position)
        {
            // Moves the transform at once, while Unity's MovePosition carries the move out in the
            // next physics step.
            transform.position = position;
        }

        public void MoveRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }

        /// <summary>
        /// The body on this object or the nearest parent.
        /// </summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal abstract void WorldBox(out Vector3 min, out Vector3 max);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1, 1, 1);

        /// <summary>
        /// The axis-aligned box around the turned box.
        /// </summary>
        internal override void WorldBox(out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int corner = 0; corner < 8; corner++)
            {
                var local = new Vector3((corner & 1) == 0 ? -0.5f : 0.5f, (corner & 2) == 0 ? -0.5f : 0.5f, (corner & 4) == 0 ? -0.5f : 0.5f);
                // Corners ignore localScale, unlike Unity, where a box collider's world size grows
                // with its object's scale.
                var p = transform.position + transform.rotation * (center + new Vector3(local.x * size.x, local.y * size.y, local.z * size.z));
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> sOverlapping = new HashSet<(Collider, Collider)>();

        internal static void Clear()
        {
            sOverlapping.Clear();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, maxDistance, layerMask, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, maxDistance, layerMask, out _);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            // A mask of all bits also hits the Ignore Raycast layer, which Unity's default mask
            // for this overload leaves out.
            return Cast(origin, direction, float.PositiveInfinity, ~0, out hitInfo);
        }

        /// <summary>
        /// The nearest collider in the mask, triggers included, leaving out those that hold the
        /// origin.
        /// </summary>
        static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            var unit = direction.normalized;
            foreach (var collider in Object.FindObjectsOfType<Collider>())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                collider.WorldBox(out var min, out var max);
                float enter = 0, exit = maxDistance;
                bool inside = true;
                for (int axis = 0; axis < 3 && enter <= exit; axis++)
                {
                    inside &= origin[axis] >= min[axis] && origin[axis] <= max[axis];
                    if (Math.Abs(unit[axis]) < 1e-6f)
                    {
                        exit = origin[axis] < min[axis] || origin[axis] > max[axis] ? -1 : exit;
                        continue;
                    }
                    float near = (min[axis] - origin[axis]) / unit[axis], far = (max[axis] - origin[axis]) / unit[axis];
                    enter = Math.Max(enter, Math.Min(near, far));
                    exit = Math.Min(exit, Math.Max(near, far));
                }
                if (!inside && enter <= exit)
                {
                    hitInfo.collider = collider;
                    hitInfo.point = origin + unit * enter;
                    maxDistance = enter;
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>
        /// Moves the bodies, then sends the enter messages of the pairs that overlap now and did
        /// not in the last step.
        /// </summary>
        internal static void Step()
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (!body.isKinematic)
                {
                    body.position += body.velocity * Time.deltaTime;
                }
            }

            var colliders = Object.FindObjectsOfType<Collider>();
            var bodies = new Rigidbody[colliders.Length];
            var mins = new Vector3[colliders.Length];
            var maxs = new Vector3[colliders.Length];
            for (int i = 0; i < colliders.Length; i++)
            {
                bodies[i] = colliders[i].attachedRigidbody;
                colliders[i].WorldBox(out mins[i], out maxs[i]);
            }

            var overlapping = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody bodyA = bodies[i], bodyB = bodies[j];
                    Vector3 minA = mins[i], maxA = maxs[i], minB = mins[j], maxB = maxs[j];
                    bool overlap = bodyA != bodyB;
                    for (int axis = 0; axis < 3; axis++)
                    {
                        overlap &= minA[axis] < maxB[axis] && minB[axis] < maxA[axis];
                    }
                    if (!overlap)
                    {
                        continue;
                    }
                    overlapping.Add((a, b));
                    if (sOverlapping.Contains((a, b)))
                    {
                        continue;
                    }
                    if (a.isTrigger || b.isTrigger)
                    {
                        Trigger(a, bodyA, b);
                        Trigger(b, bodyB, a);
                    }
                    else
                    {
                        // Collision messages go out here even when both bodies are kinematic, or
                        // one is kinematic and the other collider has no body. Unity sends no
                        // collision messages in either case.
                        var point = new Vector3(Middle(minA.x, maxA.x, minB.x, maxB.x), Middle(minA.y, maxA.y, minB.y, maxB.y), Middle(minA.z, maxA.z, minB.z, maxB.z));
                        var normal = Separation(minA, maxA, minB, maxB);
                        Collide(bodyA, b, bodyB, point, normal);
                        Collide(bodyB, a, bodyA, point, -normal);
                    }
                }
            }
            sOverlapping = overlapping;
        }

        static void Trigger(Collider self, Rigidbody body, Collider other)
        {
            self.gameObject.SendMessage("OnTriggerEnter", other);
            if (body != null && body.gameObject != self.gameObject)
            {
                body.gameObject.SendMessage("OnTriggerEnter", other);
            }
        }

        static void Collide(Rigidbody self, Collider other, Rigidbody otherBody, Vector3 point, Vector3 normal)
        {
            if (self == null)
            {
                return;
            }
            var otherVelocity = otherBody == null ? Vector3.zero : otherBody.velocity;
            self.gameObject.SendMessage("OnCollisionEnter", new Collision
            {
                gameObject = otherBody == null ? other.gameObject : otherBody.gameObject,
                contacts = new[] { new ContactPoint { point = point, normal = normal } },
                relativeVelocity = otherVelocity - self.velocity,
            });
        }

        static float Middle(float minA, float maxA, float minB, float maxB)
        {
            return (Math.Max(minA, minB) + Math.Min(maxA, maxB)) / 2;
        }

        /// <summary>
        /// The unit axis of least overlap, pointing from box B toward box A.
        /// </summary>
        static Vector3 Separation(Vector3 minA, Vector3 maxA, Vector3 minB, Vector3 maxB)
        {
            int best = 0;
            float least = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float depth = Math.Min(maxA[axis], maxB[axis]) - Math.Max(minA[axis], minB[axis]);
                if (depth < least)
                {
                    least = depth;
                    best = axis;
                }
            }
            float sign = minA[best] + maxA[best] < minB[best] + maxB[best] ? -1 : 1;
            return new Vector3(best == 0 ? sign : 0, best == 1 ? sign : 0, best == 2 ? sign : 0);
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The last camera added.
        /// </summary>
        public static Camera main
        {
            get
            {
                // Takes the last camera whatever its tag, while Unity returns an enabled camera
                // tagged MainCamera.
                var cameras = FindObjectsOfType<Camera>();
                return cameras.Length > 0 ? cameras[cameras.Length - 1] : null;
            }
        }

        /// <summary>
        /// A 240 x 240 screen, one pixel a world unit, centred under the camera, looking along
        /// its forward.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var right = transform.rotation * new Vector3(1, 0, 0);
            return new Ray(transform.position + right * (position.x - 120) + transform.up * (position.y - 120), transform.forward);
        }
    }
}
