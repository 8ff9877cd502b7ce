// Stand-in for the Unity engine API (UnityEngine.MonoBehaviour); not Unity's code.
// Messages (Awake, OnEnable, Start, Update, ...) are found by reflection up the class chain and run by
// the player loop in UnityEngine.StandIn.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_OnEnableCalled;
        internal bool m_Started;
        internal bool m_StartQueued;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        MessageTable m_Messages;

        public MonoBehaviour() { }

        internal MessageTable Messages => m_Messages ??= MessageTable.For(GetType());

        public static void print(object message) => Debug.Log(message);

        // ---- lifecycle (called by GameObject / Engine) ----

        internal override void OnAttached()
        {
            Engine.RegisterBehaviour(this);
            if (m_GameObject.activeInHierarchy) Engine.Activate(this);
        }

        internal override void OnHierarchyActiveChanged(bool active)
        {
            if (active) Engine.Activate(this);
            else
            {
                Engine.Deactivate(this);
                StopAllCoroutines();
            }
        }

        internal override void OnEnabledChanged(bool value)
        {
            if (m_GameObject == null || m_Destroyed || !m_GameObject.activeInHierarchy) return;
            if (value) Engine.Activate(this);
            else Engine.Deactivate(this);
        }

        internal override void OnComponentDestroying()
        {
            Engine.Deactivate(this);
            if (m_Awoken) Engine.SendLifecycle(this, Messages.OnDestroy);
            StopAllCoroutines();
            CancelInvoke();
            Engine.UnregisterBehaviour(this);
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject != null && !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            Engine.StartCoroutine(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var mi = MessageTable.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (mi == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = mi.Invoke(this, value == null ? null : new[] { value }) as IEnumerator;
            if (e == null) return null;
            var co = StartCoroutine(e);
            if (co != null) co.m_MethodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var co in m_Coroutines.ToArray())
                if (co.m_Root == routine) co.Stop();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in m_Coroutines.ToArray())
                if (co.m_MethodName == methodName) co.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var co in m_Coroutines.ToArray()) co.Stop();
            m_Coroutines.Clear();
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }
}
