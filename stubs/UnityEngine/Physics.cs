// Stand-in for the Unity engine's physics (not the engine): every collider counts as the world-space
// axis-aligned box around its local bounds; casts are rays against those boxes; no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Acceleration, Impulse }

    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        internal Vector3 center, size = Vector3.one;
        int cachedAt;
        internal Vector3 min, max;

        internal bool Live { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }

        internal void FitMesh()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter != null && filter.mesh != null)
            {
                center = (filter.mesh.boundsMin + filter.mesh.boundsMax) * 0.5f;
                size = filter.mesh.boundsMax - filter.mesh.boundsMin;
            }
        }

        /// <summary>The world box, cached until a transform changes.</summary>
        internal void Refresh()
        {
            var t = transform;
            if (cachedAt == t.version) return;
            Vector3 pos = t.position, scale = t.lossyScale;
            Quaternion rot = t.rotation;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                var corner = center + Vector3.Scale(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f), size);
                var world = pos + rot * Vector3.Scale(scale, corner);
                min = Vector3.Min(min, world);
                max = Vector3.Max(max, world);
            }
            cachedAt = t.version;
        }

        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        internal override void OnAdded() { FitMesh(); }
    }

    public class MeshCollider : Collider
    {
        internal override void OnAdded() { FitMesh(); }
    }

    public class CapsuleCollider : Collider { }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public float mass = 1;
        public Vector3 centerOfMass;
        public float maxAngularVelocity = 7;
        public Vector3 angularVelocity;

        /// <summary>
        /// This stub does nothing here. In Unity, AddForce changes the body's velocity.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) { }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            // The mode is ignored and deltaTime is always applied. In Unity, an Impulse applies at
            // once, without deltaTime.
            angularVelocity += transform.rotation * torque * Time.deltaTime;
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
        }
    }

    public class ConfigurableJoint : Component
    {
        public bool enablePreprocessing = true;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        internal static List<Collider> colliders = new List<Collider>();
        static HashSet<long> touching = new HashSet<long>();

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
        {
            return Cast(origin, direction, Vector3.zero, float.PositiveInfinity).ToArray();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity)
        {
            var hits = Cast(origin, direction, Vector3.zero, maxDistance);
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction)
        {
            return Cast(center, direction, halfExtents, float.PositiveInfinity).ToArray();
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction)
        {
            return Cast(origin, direction, Vector3.one * radius, float.PositiveInfinity).ToArray();
        }

        /// <summary>A ray against every live collider's box grown by <paramref name="grow"/>, nearest first.</summary>
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, Vector3 grow, float maxDistance)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in colliders)
            {
                if (!c.Live) continue;
                c.Refresh();
                // Because near starts at 0, a ray that starts inside a box hits it at distance 0
                // here. Unity's raycasts skip colliders that contain the origin.
                float near = 0, far = maxDistance;
                bool hit = true;
                for (int i = 0; i < 3 && hit; i++)
                {
                    float o = origin[i], d = dir[i], lo = c.min[i] - grow[i], hi = c.max[i] + grow[i];
                    if (Math.Abs(d) < 1e-9f)
                    {
                        hit = o >= lo && o <= hi;
                        continue;
                    }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    hit = near <= far;
                }
                if (hit) hits.Add(new RaycastHit { collider = c, point = origin + dir * near, distance = near });
            }
            // Hits come back nearest first in this stub. Unity returns them in no set order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        /// <summary>After Update: two colliders that begin to overlap, one a trigger and one under a
        /// Rigidbody, send OnTriggerEnter(other) to the scripts on each one's object.</summary>
        internal static void CheckTriggers()
        {
            colliders.RemoveAll(c => c.destroyed);
            var now = new HashSet<long>();
            var live = colliders.FindAll(c => c.Live);
            foreach (var a in live)
            {
                var body = a.attachedRigidbody;
                if (body == null) continue;
                a.Refresh();
                foreach (var b in live)
                {
                    if (a == b || !(a.isTrigger || b.isTrigger)) continue;
                    b.Refresh();
                    if (a.min.x > b.max.x || b.min.x > a.max.x || a.min.y > b.max.y || b.min.y > a.max.y || a.min.z > b.max.z || b.min.z > a.max.z) continue;
                    if (b.attachedRigidbody == body) continue;
                    long key = Math.Min(a.id, b.id) * (long)int.MaxValue + Math.Max(a.id, b.id);
                    if (!now.Add(key) || touching.Contains(key)) continue;
                    Send(a, b);
                    Send(b, a);
                }
            }
            touching = now;
        }

        static void Send(Collider to, Collider other)
        {
            if (!to.Live) return;
            foreach (var c in to.gameObject.components.ToArray())
                if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed) Engine.Send(mb, "OnTriggerEnter", other);
        }
    }
}
