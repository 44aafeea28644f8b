/*
 * Provides event wrappers holding one synchronous multicast listener and one task-returning
 * callback, in versions taking zero to three arguments. Listeners are added, removed or replaced
 * only on the synchronous side; the task callback is set only at construction, either directly or
 * through an implicit conversion from a Func. Invoke runs the action first and then starts the
 * task without waiting for it, while InvokeTask runs the action and then awaits the task. Implicit
 * conversions let a plain delegate be assigned where an event is expected and let the action be
 * read back out.
 */
using System;
using System.Threading.Tasks;

namespace GameCore
{
    [System.Serializable]
    public class TELVIRIXEventBase
    {
    }

    [System.Serializable]
    public class TELVIRIXEvent : TELVIRIXEventBase
    {
        /// <summary>
        /// Multicast delegate built up by AddListener; it becomes null once every listener has been
        /// removed.
        /// </summary>
        internal Action action;
        /// <summary>
        /// Set only by the constructor or the implicit conversion from Func&lt;Task&gt;; the
        /// listener methods never touch it.
        /// </summary>
        internal Func<Task> task;

        public TELVIRIXEvent()
        {
        }

        public TELVIRIXEvent(Func<Task> task)
        {
            this.task = task;
        }

        public TELVIRIXEvent(Action action)
        {
            this.action = action;
        }

        /// <summary>
        /// Replaces every listener added so far; passing null clears them all.
        /// </summary>
        public void SetListener(Action action)
        {
            this.action = action;
        }

        public void AddListener(Action action)
        {
            this.action += action;
        }

        /// <summary>
        /// Removes the last matching occurrence of the delegate; removing one that was never added
        /// leaves the list unchanged.
        /// </summary>
        public void RemoveListener(Action action)
        {
            this.action -= action;
        }

        /// <summary>
        /// The Task returned by task is discarded, so this returns as soon as the callback reaches
        /// its first await and exceptions raised inside that Task are not seen here.
        /// </summary>
        public void Invoke()
        {
            if (action != null)
                action();

            if (task != null)
                task();
        }

        /// <summary>
        /// Awaits the task after the action has finished, so callers can wait for the asynchronous
        /// part; with no task it completes as soon as the action returns.
        /// </summary>
        public async Task InvokeTask()
        {
            if (action != null)
                action();

            if (task != null)
                await task();
        }

        public static implicit operator TELVIRIXEvent(Action action)
        {
            return new TELVIRIXEvent(action);
        }

        public static implicit operator TELVIRIXEvent(Func<Task> task)
        {
            return new TELVIRIXEvent(task);
        }

        /// <summary>
        /// Returns only the action side, which is null if the event was built from a task; a null
        /// evt throws NullReferenceException.
        /// </summary>
        public static implicit operator Action(TELVIRIXEvent evt)
        {
            return evt.action;
        }

        public static implicit operator Func<Task>(TELVIRIXEvent evt)
        {
            return evt.task;
        }

        /// <summary>
        /// Reports "Action" whenever an action is set even if a task is also set, "Task" when only
        /// a task is set, and "null" when neither is.
        /// </summary>
        public override string ToString()
        {
            return $"[GameEvent({(action == null ? task == null ? "null" : "Task" : "Action")})]";
        }
    }

    /// <summary>
    /// Same contract as the argument-free version with one argument passed to both callbacks; its
    /// fields are private and there is no conversion back to a Func.
    /// </summary>
    [System.Serializable]
    public class TELVIRIXEvent<T1> : TELVIRIXEventBase
    {
        Action<T1> action;
        Func<T1, Task> task;

        public TELVIRIXEvent()
        {
        }

        public TELVIRIXEvent(Func<T1, Task> task)
        {
            this.task = task;
        }

        public TELVIRIXEvent(Action<T1> action)
        {
            this.action = action;
        }
        public void SetListener(Action<T1> action)
        {
            this.action = action;
        }

        public void AddListener(Action<T1> action)
        {
            this.action += action;
        }

        public void RemoveListener(Action<T1> action)
        {
            this.action -= action;
        }

        public void Invoke(T1 arg1)
        {
            if (action != null)
                action(arg1);

            // The argument reaches the task too, but its Task is not awaited here; use InvokeTask
            // to wait for it.
            if (task != null)
                task(arg1);
        }

        public async Task InvokeTask(T1 arg1)
        {
            if (action != null)
                action(arg1);

            if (task != null)
                await task(arg1);
        }

