// Stand-in for the Unity engine API (UnityEngine.Component, Behaviour); not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public Component() { }

        /// <summary>
        /// With no GameObject, gameObject and transform are null here, and every member below does
        /// nothing or returns null, default, false or an empty result. In Unity, a component always
        /// belongs to a GameObject.
        /// </summary>
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        internal override string GetNameInternal() => m_GameObject != null ? m_GameObject.name : base.GetNameInternal();
        internal override void SetNameInternal(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetNameInternal(value); }

        public string tag { get => m_GameObject?.tag; set { if (m_GameObject != null) m_GameObject.tag = value; } }
        public bool CompareTag(string tag) => m_GameObject != null && m_GameObject.CompareTag(tag);

        public Component GetComponent(Type type) => m_GameObject?.GetComponent(type);
        public T GetComponent<T>() => m_GameObject != null ? m_GameObject.GetComponent<T>() : default;
        public Component GetComponent(string type) => m_GameObject?.GetComponent(type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && !o); }
        public T GetComponentInChildren<T>() => m_GameObject != null ? m_GameObject.GetComponentInChildren<T>() : default;
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentInChildren<T>(includeInactive) : default;
        public Component GetComponentInChildren(Type t) => m_GameObject?.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => m_GameObject?.GetComponentInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject != null ? m_GameObject.GetComponentInParent<T>() : default;
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentInParent<T>(includeInactive) : default;
        public Component GetComponentInParent(Type t) => m_GameObject?.GetComponentInParent(t);
        public T[] GetComponents<T>() => m_GameObject != null ? m_GameObject.GetComponents<T>() : new T[0];
        public Component[] GetComponents(Type type) => m_GameObject != null ? m_GameObject.GetComponents(type) : new Component[0];
        public void GetComponents<T>(List<T> results) { results.Clear(); if (m_GameObject != null) m_GameObject.GetComponents(results); }
        public T[] GetComponentsInChildren<T>() => m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>() : new T[0];
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); if (m_GameObject != null) results.AddRange(m_GameObject.GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); if (m_GameObject != null) result.AddRange(m_GameObject.GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => m_GameObject != null ? m_GameObject.GetComponentsInChildren(t, includeInactive) : new Component[0];
        public T[] GetComponentsInParent<T>() => m_GameObject != null ? m_GameObject.GetComponentsInParent<T>() : new T[0];
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentsInParent<T>(includeInactive) : new T[0];

        public void SendMessage(string methodName) => m_GameObject?.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject?.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject?.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject?.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject?.BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject?.BroadcastMessage(methodName, parameter, options);

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            OnComponentDestroying();
            m_GameObject?.RemoveComponentInternal(this);
            m_Destroyed = true;
        }

        /// <summary>Hook for subclasses (MonoBehaviour runs OnDisable/OnDestroy here).</summary>
        internal virtual void OnComponentDestroying() { }

        /// <summary>Called by the loop when the component's GameObject becomes active or inactive in the hierarchy.</summary>
        internal virtual void OnHierarchyActiveChanged(bool active) { }

        /// <summary>Called once the component has been attached to its GameObject and its lifecycle may start.</summary>
        internal virtual void OnAttached() { }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                OnEnabledChanged(value);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;

        internal virtual void OnEnabledChanged(bool value) { }
    }
}
