/*
 * Fills a card prefab's UI from a CardInfo. Typed properties look up the prefab's parts by path,
 * each passing its own ComponentCache field by ref to FindChildCached. Refresh then writes the
 * card's name, text, sprites, cost and fill bars into those parts. Every part except Front and
 * Back is looked up under Front, so the face parts are reached through the front side whether or
 * not it is shown. Refresh can be called again on the same object to redraw it for another card or
 * for the other side.
 */
using System;
using UObject = UnityEngine.Object;
using Object = UnityEngine.Object; // 解决二义性
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UICardInfo : MonoBehaviour
    {
        #region 组件实现
        /// <summary>
        /// Each property below has its own cache field, handed by ref to FindChildCached and used
        /// by that property alone.
        /// </summary>
        ComponentCache<RectTransform> m_front;
        ComponentCache<RectTransform> m_back;
        ComponentCache<Image> m_bg;
        ComponentCache<Text> m_title;
        ComponentCache<Text> m_description;
        ComponentCache<RectTransform> m_range;
        ComponentCache<Image> m_rangeFill;
        ComponentCache<RectTransform> m_spreadRadius;
        ComponentCache<Image> m_spreadRadiusFill;
        ComponentCache<Image> m_art;
        ComponentCache<Text> m_energyReq;
        ComponentCache<Image> m_glow;
        ComponentCache<RectTransform> m_descriptionExtendRect;
        public RectTransform front
        {
            get
            {
                return this.FindChildCached("Front", ref m_front);
            }
        }
        public RectTransform back
        {
            get
            {
                return this.FindChildCached("Back", ref m_back);
            }
        }
        public Image bg
        {
            get
            {
                return front.FindChildCached("BG", ref m_bg);
            }
        }
        public Text title
        {
            get
            {
                return front.FindChildCached("Title", ref m_title);
            }
        }
        public Text description
        {
            get
            {
                return front.FindChildCached("Description/Text", ref m_description);
            }
        }
        public RectTransform range
        {
            get
            {
                return front.FindChildCached("Range", ref m_range);
            }
        }
        public Image rangeFill
        {
            get
            {
                return front.FindChildCached("Range/Fill", ref m_rangeFill);
            }
        }
        public RectTransform spreadRadius
        {
            get
            {
                return front.FindChildCached("SpreadRadius", ref m_spreadRadius);
            }
        }
        public Image spreadRadiusFill
        {
            get
            {
                return front.FindChildCached("SpreadRadius/Fill", ref m_spreadRadiusFill);
            }
        }
        public Image art
        {
            get
            {
                return front.FindChildCached("Art", ref m_art);
            }
        }
        public Text energyReq
        {
            get
            {
                return front.FindChildCached("EnergyReq", ref m_energyReq);
            }
        }
        public Image glow
        {
            get
            {
                return front.FindChildCached("Glow", ref m_glow);
            }
        }
        public RectTransform descriptionExtendRect
        {
            get
            {
                return front.FindChildCached("DescriptionExtendRect", ref m_descriptionExtendRect);
            }
        }
        #endregion

        /// <summary>
        /// The fills show range and spread radius as a part of this many tiles.
        /// </summary>
        const float maxFillTiles = 10;

        /// <summary>
        /// Draws the card's face, or only its back when showBack; the glow shows when showGlow.
        /// Range and spread radius are hidden when the card has none.
        /// </summary>
        public void Refresh(CardInfo card, bool showBack, bool showGlow)
        {
            // Exactly one side is active: the front when showBack is false, the back when it is
            // true.
            front.SetActive(!showBack);
            back.SetActive(showBack);
            // While the back shows, the face keeps whatever it held before; it is rewritten only
            // when the front is drawn.
            if (showBack) return;

            // Cards flagged uiUseSmallBackground take the small background sprite, and all others
            // take the regular one.
            bg.SetSprite(card.uiUseSmallBackground ? card.uiCardSmallBackgroundSprite : card.uiCardBackgroundSprite);
            title.text = card.displayName;
            description.text = card.description;
            art.SetSprite(card.uiArtSprite);
            energyReq.text = card.energyReq.ToString();
            // A range of zero or less hides the whole range bar.
            range.SetActive(card.range > 0);
            // The fill is range over ten tiles, so range 3 gives 0.3. Because maxFillTiles is a
            // float constant, the division does not truncate. Range 12 gives a full bar, since
            // Image clamps fillAmount to 0..1. The fill image is touched only when it exists.
            if (rangeFill) rangeFill.fillAmount = card.range / maxFillTiles;
            spreadRadius.SetActive(card.spreadRadius > 0);
            // Spread radius follows the same rule: a radius of 5 fills half the bar.
            if (spreadRadiusFill) spreadRadiusFill.fillAmount = card.spreadRadius / maxFillTiles;
            // The glow sprite is set even when the glow stays hidden, so showGlow alone decides
            // whether it is visible.
            glow.SetSprite(card.uiCardGlowSprite);
            glow.SetActive(showGlow);
        }
    }
}
