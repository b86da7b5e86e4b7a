// Stand-in for the Unity engine (UnityEngine): GameObject, a named, tagged node of the scene that
// holds a Transform and components, with Unity's activation rules.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool keepOnLoad;

        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parentTransform;
                return active && (ReferenceEquals(parent, null) || parent.owner.activeInHierarchy);
            }
        }

        // Wakes (Awake, OnEnable) or puts to sleep (OnDisable) the components whose objects change
        // state, children included.
        public void SetActive(bool value)
        {
            if (destroyed || active == value) return;
            Engine.ChangeActivation(this, () => active = value);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            if (activeInHierarchy) Engine.Activate(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            if (component is Behaviour b) Engine.behaviours.Add(b);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found) return found;
            return default(T);
        }

        // Self and descendants, on active objects only.
        public T GetComponentInChildren<T>()
        {
            foreach (Component c in Engine.ActiveComponentsBelow(this))
                if (c is T found) return found;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            foreach (Component c in Engine.ActiveComponentsBelow(this))
                if (c is T t) found.Add(t);
            return found.ToArray();
        }

        // Calls the named method on every script of this object that has it.
        public void SendMessage(string methodName, object value = null)
        {
            Engine.SendMessage(this, methodName, value, true);
        }

        /// <summary>
        /// An undefined tag simply finds nothing here (null, or an empty array below), unlike
        /// Unity, which throws for a tag not defined in the tag manager.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in Engine.objects)
                if (!go.destroyed && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var found = new List<GameObject>();
            foreach (GameObject go in Engine.objects)
                if (!go.destroyed && go.tag == tag && go.activeInHierarchy) found.Add(go);
            return found.ToArray();
        }
    }
}
