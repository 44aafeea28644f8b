/*
 * Shows one ground cursor at a given point, placed under the scene environment object. The cursor
 * is created on first use and reused after that. UpdateDrawer gets one callback that shows it and
 * one that hides it.
 */
using UnityEngine;

namespace GameCore {
    /// <summary>
    /// 玩家对地面指针进行交互时, 显示目标位置的对像, 在地面的反面倒贴
    /// </summary>
    public class GroundCursor : MonoBehaviour {
        /// <summary>
        /// 显示指针的对像
        /// </summary>
        private static GroundCursor main;
        /// <summary>
        /// 绘制指针位置和显示对像
        /// </summary>
        /// <param name="pos"></param>
        public static void Draw(Vector3 pos) {
            var r = main ? main : main = Util.CreateChildEntity<GroundCursor>(Util.sceneEnv);
            // The 0.02 lift keeps the cursor just above the ground so it is not buried in it.
            r.transform.position = pos + Vector3.up * 0.02f;
            r.transform.localEulerAngles = new Vector3(90, 0, 0);
            r.UpdateDrawer("Draw", () => {
                r.SetActive(true);
            }, () => {
                r.SetActive(false);
            });
        }

    }
}