        public static implicit operator TELVIRIXEvent<T1>(Action<T1> action)
        {
            return new TELVIRIXEvent<T1>(action);
        }

        public static implicit operator TELVIRIXEvent<T1>(Func<T1, Task> task)
        {
            return new TELVIRIXEvent<T1>(task);
        }

        public static implicit operator Action<T1>(TELVIRIXEvent<T1> evt)
        {
            return evt.action;
        }

        public override string ToString()
        {
            return $"[GameEvent({(action == null ? task == null ? "null" : "Task" : "Action")})]";
        }
    }

    /// <summary>
    /// Two-argument form; both arguments are passed to both callbacks in the order received.
    /// </summary>
    [System.Serializable]
    public class TELVIRIXEvent<T1, T2> : TELVIRIXEventBase
    {
        Action<T1, T2> action;
        Func<T1, T2, Task> task;

        public TELVIRIXEvent()
        {
        }

        public TELVIRIXEvent(Func<T1, T2, Task> task)
        {
            this.task = task;
        }

        public TELVIRIXEvent(Action<T1, T2> action)
        {
            this.action = action;
        }
        public void SetListener(Action<T1, T2> action)
        {
            this.action = action;
        }

        public void AddListener(Action<T1, T2> action)
        {
            this.action += action;
        }

        public void RemoveListener(Action<T1, T2> action)
        {
            this.action -= action;
        }

        public void Invoke(T1 arg1, T2 arg2)
        {
            if (action != null)
                action(arg1, arg2);

            if (task != null)
                task(arg1, arg2);
        }

        public async Task InvokeTask(T1 arg1, T2 arg2)
        {
            if (action != null)
                action(arg1, arg2);

            // Runs only after every synchronous listener has returned.
            if (task != null)
                await task(arg1, arg2);
        }

        public static implicit operator TELVIRIXEvent<T1, T2>(Action<T1, T2> action)
        {
            return new TELVIRIXEvent<T1, T2>(action);
        }

        public static implicit operator TELVIRIXEvent<T1, T2>(Func<T1, T2, Task> task)
        {
            return new TELVIRIXEvent<T1, T2>(task);
        }

        public static implicit operator Action<T1, T2>(TELVIRIXEvent<T1, T2> evt)
        {
            return evt.action;
        }

        public override string ToString()
        {
            return $"[GameEvent({(action == null ? task == null ? "null" : "Task" : "Action")})]";
        }
    }

    /// <summary>
    /// Three-argument form with the same ordering: listeners first, then the task.
    /// </summary>
    [System.Serializable]
    public class TELVIRIXEvent<T1, T2, T3> : TELVIRIXEventBase
    {
        Action<T1, T2, T3> action;
        Func<T1, T2, T3, Task> task;

        public TELVIRIXEvent()
        {
        }

        public TELVIRIXEvent(Func<T1, T2, T3, Task> task)
        {
            this.task = task;
        }

        public TELVIRIXEvent(Action<T1, T2, T3> action)
        {
            this.action = action;
        }
        public void SetListener(Action<T1, T2, T3> action)
        {
            this.action = action;
        }

        public void AddListener(Action<T1, T2, T3> action)
        {
            this.action += action;
        }

        public void RemoveListener(Action<T1, T2, T3> action)
        {
            this.action -= action;
        }

        public void Invoke(T1 arg1, T2 arg2, T3 arg3)
        {
            if (action != null)
                action(arg1, arg2, arg3);

            if (task != null)
                task(arg1, arg2, arg3);
        }

        public async Task InvokeTask(T1 arg1, T2 arg2, T3 arg3)
        {
            if (action != null)
                action(arg1, arg2, arg3);

            if (task != null)
                await task(arg1, arg2, arg3);
        }

        public static implicit operator TELVIRIXEvent<T1, T2, T3>(Action<T1, T2, T3> action)
        {
            return new TELVIRIXEvent<T1, T2, T3>(action);
        }

        public static implicit operator TELVIRIXEvent<T1, T2, T3>(Func<T1, T2, T3, Task> task)
        {
            return new TELVIRIXEvent<T1, T2, T3>(task);
        }

        /// <summary>
        /// As in the other forms, reading the action out of a null event throws and a task-only
        /// event yields null.
        /// </summary>
        public static implicit operator Action<T1, T2, T3>(TELVIRIXEvent<T1, T2, T3> evt)
        {
            return evt.action;
        }

        public override string ToString()
        {
            return $"[GameEvent({(action == null ? task == null ? "null" : "Task" : "Action")})]";
        }
    }
}
