using System;
using System.Collections;
using UnityEngine;

namespace GameCore {
	/// <summary>
	/// Small coroutines started on a host behaviour; they stop with the host.
	/// </summary>
	public static class CoroutineExtension {
		/// <summary>
		/// Runs action after the given seconds of scaled time.
		/// </summary>
		public static Coroutine StartWaitForSeconds(this MonoBehaviour host, float seconds, Action action) {
			return host.StartCoroutine(WaitForSeconds(seconds, action));
		}

		static IEnumerator WaitForSeconds(float seconds, Action action) {
			yield return new WaitForSeconds(seconds);
			action?.Invoke();
		}

		/// <summary>
		/// Calls setter with a value going linearly from from to to over duration, adding
		/// deltaTime() to the elapsed time each frame; it ends with setter(to) and then onFinish.
		/// A duration of zero or less finishes at once.
		/// </summary>
		public static Coroutine StartAnimateFloat(this MonoBehaviour host, float from, float to, float duration, Func<float> deltaTime, Action<float> setter, Action onFinish) {
			return host.StartCoroutine(AnimateFloat(from, to, duration, deltaTime, setter, onFinish));
		}

		static IEnumerator AnimateFloat(float from, float to, float duration, Func<float> deltaTime, Action<float> setter, Action onFinish) {
			for (var elapsed = 0f; elapsed < duration; elapsed += deltaTime()) {
				setter(Mathf.Lerp(from, to, elapsed / duration));
				yield return null;
			}
			setter(to);
			onFinish?.Invoke();
		}

		/// <summary>
		/// Stops the coroutine on host; a null coroutine (none started yet) or a gone host is
		/// ignored.
		/// </summary>
		public static void Stop(this Coroutine coroutine, MonoBehaviour host) {
			if (coroutine != null && host) host.StopCoroutine(coroutine);
		}
	}
}
