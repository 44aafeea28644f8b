namespace GameCore {
	/// <summary>
	/// Keys of the UI framework.
	/// </summary>
	public static class ResUIKeys {
		/// <summary>
		/// The steps of UIWindow.Refresh, run in this order; each is an action reached through
		/// the window's indexer, e.g. this[ResUIKeys.States.OnRefresh] += ...
		/// </summary>
		public enum States {
			onPrepareData,
			onPreRefresh,
			OnRefresh,
		}
	}
}
