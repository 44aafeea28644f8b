/*
 * Turns the local player's mouse input and the stage HUD into actions for the character whose turn
 * it is. Awake makes this the static main player and creates the camera, the look point and a
 * character. It then wires pointer listeners on the stage's backdrop: a long press previews a
 * route, a click moves the character in its move phase, and a press shows a character's world HUD.
 * InitUI adds a per-frame updater that redraws the pile counters, the hand and the phase-gated
 * controls only when a change check reports a change or forceUpdateUI is raised. Hand cards ease
 * from the deck button into a fanned row; a dragged card follows the pointer and is used on the
 * grid cell where it is released.
 */
using static GameCore.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RectTransform = UnityEngine.RectTransform;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace GameCore
{
	public partial class Player : Entity
	{
		/// <summary>
		/// Awake overwrites this, so it holds the player that woke most recently.
		/// </summary>
		public static Player main { get; private set; }
        public PlayerCamera cam { get; private set; }
        public Character character { get; private set; }

        /// <summary>
        /// Besides storing the character, snaps the look point onto it: Update(9999) multiplies the
        /// speed by deltaTime, so at any normal frame time the lerp factor exceeds 1 and Unity's
        /// Lerp clamps it to 1, a jump with no easing.
        /// </summary>
        public void SetCharacter(Character cha)
        {
			character = cha;
            // Before Awake there is no look point yet, so only the character is stored and Awake
            // moves the look point later.
            if (lookPoint && cha)
            {
                lookPoint.position = cha.position;
                lookPoint.Update(9999);
            }
        }

        CameraLookPoint lookPoint;


        /// <summary>
        /// Written by the mouse updater below on each left-button press; the click handler compares
        /// against it to detect a quick tap.
        /// </summary>
        public float lastMouseDownTime { get; private set; }
        public Vector3 lastMouseDownPosition { get; private set; }

        /// <summary>
        /// Raised for one UpdateUI pass to make every change check redraw, then cleared at the end
        /// of that pass.
        /// </summary>
        bool forceUpdateUI = false;


        protected override void Awake()
        {
            base.Awake();
            main = this;

            // The camera must exist before its lookPoint can be assigned just below.
            cam = Util.CreateChildEntity<PlayerCamera>(this, "Camera");

            lookPoint = this.CreateChildGameObject<CameraLookPoint>();
            cam.lookPoint = lookPoint.transform;
            // The look point starts turned 45 degrees about Y, and Update(9999) applies that at
            // once instead of easing into it.
            lookPoint.eulerAnglesY = 45;
            lookPoint.Update(9999);

            if (character == null)
                SetCharacter(Util.CreateChildEntity<Character>(this, "Character"));
            else
                SetCharacter(character); // set before Awake, when there was no look point to move


            // Without a stage scene or backdrop this stays null, and every ?. below silently skips
            // wiring that pointer listener.
            RectTransform screenBlocker = stageScene?.backScreenPointerChecker;

            Util.SetUpdater(this, "UpdateMouseLastState", () => {
                if (Input.GetMouseButtonDown(0))
                {
                    lastMouseDownTime = Time.time;
                    lastMouseDownPosition = Input.mousePosition;
                }
            });


            // Shared by three closures: a pointer down clears it, the hold handler sets it once a
            // route preview is drawn, and the click handler reads it to decide whether to move.
            bool isDragNavPointMode = false;

            screenBlocker?.GetOrAddComponent<UIPointerDownListener>().SetListener("InitDrag", (PointerEventData e) => {
                isDragNavPointMode = false;
            });

            // Last previewed destination; together with the flag it keeps the hold handler from
            // searching the same route on every frame.
            Vector3? lastNavDestPos = null;
            screenBlocker?.GetOrAddComponent<UIPointerHoldListener>().SetListener("DrawNavLine", (PointerEventData e) => {
                if (!character.isMovePhase) return;

                // A long press previews the route, white within the stamina and red beyond; the
                // route is searched again only when the pointed point changes.
                Vector3 navDestPos = cam.cam.GetWorldPositionOnPlaneXZ(e.position);
                if (isDragNavPointMode && navDestPos == lastNavDestPos) return;
                isDragNavPointMode = true;
                lastNavDestPos = navDestPos;

                character.DrawMovePath(Util.sceneEnv.FindPath(character.position, navDestPos));
            });

            // Moves the character if a route preview was shown during this press, or if the press
            // was a quick tap: released under 0.2 s after the button went down and under 10 pixels
            // from where it was pressed. Example: down at 5.00 s, released at 5.15 s, 4 px away,
            // so it moves even with no preview.
            screenBlocker?.GetOrAddComponent<UIPointerClickListener>().SetListener("MoveCharacter", async (PointerEventData e) => {
                if (!character.isMovePhase) return;

                bool isMove = true;

                //鼠标操控模式
                if (!isDragNavPointMode)
                    isMove = false;

                //快速点击
                if (Time.time - lastMouseDownTime < 0.2f && Vector3.Distance(e.pressPosition, e.position) < 10f)
                    isMove = true;

                if (!isMove)
                    return;

                Vector3 dragDestPos = cam.cam.GetWorldPositionOnPlaneXZ(e.position);


                // Awaited so the listener's task completes only when MoveTo's task does.
                await this.character.MoveTo(dragDestPos);
            });

            screenBlocker?.GetOrAddComponent<UIPointerHoldListener>().SetListener("DragCamera", (PointerEventData e) => {
                if (!character.isMovePhase) return;
            });


            // Shows a character's world HUD for 4 seconds if one is under the pointer and its HUD
            // is not already active; a dead environment object gets none.
            screenBlocker?.GetOrAddComponent<UIPointerDownListener>().SetListener("ShowCharacterInfo", (PointerEventData e) => {
                Character ch = MouseRaycastCharacter();
                if (ch && !ch.uiWorldHud.GetActiveSelf())
                {
                    bool show = true;
                    if (ch.setting.isEnvObject && ch.isDied)
                        show = false;
                    if (show)
                        ch.uiWorldHud.ShowForSeconds(4);
                }

            });


            // The look point follows the character's visual position only while the character is
            // not player controllable; otherwise this updater leaves the look point where it is.
            Util.SetUpdater(lookPoint, "UpdateLookPoint", () =>
            {
                if (!character) return;
                if (!character.isPlayerControllable)
                {
                    lookPoint.position = character.visualPosition;
                    return;
                }

                
            });


            InitUI();
        }

        /// <summary>
        /// Every HUD method below reads the turn character through this, so they assume stageScene
        /// is set.
        /// </summary>
        Character curTurnCha => stageScene.curTurnCha;

        /// <summary>
        /// Each cache is filled through FindChildCached with the child path named in the matching
        /// property below.
        /// </summary>
        ComponentCache<Transform> m_uiHudGroup;
        ComponentCache<Transform> m_uiCurTurnChaEnergyGroup;
        ComponentCache<Text> m_uiCurTurnChaEnergyText;
        ComponentCache<Button> m_uiStartMoveButton;
        ComponentCache<Button> m_uiConfirmMoveButton;
        ComponentCache<Button> m_uiUndoMoveButton;
        ComponentCache<Text> m_uiMoveHintText;
        ComponentCache<Button> m_uiEndTurnButton;
        ComponentCache<Button> m_uiSwitchCharacterButton;
        ComponentCache<Button> m_uiDiscardedCardButton;
        ComponentCache<Text> m_uiDiscardedCardCountText;
        ComponentCache<Button> m_uiDeckCardButton;
        ComponentCache<Text> m_uiDeckCardCountText;

        Transform uiHud => stageScene.canvas.FindChildCached<Transform>("HUD", ref m_uiHudGroup);
        Transform uiCurTurnChaEnergyGroup => uiHud.FindChildCached<Transform>("CurTurnChaEnergy", ref m_uiCurTurnChaEnergyGroup);


        Text uiCurTurnChaEnergyText => uiCurTurnChaEnergyGroup.FindChildCached<Text>("Text", ref m_uiCurTurnChaEnergyText);
        Button uiStartMoveButton => uiHud.FindChildCached<Button>("StartMove", ref m_uiStartMoveButton);
        Button uiConfirmMoveButton => uiHud.FindChildCached<Button>("Move/ConfirmMove", ref m_uiConfirmMoveButton);
        Button uiUndoMoveButton => uiHud.FindChildCached<Button>("Move/UndoMove", ref m_uiUndoMoveButton);
        Text uiMoveHintText => uiHud.FindChildCached<Text>("Move/Hint", ref m_uiMoveHintText);
        Button uiEndTurnButton => uiHud.FindChildCached<Button>("EndTurn", ref m_uiEndTurnButton);
        Button uiSwitchCharacterButton => uiHud.FindChildCached<Button>("SwitchCharacter", ref m_uiSwitchCharacterButton);

        Button uiDiscardedCardButton => uiHud.FindChildCached<Button>("DiscardedCard", ref m_uiDiscardedCardButton);
        Text uiDiscardedCardCountText => uiHud.FindChildCached<Text>("DiscardedCard/Count", ref m_uiDiscardedCardCountText);

        Button uiDeckCardButton => uiHud.FindChildCached<Button>("DeckCard", ref m_uiDeckCardButton);
        Text uiDeckCardCountText => uiHud.FindChildCached<Text>("DeckCard/Count", ref m_uiDeckCardCountText);

        void InitUI()
        {
            // The HUD is active only while some character has the turn, and UpdateUI runs only
            // then, so it can dereference curTurnCha freely.
            Util.SetUpdater(this, "UpdateHUD", () => {
                uiHud.SetActive(curTurnCha != null);
                if (!uiHud.GetActiveSelf())
                    return;

                UpdateUI();
            });
        }

        private void UpdateUI()
        {

            // When the turn character's own check on the HUD reports a change, such as after a
            // switch of character, forceUpdateUI is raised so every later check in this pass
            // redraws.
            if (stageScene.curTurnCha.CheckToUpdateUI(uiHud, forceUpdateUI))
            {
                forceUpdateUI = true;

            }

            UpdateCardList(uiDeckCardButton, uiDeckCardCountText, curTurnCha.deckCards, "牌库");
            UpdateCardList(uiDiscardedCardButton, uiDiscardedCardCountText, curTurnCha.discardedCards, "弃牌堆");
            // Receives the flag as a parameter because it may raise it further for the energy
            // change without touching the field.
            UpdateHandCards(forceUpdateUI);


            // Each move-phase and use-card-phase control is redrawn only when the character's
            // phase changed or a refresh is forced.
            UpdateTextInPhase(uiMoveHintText, "提示：点击地面进行移动，长按地面可以预览移动路线", Character.Phase.Move);
            UpdateButtonInPhase(uiStartMoveButton, "移动", () =>
            {
                curTurnCha.StartMovePhase();
            }, Character.Phase.UseCard);
            UpdateButtonInPhase(uiConfirmMoveButton, "确认移动", () =>
            {
                curTurnCha.EndMovePhase();

            }, Character.Phase.Move);
            UpdateButtonInPhase(uiUndoMoveButton, "撤销移动", () =>
            {
                curTurnCha.UndoMovePhase();
            }, Character.Phase.Move);
            
            UpdateButtonInPhase(uiEndTurnButton, "结束回合", () =>
             {
                 stageScene.PlayerEndTurn();
             }, Character.Phase.UseCard);
            UpdateButtonInPhase(uiSwitchCharacterButton, "切换角色", () =>
            {
                stageScene.PlayerSwitchCharacter();
            }, Character.Phase.UseCard);





            // Cleared last so that all checks in this pass saw the forced value.
            forceUpdateUI = false;
        }

        /// <summary>
        /// Shows the text only while the turn character is in the given phase and under the
        /// player's control; nothing changes unless the phase check reports a change or a refresh
        /// is forced.
        /// </summary>
        void UpdateTextInPhase(Text comp, string text, Character.Phase phaseLimit)
        {
            Character cha = curTurnCha;

            if (!cha.phase.CheckToUpdateUI(comp, forceUpdateUI))
                return;

            bool show = cha.IsPhase(phaseLimit);
            comp.SetActive(show && cha.isPlayerControllable);
            comp.text = text;
        }
        /// <summary>
        /// Single-phase form: Phase.None fills the second slot of the two-phase overload.
        /// </summary>
        void UpdateButtonInPhase(Button btn, string label, Action action, Character.Phase phaseLimit)
        {
            UpdateButtonInPhase(btn, label, action, phaseLimit, Character.Phase.None);
        }

        /// <summary>
        /// The button is visible when the character is in either phase and player controllable; its
        /// label and click action are rebound only while it is shown.
        /// </summary>
        void UpdateButtonInPhase(Button btn, string label, Action action, Character.Phase phaseLimit0, Character.Phase phaseLimit1)
        {
            Character cha = curTurnCha;

            if (!cha.phase.CheckToUpdateUI(btn, forceUpdateUI))
                return;

            bool show = cha.IsAnyPhase(phaseLimit0, phaseLimit1);
            btn.SetActive(show && curTurnCha.isPlayerControllable);
            if (show)
                Util.Bind(btn, label, action, "ButtonClick");
        }


        /// <summary>
        /// Caches for the hand-card elements, filled through FindChildCached with the paths below.
        /// </summary>
        ComponentCache<RectTransform> m_cardGroup;
        ComponentCache<RectTransform> m_uiCardPrefab;
        ComponentCache<RectTransform> m_uiUseCardArea;
        ComponentCache<RectTransform> m_uiDeckCard;
        ComponentCache<RectTransform> m_uiMouseMoveCamBlocker;

        RectTransform uiHandCardGroup => uiHud.FindChildCached<RectTransform>("CardGroup", ref m_cardGroup);
        RectTransform uiCardPrefab => uiHandCardGroup.FindChildCached<RectTransform>("Card", ref m_uiCardPrefab);
        RectTransform uiUseCardArea => uiHud.FindChildCached<RectTransform>("UseCard", ref m_uiUseCardArea);
        RectTransform uiDeckCard => uiHud.FindChildCached<RectTransform>("DeckCard", ref m_uiDeckCard);
        RectTransform uiMouseMoveCamBlocker => uiHud.FindChildCached<RectTransform>("MouseMoveCamBlocker", ref m_uiMouseMoveCamBlocker);


        /// <summary>
        /// Set by a pointer down on a hand card in the use-card phase and cleared when the mouse
        /// button is released in UpdateSelectedHandCard.
        /// </summary>
        UIHandCard selectedHandCard;
        /// <summary>
        /// Ever-growing schedule that staggers the entry of newly drawn cards.
        /// </summary>
        float nextNewHandCardEnableTime;
        /// <summary>
        /// Stamped each time a card is used from the hand.
        /// </summary>
        float lastUseCardTime;

        /// <summary>
        /// Shows the pile's size on its button; a click lists the pile's cards, read-only.
        /// </summary>
        void UpdateCardList(Button btn, Text countText, CardList cards, string title)
        {
            // Redrawn only when the pile changed or a refresh is forced, as on a character switch.
            if (!cards.CheckToUpdateUI(btn, forceUpdateUI))
                return;

            countText.text = cards.Count.ToString();
            Util.Bind(btn, title, () => Util.ShowUIWindow<UICardSelector>(w =>
            {
                w.title = title;
                w.cards = cards.ToList();
            }), "ButtonClick");
        }

        /// <summary>
        /// Lays the current character's hand out in a row, one element per card, glowing when the
        /// character can pay for it. A card pressed in the use-card phase follows the pointer and
        /// is used on the grid cell where it is released, if the card can run there; otherwise it
        /// goes back to the hand.
        /// </summary>
        void UpdateHandCards(bool forceUpdate)
        {
            Character cha = curTurnCha;
            CardList cards = cha.handCards;

            // The glow depends on energy, so a change of energy redraws the faces too.
            if (cha.energy.CheckToUpdateUI(uiHandCardGroup, forceUpdate))
                forceUpdate = true;

            if (cards.CheckToUpdateUI(uiHandCardGroup, forceUpdate))
            {
                // The prefab's width is the spacing between neighbouring cards in the row.
                float width = uiCardPrefab.rect.width;
                UIUtility.RefreshElements(uiCardPrefab, cards.Count, uiHandCardGroup, (e, i) =>
                {
                    var card = cards.GetElement(i);
                    card.RefreshUICardInfo(e, cha);

                    // The layout state stays with the card while it is in hand. A card new to the
                    // hand comes out of the deck button, one every 0.1 seconds.
                    var h = card.uiObj as UIHandCard;
                    if (h == null)
                    {
                        // The Max keeps a stale schedule from firing several cards at once.
                        // Example: three new cards at time 10 with the schedule behind get enable
                        // times 10.1, 10.2 and 10.3.
                        nextNewHandCardEnableTime = Mathf.Max(nextNewHandCardEnableTime, Time.time) + 0.1f;
                        card.uiObj = h = new UIHandCard
                        {
                            curPos = uiHandCardGroup.InverseTransformPoint(uiDeckCard.position),
                            curRot = Quaternion.identity,
                            curScale = Vector3.zero,
                            enableTime = nextNewHandCardEnableTime,
                        };
                    }
                    h.card = card;
                    // Spread evenly around the group's centre and fanned a little.
                    float offset = i - (cards.Count - 1) / 2f;
                    h.destPos = new Vector3(offset * width, 0, 0);
                    h.destRot = Quaternion.Euler(0, 0, -offset * 3);
                    h.destScale = Vector3.one;

                    // Pressing a card only selects it; the aiming and the use happen in
                    // UpdateSelectedHandCard on later passes.
                    e.GetOrAddComponent<UIPointerDownListener>().SetListener("SelectHandCard", (PointerEventData pe) =>
                    {
                        if (cha.isPlayerControllable && cha.IsPhase(Character.Phase.UseCard))
                            selectedHandCard = h;
                    });
                    Util.SetUpdater(e, "UpdateHandCard", () => UpdateHandCard(e, h));
                });
            }

            // Runs on every HUD pass while a card is held, even when the hand was not redrawn.
            if (selectedHandCard != null)
                UpdateSelectedHandCard(cha);
        }

        /// <summary>
        /// Moves the element a step toward its place in the hand, or toward the pointer while it is
        /// dragged. It stays hidden in the deck until its enable time.
        /// </summary>
        void UpdateHandCard(RectTransform e, UIHandCard h)
        {
            // Before its enable time the card is not moved, so it keeps the deck position and zero
            // scale it was created with and stays invisible.
            if (Time.time >= h.enableTime)
            {
                bool dragged = h == selectedHandCard;
                // About 0.2 at 60 frames per second, so each frame closes roughly a fifth of the
                // remaining gap.
                float t = Time.deltaTime * 12;
                // A dragged card chases the mouse position converted into the hand group's local
                // space and straightens up.
                h.curPos = Vector3.Lerp(h.curPos, dragged ? uiHandCardGroup.InverseTransformPoint(GetMouseUIPosition()) : h.destPos, t);
                h.curRot = Quaternion.Lerp(h.curRot, dragged ? Quaternion.identity : h.destRot, t);
                h.curScale = Vector3.Lerp(h.curScale, h.destScale, t);
            }
            // Written every frame, including before the enable time, so the element always mirrors
            // the stored state.
            e.localPosition = h.curPos;
            e.localRotation = h.curRot;
            e.localScale = h.curScale;
        }

        /// <summary>
        /// While held, shows the card's range and highlights the units it would reach at the
        /// pointed cell; on release uses it there. Over the hand itself the card is not aimed.
        /// </summary>
        void UpdateSelectedHandCard(Character cha)
        {
            var card = selectedHandCard.card;
            Vector3 p = GetMouseWorldPositionPlaneXZ();
            // Snaps the pointed ground point to a grid cell: (2.6, 0, -1.4) becomes (3, 0, -1).
            var point = new Vector3(Mathf.Round(p.x), 0, Mathf.Round(p.z));
            // A card released over the hand row counts as not aimed, so it drops back into the
            // hand.
            bool canUse = !uiHandCardGroup.ContainsScreenPosition(Input.mousePosition)
                && cha.CanCardRunsForPosition(card, cha.position, card.range, point);

            // While the button is held, the use area, the card's range and the units it would hit
            // are shown, and nothing is used.
            if (Input.GetMouseButton(0))
            {
                uiUseCardArea.SetActive(true);
                cha.DrawFov(card.range);
                if (canUse)
                    CharacterDetector.GetTargets(point, card.spreadRadius, cha.GetTargetTeamId(card), card.isAimThroughWall).Foreach(x => x.UpdateUIHighlight());
                return;
            }

            // On release the card is deselected either way; if it can't run at the cell, it eases
            // back to its slot in the hand.
            uiUseCardArea.SetActive(false);
            selectedHandCard = null;
            if (!canUse)
                return;

            cha.selectedPosition = point;
            lastUseCardTime = Time.time;
            // The target cell is stored on the character before the card is used by its index in
            // the hand, found by reference.
            cha.UseCardByIndex(cha.handCards.FindIndex(x => x == card));
        }
    }


}
