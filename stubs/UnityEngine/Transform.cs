// Stand-in for the Unity engine's Transform (not the engine): a local pose under a parent; world
// values compose the parent's position, rotation and scale with the local ones.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public sealed class Transform : Component
    {
        static int clock;
        internal int version = ++clock;
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;
        int cachedAt;
        Vector3 worldPos, worldScale;
        Quaternion worldRot;

        internal void Touch()
        {
            version = ++clock;
            foreach (var c in children) c.Touch();
        }

        void Refresh()
        {
            if (cachedAt == version) return;
            if (parentTransform == null)
            {
                worldPos = localPos; worldRot = localRot; worldScale = localScl;
            }
            else
            {
                var p = parentTransform;
                p.Refresh();
                worldRot = p.worldRot * localRot;
                worldScale = Vector3.Scale(p.worldScale, localScl);
                worldPos = p.worldPos + p.worldRot * Vector3.Scale(p.worldScale, localPos);
            }
            cachedAt = version;
        }

        /// <summary>
        /// World scale here is the component-by-component product of the local scales, ignoring
        /// rotations; Unity's public lossyScale also accounts for rotated, non-uniformly scaled
        /// parents.
        /// </summary>
        internal Vector3 lossyScale { get { Refresh(); return worldScale; } }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; Touch(); } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; Touch(); } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; Touch(); } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { Refresh(); return worldPos; }
            set
            {
                if (parentTransform == null) localPos = value;
                else localPos = Divide(Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position), parentTransform.lossyScale);
                Touch();
            }
        }

        public Quaternion rotation
        {
            get { Refresh(); return worldRot; }
            set
            {
                localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
                Touch();
            }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                localScl = newParent == null ? scale : Divide(scale, newParent.lossyScale);
                position = pos;
                rotation = rot;
            }
            Touch();
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException; Unity throws a
        /// UnityException for a child index out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
        public void LookAt(Transform target) { LookAt(target.position); }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }
    }
}
