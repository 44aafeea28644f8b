using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace GameCore {
	/// <summary>
	/// Runs the continuations of every await on the main thread, one batch per frame: Update()
	/// runs only what was queued before the call, so a continuation that awaits again resumes on
	/// the next frame rather than looping within this one.
	/// </summary>
	public class GameSynchronizationContext : SynchronizationContext {
		readonly int mainThreadId;
		readonly object sync = new object();
		List<(SendOrPostCallback callback, object state)> queue = new List<(SendOrPostCallback, object)>();
		List<(SendOrPostCallback callback, object state)> running = new List<(SendOrPostCallback, object)>();

		/// <summary>
		/// mainThreadId is the managed id of the thread that calls Update; 0 takes the creating
		/// thread.
		/// </summary>
		public GameSynchronizationContext(int mainThreadId) {
			this.mainThreadId = mainThreadId != 0 ? mainThreadId : Thread.CurrentThread.ManagedThreadId;
		}

		public override void Post(SendOrPostCallback d, object state) {
			lock (sync) {
				queue.Add((d, state));
			}
		}

		/// <summary>
		/// Runs at once on the main thread; from another thread it is queued and waited for.
		/// </summary>
		public override void Send(SendOrPostCallback d, object state) {
			if (Thread.CurrentThread.ManagedThreadId == mainThreadId) {
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim()) {
				Post(s => { try { d(s); } finally { done.Set(); } }, state);
				done.Wait();
			}
		}

		public void Update() {
			lock (sync) {
				(queue, running) = (running, queue);
			}
			foreach (var (callback, state) in running) {
				// One failing continuation is logged and does not stop the rest of the batch.
				try {
					callback(state);
				} catch (System.Exception e) {
					Debug.LogException(e);
				}
			}
			running.Clear();
		}
	}
}
