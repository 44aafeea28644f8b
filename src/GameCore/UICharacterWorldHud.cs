/*
 * Pins a character's world HUD over the character's head group on screen. It also switches bars by
 * phase: HP and energy show outside the Move phase, with energy only for player-controllable
 * characters, and stamina shows only during Move. Phase changes refresh the bars. Changes to HP,
 * buffs, hand cards and notable state run the auto-hide check, so characters with autoHideWorldUI
 * show the HUD for four seconds after each change. Each UI update moves the HUD and destroys it
 * once the head group is gone.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace GameCore {
    /// <summary>
    /// 角色的UI界面
    /// </summary>
    public class UICharacterWorldHud : UICharacterHud {
        Transform worldParent => cha.uiWorldHudGroup;
        protected override void Awake() {
            base.Awake();
            // RefreshBars is also called right away so the bars are correct before any phase
            // change happens.
            this.ListenEvent(cha.phase.onChanged, RefreshBars);
            RefreshBars();
            showEquipmentBuffsOnly = false;
            disallowShowEquipmentBuffs = true;
        }
        private void RefreshBars() {
            hpBar.SetActive(!cha.IsAnyPhase(Character.Phase.Move)); //移动阶段不显示
            energyBar.SetActive(!cha.IsAnyPhase(Character.Phase.Move) && cha.isPlayerControllable); //移动阶段不显示
            staminaBar.SetActive(cha.IsAnyPhase(Character.Phase.Move)); //移动阶段显示  
        }

        protected override void Start() {
            base.Start();
            this.ListenEvent(cha.hp.onChanged, UpdateAutoHide);
            this.ListenEvent(cha.buffDict.onChanged, UpdateAutoHide);
            this.ListenEvent(cha.handCards.onChanged, UpdateAutoHide); //为了名片显示当前存在的功能牌, 这里监听手牌的变化 
            this.ListenEvent(cha.notable.onChanged, UpdateAutoHide);
            UpdateAutoHide();
        }

        protected override void UpdateUI(bool forceUpdate) {
            base.UpdateUI(forceUpdate);
            UpdateFollow();
        }

        /// <summary>
        /// 角色世界 UI 图标跟随在角色头顶
        /// </summary>
        private void UpdateFollow() {
            if (worldParent == null) { //角色死亡解散后, dsp 不为 null 但实际上已经不存在, 所以判断是否为 null 不成立, 改成判断对像是否为空
                this.DestroyGameObject();
                return;
            }
            var cam = Util.GetWorldCamera();
            var parentRt = transform.parent as RectTransform;
            // Converts the head group's world position through the world camera into the parent
            // RectTransform's UI space, so the HUD has to sit under a RectTransform parent.
            transform.position = parentRt.WorldToUIPosition(cam, worldParent.position);
        }

        /// <summary>
        /// 监听函数, 如果角色设置了自动隐藏, 则发生变化时显示一段时间后隐藏, 否则一直显示
        /// </summary>
        private void UpdateAutoHide() {
            if (!cha.autoHideWorldUI) {
                gameObject.SetActive(true);
            }
            else ShowForSeconds(4);
        }

        /// <summary>
        /// 显示 dur 时间
        /// </summary>
        public void ShowForSeconds(float dur = 4) {
            gameObject.SetActive(true);
            // Each call shows the HUD again and sets the hide timer under one key. When dur runs
            // out, the whole HUD object is deactivated.
            this.SetUpdaterForSeconds("ShowForSeconds", dur, null, () => {
                gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// 初始化卡牌点击后显示详情逻辑
        /// </summary>
        /// <param name="e">卡牌Rect</param>
        /// <param name="card">对应的卡牌</param>
        protected override void InitClickToShowDetail(RectTransform e, CardInfo card) {
            //这个函数以前是添加一个扫描前起点事件，发现舞台对像与点击位置一致即现身详情 UI，但因为逻辑执行顺位的问题，有时扫描前起点事件执行比卡牌 QP 自己的事件滞后了，所有改成 update 在我更改格子图标被点击的背光效果时解决了这个问题
            e.SetUpdater("ClickToShowDetail", () => {
                // A click counts only when the release is within 10 pixels of the last press,
                // falls inside the card rect, and the first UI raycast hit is the stage background
                // checker. For example, a 15-pixel drag opens nothing.
                if (Vector3.Distance(Input.mousePosition, Util.player.lastMouseDownPosition) < 10 && Input.GetMouseButtonUp(0) &&//鼠标点击位置没有偏移时才算点击成功
                        e.GetActualRect().Contains(Util.GetMouseUIPosition()) &&
                        Util.UIMouseRaycastAll()?.FirstOrDefault().gameObject == Util.stageScene?.backScreenPointerChecker?.gameObject) { //第一个检测对像为舞台背景图片
                    UICardDetail.Show(Util.GetCurSceneCanvas(), e, card, false);
                }
            });
        }
    }
}
