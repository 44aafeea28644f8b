using UObject = UnityEngine.Object;
using Object = UnityEngine.Object; // 解决二义性
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameCore
{
    public class UICardDetail : MonoBehaviour, IPointerClickHandler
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

        ComponentCache<RectTransform> m_cardRect;
        /// <summary>
        /// The large card face, the "Card" child; the popup root behind it takes the clicks.
        /// </summary>
        public RectTransform cardRect => this.FindChildCached("Card", ref m_cardRect);

        /// <summary>
        /// Shown by Show once the fields are set: the card is drawn and starts at startPos.
        /// </summary>
        void OnEnable()
        {
            card.RefreshUICardInfo(cardRect, false, allowGlow);
            cardRect.position = startPos;
        }

        void Update()
        {
            // The card slides from where it was pressed to its place in the popup.
            cardRect.localPosition = Vector3.Lerp(cardRect.localPosition, Vector3.zero, Time.deltaTime * 10);
            if (checkToHide != null && checkToHide()) Hide();
        }

        public void OnPointerClick(PointerEventData e) => Hide();

        /// <summary>
        /// Hidden, or destroyed when autoDestroy.
        /// </summary>
        void Hide()
        {
            if (autoDestroy) this.DestroyGameObject();
            else this.SetActive(false);
        }
    }
}
