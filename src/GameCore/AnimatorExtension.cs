using System;
using UnityEngine;

namespace GameCore {
	/// <summary>
	/// Name-based checks on an Animator; each is safe on a missing Animator, which then has no
	/// parameters or states.
	/// </summary>
	public static class AnimatorExtension {
		public static bool HasParameter(this Animator animator, string name) {
			return animator && Array.Exists(animator.parameters, p => p.name == name);
		}

		/// <summary>
		/// Whether the base layer has a state of that name.
		/// </summary>
		public static bool HasState(this Animator animator, string stateName) {
			return animator && animator.HasState(0, Animator.StringToHash(stateName));
		}

		public static void SetTriggerIfExists(this Animator animator, string name) {
			if (animator.HasParameter(name)) animator.SetTrigger(name);
		}
	}
}
