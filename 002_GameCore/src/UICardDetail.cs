using UObject = UnityEngine.Object;
using Object = UnityEngine.Object; // 解决二义性
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UICardDetail : MonoBehaviour
    {
        public bool autoDestroy = false;
        public Vector3 startPos;
        public CardInfo card;
        public bool allowGlow;

        /// <summary>
        /// The popup is created inactive so every field is set before it is activated; startPos
        /// receives the given Position.
        /// </summary>
        public static UICardDetail Show(Component parent, Position pos, CardInfo card, bool allowGlow = false, System.Func<bool> checkToHide = null, bool autoDestroy = false)
        {
            // The popup is parented to the given component, its transform is reset, and it is
            // built from the "UI/CardDetail" resource.
            var ui = Util.CreateChildEntityInactive<UICardDetail>(parent, "UI/CardDetail");
            ui.transform.ResetTransform();
            ui.startPos = pos;
            ui.card = card;
            ui.allowGlow = allowGlow;
            ui.checkToHide = checkToHide;
            ui.autoDestroy = autoDestroy;
            ui.SetActive(true);
            return ui;
        }
        public System.Func<bool> checkToHide;
    }
}
