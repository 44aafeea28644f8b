namespace GameCore
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Window base: opening plays a sound and refreshes; closing blocks input, plays the Disable
	/// animation, then destroys the object.
	/// </summary>
	public class UIWindow : Entity
	{
		public UIWindow()
		{
		}
		public RawImage backScreenImage => this.FindChildCached("BackScreen", ref this.m_backScreenImage);
		private ComponentCache<RawImage> m_backScreenImage;
		private RenderTexture backScreenTex;
		/// <summary>
		/// 播放打开声音
		/// </summary>
		public bool allowOpenSound = true;
		/// <summary>
		/// 播放关闭声音
		/// </summary>
		public bool allowCloseSound = true;

		protected override void Awake()
		{
			base.Awake();
			// backScreenTex is returned to the temporary texture pool when the object is
			// destroyed.
			this.GetOrAddComponent<OnDestroyListener>().SetListener("ReleaseBackScreenTex", () =>
			{
				RenderTexture.ReleaseTemporary(backScreenTex);
			});
		}

		public bool isOpened { get; private set; }

		public virtual void Open()
		{
			this.BeforeOpen();
			if (allowOpenSound) Util.PlaySound("WindowOpen");
			this.SetActive(true);
			this.isOpened = true;
			this.Refresh();
		}



		public virtual async void Close()
		{
			this.isOpened = false;
			// Turning off raycast targets stops clicks during the closing animation from reaching
			// buttons again.
			this.GetComponentsInChildren<Graphic>().Foreach(x => x.raycastTarget = false);
			if (allowCloseSound) Util.PlaySound("WindowClose");
			await this.PlayAnim("Disable");
			// Runs only after the Disable animation finishes, since Close is async void and
			// callers do not wait for it.
			this.DestroyGameObject();
		}

		public virtual void Refresh() { }

	}

	public static class UIWindowExtension
	{
		public static bool IsNullOrClosed(this UIWindow window)
		{
			return window == null;
		}
	}
}
