using UnityEngine;

namespace GameCore {
    /// <summary>
    /// 方向要始终**面向**主摄像机, 实际上是跟随摄像机, 即摄像机逆时针旋转角色模型也应逆时针旋转, 但操作起来比逆时针还要自然( 在前面的项目中, 某前辈是如此定义的 ), 某前辈说好就照着做了...
    /// </summary>
    public class CharacterModelBillboard : MonoBehaviour {
        /// <summary>
        /// The sign of X is flipped so the model mirrors; this field only sets the size.
        /// </summary>
        public float localScaleX = 2f;

        /// <summary>
        /// This runs in LateUpdate so the camera has already moved this frame before the model
        /// copies its rotation.
        /// </summary>
        void LateUpdate() {
            var t = transform;
            var cam = Util.GetWorldCamera();
            // The model copies the camera rotation instead of looking at it, so it stays parallel
            // to the view.
            t.eulerAngles = cam.transform.eulerAngles;

            //使角色处于一个特定的方向(这是在角色名字处于角色左边时, 名字颠倒的问题, 这个问题一直在最开头的作者的私人项目中没有解决, 很干扰)
            t.SetLocalScaleX(Vector3.Dot(t.parent.forward, cam.transform.right) < 0 ? -localScaleX : localScaleX);
        }
    }
}
