/*
 * Attaches a continuation that runs only when the task faults and logs every flattened inner
 * exception to the Unity console; the returned task is the continuation, not the original.
 */
using System;
using System.Threading.Tasks;

namespace GameCore
{
    public static class TaskExtension
    {
        public static Task AllowLogExceptions(this Task task)
        {
            return task.ContinueWith(t =>
            {
                var aggregateException = t.Exception.Flatten();
                foreach (var ex in aggregateException.InnerExceptions)
                {
                    UnityEngine.Debug.LogException(ex);
                }
            },
                TaskContinuationOptions.OnlyOnFaulted |
                TaskContinuationOptions.NotOnCanceled);
        }
    }
}
