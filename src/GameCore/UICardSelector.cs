/*
 * Lists a set of cards as selectable elements of a UISelectorWindow. The static Show overloads set
 * the cards, title, selection count and confirm callback. The base window then asks for the
 * element count and redraws each element through OnRefreshElement. Pressing and holding a card
 * opens a UICardDetail popup for it, starting at that element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace GameCore
{
    public class UICardSelector : UISelectorWindow
    {
        #region 成员

        public IList<CardInfo> cards;

        public override int GetElementCount()
        {
            // A null list shows no elements.
            return cards?.Count ?? 0;
        }

        protected override void OnPrepareData()
        {
            base.OnPrepareData();

            if (tipsText) tipsText.text = "提示：长按卡片可以查看详细".Localize();
        }

        protected override void OnRefreshElement(RectTransform e, int i)
        {
            var card = cards.Elem(i);
            var selected = selectedIndices.Contains(i);
            // The selection state is passed as the third flag, the same slot UICardDetail fills
            // with allowGlow.
            card.RefreshUICardInfo(e, false, selected);

            // Unselected cards are grayed only while selection is allowed; otherwise every card
            // stays white.
            e.Find("Front").SetChildrenCanvasRendererColor(selected || (!allowSelect) ? Color.white : Color.gray);
            
            RefreshElementClickEvent(e, i);

            // Assigning the handler replaces the one set by an earlier refresh of this element
            // instead of adding to it.
            e.GetOrAddComponent<UIPointerEventListener>().onPointerDownDelayed = evt =>
            {
                UICardDetail.Show(Util.GetCurSceneCanvas(), e, card);
            };
        }

        public static UICardSelector Show(IEnumerable<CardInfo> cardList, string title, Action<UICardSelector> onConfirm)
        {
            return Util.ShowUIWindow<UICardSelector>(w =>
            {
                w.cards = cardList.ToList();
                w.title = title;
                w.mustSelectCount = 1;
                // The callback receives the window itself, so the caller reads the chosen cards
                // from it.
                w.onConfirm = () => onConfirm?.Invoke(w);
            });
        }

        public static UICardSelector Show(IEnumerable<CardInfo> cardList, string title, int mustSelectCount, Action<UICardSelector> onConfirm)
        {
            return Util.ShowUIWindow<UICardSelector>(w =>
            {
                w.cards = cardList.ToList();
                w.title = title;
                w.mustSelectCount = mustSelectCount;
                w.onConfirm = () => onConfirm?.Invoke(w);
            });
        }

        #endregion
    }
}
