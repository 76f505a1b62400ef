// Stand-in for UnityEngine.Transform (headless): hierarchy, local and world position, rotation, scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal Transform() { }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }
        internal Vector3 lossyScale
        {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform == null ? q : parentTransform.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = Quaternion.Inverse(localRotation) * ((parentTransform == null ? p : parentTransform.InverseTransformPoint(p)) - localPosition);
            return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
        }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
        public void SetParent(Transform newParent) { SetParent(newParent, true); }
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Player.Refresh(gameObject);
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            while (gameObject.isBlank && index >= children.Count) Player.MakeBlank("(blank) child " + children.Count, this);
            return children[index];
        }

        /// <summary>Finds a descendant by name or by path "Child/Grandchild" (a blank object makes what it lacks).</summary>
        public Transform Find(string path) { return Walk(path, true); }
        public Transform FindChild(string path) { return Walk(path, true); }

        /// <summary>Follows the path; a blank object makes the children it lacks when makeBlanks is set.</summary>
        internal Transform Walk(string path, bool makeBlanks)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.children.Find(c => c.name == part);
                // Unity's Find returns null for a child that is not there; here a blank object
                // instead makes a blank child named after the path part, and later parts of the
                // path go on from it.
                if (next == null && makeBlanks && t.gameObject.isBlank) next = Player.MakeBlank(part, t).transform;
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }
}
