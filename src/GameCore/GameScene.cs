/*
 * Base scene component that builds its cameras, finds its canvas and sets up scene data when it
 * wakes, and leaves the rest to subclasses through virtual hooks. Awake runs the setup steps in a
 * fixed order: UI camera, world camera, canvas, then environment. Exit hides the scene behind a
 * fade, and while it is covered calls BeforeExit and then sceneInfo.loadNextScene. Subclasses
 * choose the next scene by assigning that delegate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace GameCore
{
    /// <summary>
    /// 游戏场景
    /// </summary>
    public class GameScene : MonoBehaviour
    {
        /// <summary>
        /// One value serves as both the fade duration and the time the EventSystem stays disabled,
        /// so input comes back about when the fade-in ends.
        /// </summary>
        const float fadeTime = 0.2f;

        /// <summary>
        /// Passed by ref to FindChildCached so the child lookup can be kept between property reads.
        /// </summary>
        ComponentCache<RectTransform> m_backScreenPointerChecker;
        /// <summary>
        /// 背景屏幕点击检查：可以用来检测用户是否正在点击屏幕背景（没有点击 UI）
        /// </summary>
        public RectTransform backScreenPointerChecker { get => canvas?.FindChildCached("BackScreenPointerChecker", ref m_backScreenPointerChecker); }

        Canvas m_canvas; // 当前场景画布
        public Camera uiCamera; // 当前场景画布使用的摄像机
        public Camera worldCamera; // 当前场景的世界物体使用的摄像机，默认和 uiCamera 是同一个

        public Canvas canvas { get => m_canvas; private set => m_canvas = value; }

        /// <summary>
        /// 场景数据
        /// </summary>
        public SceneEnvironment env;

        SceneInfo m_sceneInfo; // 场景配置信息
        public SceneInfo sceneInfo { get => m_sceneInfo; internal set => m_sceneInfo = value; }

        public string id { get => sceneInfo.id; }

        protected virtual void Awake()
        {
            // The UI camera has to exist first, because InitWorldCamera aliases it and InitCanvas
            // assigns it to the canvas.
            InitUICamera();
            InitWorldCamera();

            InitCanvas();

            InitEnv();
        }

        protected virtual void InitUICamera()
        {
            this.uiCamera = Util.CreateChildEntity<Camera>(this, "UICamera");
            // Pulls the camera 5 units back along local Z from the scene root.
            this.uiCamera.transform.localPosition -= Vector3.forward * 5;
        }

        protected virtual void InitWorldCamera()
        {
            // Unless a subclass overrides this, world and UI share one camera, so the clear flag
            // set here also applies to the UI camera.
            this.worldCamera = this.uiCamera;
            this.worldCamera.clearFlags = CameraClearFlags.Color;
        }

        protected virtual void InitEnv()
        {
        }

        protected virtual void InitCanvas()
        {
            canvas = this.FindChild<Canvas>("Canvas");

            // With no child named "Canvas", canvas stays null, this setup is skipped, and
            // backScreenPointerChecker returns null through its ?. access.
            if (canvas)
            {
                canvas.worldCamera = this.uiCamera; // 设置画布摄像机
                canvas.sortingLayerName = "UI"; // 设置渲染层名称
            }
        }

        protected virtual void Start()
        {
        }

        protected virtual void BeforeExit()
        {

        }

        /// <summary>
        /// async void, so callers cannot await the exit; the scene switch happens inside the faded
        /// section.
        /// </summary>
        public virtual async void Exit()
        {
            await DoActionWithFade(() =>
            {
                BeforeExit();
                sceneInfo?.loadNextScene?.Invoke();
            });
        }

        /// <summary>
        /// Input is disabled, then the fade-in is awaited so the action runs while the screen is
        /// covered. The fade-out is started but not awaited, so the returned task completes before
        /// the fade-out finishes.
        /// </summary>
        protected async Task DoActionWithFade(Action action)
        {
            DisableForSeconds(EventSystem.current, fadeTime);
            await Util.FadeIn(fadeTime);
            if (action != null)
                action();
            Util.FadeOut(fadeTime);
        }

        public virtual void Unload()
        {
            this.DestroyImmediateGameObject();
        }

        /// <summary>
        /// Disables the component at once and registers a timed updater under the key
        /// "DisableForSeconds" whose end callback enables it again after sec seconds.
        /// </summary>
        static void DisableForSeconds(MonoBehaviour comp, float sec)
        {
            comp.enabled = false;
            Util.SetUpdaterForSeconds(comp, "DisableForSeconds", sec, null, () => comp.enabled = true);
        }
    }
}
