/*
 * Implements a turn-based card-combat unit as a Unity component. On Awake it joins the static list
 * that every team and target search scans. It then wires position syncing, phase and life rules,
 * the deck, the model and move undo, runs its combat start code and draws an opening hand. Cards
 * move between deck, hand and discard lists, and using one clones its command and runs it on the
 * units at the selected point. Buffs are hosted cards whose child events fire by event id. Stat
 * changes pass through per-method Creaser objects that raise Pre and post buff events and can
 * adjust or cancel the value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace GameCore
{
    public partial class Character : Entity
    {
        public const string playerTeamId = "Player";
        public const string mobTeamId = "Mob";
        /// <summary>
        /// isNeutral also counts a null teamId as neutral, and CanCardRunsForCharacter accepts a
        /// neutral target for any card, harmful or helpful.
        /// </summary>
        public const string neutralTeamId = "Neutral";

        /// <summary>
        /// Each Character adds itself here in Awake. GetEnemies, GetTeamChas, SearchCharacters and
        /// the other queries below scan this list, so a unit cannot be found by them before its
        /// Awake has run.
        /// </summary>
        public static readonly LinkedList<Character> all = new LinkedList<Character>();

        public string id;
        /// <summary>
        /// Backing field for setting; filled lazily from Res.Characters on first read unless a
        /// value was assigned first.
        /// </summary>
        private CharacterInfo m_setting;
        public string teamId;
        /// <summary>
        /// Holds the team this unit counts as hostile. GetEnemies and IsEnemyOf compare another
        /// unit's teamId against it, and GetTargetTeamId returns it for harmful cards.
        /// </summary>
        public string enemyTeamId;
        /// <summary>
        /// Chooses the control path: Awake calls InitAI only when set, StartTurn hands the turn to
        /// AIStartUseCardPhase, EndTurn skips the hand discard, and isPlayerControllable is its
        /// negation.
        /// </summary>
        public bool useAI;
        public string idInScene;
        /// <summary>
        /// When present, InitLife and InitCardHandler take hp, maxHp and the deck ids from it
        /// instead of setting. Later hp and maxHp changes are written back, Die stores the killer
        /// in it, and DestroyCardForever deletes ids from it.
        /// </summary>
        public CharacterArchive archive;
        /// <summary>
        /// Point that UseCard collects its targets around; the AI sets it to its target's position
        /// just before using a card.
        /// </summary>
        public Vector3? selectedPosition;
        public bool autoDestroyOnDie;

        /// <summary>
        /// Logical position that game rules read. The listener from InitPosition copies every
        /// change into the transform and rigidbody, and MoveAlongPath sets it to the destination
        /// before the walk animation starts.
        /// </summary>
        public readonly TELVIRIXValue<Vector3> position = new TELVIRIXValue<Vector3>(default(Vector3));
        public readonly TELVIRIXEvent<string> onUICardBuffPerform = new TELVIRIXEvent<string>();
        public readonly TELVIRIXEvent<string> onUseCard = new TELVIRIXEvent<string>();
        /// <summary>
        /// Read through allowWaitForVisual and autoHideWorldUI. Die sets it false, which makes
        /// WaitForVisual return at once for a dead unit.
        /// </summary>
        public TELVIRIXValue<bool> notable = new TELVIRIXValue<bool>(true);

        public CharacterInfo setting
        {
            // If Res.Characters.Get returns null, the field stays null and the lookup repeats on
            // the next read.
            get => m_setting ?? (m_setting = Res.Characters.Get(id, true));
            set => m_setting = value;
        }

        /// <summary>
        /// Moves only the transform. The logical position stays as it is, which lets movement and
        /// SetPosition animate the body while rules already use the new cell.
        /// </summary>
        public Vector3 visualPosition
        {
            get => transform.position;
            set => transform.position = value;
        }

        public string displayName => setting?.displayName;

        public int initialHandCardCount => setting.initialHandCardCount;

        public int startTurnDrawHandCardCount => setting.startTurnDrawHandCardCount;

        public bool isNeutral => teamId == neutralTeamId || teamId == null;

        /// <summary>
        /// Incremented once per StartTurn call; never reset in this class.
        /// </summary>
        public int turnCountSinceStart { get; private set; }

        public bool allowWaitForVisual => notable;

        public GameSeed seed { get; set; }

        /// <summary>
        /// InitPosition runs first so the transform matches position before anything else reads it.
        /// InitLife and InitCardHandler both load the deck, and the second load is the one that
        /// gets shuffled. StartCombat runs last because it draws from that shuffled deck and runs
        /// card commands against the initialized stats.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.AddToAllList(all);
            InitPosition();
            InitPhase();
            InitLife();
            InitCardHandler();
            InitUI();
            InitOverworld();
            InitMoveUndo();
            if (useAI) InitAI();
            StartCombat();
        }

        private void InitPhase()
        {
            // The predicate returns true only for Died or while the unit lives. Die sets isDied
            // before switching to Died, and Revive clears it before leaving Died, so both of their
            // phase changes satisfy it.
            phase.changeCondition = v => v == Phase.Died || !isDied;
        }

        public override string ToString() => name;
    }

    partial class Character
    {
        /// <summary>
        /// Looks only at the first hand card. The unit walks toward the target found with the
        /// "cls|liv" prefix plus the card's preferred types, but only when that target is outside
        /// the card's range from here. With an empty hand, only a neutral unit moves, to a random
        /// walkable spot; otherwise it stays put.
        /// </summary>
        private async Task AIStartMoveByFirstHandCard()
        {
            var card = handCards.GetElement(0);
            if (card != null)
            {
                var target = GetPerferredTarget(card, "cls|liv");
                if (target && !CharacterDetector.IsVisible(position, card.range, target.position))
                {
                    await AIStartMovePhase(target.position);
                }
            }
            else if (isNeutral)
            {
                await AIStartMovePhase(Util.GetRandomWalkablePositionInSceneEnv());
            }
        }

        /// <summary>
        /// Created on first access with this unit as owner, so every buff lookup and change goes
        /// through one dictionary.
        /// </summary>
        public BuffDict buffDict => m_buffDict ?? (m_buffDict = new BuffDict(this));
        private BuffDict m_buffDict;

        /// <summary>
        /// Runs through the "ApplyBuff" Creaser with value index 1, so modifiers on the applier
        /// adjust the stack count in arg1. The taker's AddBuff then runs its own Creaser. For
        /// example, with IncreaseNext(2) pending on the applier's creaser, ApplyBuff("x", 1, t)
        /// asks t to add 3 stacks, and t's "AddBuff" modifiers can change that again.
        /// </summary>
        public void ApplyBuff(string cardId, int value, Character buffTaker)
        {
            GetCallerCreaser()
                .ProcessWithEvents(1, v => ApplyBuffImpl(cardId, (int)v, buffTaker), cardId, value, buffTaker);
        }

        private void ApplyBuffImpl(string cardId, int count, Character buffTaker)
        {
            if (count <= 0 || buffTaker == null)
                return;
            // Makes the taker's next card events record this unit as lastEventSender instead of
            // the taker itself.
            buffTaker.SetNextEventSender(this);
            buffTaker.AddBuff(cardId, count, this);
        }

        public void AddBuff(string cardId, int value, Character applier) =>
            GetCallerCreaser().ProcessWithEvents(1, v => AddBuffImpl(cardId, (int)v, applier), cardId, value, applier);

        /// <summary>
        /// A count of 0 reaches here when Creaser modifiers pull the value down, since ProcessValue
        /// clamps negatives to 0; no stack is added then.
        /// </summary>
        private void AddBuffImpl(string cardId, int count, Character applier)
        {
            if (count <= 0)
                return;
            AddSelfLogFormat("增加{cn:0}{1}层", cardId, count);
            buffDict.AddBuff(cardId, count, applier);
        }

        public void RemoveBuff(string cardId, int value) => GetCallerCreaser()
            .ProcessWithEvents(1, v => RemoveBuffImpl(cardId, (int)v), cardId, value);

        /// <summary>
        /// Removing from a buff that is not present does nothing. Otherwise the count is clamped to
        /// the current stacks, so asking for 5 of a 3-stack buff removes and logs 3.
        /// </summary>
        private void RemoveBuffImpl(string cardId, int count)
        {
            if (count <= 0)
                return;
            var buff = buffDict.TryGetBuff(cardId);
            if (buff == null)
                return;
            count = Mathf.Clamp(count, 0, (int)buff.count);
            AddSelfLogFormat("移除{cn:0}{1}层", cardId, count);
            buffDict.RemoveBuff(cardId, count);
        }

        public int GetBuffCount(string cardId) => buffDict.TryGetBuff(cardId)?.count ?? 0;

        /// <summary>
        /// Trades whole groups of count stacks for otherCardCount stacks each, leaving the
        /// remainder. With 7 stacks, count 3 and otherCardCount 2: remainder 1, two conversions, 6
        /// removed and 4 of the other buff added. Both calls go through Creasers, so modifiers can
        /// change either amount.
        /// </summary>
        public void ConvertBuff(string cardId, int count, string otherCardId, int otherCardCount)
        {
            int totalCount = GetBuffCount(cardId);
            int remainder = totalCount % count;
            int timesOfConvert = totalCount / count;
            RemoveBuff(cardId, totalCount - remainder);
            AddBuff(otherCardId, otherCardCount * timesOfConvert, this);
        }

        /// <summary>
        /// The key is marked up to date before the event. BuffDict.AddBuff and RemoveBuff call
        /// ClearUIUpToDate, and the one-second visual wait runs only when CheckToUpdateUI returns
        /// true for the key afterwards.
        /// </summary>
        private async Task InvokeBuffEventAndWaitForVisual(string evtId, object arg0 = null, object arg1 = null, object arg2 = null)
        {
            buffDict.SetUIUpToDate($"{evtId}_WaitForVisual", true);
            InvokeBuffEvent(evtId, arg0, arg1, arg2);
            if (buffDict.CheckToUpdateUI($"{evtId}_WaitForVisual"))
                await WaitForVisual(1f);
        }

        /// <summary>
        /// Each buff's card runs with its applier as user, or this unit when there is none,
        /// repeated once per stack. A 3-stack buff with a matching handler runs its statement three
        /// times. onUICardBuffPerform fires only for buffs that had a matching handler.
        /// </summary>
        private void InvokeBuffEvent(string evtId, object arg0 = null, object arg1 = null, object arg2 = null)
        {
            // 遍历副本，期间buff列表可能被修改
            foreach (var buff in buffDict.GetBuffs().ToArray())
            {
                if (buff == null)
                {
                    continue;
                }
                var card = buff.card;
                if (InvokeCardEvent(card, buff.applier ?? this, (int)buff.count, evtId, arg0, arg1, arg2))
                {
                    onUICardBuffPerform.Invoke(card.id);
                }
            }
        }

        // 卡牌库、垃圾堆、手牌，管理卡牌的进、出

        #region CardInfo

        public CardList deckCards => m_deckCards ?? (m_deckCards = new CardList(this, nameof(deckCards)));
        /// <summary>
        /// The three lists are created lazily with this unit as owner; DestroyCard and
        /// DestroyCardForever rely on that owner to reject cards from other units.
        /// </summary>
        public CardList discardedCards => m_discardedCards ?? (m_discardedCards = new CardList(this, nameof(discardedCards)));
        public CardList handCards => m_handCards ?? (m_handCards = new CardList(this, nameof(handCards)));
        private CardList m_deckCards;
        private CardList m_discardedCards;
        private CardList m_handCards;

        public void ResetDeckCards(IEnumerable<string> cardIds)
        {
            deckCards.Reset(cardIds);
        }

        public void AddDeckCards(IEnumerable<string> cardIds)
        {
            deckCards.AddRange(cardIds);
        }

        public IEnumerable<CardList> GetAllCardLists()
        {
            yield return handCards;
            yield return deckCards;
            yield return discardedCards;
        }

        /// <summary>
        /// Draws one value from shuffleSeed to drive Randomize, or passes null when no seed was
        /// set, then rebuilds the deck from the shuffled ids.
        /// </summary>
        public void Shuffle()
        {
            deckCards.Reset(deckCards.Randomize(shuffleSeed?.MoveNext()).Select(x => x.id).ToArray());
        }

        /// <summary>
        /// Searches hand, then deck, then discard pile, and destroys only the first card with this
        /// id. No match gives null, which the overload ignores.
        /// </summary>
        public void DestroyCard(string cardId)
        {
            DestroyCard(GetAllCardLists().SelectMany(x => x)
                .FirstOrDefault(x => x.id == cardId));
        }
        
        public void DestroyCardForever(string cardId)
        {
            DestroyCardForever(GetAllCardLists().SelectMany(x => x)
                .FirstOrDefault(x => x.id == cardId));
        }

        /// <summary>
        /// Returns without change for a null card, a card outside any list, or a card in another
        /// unit's lists. The card leaves its list but does not go to the discard pile.
        /// </summary>
        public void DestroyCard(CardInfo card)
        {
            if (card?.parentCardList?.owner != this)
                return;
            AddSelfLogFormat("销毁{cn:0}", card.id);
            card.parentCardList.Remove(card);
        }

        /// <summary>
        /// Besides removing the card from play, deletes its id from the archive deck, which
        /// InitLife and InitCardHandler load from. The card is therefore absent when the unit is
        /// created again from the same archive.
        /// </summary>
        public void DestroyCardForever(CardInfo card)
        {
            Util.Log(card, card?.parentCardList?.debugName, card?.parentCardList?.owner);
            if (card?.parentCardList?.owner != this)
                return;
            AddSelfLogFormat("永久销毁{cn:0}", card.id);
            card.parentCardList.Remove(card);
            // 从archive里删除，使得再次进入场景时被销毁的卡牌不再出现
            if (archive == null)
                return;
            archive.deckCardIds?.Remove(card.id);
        }

        /// <summary>
        /// Offers cards from all three lists. On confirm, each selected index is resolved through
        /// the window's own card list and destroyed forever.
        /// </summary>
        public UICardSelector ShowWindowSelectCardToDestroyForever(int mustSelectCount = 1)
        {
            return UICardSelector.Show(
                GetAllCardLists().SelectMany(x => x),
                "选择{0}张卡片永久销毁",
                mustSelectCount,
                w => w.selectedIndices.Foreach(x => DestroyCardForever(w.cards.Elem(x))));
        }

        /// <summary>
        /// Rewrites indices in place after one element is removed. With pending indices [1,3,2] and
        /// index 1 removed, the list becomes [1,2,1]. The next entry 2 then still points at the
        /// element that was originally at index 3.
        /// </summary>
        private static void OffsetIndicesForListRemoveElem(IList<int> list, int removedIndex)
        {
            // 删除数组元素之后，比他大的下标应该-1
            for (var i = 0; i < list.Count; i++)
                if (list[i] > removedIndex)
                    list[i]--;
        }

        /// <summary>
        /// Builds [0..n-1] and relies on the index shifting. With 3 cards, the list becomes [0,0,1]
        /// after the first discard and [0,0,0] after the second, so index 0 is discarded three
        /// times.
        /// </summary>
        public void DiscardAllHandCards()
        {
            DiscardHandCardsByIndex(Enumerable.Range(0, handCards.Count).ToList());
        }

        public void DiscardAllHandCardsById(string cId)
        {
            DiscardHandCards(cId);
        }

        /// <summary>
        /// Count is clamped to the matching cards, and each step discards the first remaining
        /// match. Requesting 5 with 2 copies in hand discards 2.
        /// </summary>
        public void DiscardHandCards(string cId, int count = int.MaxValue)
        {
            int totalCount = handCards.Count(x => x?.id == cId);
            count = Mathf.Clamp(count, 0, totalCount);
            for (int i = 0; i < count; i++)
            {
                DiscardHandCard(cId);
            }
        }

        public void DiscardHandCard(string cardId)
        {
            int firstIndex = handCards.FindIndex(x => x?.id == cardId);
            DiscardHandCardByIndex(firstIndex);
        }

        /// <summary>
        /// An index that yields no card does nothing. The same CardInfo object moves from hand to
        /// discard pile.
        /// </summary>
        public void DiscardHandCardByIndex(int handCardIndex)
        {
            var cardInHand = handCards.GetElement(handCardIndex);
            if (cardInHand == null)
                return;
            AddSelfLogFormat("丢弃{cn:0}", cardInHand?.id);
            handCards.RemoveAt(handCardIndex);
            discardedCards.Add(cardInHand);
        }

        /// <summary>
        /// Always discards from the front; once the hand is empty, the remaining iterations do
        /// nothing.
        /// </summary>
        public void DiscardCardsByCount(int count)
        {
            for (int i = 0; i < count; i++)
            {
                DiscardFirstHandCard();
            }
        }

        public void DiscardFirstHandCard()
        {
            DiscardHandCardByIndex(0);
        }

        /// <summary>
        /// The count is taken before discarding. Draws refill an empty deck from the discard pile,
        /// so the cards just discarded can come straight back.
        /// </summary>
        public void DiscardAllHandCardAndDrawSameCount()
        {
            int countBeforeDiscard = handCards.Count;
            DiscardCardsByCount(countBeforeDiscard);
            DrawCardsByCount(countBeforeDiscard);
        }

        public UICardSelector ShowWindowSelectHandCardToDiscard(int mustSelectCount = 1) => UICardSelector.Show(
            handCards, "选择{0}张手牌丢弃", mustSelectCount,
            w => DiscardHandCardsByIndex(w.selectedIndices));

        /// <summary>
        /// The caller's list is modified in place, so it must be writable and hold indices as they
        /// were before any removal. Each discard lowers the later indices above the removed one so
        /// they still hit the intended cards.
        /// </summary>
        public void DiscardHandCardsByIndex(IList<int> handCardIndices)
        {
            for (var i = 0; i < handCardIndices.Count; i++)
            {
                var index = handCardIndices[i];
                DiscardHandCardByIndex(index);
                OffsetIndicesForListRemoveElem(handCardIndices, index);
            }
        }

        /// <summary>
        /// An empty deck takes the discard pile in its current order, without a shuffle, and the
        /// pile is emptied. The top card, index 0, is then drawn; with both piles empty nothing
        /// happens.
        /// </summary>
        public void DrawCard()
        {
            if (deckCards.Count == 0)
            {
                deckCards.AddRange(discardedCards);
                discardedCards.Clear();
            }

            if (deckCards.Count > 0)
            {
                DrawCardByIndex(0);
            }
        }

        public void DrawCard(string cardId) => DrawCard(cardId, false);

        public void DrawCardOrCreate(string cardId) => DrawCard(cardId, true);

        /// <summary>
        /// If the id is missing and creation is allowed, a new card is inserted at the top of the
        /// deck and drawn from there. Otherwise a failure is logged and nothing is drawn.
        /// </summary>
        private void DrawCard(string cardId, bool allowCreate)
        {
            var cardIndex = deckCards.FindIndex(x => x?.id == cardId);
            if (cardIndex == -1)
            {
                if (allowCreate)
                {
                    cardIndex = 0;
                    deckCards.Insert(0, cardId);
                }
            }

            if (cardIndex == -1)
            {
                AddSelfLogFormat("抽卡{cn:0}失败：牌库里没有这张卡", cardId);
            }
            else
                DrawCardByIndex(cardIndex);
        }

        /// <summary>
        /// A draw that would push the hand past maxHandCardCount is refused and the card stays in
        /// the deck. With the default limit of 10 and 10 cards held, 11 &gt; 10 stops it. A drawn
        /// card fires the DrawCard buff event, then its own DrawThisCard event.
        /// </summary>
        public void DrawCardByIndex(int cardIndexInDeck)
        {
            var card = deckCards.GetElement(cardIndexInDeck);
            var cardId = card?.id;
            if (cardId == null)
                return;
            if (handCards.Count + 1 > maxHandCardCount)
            {
                AddSelfLogFormat("手牌超过了上限");
                return;
            }
            AddSelfLogFormat("抽卡{cn:0}", cardId);
            deckCards.RemoveAt(cardIndexInDeck);
            handCards.Add(card);
            InvokeBuffEvent(nameof(DrawCard), cardId);
            InvokeCardEvent(card, "DrawThisCard");
        }

        /// <summary>
        /// Stops early once deck and discard pile are both empty, unlike DrawCardsByCount, which
        /// keeps calling DrawCard for the full count.
        /// </summary>
        public void DrawCards(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (deckCards.Count == 0 && discardedCards.Count == 0)
                    return;
                DrawCard();
            }
        }

        public void DrawCardsByCount(int count)
        {
            for (int i = 0; i < count; i++)
            {
                DrawCard();
            }
        }

        public UICardSelector ShowWindowSelectDeckCardToDraw(int mustSelectCount = 1)
        {
            return UICardSelector.Show(
                deckCards, "选择{0}张卡片抽到手中", mustSelectCount,
                w => DrawCardsByIndex(w.selectedIndices));
        }

        /// <summary>
        /// Same in-place index shifting as DiscardHandCardsByIndex, applied to positions in the
        /// deck.
        /// </summary>
        public void DrawCardsByIndex(IList<int> deckCardIndices)
        {
            for (var i = 0; i < deckCardIndices.Count; i++)
            {
                var index = deckCardIndices[i];
                DrawCardByIndex(index);
                OffsetIndicesForListRemoveElem(deckCardIndices, index);
            }
        }

        public int HandCardCount(string cId = null) => GetHandCardCount(cId);

        /// <summary>
        /// A null id counts the whole hand.
        /// </summary>
        public int GetHandCardCount(string cId = null) =>
            cId == null ? handCards.Count : handCards.Count(x => x.id == cId);

        public int GetHandCardCountByTag(string cardTag) =>
            handCards.Count(x => x?.HasTag(cardTag) == true);

        /// <summary>
        /// Same group arithmetic as ConvertBuff, applied to hand cards. Four copies with count 2
        /// and otherCardCount 3 destroy 4 cards and create 6.
        /// </summary>
        public void ConvertHandCards(string cardId, int count, string otherCardId, int otherCardCount)
        {
            int totalCount = handCards.Count(x => x.id == cardId);
            int remainder = totalCount % count;
            int timesOfConvert = totalCount / count;
            DestroyHandCards(cardId, totalCount - remainder);
            CreateHandCards(otherCardId, otherCardCount * timesOfConvert);
        }

        public void CreateHandCards(string cardId, int count = 1)
        {
            AddSelfLogFormat("生成{1}张手牌{cn:0}", cardId, count);
            for (int i = 0; i < count; i++)
            {
                handCards.Add(cardId);
            }
        }

        /// <summary>
        /// Clamps to the number of matching cards. Each removal takes one card with the id out of
        /// the hand without sending it to the discard pile.
        /// </summary>
        public void DestroyHandCards(string cardId, int count = int.MaxValue)
        {
            count = Mathf.Clamp(count, 0, handCards.Count(x => x.id == cardId));
            AddSelfLogFormat("销毁{1}张手牌{cn:0}", cardId, count);
            for (int i = 0; i < count; i++)
            {
                handCards.Remove(cardId);
            }
        }

        #endregion CardInfo

        /// <summary>
        /// Acts only on a card whose list is this unit's hand, compared by reference.
        /// </summary>
        private void DiscardHandCard(CardInfo cardInHand)
        {
            if (cardInHand == null || cardInHand.parentCardList != handCards)
                return;
            var cardId = cardInHand.id;
            AddSelfLogFormat("丢弃{cn:0}", cardId);
            handCards.Remove(cardInHand);
            discardedCards.Add(cardInHand);
        }

        /// <summary>
        /// Runs the card's command with this unit as target and no positions; StartCombat uses it
        /// for initial equipment cards.
        /// </summary>
        public void RunCard(string cardId)
        {
            var card = Res.Cards.Get(cardId);
            RunCard(card, this);
        }

        /// <summary>
        /// Checks in order: the position must be visible from selfPos within radius, through walls
        /// only if the card allows it. A unit standing there must match the card's team rule.
        /// Environment-only cards reject occupied spots, and single-target cards reject empty ones.
        /// </summary>
        public bool CanCardRunsForPosition(CardInfo card, Vector3 selfPos, float radius, Vector3 pos)
        {
            if (!CharacterDetector.IsVisible(selfPos, radius, pos, card.isAimThroughWall))
                return false;
            var target = Util.GetCharacterAtPosition(pos);
            if (target != null && !CanCardRunsForCharacter(card, target))
            {
                return false;
            }

            if (card.isAimEnvOnly && target != null)
            {
                return false;
            }

            if (card.isAimSingleTargetOnly && target == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null targets are rejected and neutral ones always accepted. Cards that are neither
        /// harmful nor helpful have no target team, so any unit passes.
        /// </summary>
        public bool CanCardRunsForCharacter(CardInfo card, Character target)
        {
            if (target == null)
                return false;
            if (target.isNeutral)
                return true;
            var targetTeamId = GetTargetTeamId(card);
            if (targetTeamId.IsNullOrEmpty())
                return true;
            return target.teamId == targetTeamId;
        }

        /// <summary>
        /// Harmful is checked first, so a card flagged both harmful and helpful targets the enemy
        /// team.
        /// </summary>
        public string GetTargetTeamId(CardInfo card)
        {
            return card.isHarmful ? enemyTeamId : card.isHelpful ? teamId : null;
        }

        /// <summary>
        /// The shared command is cloned so the per-use user, target and positions are set on the
        /// copy, not on the card. A buff card also gives its target one stack after the command has
        /// run.
        /// </summary>
        private void RunCard(CardInfo card, Character target = null, Vector3? selPos = null, Vector3? targetPos = null)
        {
            if (card?.command == null)
                return;
            var cloned = card.command.Clone();
            cloned.user = this;
            cloned.card = card;
            cloned.target = target;
            cloned.selectedPosition = selPos;
            cloned.targetPosition = targetPos;
            cloned.Run();
            if (card.isBuff && target != null)
            {
                target.AddBuff(card.id, 1, this);
            }
        }

        public bool IsEnergyEnoughToUseCard(string cardId) =>
            IsEnergyEnoughToUseCard(Res.Cards.Get(cardId));

        /// <summary>
        /// A null card lifts the comparison to null &lt;= energy, which is false in C#.
        /// </summary>
        public bool IsEnergyEnoughToUseCard(CardInfo card) =>
            card?.energyReq <= energy;

        public void UseCard(string cardId)
        {
            var cardIndex = handCards.FindIndex(x => x.id == cardId);
            if (cardIndex == -1)
            {
                AddSelfLogFormat("使用卡片{cn:0}失败：手牌里没有这张卡", cardId);
            }

            UseCardByIndex(cardIndex);
        }

        public void UseCardByIndex(int index)
        {
            var card = handCards.GetElement(index);
            UseCard(card);
        }

        public void SetNextUseCardEnergyReq(int v)
        {
            nextUseCardEnergyReq = v;
        }

        /// <summary>
        /// One-shot energy cost override; UseCard reads and clears it on its next call.
        /// </summary>
        private int? nextUseCardEnergyReq { get; set; }

        /// <summary>
        /// The override is cleared before any check, so a null card or a failed use still consumes
        /// it. The card is discarded before its command runs. Energy is then taken through
        /// DecreaseEnergy and its Creaser. UseThisCard, the UseCard buff event and onUseCard, which
        /// clears move undo, fire last.
        /// </summary>
        private void UseCard(CardInfo cardInHand)
        {
            var nextEnergyReq = nextUseCardEnergyReq;
            nextUseCardEnergyReq = null;
            if (cardInHand == null)
                return;
            var cardId = cardInHand.id;
            var energyReq = nextEnergyReq ?? cardInHand.energyReq;
            if (energy < energyReq)
            {
                AddSelfLogFormat("使用卡片{cn:0}失败：能量不足", cardId);
            }
            else
            {
                InvokeCardEvent(cardInHand, "PreUseThisCard");
                MuteNextSelfLog();
                DiscardHandCard(cardInHand);
                AddSelfLogFormat("使用{0}", cardInHand?.displayName);
                // The card acts on the unit(s) at the selected point: those within spreadRadius for
                // a spread card, else the one standing there. With none it runs once untargeted.
                var targets = selectedPosition == null ? new List<Character>()
                    : cardInHand.spreadRadius > 0 ? CharacterDetector.GetTargets(selectedPosition.Value, cardInHand.spreadRadius, GetTargetTeamId(cardInHand), cardInHand.isAimThroughWall)
                    : CharacterDetector.GetTargets(selectedPosition.Value, 0, null, cardInHand.isAimThroughWall);
                if (targets.Count == 0)
                    targets.Add(null);
                targets.Foreach(x => RunCard(cardInHand, x, selectedPosition, selectedPosition));

                MuteNextSelfLog();
                // Going through DecreaseEnergy lets "DecreaseEnergy" Creaser modifiers and buff
                // events change the actual cost paid.
                Util.DoActionWithoutEffects(() => DecreaseEnergy(energyReq));
                InvokeCardEvent(cardInHand, "UseThisCard");
                InvokeBuffEvent(nameof(UseCard), cardId);
                onUseCard.Invoke(cardId);
            }
        }

        public void UseCardByFilter(string filterCode)
        {
            var card = handCards.SearchCard(filterCode);
            UseCard(card);
        }

        /// <summary>
        /// Snapshots the matches because UseCard removes cards from the hand. Each use is by id, so
        /// it acts on the first hand card with that id.
        /// </summary>
        public void UseCardsByFilter(string filterCode)
        {
            handCards.SearchCards(filterCode)
                .ToArray()
                .Foreach(x => UseCard(x.id));
        }

        public int GetHandCardCountByFilter(string filterCode) => handCards.SearchCards(filterCode).Count();

        #region Field

        /// <summary>
        /// One Creaser per method name, created on first use. Pending IncreaseNext, DecreaseNext or
        /// AvoidNext calls on it stay until the next call of that method consumes them.
        /// </summary>
        private Dictionary<string, Creaser> creasers = new Dictionary<string, Creaser>();

        public Creaser GetCreaser(string methodName) =>
            creasers.GetOrSet(methodName, () => new Creaser(methodName, this));

        /// <summary>
        /// CallerMemberName supplies the calling method's name. TakeDamage therefore gets the
        /// "TakeDamage" creaser and raises "PreTakeDamage" and "TakeDamage" buff events.
        /// </summary>
        public Creaser GetCallerCreaser([CallerMemberName] string callerMethodName = null) =>
            GetCreaser(callerMethodName);

        #endregion Field

        #region Event

        /// <summary>
        /// One-shot pass for a dead unit: Die sets it, and the next InvokeCardEvent call clears it
        /// whether or not a handler runs.
        /// </summary>
        private bool allowNextEventEvenDied;
        /// <summary>
        /// Shared by all units: the frame and count of statement runs, used to stop a card after
        /// 1000 runs within one frame.
        /// </summary>
        private static int lastInvokeCardEventFrameCount;
        private static int invokeCardEventCounter;
        private Character nextEventSender;

        public object lastEventArg0 { get; private set; }
        public object lastEventArg1 { get; private set; }
        public object lastEventArg2 { get; private set; }
        public Character lastEventSender { get; private set; }

        public void SetNextEventSender(Character eventSender)
        {
            nextEventSender = eventSender;
        }

        private bool InvokeCardEvent(CardInfo card, string evtId, object arg0 = null, object arg1 = null,
            object arg2 = null)
        {
            return InvokeCardEvent(card, this, 1, evtId, arg0, arg1, arg2);
        }

        /// <summary>
        /// Runs the card's child events whose id matches evtId on a fresh clone. The clone has this
        /// unit as target and buff host and the given user. An optional condition child must return
        /// true, then the statement runs repeatCount times. Returns true if any matching handler
        /// ran its statement.
        /// </summary>
        private bool InvokeCardEvent(CardInfo card, Character user, int repeatCount, string evtId, object arg0 = null,
            object arg1 = null,
            object arg2 = null)
        {
            if (isDied && !allowNextEventEvenDied)
                return false;
            allowNextEventEvenDied = false;
            if (evtId.IsNullOrEmpty())
                return false;
            if (card?.command == null)
                return false;
            // Uses Unity's object truth test, so a null or destroyed next sender falls back to
            // this unit.
            var eventSender = !nextEventSender ? this : nextEventSender;
            SetLastEventArgs(eventSender, arg0, arg1, arg2);
            var cloned = card.command.Clone();
            cloned.user = user ?? this;
            cloned.target = this;
            cloned.buffHost = this;
            cloned.card = card;
            bool hasLog = false;
            bool ret = false;
            foreach (var childEvtCmd in cloned.GetChildEvents())
            {
                if (childEvtCmd.evtId != evtId)
                    continue;
                // 执行条件为真的if语句，如果没有条件语句（childCount!=2），直接执行
                var condCmd = childEvtCmd.childCount == 2 ? childEvtCmd.child0 : null;
                var stmtCmd = childEvtCmd.childCount == 2 ? childEvtCmd.child1 : childEvtCmd.child0;
                if (condCmd != null)
                {
                    var condBool = condCmd.Run<bool>();
                    if (!condBool)
                        continue;
                }

                if (stmtCmd == null)
                    continue;
                UnmuteSelfLog();
                if (!hasLog)
                {
                    AddSelfLogFormat("的{cn:0}正在生效", card.id);
                    hasLog = true;
                }

                // The counter resets on the first run in a new frame. After 1000 runs in one frame
                // an error is logged and the repeat loop breaks; further runs in that same frame
                // break at once too.
                for (int i = 0; i < repeatCount; i++)
                {
                    if (lastInvokeCardEventFrameCount == Time.frameCount)
                    {
                        invokeCardEventCounter++;
                        if (invokeCardEventCounter > 1000)
                        {
                            Debug.LogError(
                                $"Failed to InvokeCardEvent, '{card}' is performing an endless loop!");
                            break;
                        }
                    }
                    else
                    {
                        invokeCardEventCounter = 0;
                    }

                    lastInvokeCardEventFrameCount = Time.frameCount;

                    stmtCmd.Run();
                }

                ret = true;
            }

            return ret;
        }

        private void SetLastEventArgs(Character sender, object arg0, object arg1, object arg2)
        {
            lastEventSender = sender;
            lastEventArg0 = arg0;
            lastEventArg1 = arg1;
            lastEventArg2 = arg2;
        }

        #endregion
    }

    // 角色属性、数值部分
    partial class Character
    {
        public bool isPlayerControllable => !useAI;

        /// <summary>
        /// AI-controlled units get their name wrapped in red rich text.
        /// </summary>
        public string decoratedDisplayName => isPlayerControllable ? displayName : displayName?.AddRichTagRed();

        /// <summary>
        /// Taken from the collider bounds; effect popups for hp, energy and stamina appear here.
        /// </summary>
        public Vector3 center => co.bounds.center;

        /// <summary>
        /// Used by DrawMovePath to decide which path points are drawn red.
        /// </summary>
        public int staminaCeilToInt => Mathf.CeilToInt(stamina);
        
        public float staminaP => stamina / (float)maxStamina;
        public float hpP => hp / (float)maxHp;
        public float energyP => energy / (float)maxEnergy;
        
        #region Finding Enemy

        /// <summary>
        /// Includes dead units; the Living variants filter them out.
        /// </summary>
        public IEnumerable<Character> GetEnemies() => all.Where(x => x.teamId == enemyTeamId);
        public IEnumerable<Character> GetLivingChas() => all.Where(x => !x.isDied);

        /// <summary>
        /// Appends this unit unconditionally, even when dead or not visible.
        /// </summary>
        public IEnumerable<Character> GetVisibleLivingChas() =>
            GetLivingChas().Where(x => IsVisible(x)).Concat(this);

        public IEnumerable<Character> GetLivingEnemies() => GetEnemies().Where(x => !x.isDied);

        public Character GetLivingEnemy() => GetLivingEnemies().FirstOrDefault();

        public Character GetVisibleClosestLivingEnemy() =>
            GetVisibleLivingEnemies().OrderBy(x => Vector3.Distance(x.position, this.position)).FirstOrDefault();

        public Character GetVisibleLivingEnemy() => GetVisibleEnemies().FirstOrDefault(x => !x.isDied);

        public Character GetVisibleRandomLivingEnemy() => GetVisibleLivingEnemies().GetRandomElement();

        public Character GetRandomLivingEnemy() => GetLivingEnemies().GetRandomElement();

        public IEnumerable<Character> GetVisibleEnemies() => GetEnemies().Where(x => IsVisible(x));

        public IEnumerable<Character> GetVisibleLivingEnemies() => GetVisibleEnemies().Where(x => !x.isDied);

        public IEnumerable<Character> GetVisibleLivingTeamChas() => GetVisibleTeamChas().Where(x => !x.isDied);

        #endregion Finding Enemy

        #region Finding Teammate

        /// <summary>
        /// Includes this unit itself; GetTeammates removes it.
        /// </summary>
        public IEnumerable<Character> GetTeamChas() => all.Where(x => x.teamId == teamId);
        public IEnumerable<Character> GetLivingTeamChas() => GetTeamChas().Where(x => !x.isDied);
        public Character GetRandomLivingChaInTeam() => GetLivingTeamChas().GetRandomElement();

        public IEnumerable<Character> GetVisibleTeamChas() => GetTeamChas().Where(x => IsVisible(x));

        public Character GetVisibleRandomLivingChaInTeam() => GetVisibleLivingTeamChas().GetRandomElement();

        public IEnumerable<Character> GetTeammates() => GetTeamChas().Where(x => x != this);
        public IEnumerable<Character> GetLivingTeammates() => GetTeammates().Where(x => !x.isDied);
        public Character GetLivingTeammate() => GetLivingTeammates().FirstOrDefault();
        public Character GetRandomLivingTeammate() => GetLivingTeammates().GetRandomElement();

        public Character GetClosestLivingTeammate() =>
            GetLivingTeammates().OrderBy(x => Vector3.Distance(x.position, this.position)).FirstOrDefault();

        public IEnumerable<Character> GetVisibleLivingTeamates() => GetVisibleTeamates().Where(x => !x.isDied);
        public IEnumerable<Character> GetVisibleTeamates() => GetVisibleTeamChas().Where(x => x != this);

        public Character GetVisibleClosestLivingTeammate() =>
            GetVisibleLivingTeamates().OrderBy(x => Vector3.Distance(x.position, this.position)).FirstOrDefault();

        public Character GetVisibleRandomLivingTeammate() => GetVisibleLivingTeamates().GetRandomElement();


        #endregion Finding Teammate

        #region Search Character

        public Character GetVisibleLivingTeammate() => SearchCharacter("vis|liv|tmt");
        public Character GetClosestTeammate() => SearchCharacter("cls|tmt");
        public Character GetClosestLivingEnemy() => SearchCharacter("cls|liv|emy");

        private Character SearchCharacter(string filterCode) => SearchCharacters(filterCode)?.FirstOrDefault();

        /// <summary>
        /// Applies codes left to right to a lazy query. Each sort replaces the previous order,
        /// while filters keep the current one. "vis|cls|liv|emy" yields visible units, nearest
        /// first, alive and on the enemy team. Unknown codes are ignored, and visibility is checked
        /// with the detector's current radius when the query is enumerated.
        /// </summary>
        private IEnumerable<Character> SearchCharacters(string filterCode)
        {
            var codes = filterCode.Split('|');
            var filtering = all.AsEnumerable();
            foreach (string code in codes)
            {
                if (code == null)
                    continue;
                switch (code)
                {
                    case "emy":
                    case "emeny":
                        // Keeps units whose team is this unit's enemyTeamId, excluding this unit.
                        filtering = filtering.Where(x => IsEnemyOf(x));
                        break;
                    case "vis":
                    case "visible":
                        filtering = filtering.Where(x => IsVisible(x));
                        break;
                    case "liv":
                    case "living":
                        filtering = filtering.Where(x => !x.isDied);
                        break;
                    case "cls":
                    case "closest":
                        filtering = filtering.OrderBy(x => Vector3.Distance(x.position, this.position));
                        break;
                    case "tmt":
                    case "teammate":
                        // Same team as this unit but not this unit; "team" below keeps this unit
                        // too.
                        filtering = filtering.Where(x => x.IsTeammateOf(this));
                        break;
                    case "team":
                        filtering = filtering.Where(x => x.teamId == this.teamId);
                        break;
                    case "rnd":
                    case "random":
                        filtering = filtering.Randomize();
                        break;
                    case "lowHpP":
                    case "lowestHpPercent":
                        filtering = filtering.OrderBy(x => x.hpP);
                        break;
                    case "lowStaP":
                    case "lowestStaminaPercent":
                        filtering = filtering.OrderBy(x => x.staminaP);
                        break;
                    case "died":
                        filtering = filtering.Where(x => x.isDied);
                        break;
                    case "self": // 自己
                        filtering = filtering.Where(x => x == this);
                        break;
                }
                
            }

            return filtering;
        }

        #endregion Search Character

        #region Perferred Target

        public Character GetPerferredTarget(string cardId) => GetPerferredTarget(Res.Cards.Get(cardId));

        /// <summary>
        /// Harmful cards search enemies, others search this unit's team. A card preferring "died"
        /// targets drops the "|liv" filter, for example "vis|cls|liv|emy" becomes "vis|cls|emy".
        /// </summary>
        public Character GetPerferredTarget(CardInfo card)
        {
            var filterCode = $"vis|cls|liv|{(card.isHarmful ? "emy" : "team")}";

            if (card.perferredTargetTypes?.Has("died") == true)
                filterCode = filterCode.Replace("|liv", "");

            return GetPerferredTarget(card, filterCode);
        }

        public Character GetPerferredTarget(CardInfo card, string filterCodePrefix)
        {
            var listOfPerferredTarget = GetPerferredTargets(card, filterCodePrefix);
            return listOfPerferredTarget.FirstOrDefault(x => x != null);
        }

        /// <summary>
        /// Yields one search per preferred target type, appending the type to the prefix, such as
        /// "cls|liv" plus "|emy". A card without preferred types yields nothing, so
        /// GetPerferredTarget returns null.
        /// </summary>
        private IEnumerable<Character> GetPerferredTargets(CardInfo card, string filterCodePrefix)
        {
            var targetTypes = card.perferredTargetTypes;
            if (targetTypes != null)
            {
                foreach (var command in targetTypes.GetAll())
                {
                    Character target = SearchCharacter(filterCodePrefix + "|" + command.ToString());
                    yield return target;
                }
            }
        }

        #endregion Perferred Target

        public bool IsSameTeamWith(Character cha) => cha != null && this.teamId == cha.teamId;
        public bool IsTeammateOf(Character cha) => cha != null && this.teamId == cha.teamId && this != cha;
        public bool IsEnemyOf(Character cha) => cha != null && this.enemyTeamId == cha.teamId && this != cha;
    }

    // 角色生命部分
    partial class Character
    {
        /// <summary>
        /// Starting values only; InitLife overwrites them from the archive or setting.
        /// </summary>
        public readonly TELVIRIXValue<float> hp = new TELVIRIXValue<float>(10);
        public readonly TELVIRIXValue<float> maxHp = new TELVIRIXValue<float>(10);
        public readonly TELVIRIXValue<float> energy = new TELVIRIXValue<float>(3);
        public readonly TELVIRIXValue<float> maxEnergy = new TELVIRIXValue<float>(3);
        public readonly TELVIRIXValue<float> stamina = new TELVIRIXValue<float>(5);
        public readonly TELVIRIXValue<float> maxStamina = new TELVIRIXValue<float>(5);

        /// <summary>
        /// Sets clamps, blocks hp changes while dead and calls Die when hp drops to 0 or below.
        /// Energy and stamina come from setting; hp and deck come from the archive if there is one,
        /// else from setting. The write-back listeners are added last so the initial load does not
        /// write to the archive.
        /// </summary>
        private void InitLife()
        {
            hp.preChange = PreChangeHp;
            energy.preChange = PreChangeEnergy;
            stamina.preChange = v => Mathf.Clamp(v, 0, float.MaxValue);


            // Because of this condition, Die and Revive use ForceChangeValue to set hp while
            // isDied is true.
            hp.changeCondition = v => !isDied;

            Util.ListenEvent(this, hp.onChanged, () =>
            {
                if (hp.value <= 0f)
                {
                    Die();
                }
            });
            if (setting != null)
            {
                energy.value = maxEnergy.value = setting.energy;
                stamina.value = maxStamina.value = setting.stamina;
            }

            if (archive != null)
            {
                // maxHp is set before hp so PreChangeHp clamps against the loaded maximum. With
                // archive maxHp 20 and hp 15, setting hp first under the default maxHp 10 would
                // clamp it to 10.
                maxHp.value = archive.maxHp;
                hp.value = archive.hp;
                ResetDeckCards(archive.deckCardIds);
            }
            else if (setting != null)
            {
                hp.value = maxHp.value = setting.hp;
                ResetDeckCards(setting.GetCardIds());
            }

            if (archive != null)
            {
                hp.onChanged.AddListener(() => { archive.hp = hp; });
                maxHp.onChanged.AddListener(() => { archive.maxHp = maxHp; });
            }
        }

        /// <summary>
        /// hp stays within 0..maxHp.
        /// </summary>
        private float PreChangeHp(float v) => Mathf.Clamp(v, 0, maxHp);

        /// <summary>
        /// Energy is only kept from going below 0; it may stay above the maximum.
        /// </summary>
        private float PreChangeEnergy(float v) => Mathf.Max(v, 0);

        /// <summary>
        /// A second call does nothing. The killer is recorded only if the archive has none yet and
        /// a card command ran in this same frame. isDied is set before hp is forced to 0, so the hp
        /// listener's nested Die call returns at once.
        /// </summary>
        public void Die()
        {
            if (isDied)
                return;
            AddSelfLogFormat("死亡");
            if (archive != null && archive.lastKilledByCharacterId.IsNullOrEmpty())
            {
                archive.lastKilledByCharacterId =
                    Time.frameCount == CardCommand.globalLastRunCommandFrameCount
                        ? CardCommand.globalLastRunCommand?.user?.id
                        : null;
                archive.lastKilledByCardId = Time.frameCount == CardCommand.globalLastRunCommandFrameCount
                    ? CardCommand.globalLastRunCommand?.card?.id
                    : null;
            }

            isDied = true;
            isDiedPhase = true;
            hp.ForceChangeValue(0);
            notable.value = false;
            allowNextEventEvenDied = true;
            // allowNextEventEvenDied was set just before, so the Die event gets past the dead-unit
            // check in InvokeCardEvent.
            InvokeBuffEvent(nameof(Die));
            if (autoDestroyOnDie)
            {
                // The copy of the model is parented to this unit's parent, so it survives
                // DestroyGameObject below. It plays the death animation and is destroyed 10
                // seconds later.
                var modelIns = UnityEngine.Object.Instantiate(model, model.transform.position, model.transform.rotation,
                    transform.parent);

                Util.AsDelayableEffectAction(delegate
                {
                    modelIns?.GetComponent<ModelHandler>()?.Do(x =>
                    {
                        x.SetOutlineEnabled(false);
                        x.SetShaderToInitial();
                    });
                    // 使用死亡动画替换之前的动画播放
                    modelIns?.GetComponent<AnimatorHandler>()?.Do(x =>
                    {
                        x.PlaybackExclusively("Die");
                        CoroutineExtension.StartWaitForSeconds(x, 10f, () => { Destroy(x.gameObject); });
                    });
                });
                this.DestroyGameObject();
            }
        }

        /// <summary>
        /// hp is forced to 1 while isDied is still true, because hp.changeCondition rejects
        /// ordinary changes until then. Leaving the Died phase restores the phase held before it.
        /// </summary>
        public void Revive()
        {
            if (isDied == false)
                return;
            AddSelfLogFormat("复活");
            hp.ForceChangeValue(1f);
            isDied = false;
            isDiedPhase = false;
            InvokeBuffEvent(nameof(Revive));
        }

        /// <summary>
        /// Three Creasers shape the amount: the applier's "ApplyDamage", then the target's
        /// "TakeDamage" and "DecreaseHp". Apply 5 with IncreaseNext(2) on the attacker and
        /// DecreaseNext(3) on the target's TakeDamage, and hp drops by 4.
        /// </summary>
        public void ApplyDamage(float value, Character target) => GetCallerCreaser()
            .ProcessWithEvents(v =>
            {
                // The Pre event has already fired by this point; a missing or destroyed target
                // only skips the hp change.
                if (!target) return;
                target.SetNextEventSender(this);
                target.TakeDamage(v);
            }, value, target);

        public void ApplyHeal(float value, Character target) => GetCallerCreaser()
            .ProcessWithEvents(v =>
            {
                if (!target) return;
                target.SetNextEventSender(this);
                target.Heal(v);
            }, value, target);

        public void Heal(float value) => GetCallerCreaser().ProcessWithEvents(HealImpl, value);

        public void TakeDamage(float value) => GetCallerCreaser().ProcessWithEvents(TakeDamageImpl, value);

        public void IncreaseHp(float value) => GetCallerCreaser().ProcessWithEvents(IncreaseHpImpl, value);

        public void DecreaseHp(float value) => GetCallerCreaser().ProcessWithEvents(DecreaseHpImpl, value);

        public void IncreaseEnergy(float value = 1f) =>
            GetCallerCreaser().ProcessWithEvents(IncreaseEnergyImpl, value);

        public void DecreaseEnergy(float value = 1f) =>
            GetCallerCreaser().ProcessWithEvents(DecreaseEnergyImpl, value);

        public void IncreaseStamina(float value = 1f) =>
            GetCallerCreaser().ProcessWithEvents(IncreaseStaminaImpl, value);

        public void DecreaseStamina(float value = 1f) =>
            GetCallerCreaser().ProcessWithEvents(DecreaseStaminaImpl, value);

        public void IncreaseMaxStamina(float value = 1f) =>
            GetCallerCreaser().ProcessWithEvents(IncreaseMaxStaminaImpl, value);

        public void DecreaseMaxStamina(float value = 1f) =>
            GetCallerCreaser().ProcessWithEvents(DecreaseMaxStaminaImpl, value);

        public void IncreaseMaxHp(float value = 1f) => GetCallerCreaser().ProcessWithEvents(IncreaseMaxHpImpl, value);

        public void DecreaseMaxHp(float value = 1f) => GetCallerCreaser().ProcessWithEvents(DecreaseMaxHpImpl, value);

        /// <summary>
        /// Heal and TakeDamage delegate to IncreaseHp and DecreaseHp, so each change passes through
        /// two Creasers and raises two pairs of buff events.
        /// </summary>
        private void HealImpl(float v) => IncreaseHp(v);

        private void TakeDamageImpl(float v) => DecreaseHp(v);

        /// <summary>
        /// Log and popup use v as passed, before PreChangeHp clamps. Healing 5 at 9/10 shows 5
        /// while hp becomes 10.
        /// </summary>
        private void IncreaseHpImpl(float v)
        {
            AddSelfLogFormat("增加{0}hp", v);
            Util.ShowEffectHpChange(center, v, true);
            hp.value += v;
        }

        /// <summary>
        /// Dropping to 0 or below triggers Die through the hp listener set up in InitLife.
        /// </summary>
        private void DecreaseHpImpl(float v)
        {
            AddSelfLogFormat("减少{0}hp", v);
            Util.ShowEffectHpChange(center, v, false);
            hp.value -= v;
        }

        private void IncreaseEnergyImpl(float v)
        {
            AddSelfLogFormat("增加{0}能量", v);
            Util.ShowEffectEnergyChange(center, v);
            energy.value += v;
        }

        private void DecreaseEnergyImpl(float v)
        {
            AddSelfLogFormat("减少{0}能量", v);
            Util.ShowEffectEnergyChange(center, -v);
            energy.value -= v;
        }

        private void IncreaseStaminaImpl(float v)
        {
            AddSelfLogFormat("增加{0}体力", v);
            Util.ShowEffectStaminaChange(center, v);
            stamina.value += v;
        }

        private void DecreaseStaminaImpl(float v)
        {
            AddSelfLogFormat("减少{0}体力", v);
            Util.ShowEffectStaminaChange(center, -v);
            stamina.value -= v;
        }

        private void IncreaseMaxStaminaImpl(float v = 1f)
        {
            AddSelfLogFormat("增加{0}最大体力", v);
            // Current stamina is not adjusted; PreChangeStamina only keeps it at or above 0.
            maxStamina.value += v;
        }

        private void DecreaseMaxStaminaImpl(float v = 1f)
        {
            AddSelfLogFormat("减少{0}最大体力", v);
            maxStamina.value -= v;
        }

        private void IncreaseMaxHpImpl(float v = 1f)
        {
            AddSelfLogFormat("增加{0}最大hp", v);
            maxHp.value += v;
        }

        private void DecreaseMaxHpImpl(float v = 1f)
        {
            AddSelfLogFormat("减少{0}最大hp", v);
            // hp is not re-clamped here; the new maximum applies when hp next changes.
            maxHp.value -= v;
        }
        /// <summary>
        /// Zero without a setting, which makes MoveAlongPath refuse to move.
        /// </summary>
        public float moveSpeed => setting?.moveSpeed ?? 0f;
    }

    // 移动部分
    partial class Character
    {
        /// <summary>
        /// Fired before any move state changes, which is when InitMoveUndo pushes the undo
        /// snapshot.
        /// </summary>
        public readonly TELVIRIXEvent<List<Vector3>> onPreMoveAlongPath = new TELVIRIXEvent<List<Vector3>>();

        /// <summary>
        /// Velocity in local space; the animation state and parameter handlers in InitOverworld
        /// read it.
        /// </summary>
        private Vector3 tsmVelocity => transform.InverseTransformDirection(rb.velocity);

        /// <summary>
        /// 线段的长度是每个连接点的距离求和
        /// </summary>
        private float GetPolylineLength(List<Vector3> path)
        {
            float len = 0f;
            Vector3 lastPos = path[0];
            for (var i = 1; i < path.Count; i++)
            {
                var curPos = path[i];
                len += (curPos - lastPos).magnitude;
                lastPos = curPos;
            }
            return len;
        }

        // 移动预览
        public LineDrawer moveAlongPathLineDrawer => this.GetCompCached(ref m_moveAlongPathLineDrawer, CreateLineDrawer);
        private LineDrawer m_moveAlongPathLineDrawer;

        private LineDrawer CreateLineDrawer()
        {
            var line = Util.CreateChildEntity<LineDrawer>(this, "NavPathLine");
            line.offset.y = 0.02f;
            line.iterationCount = 7;
            return line;
        }

        /// <summary>
        /// Shows the path on the move preview line: white within the stamina, red beyond.
        /// </summary>
        public void DrawMovePath(List<Vector3> path)
        {
            // Point index is compared with stamina rounded up. At stamina 2.5 the limit is 3, so
            // points 0 to 2 are white and the rest red.
            moveAlongPathLineDrawer.SetLinePoints(path.Select((x, i) => new LineDrawerPoint()
            {
                position = x,
                color = i >= staminaCeilToInt ? Color.red : Color.white,
            }).ToArray());
        }

        /// <summary>
        /// An empty path logs and stops; a null path is passed on, and MoveAlongPath returns on it.
        /// </summary>
        public async Task MoveTo(Vector3 destPos)
        {
            var path = Util.sceneEnv.FindPath(position, destPos);

            if (path?.Count == 0 && path != null)
            {
                AddSelfLogFormat("无法移动：{red:找不到前进路线}");
                return;
            }

            await MoveAlongPath(path);
        }

        /// <summary>
        /// Fixed updater name, so starting a new move or calling FinishCurrentMoveAlongPath removes
        /// the one in progress.
        /// </summary>
        private string moveAlongPathUpdaterName = "UpdateMoveAlongPath";

        /// <summary>
        /// Stops any current move, then refuses with zero speed, when dead, with fewer than two
        /// points, an unwalkable or current destination, or no stamina. The logical position jumps
        /// to the end at once and stamina is charged. A per-frame updater then walks the visuals,
        /// and the task completes when it finishes.
        /// </summary>
        private async Task MoveAlongPath(List<Vector3> path)
        {
            FinishCurrentMoveAlongPath();
            var canMove = moveSpeed > 0 &&
                          !isDied;
            if (canMove)
            {
                if (path.IsNullOrEmpty())
                    return;
                if (path.Count < 2)
                    return;
                if (!Util.sceneEnv.IsWalkable(path.LastElem()))
                    return;
                if (path.LastElem() == position)
                    return;
                if (stamina <= 0)
                {
                    AddSelfLogFormat("无法移动：{red:没有体力}");
                    return;
                }

                onPreMoveAlongPath.Invoke(path);

                // 渲染待移动轨迹颜色
                DrawMovePath(path);

                // 剪切掉体力不足的结点
                // Cut the path to the points stamina can pay for. The cast truncates, and the
                // extra 1 keeps the start point. With stamina 3.7 this keeps 4 points, the start
                // plus 3 steps. The red/white preview above uses the rounded-up stamina instead,
                // so the two can differ by one point.
                path = path.Take((int)(float)stamina + 1).ToList(); // 添加一个起始点
                // Stamina is charged by distance, not by point count. Three diagonal steps cost
                // about 4.24, so with 3.7 stamina the value falls below 0 and is clamped to 0.
                float length = GetPolylineLength(path);
                var dur = length / moveSpeed;
                var lastPos = this.position.value;
                var endPos = path.LastElem();
                this.position.value =
                    endPos; // 在移动开始之前更改位置，使得其它系统认为角色已经达到了指定位置
                this.stamina.value -= length;
                int curIndex = 0;
                float t = 0;
                bool finished = false;
                // Setting the rigidbody velocity is what makes tsmVelocity non-zero, which drives
                // the Run and Move animation states.
                Action<Vector3, Vector3, float> lerp = (start, end, lerpT) =>
                {
                    var dir = end - start;
                    // 设置朝向
                    transform.LookAt(end);

                    // 设置角色rigidbody，让角色能够出现物理效果
                    rb.velocity = dir.normalized * moveSpeed;

                    // set vis position
                    this.visualPosition = Vector3.Lerp(start, end, lerpT);
                };


                // Assigning position moved the transform through the InitPosition listener, so the
                // visual is put back at the start for the walk.
                this.visualPosition = lastPos;
                // Each segment takes 1/moveSpeed seconds whatever its length, for example 0.25
                // seconds at speed 4. The updater runs for dur, and the end callback snaps the
                // visual to the logical position.
                Util.SetUpdaterForSeconds(this, moveAlongPathUpdaterName, dur, () =>
                {
                    if (curIndex >= path.Count - 1) return; // 抵达终点
                    // 获取当前体素的位置和下一个体素的位置
                    var start = path[curIndex];
                    var end = path[curIndex + 1];

                    t += Time.deltaTime * moveSpeed;

                    lerp.Invoke(start, end, t);

                    if (t >= 1f)
                    {
                        curIndex++;
                        t = 0;
                    }
                }, () =>
                {
                    finished = true;

                    // 这一步是必须的，不然画面和角色数值不同步
                    visualPosition = this.position.value;

                    // 隐藏可移动路径
                    moveAlongPathLineDrawer.Clear();
                });
                await Util.WaitUntil(() => finished);
            }
        }

        private void FinishCurrentMoveAlongPath()
        {
            Util.RemoveUpdater(this, moveAlongPathUpdaterName);
        }

        /// <summary>
        /// Logical position changes at once while the body is put back. The jump to the destination
        /// is deferred through AsDelayableEffectAction, and skipped if the unit was destroyed
        /// meanwhile.
        /// </summary>
        public void SetPosition(Position destPos)
        {
            var lastPos = position.value;
            position.value = destPos;
            this.visualPosition = lastPos;

            Util.AsDelayableEffectAction(delegate
            {
                if (this == null) return;
                // Actor does not move through the path, but move to the destPos handly, a force correction
                this.visualPosition = destPos;
            });
        }

        /// <summary>
        /// Turns on the yaw only, so the body stays upright.
        /// </summary>
        public void TurnBodyTo(Vector3 destPos)
        {
            transform.LookAt(new Vector3(destPos.x, transform.position.y, destPos.z));
        }

        /// <summary>
        /// Knock-back: moves about |force| cells along the force on the ground plane, stopping
        /// before the first cell that is not walkable or is taken.
        /// </summary>
        public void TakeImpulse(Vector3 force)
        {
            // Steps use the direction on the ground plane but the full force length. Force (3,5,0)
            // gives direction (1,0,0) and 6 steps from a length of about 5.83. Each step is
            // rounded to whole x and z.
            var dir = new Vector3(force.x, 0, force.z).normalized;
            var dest = position.value;
            for (var i = 1; i <= Mathf.RoundToInt(force.magnitude); i++)
            {
                var p = position.value + dir * i;
                p = new Vector3(Mathf.Round(p.x), p.y, Mathf.Round(p.z));
                if (!Util.sceneEnv.IsWalkable(p) || !Util.CheckWalkable(p, co))
                    break;
                dest = p;
            }

            if (dest != position.value)
                SetPosition(dest);
        }

        /// <summary>
        /// The old position is saved first because SetPosition changes this unit's position before
        /// the other unit moves.
        /// </summary>
        public void SwapPositionWith(Character other)
        {
            if (!other) return;
            var lastPos = this.position.value;
            this.SetPosition(other);
            other.SetPosition(lastPos);
        }
    }

    // 角色操作管理部分
    partial class Character
    {
        #region Component Caches

        private Collider m_co;
        private Rigidbody m_rb;
        private Animator m_anim;

        public Collider co => this.GetCompCached(ref m_co);
        public Rigidbody rb => this.GetCompCached(ref m_rb);
        public Animator anim => model?.GetCompCached(ref m_anim);

        public AnimatorHandler animHandler => model?.GetOrAddCompCached(ref m_animHandler);
        private AnimatorHandler m_animHandler;

        /// <summary>
        /// The pathfinder obstacle is enabled only while the unit lives, and it is updated on every
        /// phase change. The model is created at scale 2 and shown later through a delayable effect
        /// action. Speeds between 0 and 0.2 match neither Idle nor Run.
        /// </summary>
        private void InitOverworld()
        {
            // 计算阻挡
            if (Util.sceneEnv != null && Util.sceneEnv.pathfinder != null)
            {
                var obs = this.AddComponent<PathfinderDynamicObstacle>()
                    .Do(x => x.pathfinder = Util.sceneEnv.pathfinder);
                Util.ListenEvent(this, phase.onChanged, () => obs.enabled = !isDied);
            }

            Util.CreateChildCharacterModel(this, setting.modelId)
                .Do(x =>
                {
                    x.transform.localScale = Vector3.one * 2;
                    var spr = x.GetComponent<SpriteRenderer>();
                    spr.material = Res.GetMaterial("CharacterModel");
                    spr.shadowCastingMode = ShadowCastingMode.TwoSided;
                    spr.receiveShadows = true;
                    x.GetOrAddComponent<CharacterModelBillboard>();
                    animHandler.SetStateHandler("Die", () => isDied);
                    animHandler.SetStateHandler("Idle", () => tsmVelocity.magnitude <= 0f);
                    animHandler.SetStateHandler("Run", () => tsmVelocity.magnitude > 0.2f);
                    animHandler.SetStateHandler("Move", () => tsmVelocity.magnitude > 0.2f);
                    x.SetActive(false);
                    Util.AsDelayableEffectAction(delegate { x.SetActive(true); });
                });
            animHandler.SetParameterHandler("isDied", h => h.animator.SetBool(h.nameHash, isDied));
            animHandler.SetParameterHandler("isMoving", h => h.animator.SetBool(h.nameHash, tsmVelocity.magnitude > 0.1f));
            animHandler.SetParameterHandler("velocityX", h => h.animator.SetFloat(h.nameHash, tsmVelocity.x));
            animHandler.SetParameterHandler("velocityZ", h => h.animator.SetFloat(h.nameHash, tsmVelocity.z));
            Util.SetUpdater(this, nameof(UpdateOverworld), UpdateOverworld);
        }

        /// <summary>
        /// Moves each top-level child of the skin onto the model bone with the same name, then
        /// destroys the empty skin root.
        /// </summary>
        private void LoadSkin(string modelId)
        {
            var bones = this.model.GetComponentsInChildren<Transform>();

            var skin = Res.GetPrefab($"CharacterSkin/{modelId}")
                       ?? Res.GetPrefab("CharacterSkin/Dummy");
            var skinIns = skin?.CloneGameObjectAsChild(this.model.transform, true);
            if (!skinIns)
                return;
            skinIns.GetChildren().ToArray().Foreach(x =>
            {
                x.parent = bones.Find(b => b.name == x.name);
            });
            skinIns.DestroyGameObject();
        }

        private void UpdateOverworld()
        {
        }

        #endregion Component Caches
    }

    // 角色视野部分
    partial class Character
    {
        private CharacterDetector m_detector;

        /// <summary>
        /// Uses Unity's object truth test, so a destroyed detector is created again.
        /// </summary>
        public CharacterDetector detector =>
            m_detector ? m_detector : m_detector = CharacterDetector.Create(this);

        private List<Transform> visibleTargetTsms => detector.GetVisibleTargets();

        /// <summary>
        /// Radius and throughWall stay set on the shared detector, so later IsVisible calls use the
        /// last throughWall value given here.
        /// </summary>
        public IEnumerable<Character> GetVisibleTargets(float detectorRadius, bool throughWall = false)
        {
            detector.radius = detectorRadius;
            detector.throughWall = throughWall;
            return visibleTargetTsms.Select(x => x.GetComponent<Character>());
        }

        public float detectorRadius
        {
            get => detector.radius;
            set => detector.radius = value;
        }

        /// <summary>
        /// Reuses whatever radius was set last, for example by a previous GetVisibleTargets call.
        /// </summary>
        internal bool IsVisible(Character target) => IsVisible(target, detectorRadius);

        public bool IsVisible(Character target, float detectorRadius)
        {
            this.detectorRadius = detectorRadius;
            return target != null && visibleTargetTsms.Contains(target.transform);
        }

        public bool IsVisible(Vector3 pos, float detectorRadius)
        {
            this.detectorRadius = detectorRadius;
            return detector.IsVisible(pos);
        }


        public void DrawFov(float range)
        {
            detectorRadius = range;
            detector.Draw(transform.position, range);
        }
    }

    // 角色表现部分
    partial class Character
    {
        /// <summary>
        /// Found under the child named "Model", which gets a ModelHandler if it lacks one; searched
        /// again if the cached one was destroyed.
        /// </summary>
        public ModelHandler model => m_model ? m_model : m_model = this.FindChild<Transform>("Model")?.GetOrAddComponent<ModelHandler>();
        private ModelHandler m_model;

        private Transform uiHighlightSign =>
            uiWorldHudGroup?.FindChildCached("HighlightSign", ref m_highlightSign);

        private ComponentCache<Transform> m_highlightSign;

        public void UpdateUIHighlight()
        {
            model.UpdateDrawOutline(Color.white);
            // Util.UpdateDrawer gets one action that shows the highlight sign and one that hides
            // it.
            Util.UpdateDrawer(this, "DrawHighlightSign", () => uiHighlightSign.SetActive(true),
                () => uiHighlightSign.SetActive(false));
        }

        public void UpdateEmissionColor(Color color) => model.UpdateEmissionColor(color);

        public Transform uiWorldHudGroup => this.FindChildCached("UIWorldHud", ref m_uiWorldHudParent);
        private ComponentCache<Transform> m_uiWorldHudParent;
        [Header("UI")] public UICharacterWorldHud uiWorldHud;
        public UICharacterHud uiPlayerHud;
        public bool autoHideWorldUI => notable == false;

        private void InitUI()
        {
        }

        #region Log

        /// <summary>
        /// Three independent mutes: a one-shot flag, the muteSelfLog switch, and the frame number
        /// set by MuteSelfLogThisFrame.
        /// </summary>
        private bool muteNextSelfLog;
        private int muteSelfLogFrameCount;

        public void AddSelfLogFormat(string msg, params object[] args)
        {
            AddSelfLog(Util.RichFormat(msg, args,
                (cmd, v) => v?.AddRichTagYellow())
            );
        }

        public void MuteSelfLogThisFrame()
        {
            muteSelfLogFrameCount = Time.frameCount;
        }

        public void MuteNextSelfLog()
        {
            muteNextSelfLog = true;
        }

        public void UnmuteSelfLog()
        {
            muteSelfLogFrameCount = -1;
            this.muteNextSelfLog = false;
        }
        
        public bool muteSelfLog { get; set; }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method unless DEBUG is defined, including the
        /// ones in AddSelfLogFormat.
        /// </summary>
        [Conditional("DEBUG")]
        public void AddSelfLog(string msg)
        {
            // The one-shot mute is consumed first, even by a call that another mute would also
            // silence.
            if (muteNextSelfLog)
            {
                muteNextSelfLog = false;
                return;
            }

            if (muteSelfLog)
            {
                return;
            }

            if (Time.frameCount == muteSelfLogFrameCount)
            {
                return;
            }

            string name = isPlayerControllable ? displayName.AddRichTagYellow() : displayName.AddRichTagRed();
            string str = $"{name}{msg}";
            // An empty message logs nothing. StartTurn's AddSelfLog(null) therefore only uses up a
            // pending one-shot mute.
            if (msg.IsNullOrEmpty())
                str = null;
            if (str != null)
            {
                Util.stageScene.AddLog(str);
            }
        }

        #endregion Log
    }

    // 操作撤销
    partial class Character
    {
        /// <summary>
        /// One entry per move. StartTurn and any card use clear the stack, so undo only reaches
        /// moves made since then.
        /// </summary>
        private Stack<UndoAction> undoActions = new Stack<UndoAction>();

        /// <summary>
        /// With nothing to undo, this ends the move phase instead.
        /// </summary>
        public void UndoMovePhase()
        {
            FinishCurrentMoveAlongPath();
            if (undoActions.Count == 0)
            {
                EndMovePhase();
            }
            else Undo();
        }

        private void InitMoveUndo()
        {
            Util.ListenEvent(this, phase.onChanged, () => { if(IsPhase(Phase.StartTurn)) ClearUndo(); });
            Util.ListenEvent(this, onPreMoveAlongPath, v => { PushMoveUndo(); });
            Util.ListenEvent(this, onUseCard, v => ClearUndo());
        }

        /// <summary>
        /// Both helpers add to the top entry, so PushMoveUndo must push first. The value is
        /// captured now and used when the undo runs.
        /// </summary>
        private void AddUndoCheckerToLast<T>(T lastValue, Func<T, bool> checker)
        {
            var undoAction = this.undoActions.Peek();
            undoAction.checker += () => checker(lastValue);
        }

        private void AddUndoActionToLast<T>(T lastValue, Action<T> setter)
        {
            var undoAction = this.undoActions.Peek();
            undoAction.action += () => setter(lastValue);
        }

        private void ClearUndo()
        {
            this.undoActions.Clear();
        }

        /// <summary>
        /// Restores stamina and position. The checker rejects the undo and shows a message if the
        /// old cell is no longer walkable.
        /// </summary>
        private void PushMoveUndo()
        {
            this.undoActions.Push(new UndoAction());
            AddUndoActionToLast(stamina.value, last => { stamina.value = last; });
            AddUndoActionToLast(position.value, last => { position.value = last; });
            AddUndoCheckerToLast(position.value, last => { if (!Util.CheckWalkable(last)) { Util.ShowUIMessageStrip("无法撤销：撤销的坐标已经被其它单位占用了。"); return false; } return true; });
        }

        /// <summary>
        /// A failed check leaves the entry on the stack. If several checkers were chained with +=,
        /// Invoke returns only the last one's result.
        /// </summary>
        private void Undo()
        {
            if (this.undoActions.Count == 0)
                return;
            var undoAction = this.undoActions.Peek();
            // 预检测不通过则不撤销
            if (undoAction.checker != null && !undoAction.checker.Invoke())
                return;
            // Restoring position goes through its listener, so the body jumps back without
            // animation.
            this.undoActions.Pop().action?.Invoke();
        }

        private class UndoAction
        {
            public Action action;
            public Func<bool> checker;
        }
    }

    partial class Character
    {
        public class Buff
        {
            public CardInfo card;

            public string cardId => card != null ? card.id : null;

            public readonly TELVIRIXValue<int> count = new TELVIRIXValue<int>(0);
            public Character applier;

            public override string ToString()
            {
                return $"{cardId}:{count}";
            }
        }

        /// <summary>
        /// One Buff per card id; repeated adds stack onto the same entry.
        /// </summary>
        public class BuffDict : IUIValue
        {
            public Dictionary<object, bool> uiUpToDateDict { get; set; }

            internal readonly Dictionary<string, Buff> dict = new Dictionary<string, Buff>();
            public readonly TELVIRIXEvent onChanged = new TELVIRIXEvent();
            private Character owner;

            public BuffDict(Character owner) => this.owner = owner;

            public IEnumerable<Buff> GetBuffs()
            {
                return dict.Values;
            }

            public Buff TryGetBuff(string cardId)
            {
                return dict.TryGetValue(cardId);
            }

            public void AddBuff(string cardId, int count, Character applier)
            {
                // Each add creates a new CardInfo and replaces the applier, so the last applier
                // owns all stacks. Adding 2 from one unit and 3 from another leaves 5 stacks
                // credited to the second.
                var buff = dict.TryGetValue(cardId) ?? (dict[cardId] = new Buff());
                var card = CardInfo.Create(cardId);
                buff.card = card;
                buff.applier = applier;
                buff.card.owner = owner;
                buff.count.value += count;
                this.ClearUIUpToDate();
                onChanged?.Invoke();
            }

            public void RemoveBuff(string cardId, int count)
            {
                var buff = dict.TryGetValue(cardId) ?? (dict[cardId] = new Buff());
                buff.count.value -= count;
                // The entry is dropped once its count reaches 0 or below.
                if (buff.count.value <= 0)
                    dict.Remove(cardId);
                this.ClearUIUpToDate();
                onChanged?.Invoke();
            }
        }

        /// <summary>
        /// Value adjuster for one action name. Changes queued with IncreaseNext, DecreaseNext or
        /// AvoidNext apply to the next ProcessWithEvents call only.
        /// </summary>
        public class Creaser
        {
            public float nextIncrement;
            public bool avoidNext;
            public string actionName;
            public Character self;

            public Creaser(string actionName = null, Character self = null)
            {
                this.actionName = actionName;
                this.self = self;
            }

            public void DecreaseNext(float v) => nextIncrement -= v;
            public void IncreaseNext(float v) => nextIncrement += v;
            public void AvoidNext() => avoidNext = true;

            public void ProcessWithEvents(Action<float> impl, object arg0 = null, object arg1 = null,
                object arg2 = null)
            {
                ProcessWithEvents(0, impl, arg0, arg1, arg2);
            }

            /// <summary>
            /// The Pre event fires with the original args, so buffs reacting to it can queue
            /// changes that affect this very call. An avoided call skips the action and the post
            /// event. Otherwise the adjusted value replaces the arg at valueIndexInArgs as a boxed
            /// float.
            /// </summary>
            public void ProcessWithEvents(int valueIndexInArgs, Action<float> impl, object arg0 = null,
                object arg1 = null, object arg2 = null)
            {
                var value = GetArgValue(valueIndexInArgs, arg0, arg1, arg2);

                self.InvokeBuffEvent("Pre" + actionName, arg0, arg1, arg2);

                ProcessValue(ref value, out bool isAvoided);
                if (isAvoided)
                    return;
                impl?.Invoke(value);
                if (valueIndexInArgs == 0) arg0 = value;
                else if (valueIndexInArgs == 1) arg1 = value;
                else if (valueIndexInArgs == 2) arg2 = value;
                self.InvokeBuffEvent(actionName, arg0, arg1, arg2);
            }

            /// <summary>
            /// The pending increment is applied and cleared even when the call is avoided. The
            /// value never goes below 0: 5 with an increment of -8 becomes 0.
            /// </summary>
            private void ProcessValue(ref float v, out bool isAvoided)
            {
                isAvoided = false;
                v += nextIncrement;
                nextIncrement = 0;
                if (v < 0)
                    v = 0;
                if (avoidNext)
                {
                    avoidNext = false;
                    isAvoided = true;
                }
            }

            private float GetArgValue(object arg)
            {
                // Only float and int args count; anything else reads as 0.
                return arg is float f ? f : arg is int i ? i : 0f;
            }

            private float GetArgValue(int index, object arg0, object arg1, object arg2)
            {
                if (index == 0)
                {
                    return GetArgValue(arg0);
                }

                if (index == 1)
                {
                    return GetArgValue(arg1);
                }

                if (index == 2)
                {
                    return GetArgValue(arg2);
                }

                return 0;
            }
        }

        public enum Phase
        {
            None,
            StartTurn,
            UseCard,
            Move,
            EndTurn,
            EndedTurn,
            Died,
        }

        public readonly TELVIRIXValue<Phase> phase = new TELVIRIXValue<Phase>(Phase.None);

        /// <summary>
        /// Setting false assigns phase.lastValue, whatever the current phase. Going UseCard to Move
        /// and then setting false returns to UseCard.
        /// </summary>
        public bool isMovePhase
        {
            get => phase == Phase.Move;
            set => phase.value = value ? Phase.Move : phase.lastValue;
        }

        public bool isUseCardPhase
        {
            get => phase == Phase.UseCard;
            set => phase.value = value ? Phase.UseCard : phase.lastValue;
        }

        public bool isEndTurnPhase
        {
            get => phase == Phase.EndTurn;
            set => phase.value = value ? Phase.EndTurn : phase.lastValue;
        }

        public bool isTurnEnded
        {
            get => phase == Phase.EndedTurn;
            set => phase.value = value ? Phase.EndedTurn : phase.lastValue;
        }

        public bool isDiedPhase
        {
            get => phase == Phase.Died;
            set => phase.value = value ? Phase.Died : phase.lastValue;
        }

        public bool isDied
        {
            get => m_isDied;
            private set => m_isDied = value;
        }

        private bool m_isDied;

        /// <summary>
        /// True during the use-card and move phases only.
        /// </summary>
        public bool isInTurn => IsAnyPhase(Phase.UseCard, Phase.Move);

        public bool IsPhase(Phase p) => phase == p;

        public bool IsAnyPhase(Phase p0, Phase p1) => phase == p0 || phase == p1;

        public bool IsAnyPhase(Phase p0, Phase p1, Phase p2) => phase == p0 || phase == p1 || phase == p2;

        public bool IsAnyPhase(params Phase[] ps) => ps.Any(x => phase == x);

        /// <summary>
        /// Everything runs in Awake with this frame's logs muted. The setting's initial code runs
        /// with this unit as user and target, then equipment cards run on it. Each deck card gets
        /// its StartCombat event from a snapshot, and the opening hand is drawn.
        /// </summary>
        private void StartCombat()
        {
            MuteSelfLogThisFrame();
            if (!setting.initialCode.IsNullOrEmpty())
            {
                var cmd = Command<CardCommand>.Parse(setting.initialCode);
                cmd.target = this;
                cmd.user = this;
                cmd.selectedPosition = this.position;
                cmd.Run();
            }

            setting?.GetInitialEquipmentCardIds()?.Foreach(x => { RunCard(x); });

            deckCards.ToArray().Foreach(card => { InvokeCardEvent(card, "StartCombat"); });

            DrawCards(initialHandCardCount);
        }

        public void StartMovePhase() => isMovePhase = true;
        public void EndMovePhase()
        {
            FinishCurrentMoveAlongPath();
            isUseCardPhase = true;
        }

        /// <summary>
        /// Energy and stamina are raised to the maximum only when below it, so energy above the
        /// maximum is kept. Entering StartTurn clears move undo. A unit killed by start-of-turn
        /// buffs stops after the visual wait. AI units draw later, inside AIStartUseCardPhase.
        /// </summary>
        public async Task StartTurn()
        {
            if(allowWaitForVisual) AddSelfLog(null);

            if (this.energy < maxEnergy)
                this.energy.value = maxEnergy;
            if (this.stamina < maxStamina)
                this.stamina.value = maxStamina;

            phase.value = Phase.StartTurn;
            turnCountSinceStart++;
            InvokeBuffEvent(nameof(StartTurn));
            await WaitForVisual(0.5f);
            if (isDied)
                return;
            if (useAI)
            {
                await AIStartUseCardPhase();
                return;
            }

            DrawCardsForStartTurn();
            isUseCardPhase = true;
        }

        private void DrawCardsForStartTurn()
        {
            MuteSelfLogThisFrame();
            DrawCards(startTurnDrawHandCardCount);
        }

        /// <summary>
        /// Units that are not notable, which includes dead ones, skip the wait entirely.
        /// </summary>
        private async Task WaitForVisual(float dur)
        {
            if (allowWaitForVisual)
                await Util.Wait(dur);
        }

        /// <summary>
        /// The immediate invoke syncs transform and rigidbody with the initial position value.
        /// </summary>
        private void InitPosition()
        {
            Util.ListenEvent(this, position.onChanged, () =>
            {
                transform.position = position;
                rb.position = position;
            });
            position.onChanged.Invoke();
        }

        #region AI 驱动

        private void InitAI()
        {
            if (!useAI)
                return;
        }

        /// <summary>
        /// Enters the move phase, walks, then restores the previous phase through the isMovePhase
        /// setter.
        /// </summary>
        private async Task AIStartMovePhase(Vector3 dest)
        {
            isMovePhase = true;
            var pathPoints = AIFindPath(position, dest);
            await MoveAlongPath(pathPoints);
            isMovePhase = false;
        }

        /// <summary>
        /// Tries the destination first, then points one unit closer to the start each step. For
        /// distance 4, i=1 aims one unit short of the target. A path ending exactly at the target
        /// loses its last point so the mover stops beside it. Returns null if no attempt gives a
        /// non-empty path.
        /// </summary>
        private static List<Vector3> AIFindPath(Vector3 start, Vector3 end)
        {
            var offset = end - start;
            for (int i = 0; i <= offset.magnitude; i++)
            {
                var lerpFactor = i / offset.magnitude;
                var pos = Vector3.Lerp(end, start, lerpFactor);
                var path = Util.sceneEnv.FindPath(start, pos);
                if (path?.LastElem() == end)
                    path.RemoveLastElem();
                if (!path.IsNullOrEmpty())
                    return path;
            }

            return null;
        }

        /// <summary>
        /// For each hand card the unit waits while the left mouse button is held, then skips cards
        /// it cannot pay for, that have no preferred target, or whose target is out of range. A
        /// used card leaves the hand, so i-- revisits the same index, and death stops the loop.
        /// </summary>
        private async Task AIStartUseCardPhase()
        {
            isUseCardPhase = true;
            await WaitForVisual(0.5f);
            for (var i = 0; i < handCards.Count; i++)
            {
                var card = handCards.GetElement(i);
                string cardId = card.id;
                while (Input.GetMouseButton(0))
                {
                    await Util.WaitOneFrame();
                }

                if (!IsEnergyEnoughToUseCard(cardId))
                    continue;
                var target = GetPerferredTarget(card);

                if (!target)
                    continue;
                if (!IsVisible(target, card.range))
                    continue;

                selectedPosition = target.position;
                TurnBodyTo(target.position);
                animHandler.PlaybackExclusively("Attack");
                await WaitForVisual(animHandler.GetDuration("Attack") * 0.75f);
                Util.ShowEffectUIUseCardFlyToWorld(card, Util.WorldToUIPosition(position),
                    target.position + Vector3.up * 0.5f);

                await WaitForVisual(0.5f);

                // 使用这张卡片
                MuteSelfLogThisFrame();
                UseCardByIndex(i);
                i--;
                await WaitForVisual(0.5f);

                if (!isDied)
                    continue;
                break;
            }

            MuteSelfLogThisFrame();
            // Only the first remaining card is discarded; EndTurn does not discard the rest for AI
            // units.
            DiscardHandCardByIndex(0);

            DrawCardsForStartTurn();
            await AIStartMoveByFirstHandCard();
            await EndTurn();
        }

        #endregion CharacterAI
    }

    // 角色结束回合部分
    partial class Character
    {
        /// <summary>
        /// Raises PreEndTurn, enters EndTurn, discards the player's hand unless that was avoided,
        /// then raises EndTurn with an optional visual wait before marking the turn ended.
        /// </summary>
        public async Task EndTurn()
        {
            InvokeBuffEvent("PreEndTurn");
            isEndTurnPhase = true;
            if (!useAI)
            {
                DiscardAllHandCardsOnEndTurn();
            }

            await InvokeBuffEventAndWaitForVisual(nameof(EndTurn));
            isTurnEnded = true;
        }

        #region Discard Policy

        /// <summary>
        /// Loads the deck again from the same source InitLife used, then shuffles it. Without a
        /// seed, shuffleSeed is null and Shuffle passes null to Randomize.
        /// </summary>
        private void InitCardHandler()
        {
            if (archive != null)
            {
                ResetDeckCards(archive.deckCardIds);
            }
            else if (setting != null)
            {
                ResetDeckCards(setting.GetCardIds());
            }

            this.shuffleSeed = seed?.SnapshotBranch();
            Shuffle();
        }

        private GameSeed shuffleSeed;

        /// <summary>
        /// Static and writable, so a change applies to every unit's DrawCardByIndex limit.
        /// </summary>
        public static int maxHandCardCount = 10; // 最大手牌数

        private bool avoidNextDiscardAllHandCardsOnEndTurn;

        public void AvoidNextDiscardAllHandCardsOnEndTurn() => avoidNextDiscardAllHandCardsOnEndTurn = true;

        /// <summary>
        /// The avoid flag covers one end of turn only; otherwise the discards run with self logging
        /// switched off.
        /// </summary>
        private void DiscardAllHandCardsOnEndTurn()
        {
            if (avoidNextDiscardAllHandCardsOnEndTurn)
            {
                avoidNextDiscardAllHandCardsOnEndTurn = false;
            }
            else
            {
                muteSelfLog = true;
                DiscardAllHandCards();
                muteSelfLog = false;
            }
        }

        #endregion
    }
}
