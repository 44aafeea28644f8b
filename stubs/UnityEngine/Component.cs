// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;
        internal bool awoken, enabledCalled, started; // stand-in lifecycle state

        internal virtual bool IsEnabled { get { return true; } }

        public GameObject gameObject { get { return gameObjectRef; } }
        public Transform transform { get { return gameObjectRef.transform; } }
        public override string name { get { return gameObjectRef != null ? gameObjectRef.name : base.name; } set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; } }
        public string tag { get { return gameObjectRef.tag; } set { gameObjectRef.tag = value; } }

        public T GetComponent<T>() { return gameObjectRef.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectRef.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObjectRef.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObjectRef.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObjectRef.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        internal override bool IsEnabled { get { return enabledFlag; } }

        public bool enabled
        {
            get { return enabledFlag; }
            set {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObjectRef == null || destroyed || !gameObjectRef.activeInHierarchy) return;
                if (value && !enabledCalled) { enabledCalled = true; PlayerLoop.Send(this, "OnEnable"); }
                else if (!value && enabledCalled) { enabledCalled = false; PlayerLoop.Send(this, "OnDisable"); }
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && gameObjectRef != null && gameObjectRef.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>(); // stand-in

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (gameObjectRef == null || !gameObjectRef.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            coroutines.Add(c);
            PlayerLoop.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) c.Stop();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int readyFrame;
        internal float readyTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
            PlayerLoop.coroutines.Remove(this);
        }

        // stand-in: is it time to resume?
        internal bool Ready()
        {
            if (done) return false;
            if (Time.frameCount < readyFrame) return false;
            if (waitFor is WaitForSeconds) return Time.time >= readyTime;
            if (waitFor is Coroutine) return ((Coroutine)waitFor).done;
            if (waitFor is AsyncOperation) return ((AsyncOperation)waitFor).isDone;
            return true;
        }

        internal void Step()
        {
            waitFor = null;
            while (!done && stack.Count > 0) {
                IEnumerator e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
                waitFor = y;
                readyFrame = Time.frameCount + 1;
                if (y is WaitForSeconds) readyTime = Time.time + ((WaitForSeconds)y).seconds;
                return;
            }
            Stop();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Fixed at true in this stub, so a coroutine that yields any AsyncOperation resumes on the
        /// next frame; in Unity it stays false until the operation has finished.
        /// </summary>
        public bool isDone { get { return true; } }
    }
}
