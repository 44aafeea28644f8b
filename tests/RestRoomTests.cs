/*
 * Checks the rest room reached after winning level 0, with one test per facility: box drone,
 * supply drone, reward ad, shop, deck viewer, setting, save and play, each driven by clicks on
 * named UI paths. EnterRestRoom sets the money and the already gained cards before loading the win
 * scene and pressing Continue. Offered reads the titles of the cards shown in the card selector.
 * Cards is the path prefix of those entries, indexed with "#n".
 */
using System.Linq;
using Xunit;

namespace GameCore.Tests
{
    public class RestRoomTests : GameTest
    {
        const string Cards = "ElementGroup/Viewport/Content/Prefab(Clone)";

        /// <summary>
        /// Reads the current player archive each time, so it follows a run that NewGame replaced.
        /// </summary>
        static PlayerArchive player => Util.gameArchive.player;

        // A run with the knight's party that has just won level 0, continued from the win screen.
        void EnterRestRoom(int money = 0, params string[] gainedCardIds)
        {
            Start("", "frames 60");
            Util.app.NewGame();
            Util.game.InitArchive("1");
            player.money = money;
            Util.gameArchive.gainedCardIds.AddRange(gainedCardIds);
            Util.LoadScene<WinScene>();
            // Continue on the win screen leads into the rest room.
            Run("frames 5", "click Continue", "frames 60");
        }

        /// <summary>
        /// Titles come in the hierarchy order of the selector's content.
        /// </summary>
        static string[] Offered() => Find("UICardSelector/ElementGroup/Viewport/Content").GetComponentsInChildren<UICardInfo>()
            .Select(x => x.title.text).ToArray();

        [Fact]
        public void BoxDronePaysOnce()
        {
            EnterRestRoom();
            Run("click BoxDrone", "frames 5", "click Confirm", "frames 5");
            // Starting from 0, the box drone pays 20.
            Assert.Equal(20, player.money);
            Assert.Equal("20", Text("Money/Text"));
            // The drone is removed after paying, which is what limits it to one use.
            Assert.Null(Find("BoxDrone"));
        }

        [Fact]
        public void SupplyDroneCardGoesToTheChosenCharacter()
        {
            EnterRestRoom();
            Run("click SupplyDrone", "frames 5");
            Assert.Equal(3, Offered().Length);
            var card = Text(Cards + "#0/Front/Title");
            // Picks the first offered card, confirms with the first button, then chooses the
            // second character.
            Run("click " + Cards + "#0", "click ButtonGroup/Prefab(Clone)#0", "frames 5", "click UICharacterSelector/" + Cards + "#1", "frames 60");
            var id = Util.gameArchive.gainedCardIds.Single();
            Assert.Equal(card, Res.Cards.Get(id).displayName);
            // The gained card is appended to the chosen character's deck.
            Assert.Equal(id, player.characters[1].deckCardIds.Last());
            Assert.Null(Find("SupplyDrone"));
            Assert.Null(Find("UICardSelector"));
        }

        [Fact]
        public void OfferedCardsExcludeGainedOnes()
        {
            // Level 0 offers the first card of each set the party may use: Mend, Guard, Execute.
            EnterRestRoom(0, "Guard");
            Run("click SupplyDrone", "frames 5");
            // Guard is already gained, so two of the three remain, sorted to make the check
            // independent of offer order.
            Assert.Equal(new[] { "处决", "治疗" }, Offered().OrderBy(x => x).ToArray());
        }

        [Fact]
        public void RewardAdPaysTenAfterTheNoticeOnce()
        {
            EnterRestRoom();
            Run("click RewardAd", "frames 5");
            Assert.StartsWith("即将展示一个视频广告", Text("UIMessageBox/Content"));
            Run("click Confirm", "frames 60");
            Assert.Equal("你得到了 10 原石！", Text("UIMessageBox/Content"));
            Assert.Equal(10, player.money);
            // The notice is remembered in the app archive, not in the run's archive.
            Assert.True(Util.appArchive.isAdsNotified);
            Assert.Null(Find("RewardAd"));
        }

        [Fact]
        public void ShopSellsAPricedCardAfterARefresh()
        {
            EnterRestRoom(10);
            Run("click Shop", "frames 5", "click CustomButtonGroup/Prefab(Clone)", "frames 5");
            Assert.Equal("刷新", Text("CustomButtonGroup/Prefab(Clone)/Text"));
            Assert.Equal(3, Offered().Length);
            // Maps the first offered title back to its card among the stage's card ids, in order
            // to read its price.
            var card = Res.Cards.Get(Util.game.currentStage.GetCardIds().First(x => Offered()[0] == Res.Cards.Get(x).displayName));
            Assert.Equal(card.price.ToString(), Text(Cards + "#0/Label/Text"));
            Run("click " + Cards + "#0", "click ButtonGroup/Prefab(Clone)#0", "frames 5", "click UICharacterSelector/" + Cards + "#0", "frames 5");
            Assert.Equal(10 - card.price, player.money);
            Assert.Equal(card.id, player.characters[0].deckCardIds.Last());
            Assert.Equal(new[] { card.id }, Util.gameArchive.gainedCardIds);
            // The bought card leaves the offer, so three become two.
            Assert.Equal(2, Offered().Length);
        }

        [Fact]
        public void ShopRefusesWithoutMoney()
        {
            EnterRestRoom();
            // With 0 money, buying shows a message, opens no character selector and gains nothing.
            Run("click Shop", "frames 5", "click " + Cards + "#0", "click ButtonGroup/Prefab(Clone)#0", "frames 5");
            Assert.Equal("无法加工：原石不足", Text("UIMessageStrip/Text"));
            Assert.Null(Find("UICharacterSelector"));
            Assert.Empty(Util.gameArchive.gainedCardIds);
        }

        [Fact]
        public void DeckViewerListsTheChosenCharactersDeck()
        {
            EnterRestRoom();
            Run("click Deck", "frames 5", "click UICharacterSelector/" + Cards + "#1", "frames 5");
            Assert.Equal("米娅的牌组", Text("UICardSelector/Title"));
            // The viewer lists the second character's deck in deck order.
            Assert.Equal(player.characters[1].deckCardIds.Select(x => Res.Cards.Get(x).displayName), Offered());
            Run("click ButtonGroup/Prefab(Clone)", "frames 60");
            Assert.Null(Find("UICardSelector"));
        }

        [Fact]
        public void SettingOpensThePauseMenu()
        {
            EnterRestRoom();
            Run("click Setting", "frames 5");
            Assert.NotNull(Find("UIPauseMenu"));
        }

        [Fact]
        public void SaveStartsTheNextLevelsStage()
        {
            EnterRestRoom();
            // The box drone pays first, so the saved run must show 20.
            Run("click BoxDrone", "frames 5", "click Confirm", "frames 5", "click Save", "frames 5");
            Assert.Equal("StageScene", Util.app.currentScene.id);
            // Loads the archive from storage, so this checks what Save wrote and not the in-memory
            // run.
            var saved = AppArchive.LoadOrCreate(App.archiveId).game;
            Assert.Equal(1, saved.levelIndex);
            Assert.Equal(20, saved.player.money);
        }

        [Fact]
        public void PlayLeavesThroughTheFadeForTheNextLevelsStage()
        {
            EnterRestRoom();
            Run("click Play", "frames 60");
            Assert.Equal("StageScene", Util.app.currentScene.id);
            // Play also moves on to level 1.
            Assert.Equal(1, Util.game.currentLevelIndex);
        }
    }
}
