/*
 * Rest room shown between levels. Its Awake binds the canvas buttons to handlers that read and
 * change the archived player money and card lists. The drone and shop handlers offer cards drawn
 * from the current stage's card ids, shuffled by a stage seed. Every card taken is added to
 * gainedCardIds, which excludes it from later offers, and to a chosen character's deck. Both
 * leaving paths end in OnMenu_Save, which raises the level index and loads StageScene. The nested
 * window classes model open state as the GameObject's active flag, and let a menu hand control to
 * a sub window and get it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public partial class RestRoomScene : GameScene
    {
        #region 窗口系统
        /// <summary>
        /// Open runs only if CheckOpenable allows it, while ForceOpen skips that check. Opening
        /// runs BeforeOpen, then activates the object, then calls Refresh, so Refresh sees an
        /// active window.
        /// </summary>
        public class UIWindowLegacy : Entity
        {
            ComponentCache<RectTransform> m_buttonGroup;
            public RectTransform buttonGroup { get => this.FindChildCached("ButtonGroup", ref m_buttonGroup); }

            ComponentCache<RectTransform> m_subWindowButtonGroup;
            internal RectTransform subWindowButtonGroup { get => this.FindChildCached("SubWindowButtonGroup", ref m_subWindowButtonGroup); }

            public bool isOpened { get => gameObject.activeSelf; }

            public readonly TELVIRIXEvent onClose = new TELVIRIXEvent();
            public readonly List<UIWindow> childWindows = new List<UIWindow>();

            /// <summary>
            /// Assigned by UIMenu.OpenSubWindow so that going back reopens the menu; it is called
            /// only from GoBack.
            /// </summary>
            internal Action onGoBack;

            public virtual void Close()
            {
                // The object is deactivated before onClose fires, so listeners already see
                // isOpened as false.
                gameObject.SetActive(false);
                onClose.Invoke();
            }

            public virtual void Open()
            {
                if (!CheckOpenable()) return;
                ForceOpen();
            }

            public virtual void ForceOpen()
            {
                BeforeOpen();
                gameObject.SetActive(true);
                Refresh();
            }

            public virtual bool CheckOpenable()
            {
                return true;
            }

            public virtual void Refresh()
            {
            }

            protected virtual void BeforeOpen()
            {
            }

            protected virtual void OnEnable()
            {
            }

            public void GoBack()
            {
                // Closing comes first, so the previous window reopens only after this one is
                // hidden; a null onGoBack means a plain close.
                Close();
                if (onGoBack == null) return;
                onGoBack();
            }

            public Button GetButton(string btnName)
            {

                // Returns null when there is no ButtonGroup child.
                return this.buttonGroup?.FindChild<Button>(btnName);
            }
        }

        public class UIMenu : UIWindowLegacy
        {
            static Func<Transform, Button> toButton = x => x.GetComponent<Button>();
            static Func<Button, bool> isButton = x => x != null;

            void OpenSubWindow(UIWindowLegacy subWindow)
            {
                // Unity's bool check, so a destroyed sub window is also skipped.
                if (!subWindow) return;
                Close();
                // The menu hides itself and the sub window's Back button is bound to GoBack, which
                // reopens this menu through onGoBack.
                subWindow.onGoBack = () => Open();
                var btnBack = subWindow.GetButton("Back");
                if (btnBack != null)
                    Util.Bind(btnBack, "返回", () => subWindow.GoBack(), "ButtonClick");
                subWindow.Open();
            }
        }
        #endregion

        int playerMoney
        {
            // Reads and writes go straight to the archived player, with no local copy.
            get { return Util.gameArchive.player.money; }
            set { Util.gameArchive.player.money = value; }
        }
        /// <summary>
        /// Re-read on every access and may be null, hence the ?. uses below.
        /// </summary>
        StageInfo stage { get => Util.game.currentStage; }

        /// <summary>
        /// Binds the menu buttons under the canvas and the money text. Play and Save both lead to
        /// the next level; Play goes there through the scene's fade.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Exit calls loadNextScene inside the fade, so Play also ends in OnMenu_Save.
            sceneInfo.loadNextScene = OnMenu_Save;

            // GetMoneyText is passed as a method rather than a current value.
            Util.Bind(canvas.FindChild<Text>("Money/Text"), GetMoneyText);
            Util.Bind(canvas.FindChild<Button>("Play"), "出发", OnMenu_Play, "ButtonClick");
            // Unlike the direct Bind calls, these handlers also decide whether their button is
            // visible.
            OnMenu_BoxDrone(canvas.FindChild<Button>("BoxDrone"));
            OnMenu_SupplyDrone(canvas.FindChild<Button>("SupplyDrone"));
            OnMenu_RewardAd(canvas.FindChild<Button>("RewardAd"));
            OnMenu_Shop(canvas.FindChild<Button>("Shop"));
            Util.Bind(canvas.FindChild<Button>("Deck"), "牌组", OnMenu_Deck, "ButtonClick");
            Util.Bind(canvas.FindChild<Button>("Setting"), "设置", OnMenu_Setting, "ButtonClick");
            Util.Bind(canvas.FindChild<Button>("Save"), "保存", OnMenu_Save, "ButtonClick");
        }

        #region 菜单按钮点击事件
        /// <summary>
        /// Kept across shop openings in this scene; null means a new list is drawn the next time
        /// the shop prepares its data.
        /// </summary>
        List<CardInfo> shopCards; // 商品卡片
        int refreshBuyPrice; // 刷新价格

        void OnMenu_Play()
        {
            Exit();
        }

        void OnMenu_BoxDrone(Button btn)
        {
            // Hidden when there is no current stage or its rewardMoney is 0 or less, since a
            // comparison with null is false.
            btn.SetActive(Util.game.currentStage?.rewardMoney > 0);
            Util.Bind(btn, "原石堆", () => {
               
                // The reward is read again at click time and added to the archived money, then the
                // button is hidden so it cannot be claimed twice.
                int money = (int)Util.game.currentStage?.rewardMoney;
                Util.gameArchive.player.money += money;

                btn.SetActive(false);


                // The callback plays the money change effect at the canvas's Money/Change element.
                Util.ShowUIMessageBox(Util.RichFormat("你发现了 {0} 原石！", money),() => {
                  
                    var trans =  Util.GetCurSceneCanvas().Find("Money/Change");
                    Util.ShowEffectUIMoneyChange(trans, trans.position, Util.game.currentStage.rewardMoney, false);
                  
                }, null);
            }, "ButtonClick");
        }

        void OnMenu_SupplyDrone(Button btn)
        {
            // Stage card ids are shuffled with rewardSeed, ids in gainedCardIds are removed via
            // ExceptAll, and the first 3 are kept. This runs once at Awake, so every click offers
            // the same list.
            List<CardInfo> cards = this.stage?.GetCardIds()
                .Randomize(this.stage.rewardSeed)
                ?.ExceptAll(Util.gameArchive.gainedCardIds)
                .Take(3)
                .Select(x => Res.Cards.Get(x, true))
                .ToList();

            // Hidden when there is no stage or no card is left to offer.
            btn.SetActive(cards?.Count > 0);
            Util.Bind(btn, "补给箱无人机", () =>
            {
                Util.ShowUIWindow<UICardSelector>(cardSel =>
                {
                    cardSel.title = "选择卡片拿走";
                    cardSel.onPrepareData = () => cardSel.cards = cards;
                    // The card selector stays open after submit and is closed only once a
                    // character has been picked.
                    cardSel.allowCloseOnSubmit = false;
                    cardSel.onConfirm = () =>
                    {
                        var card = cardSel.cards.Elem(cardSel.selectedIndex);
                        var cardId = card.id;
                        Util.ShowUIWindow<UIArchiveCharacterSelector>(chaSel =>
                        {
                            chaSel.onConfirm = () =>
                            {
                                // Adding the id to gainedCardIds keeps the card out of future
                                // drone and shop offers.
                                Util.gameArchive.player.characters.Elem(chaSel.selectedIndex).deckCardIds.Add(cardId);
                                Util.gameArchive.gainedCardIds.Add(cardId);
                                cardSel.Close();
                                btn.SetActive(false);
                                Util.ShowUIMessageStrip("你获得了一张卡片，然后无人机飞走了");
                                AnalyTrack.GainCard(card);
                            };
                            // Cancelling the character choice leaves the card selector open for
                            // another pick.
                            chaSel.onCancel = () => { };
                        });
                    };
                    cardSel.onCancel = () => cardSel.Close();
                });
            }, "ButtonClick");
        }

        void OnMenu_RewardAd(Button btn)
        {
            // Visibility is decided once, from ad readiness at Awake.
            btn.SetActive(AdsManager.isRewardAdReady);
            Util.Bind(btn, ResSpriteIcons.RewardAd, "额外的原石", () =>
            {
                Action showAd = Util.Delegate(new Action(() =>
                {
                    AdsManager.ShowRewardAd(() =>
                    {
                        // The 10 money is granted only inside the ShowRewardAd callback.
                        int reward = 10;
                        Util.gameArchive.player.money += reward;
                        btn.SetActive(false);
                        Util.ShowUIMessageBox(Util.RichFormat("你得到了 {0} 原石！", reward), () =>
                        {
                            var trans = Util.GetCurSceneCanvas().Find("Money/Change");
                            Util.ShowEffectUIMoneyChange(trans, trans.position, reward, false);
                        }, null);
                    });
                }));
                // Only the first time is the notice shown, with showAd as its callback. The flag
                // is set right after the box is shown, not after the ad plays.
                if (!Util.appArchive.isAdsNotified)
                {
                    Util.ShowUIMessageBox("通知>>即将展示一个视频广告，广告结束后会有相应奖励。\n因为个人开发者无法得到版号，所以我只能通过接广告的方式生存，请见谅。", showAd, null);
                    Util.appArchive.isAdsNotified = true;
                }
                else
                {
                    showAd();
                }
            }, "ButtonClick");
        }

        static object GetMoneyText()
        {
            return Util.gameArchive.player.money.ToString();
        }

        void OnMenu_Shop(Button btn)
        {
            Util.Bind(btn, "原石加工器", () =>
            {
                var moneyIcon = ResSpriteIcons.Money;
                Util.ShowUIWindow<UICardSelector>(cardSel =>
                {
                    cardSel.title = "原石加工器";
                    cardSel.onPrepareData = () =>
                    {
                        int count = 5;
                        // Regenerated only when null. Otherwise the same list is reused, so
                        // purchases removed from it stay removed. Up to 5 cards are drawn with
                        // shopSeed.
                        shopCards = shopCards ?? this.stage?.GetCardIds()
                        ?.Randomize(this.stage.shopSeed)
                        ?.ExceptAll(Util.gameArchive.gainedCardIds)
                        .Take(count)
                        .Select(x => Res.Cards.Get(x, true))
                        .ToList();
                        cardSel.cards = shopCards;
                    };
                    // Captured when the HUD element is refreshed, so later handlers can find its
                    // "Change" child for the money effect.
                    RectTransform moneyHud = null;
                    cardSel.hudElementCount = 1;
                    cardSel.onRefreshHudElement = (e, i) =>
                    {
                        moneyHud = e;
                        Util.SetLabel(e, playerMoney.ToString(), moneyIcon, Color.white);
                    };
                    cardSel.customButtonCount = 1;
                    cardSel.onRefreshCustomButton = (e, i) =>
                    {
                        // Only index 0 exists, since customButtonCount is 1.
                        if (i == 0)
                        {
                            int price = refreshBuyPrice;
                            // The price is shown in red when the player cannot afford it.
                            string priceText = playerMoney >= price ? price.ToString() : Util.AddRichTagRed(price.ToString());
                            // A price of 0 gives the plain "刷新" label; otherwise the price follows
                            // an inline emoji tag.
                            string label = price == 0 ? "刷新" : Util.RichFormat("刷新[#emoji:1]{0}", priceText);
                            Util.Bind(e, label, () =>
                            {
                                // Money is checked again at click time against the price captured
                                // when the button was refreshed.
                                if (playerMoney < price)
                                {
                                    Util.ShowUIMessageStrip("无法刷新：原石不足");
                                    return;
                                }
                                playerMoney -= price;
                                // Clearing the list and advancing shopSeed makes the next data
                                // preparation draw a different shuffle.
                                shopCards = null;

                                this.stage.shopSeed.MoveNext();

                                // A free refresh shows no money change effect.
                                if (price != 0)
                                {
                                    var trans = moneyHud.Find("Change");
                                    Util.ShowEffectUIMoneyChange(trans, trans.transform.position, price, true);
                                }

                                cardSel.Refresh();
                            }, "ButtonClick");
                        }
                    };
                    cardSel.onRefreshElement = (e, i) =>
                    {
                        var card = cardSel.cards.Elem(i);
                        // The price turns red when the player cannot afford the card.
                        Util.SetChildLabel(e, card?.price.ToString(), moneyIcon, playerMoney >= card.price ? Color.white : Color.red);
                    };
                    cardSel.allowCloseOnSubmit = false;
                    cardSel.onConfirm = () =>
                    {
                        var card = cardSel.cards.Elem(cardSel.selectedIndex);

                        // Nothing happens unless a card is selected.
                        if (card == null) return;


                        // Money is checked before the character choice. Payment happens only when
                        // a character is confirmed.
                        if (Util.gameArchive.player.money < card.price)
                        {
                            Util.ShowUIMessageStrip(cardSel, "无法加工：原石不足");
                            return;
                        }
                        Util.ShowUIWindow<UIArchiveCharacterSelector>(chaSel =>
                        {
                            chaSel.onConfirm = () =>
                            {
                                string cardId = cardSel.cards.Elem(cardSel.selectedIndex)?.id;
                                // Recording the id keeps the card out of later shop and drone
                                // draws.
                                Util.gameArchive.gainedCardIds.Add(cardId);
                                playerMoney -= card.price;
                                // Removing the card from the shown list, which is shopCards after
                                // data preparation, takes the offer away for the rest of the
                                // scene.
                                cardSel.cards.Remove(card);
                                var trans = moneyHud.Find("Change");
                                Util.ShowEffectUIMoneyChange(trans, trans.transform.position, card.price, true);
                                Util.gameArchive.player?.characters?.Elem(chaSel.selectedIndex)?.deckCardIds?.Add(card.id);
                                cardSel.Refresh();
                                AnalyTrack.GainCard(card);
                            };
                            chaSel.onCancel = () => { };
                        });
                    };
                    cardSel.onCancel = () => cardSel.Close();
                });
            }, "ButtonClick");
        }

        void OnMenu_Deck()
        {
            Util.ShowUIWindow<UIArchiveCharacterSelector>(chaSel =>
            {
                chaSel.title = "选择要查看牌组的角色";
                chaSel.onConfirm = () =>
                {
                    // The deck is shown in a second window while the character selector remains.
                    Util.ShowUIWindow<UICardSelector>(cardSel => ShowCharacterDeck(chaSel, cardSel));
                };
                chaSel.onCancel = () => { };
            });
        }

        /// <summary>
        /// Lists the deck of the character picked in chaSel. The list is read-only: without
        /// onConfirm the window offers only its close button.
        /// </summary>
        void ShowCharacterDeck(UIArchiveCharacterSelector chaSel, UICardSelector cardSel)
        {
            // Picks the id at the selected index, then looks up the archived character with that
            // id to get its deck.
            var chaId = chaSel.characterIds.Elem(chaSel.selectedIndex);
            cardSel.title = Res.Characters.Get(chaId)?.displayName + "的牌组";
            // Null if no archived character has this id.
            cardSel.cards = Util.gameArchive.player.characters.Find(x => x.characterId == chaId)?.deckCardIds
                .Select(x => Res.Cards.Get(x, true)).ToList();
        }

        void OnMenu_Setting()
        {
            Util.ShowUIWindow<UIPauseMenu>();
        }

        void OnMenu_Save()
        {
            // Both the Save button and loadNextScene come here; the index is raised before the
            // load starts.
            Util.game.currentLevelIndex += 1;
            Util.LoadScene<StageScene>();
        }
        #endregion
    }
}
