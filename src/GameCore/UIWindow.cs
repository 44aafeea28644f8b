namespace GameCore
{
	using System.Collections.Generic;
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

		/// <summary>
		/// Puts a blurred copy of the screen behind the window, in the BackScreen image if the
		/// window has one.
		/// </summary>
		private void BeforeOpen()
		{
			if (!backScreenImage) return;
			backScreenTex = Util.CreateBlurredTexFromScreen();
			backScreenImage.texture = backScreenTex;
		}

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

		private readonly Dictionary<ResUIKeys.States, System.Action> states = new Dictionary<ResUIKeys.States, System.Action>();

		/// <summary>
		/// The actions run at one step of Refresh; subclasses add theirs with +=.
		/// </summary>
		public System.Action this[ResUIKeys.States state]
		{
			get { return states.TryGetValue(state, out var action) ? action : null; }
			set { states[state] = value; }
		}

		/// <summary>
		/// Rebuilds the window: what the last refresh generated (AddWindow* content, buttons under
		/// baseRectTransform) is removed, onPrepareData, onPreRefresh and OnRefresh run in this
		/// order, elements they did not bind again are hidden, and the bound ones run their
		/// onRefreshValue.
		/// </summary>
		public virtual void Refresh()
		{
			windowContent.ForEach(x => { x.SetActive(false); Destroy(x); });
			windowContent.Clear();
			if (baseRectTransform) baseRectTransform.GetChildren().Foreach(x => { x.SetActive(false); Destroy(x.gameObject); });

			var elements = GetComponentsInChildren<UIRecycledElement>(true);
			elements.Foreach(x => x.isBound = false);
			this[ResUIKeys.States.onPrepareData]?.Invoke();
			this[ResUIKeys.States.onPreRefresh]?.Invoke();
			this[ResUIKeys.States.OnRefresh]?.Invoke();
			elements.Foreach(x => { if (x && !x.isBound) x.SetActive(false); });
			GetComponentsInChildren<UIRecycledElement>().Foreach(x => x.onRefreshValue?.Invoke());
		}

		#region 窗口内容
		private readonly List<GameObject> windowContent = new List<GameObject>();

		public RectTransform rectTransform => transform as RectTransform;

		private ComponentCache<RectTransform> m_baseRectTransform;
		/// <summary>
		/// The "Base" child, which holds the buttons a refresh generates (Util.AddButton).
		/// </summary>
		public RectTransform baseRectTransform => this.FindChildCached("Base", ref m_baseRectTransform);

		private ComponentCache<Text> m_textComponent;
		/// <summary>
		/// The window's own text, the "Text" child.
		/// </summary>
		public Text textComponent => this.FindChildCached("Text", ref m_textComponent);

		/// <summary>
		/// The context the window's resources are read from: the window itself, through Res.
		/// </summary>
		public UIWindow switchContext => this;

		public string GetGameResourceText(string id) => Res.GetText(id);

		public T GetGameResource<T>(string id) where T : Object => Resources.Load<T>(id);

		private RectTransform scrollContent => GetComponentInChildren<ScrollRect>()?.content ?? baseRectTransform;

		private T AddWindowContent<T>(string resName, Component parent) where T : Component
		{
			var x = Util.CreateFromRes<T>(resName, parent);
			windowContent.Add(x.gameObject);
			return x;
		}

		/// <summary>
		/// A line of rich text at the end of the window's scroll content.
		/// </summary>
		public void AddWindowScrollText(string richText)
		{
			AddWindowContent<Text>("Entity/UI/WindowText", scrollContent).text = richText;
		}

		/// <summary>
		/// A row showing the info's text (its ToString) under parent: the row root carries a
		/// disabled Image and an Outline, its "Text" child the text.
		/// </summary>
		public RectTransform AddWindowObjInfo(ObjInfo info, bool richText, RectTransform parent)
		{
			var row = AddWindowContent<RectTransform>("Entity/UI/WindowObjInfo", parent);
			var text = row.FindChild<Text>("Text");
			text.supportRichText = richText;
			text.text = info.ToString();
			return row;
		}

		/// <summary>
		/// A message line at the end of the scroll content; clicking it runs clickEvent.
		/// </summary>
		public void AddWindowMessage(string text, System.Action clickEvent = null)
		{
			var message = AddWindowContent<Text>("Entity/UI/WindowText", scrollContent);
			message.text = text;
			if (clickEvent != null) message.GetOrAddComponent<Button>().onClick.AddListener(() => clickEvent());
		}
		#endregion

	}

	public static class UIWindowExtension
	{
		public static bool IsNullOrClosed(this UIWindow window)
		{
			// A closing window still exists until its Disable animation ends, but is closed.
			return window == null || !window.isOpened;
		}
	}
}
