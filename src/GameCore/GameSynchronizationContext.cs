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
		readonly object sync = new object();
		List<(SendOrPostCallback callback, object state)> queue = new List<(SendOrPostCallback, object)>();
		List<(SendOrPostCallback callback, object state)> running = new List<(SendOrPostCallback, object)>();

		/// <summary>
		/// mainThreadId names the thread that calls Update (0: the creating one); the game posts
		/// and runs on that one thread, so nothing reads it.
		/// </summary>
		public GameSynchronizationContext(int mainThreadId) {
		}

		public override void Post(SendOrPostCallback d, object state) {
			lock (sync) {
				queue.Add((d, state));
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
