/*
 * Keeps a character's head-up display in step with that character: hp, energy and stamina bars
 * with "cur/max" text, a row of buff icons, and warning cards for the hand of an AI-driven
 * character with a range preview around it. OnEnable forces a full redraw, and LateUpdate redraws
 * each frame only the parts whose values report a change, through "up to date for this UI" flags
 * keyed by this hud or by a group transform. A change of the player character's phase marks buffs
 * and warnings for redraw. Child elements are looked up by name once and kept in ComponentCache
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace GameCore
{
    public partial class UICharacterHud : MonoBehaviour
    {
        /// <summary>
        /// UpdateWorldUI reads this without a null check, so it must be assigned before the hud is
        /// enabled.
        /// </summary>
        public Character cha;

        private ComponentCache<Canvas> m_canvas;
        public Canvas canvas => this.GetCompCached(ref m_canvas);

        private ComponentCache<Slider> m_hpBar;
        public Slider hpBar => this.FindChildCached("HpBar", ref m_hpBar);

        private ComponentCache<Slider> m_energyBar;
        public Slider energyBar => this.FindChildCached("EnergyBar", ref m_energyBar);

        private ComponentCache<Slider> m_staminaBar;
        public Slider staminaBar => this.FindChildCached("StaminaBar", ref m_staminaBar);

        private ComponentCache<Text> m_hpText;
        /// <summary>
        /// Looked up under the bar, so when HpBar is missing this is null and UpdateProp leaves the
        /// text alone.
        /// </summary>
        public Text hpText => this.hpBar?.FindChildCached("HP", ref m_hpText);

        private ComponentCache<Text> m_energyText;
        public Text energyText => this.energyBar?.FindChildCached("Energy", ref m_energyText);

        private ComponentCache<Text> m_staminaText;
        public Text staminaText => this.staminaBar?.FindChildCached("Stamina", ref m_staminaText);

        protected virtual void Awake()
        {

        }

        protected virtual void Start()
        {

        }

        private void OnEnable()
        {
            // Forced so that a re-enabled hud shows current values even when the flags say this
            // hud already drew them.
            this.UpdateUI(true);
        }

        private void LateUpdate()
        {
            this.UpdateUI(false);
        }

        protected virtual void UpdateUI(bool forceUpdate)
        {
            this.UpdateBuffs(forceUpdate);
            this.UpdateWorldUI(forceUpdate);
            this.UpdateWarningCards(forceUpdate);
        }

        private void UpdateWorldUI(bool forceUpdate)
        {
            UpdateProp(forceUpdate, cha.hp, cha.maxHp, hpText, hpBar, true);
            UpdateProp(forceUpdate, cha.energy, cha.maxEnergy, energyText, energyBar, false);
            UpdateProp(forceUpdate, cha.stamina, cha.maxStamina, staminaText, staminaBar, false);
        }

        /// <summary>
        /// Redraws the bar (out of max) and the "cur/max" text, both rounded up, when either value
        /// changed since this hud drew them, or when forced; the text turns red at 0 when
        /// redWhenEmpty.
        /// </summary>
        private void UpdateProp(bool forceUpdate, TELVIRIXValue<float> cur, TELVIRIXValue<float> max, Text text, Slider bar, bool redWhenEmpty)
        {
            // Both checks run, so each value is marked drawn for this hud.
            if (!(cur.CheckToUpdateUI(this, forceUpdate) | max.CheckToUpdateUI(this, forceUpdate))) return;

            // maxValue is set before value because a Slider clamps value to its range, so a cur
            // above the old max would otherwise be cut down.
            if (bar)
            {
                bar.maxValue = max;
                bar.value = cur;
            }
            // For example cur 0.3 and max 10 give "1/10", not red, because 0.3 rounds up to 1; cur
            // 0 gives "0/10" in red when redWhenEmpty.
            if (text) text.text = DecoratePropText($"{Mathf.CeilToInt(cur)}/{Mathf.CeilToInt(max)}", redWhenEmpty && ShouldRed(cur));
        }

        private string DecoratePropText(string t, bool isRed)
        {
            return isRed ? t?.AddRichTagRed() : t;
        }

        private bool ShouldRed(float curValueProp)
        {
            // Rounding up means any positive fraction counts as not empty, matching the number
            // shown in the text.
            return Mathf.CeilToInt(curValueProp) <= 0;
        }

        private ComponentCache<RectTransform> m_buffGroup;
        public RectTransform buffGroup => this.FindChildCached("BuffGroup", ref m_buffGroup);

        private ComponentCache<RectTransform> m_buffPrefab;
        public RectTransform buffPrefab => this.buffGroup?.FindChildCached("Buff", ref m_buffPrefab);

        public bool disallowShowEquipmentBuffs = false;
        public bool showEquipmentBuffsOnly = false;

        public void UpdateBuffs(bool forceUpdate)
        {
            // Buff redraws depend on the player character's phase, so nothing happens while there
            // is no player character.
            if (!Util.playerCha) return;

            // When the player's phase changed since this group last saw it, every buff's flag is
            // cleared so all buffs redraw below.
            if (!Util.playerCha.phase.GetUIUpToDate(buffGroup))
            {
                Util.playerCha.phase.SetUIUpToDate(buffGroup);
                cha.buffDict.ClearUIUpToDate();
            }

            if (cha.buffDict.GetUIUpToDate(this.buffGroup) && !forceUpdate) return;
            cha.buffDict.SetUIUpToDate(this.buffGroup);

            if (!this.buffGroup.GetActiveSelf()) return;
            if (!buffGroup) return;

            // The filtered list is taken now and captured, because the drawing below may run
            // later.
            var buffs = cha.buffDict.GetBuffs().Where(CanShowBuff).ToList();

            // The drawing is handed to Util.AsDelayableEffectAction and may run after this method
            // returns, so cha is checked again inside.
            Util.AsDelayableEffectAction(() =>
            {
                if (this.cha == null) return;
                UIUtility.RefreshElements(this.buffPrefab, buffs.Count, this.buffGroup, (e, i) =>
                {
                    var buff = buffs.Elem(i);
                    var card = buff.card;
                    var count = buff.count;

                    e.name = buff.cardId;

                    e.GetComponent<Image>().sprite = card.uiBuffBackgroundSprite;
                    Util.SetSprite(e.FindChild<Image>("Art"), card.uiArtSprite);
                    e.FindChild<Text>("Count").Do(x =>
                    {
                        x.text = count;
                        // The count flag is keyed by buffPrefab, so the "1" animation plays once
                        // per change of a buff's count.
                        if (!count.GetUIUpToDate(buffPrefab))
                        {
                            Util.PlaybackAnim(x, "1");
                            count.SetUIUpToDate(buffPrefab);
                        }
                    });

                    this.InitClickToShowDetail(e, card);
                });
            });
        }

        /// <summary>
        /// With both flags set, no buff passes and the group is emptied.
        /// </summary>
        private bool CanShowBuff(Character.Buff buff)
        {
            bool r = true;

            if (disallowShowEquipmentBuffs && buff.card.isEquipment) r = false;
            if (showEquipmentBuffsOnly && !buff.card.isEquipment) r = false;

            return r;
        }

        private ComponentCache<RectTransform> m_warningGroup;
        public RectTransform warningGroup => this.FindChildCached("WarningGroup", ref m_warningGroup);

        private ComponentCache<RectTransform> m_warningCardPrefab;
        public RectTransform warningCardPrefab => this.warningGroup?.FindChildCached("Card", ref m_warningCardPrefab);

        private CharacterDetector m_warningSight;
        public CharacterDetector warningSight
        {
            get
            {
                if (m_warningSight) return m_warningSight;
                // The clone of the character's detector is made on first use as a child of the
                // character and reused afterwards.
                return (m_warningSight = cha?.detector?.CloneGameObjectAsChild(cha.transform));
            }
        }

        public void UpdateWarningCards(bool forceUpdate)
        {
            if (this.warningGroup == null) return;
            if (!Util.playerCha) return;

            // A change of the player's phase or of cha's position forces the hand check below, so
            // warnings redraw when any of the three changed.
            if (Util.playerCha.phase.CheckToUpdateUI(this.warningGroup, forceUpdate))
            {
                forceUpdate = true;
            }

            if (cha.position.CheckToUpdateUI(this.warningGroup, forceUpdate))
            {
                forceUpdate = true;
            }

            // This call also marks the hand as drawn for warningGroup, even when the steps below
            // return early.
            if (!cha.handCards.CheckToUpdateUI(this.warningGroup, forceUpdate)) return;

            if (cha.isDied) return;

            // Warnings are shown only for AI-driven characters; for others the group is hidden and
            // nothing else is drawn.
            this.warningGroup.SetActive(cha.useAI);
            if (!warningGroup.GetActiveSelf()) return;

            var firstCard = cha.handCards.GetElement(0);

            // The range preview shows only the first hand card, and is hidden during the move
            // phase or with an empty hand.
            warningSight.SetActive(firstCard != null && !cha.isMovePhase);
            if (firstCard != null)
            {
                var isHarmful = firstCard.isHarmful;
                warningSight.autoUpdateMesh = false;
                warningSight.SetMaterialByPreset(isHarmful, true);
                warningSight.SetRadius(firstCard.range);
                warningSight.UpdateMesh(cha.position);
                // Hides the range preview when this hud is disabled, skipping it once the
                // character is gone.
                Util.SetListener<OnDisableListener>(this, "DisableWarningSight", () =>
                {
                    if (!cha) return;
                    warningSight.SetActive(false);
                });
            }

            UIUtility.RefreshElements(warningCardPrefab, cha.handCards.Count, warningGroup, (e, i) =>
            {
                // The card is cloned so the rewritten description and cleared name do not touch
                // the card in the hand.
                var card = cha.handCards.GetElement(i)?.Clone<CardInfo>();
                if (card == null) return;

                card.description = $"{cha.displayName.AddRichTagYellow()}即将使用{card.displayName.AddRichTagYellow()}\n{card.description}";
                card.displayName = "";

                var cmd = card.command?.child0;
                if (cmd == null)
                {
                    e.SetActive(false);
                    return;
                }

                string[] checkCmdNames = new[] { "Hp", "Damage", "Heal" };
                // Only commands whose name contains Hp, Damage or Heal show a number; a "Damage"
                // command whose first child has valueInt 5 shows "5", while any other command gets
                // 0 and blank text.
                int? cardValue = checkCmdNames.Any(x => cmd.accessName?.Contains(x) == true) ? cmd.child0?.valueInt : 0;

                e.name = card.id;
                Util.SetSprite(e.FindChild<Image>("Art"), card.uiArtSprite ?? Res.Load<Sprite>("Sprite/Misc/DummyCardIcon"));
                e.FindChild<Text>("Value").Do(x =>
                {
                    x.text = cardValue == 0 ? null : cardValue.ToString();
                    Util.PlayAnim(x, cmd.accessName);
                });

                this.InitClickToShowDetail(e, card);
            });
        }

        protected virtual void InitClickToShowDetail(RectTransform e, CardInfo card)
        {
            // GetOrAddComponent reuses the listener component when an element is refreshed again,
            // rather than adding another.
            e.GetOrAddComponent<UIPointerClickListener>().SetListener(pe =>
            {
                UICardDetail.Show(Util.GetCurSceneCanvas(), e, card);
            });
        }
    }
}
