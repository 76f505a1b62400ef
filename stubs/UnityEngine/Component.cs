// Stand-in for UnityEngine.Component (headless): a part of a GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } internal set { owner = value; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public Collider collider { get { return owner.GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return owner.GetComponent<Rigidbody>(); } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }

    }
}
