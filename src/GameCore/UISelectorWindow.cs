/*
 * Builds a selectable list window on top of UIWindow's staged Refresh. The constructor registers
 * handlers for the prepare-data, pre-refresh and refresh steps. The refresh step binds element,
 * HUD and custom-button rows from counts and named child prefabs, then regenerates the Confirm,
 * Cancel and Close buttons. Clicking an element toggles its index in selectedIndices, capped at
 * mustSelectCount, and refreshes again. Setting onConfirm enables selection and Confirm, onCancel
 * also enables Cancel, and without onConfirm only Close is shown.
 */
namespace GameCore
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.UI;

	public abstract class UISelectorWindow : UIWindow
	{
		/// <summary>
		/// Maximum number of selected indices, and also the count at or below which clicking a
		/// selected index will not deselect it; at 0 or less the Confirm button stays hidden.
		/// </summary>
		public int mustSelectCount = 1;
		public readonly List<int> selectedIndices = new List<int>();
		public int selectedIndex => selectedIndices.Count <= 0 ? -1 : selectedIndices.FirstOrDefault();

		public bool allowSelect => onConfirm != null;
		public bool allowCancel => onCancel != null;

		public bool allowCloseOnSubmit = true;
		public bool allowConfirmOnSelected = false;
		public System.Action onConfirm;
		public System.Action onCancel;


		#region 自定义方法
		public string title;
		private ComponentCache<Text> m_titleText;
		public Text titleText => this.FindChildCached("Title", ref m_titleText);

		private ComponentCache<Text> m_tipsText;
		public Text tipsText => this.FindChildCached("Tips", ref m_tipsText);


		private ComponentCache<RectTransform> m_CustomButtonGroup;
		public RectTransform customButtonGroup => this.FindChildCached("CustomButtonGroup", ref m_CustomButtonGroup);

		private ComponentCache<Button> m_customButtonPrefab;
		/// <summary>
		/// Looked up under customButtonGroup, so that group must exist; hudElementPrefab alone
		/// tolerates a missing group through its null check.
		/// </summary>
		public Button customButtonPrefab => customButtonGroup.FindChildCached("Prefab", ref m_customButtonPrefab);

		private ComponentCache<RectTransform> m_buttonGroup;
		public RectTransform buttonGroup => this.FindChildCached("ButtonGroup", ref m_buttonGroup);

		private ComponentCache<Button> m_buttonPrefab;
		public Button buttonPrefab => buttonGroup.FindChildCached("Prefab", ref m_buttonPrefab);


		private ComponentCache<RectTransform> m_elementGroup;
		public RectTransform elementGroup => this.FindChildCached("ElementGroup/Viewport/Content", ref m_elementGroup);

		private ComponentCache<RectTransform> m_elementPrefab;
		public RectTransform elementPrefab => elementGroup.FindChildCached("Prefab", ref m_elementPrefab);

		private ComponentCache<RectTransform> m_hudGroup;
		public RectTransform hudGroup => this.FindChildCached("HudGroup", ref m_hudGroup);

		private ComponentCache<RectTransform> m_hudElementPrefab;
		public RectTransform hudElementPrefab => hudGroup?.FindChildCached("Prefab", ref m_hudElementPrefab);
		public int customButtonElementCount = 0;
		public int hudElementCount = 0;

		public System.Action onPrepareData;
		public System.Action onPreRefresh;
		public System.Action onRefresh;

		/// <summary>
		/// Number of element rows bound on each refresh, 0 unless a subclass overrides it.
		/// </summary>
		public virtual int GetElementCount() => 0;
		public System.Action<RectTransform, int> onRefreshElement { get; set; }
		public System.Action<RectTransform, int> onRefreshHudElement { get; set; }

		public System.Action<RectTransform, int> onSelected { get; set; }


		public int customButtonCount = 0;
		public System.Action<Button, int> onRefreshCustomButton { get; set; }

		protected virtual void Confirm()
		{
			// Close runs first, so onConfirm already sees isOpened false, while the object itself
			// is destroyed only after Close's Disable animation.
			if (allowCloseOnSubmit) Close();
			onConfirm?.Invoke();
		}
		protected virtual void OnPrepareData() { }
		protected virtual void OnPreRefresh() { }
		protected virtual void OnRefreshElement(RectTransform e, int i) { }
		protected virtual void OnRefreshHudElement(RectTransform e, int i) { }
		/// <summary>
		/// Does nothing unless onConfirm is set; the handler is assigned, not added, so calling
		/// this on every refresh does not stack handlers.
		/// </summary>
		protected void RefreshElementClickEvent(RectTransform e, int i)
		{
			if (!this.allowSelect) return;

			e.GetOrAddComponent<UIPointerEventListener>().onPointerDown = evt =>
			{
				// With mustSelectCount 1 and [3] selected, clicking 3 keeps it selected, because
				// the count 1 is not above the cap.
				if (selectedIndices.Contains(i)) { if (selectedIndices.Count > mustSelectCount) selectedIndices.Remove(i); }
				else
				{
					selectedIndices.Add(i);
				}
				// With mustSelectCount 1 and [3] selected, clicking 5 gives [3,5], then the oldest
				// entry is dropped, leaving [5].
				if (selectedIndices.Count > mustSelectCount) selectedIndices.RemoveFirstElem();
				if (allowConfirmOnSelected)
				{
					Confirm();
				}
				// Rebuilding rebinds every row, so rows can redraw from the new selection.
				Refresh();
			};
		}
		#endregion



		#region 结构
		protected UISelectorWindow()
		{
			this[ResUIKeys.States.onPrepareData] += () =>
			{
				// The public callback runs before the virtual hook here; the pre-refresh step
				// below uses the opposite order.
				onPrepareData?.Invoke();
				OnPrepareData();
			};

			this[ResUIKeys.States.onPreRefresh] += () =>
			{
				OnPreRefresh();
				onPreRefresh?.Invoke();
			};

			this[ResUIKeys.States.OnRefresh] += () =>
			{
				// UIWindow.Refresh invokes the onRefreshValue set on each row after all steps have
				// run, so drawing sees final state.
				GetElementCount().For(i =>
				{
					Util.BindCardElement(this.elementGroup, this.elementPrefab, i, (e, i) =>
					{
						e.GetOrAddComponent<UIRecycledElement>().onRefreshValue = () =>
						{
							OnRefreshElement(e, i);
							onRefreshElement?.Invoke(e, i);
						};
					});
				});

				this.hudElementCount.For(i =>
				{
					Util.BindCardElement(this.hudGroup, this.hudElementPrefab, i, (e, i) =>
					{
						e.GetOrAddComponent<UIRecycledElement>().onRefreshValue = () =>
						{
							OnRefreshHudElement(e, i);
							onRefreshHudElement?.Invoke(e, i);
						};

					});
				});

				this.customButtonCount.For(i =>
				{
					Util.BindCardButton(this.customButtonGroup, this.customButtonPrefab, i, (e, i) =>
					{
						e.GetOrAddComponent<UIRecycledElement>().onRefreshValue = () =>
						{
							// Custom buttons have no virtual hook, only the onRefreshCustomButton
							// callback.
							onRefreshCustomButton?.Invoke(e, i);
						};
					});
				});

				// The Unity bool check skips windows without a Title child.
				if (titleText) titleText.text = this.title;

				this.buttonGroup.ForEachChild<Button>(e => e.gameObject.DestroyGameObject(),
				e => e == this.buttonPrefab);

				// A window that never requires a selection offers no Confirm button.
				var allowConfirm = mustSelectCount > 0;
				// Fixed slots 0, 1 and 2 hold Confirm, Cancel and Close; for example, onConfirm
				// set, onCancel null and mustSelectCount 1 shows only Confirm.
				new List<System.Action>
				{
					() =>
					{
						Util.BindCardButton(this.buttonGroup, this.buttonPrefab, 0, (e, i) =>
						{
							e.gameObject.SetActive(allowSelect && allowConfirm);
							e.GetOrAddComponent<UIRecycledElement>().onRefreshValue = e.BindAndRefresh(ResSpriteIcons.Confirm, "确认", () => this.Confirm());
						});
					},
					() =>
					{
						Util.BindCardButton(this.buttonGroup, this.buttonPrefab, 1, (e, i) =>
						{
							e.gameObject.SetActive(allowSelect && allowCancel);
							e.GetOrAddComponent<UIRecycledElement>().onRefreshValue = e.BindAndRefresh(ResSpriteIcons.Cancel, "取消", () =>
							{
								// Cancel always closes before invoking onCancel, regardless of
								// allowCloseOnSubmit.
								Close();
								onCancel?.Invoke();
							});
						});
					},
					() =>
					{
						Util.BindCardButton(this.buttonGroup, this.buttonPrefab, 2, (e, i) =>
						{
							e.gameObject.SetActive(!allowSelect);
							e.GetOrAddComponent<UIRecycledElement>().onRefreshValue = e.BindAndRefresh("关闭", () =>
							{
								Close();
							});
						});
					}

				}
				.ForEach(bind =>
				{ bind(); });
			};


		}




		#endregion
	}
}
