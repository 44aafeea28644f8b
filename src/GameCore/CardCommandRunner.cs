/*
 * Gives a running CardCommand a set of readable values and callable actions, almost all aimed at
 * the command's remapped target character. The Attr properties read live state from the target or
 * from the command. The action methods route damage, healing and buffs through the user when there
 * is one. The conditionals record their outcome in one static flag that Else and ElseIfNot read
 * afterwards. Nested CardCommand arguments are run at once, scheduled with delays, or cloned once
 * per nearby character. The long tail of the class forwards to same-named Character methods: each
 * returns null, 0 or false when there is no target, and otherwise calls SetNextEventSender(user)
 * first.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Collections.Generic;

namespace GameCore
{
  /// <summary>
  /// Every member reads through the command field, so one runner serves one command. The only state
  /// it keeps itself is the SerialRun frame and the static condition flag.
  /// </summary>
  public class CardCommandRunner
  {
    /// <summary>
    /// Every target, user and card member dereferences this field, so it must be assigned before
    /// any property or command on the runner is used.
    /// </summary>
    public CardCommand command;
    /// <summary>
    /// Because the field is static, it is shared by every runner. Any If, IfNot, Chance or
    /// ChanceImpl on any runner overwrites it, and the next Else sees only the latest result.
    /// </summary>
    static bool lastIfIsTrue; // We don't need a stack for this, since we always use it immediately after If().
    /// <summary>
    /// Holds the Time.frameCount of the last SerialRun call on this instance. Each runner tracks
    /// its own frame.
    /// </summary>
    int lastSerialRunFrameCount;

    #region Attr
    /// <summary>
    /// The three event arguments come from the target's last event. With no target they read null,
    /// and so do corresponding and crspd, which simply alias arg0.
    /// </summary>
    public object arg0 => target?.lastEventArg0;
    public object arg1 => target?.lastEventArg1;
    public object arg2 => target?.lastEventArg2;
    public object corresponding => arg0;
    public object crspd => corresponding;
    /// <summary>
    /// With no target, target?.isDied is null, and null != false is true, so a missing target reads
    /// as dead.
    /// </summary>
    public bool isDied => target?.isDied != false;
    /// <summary>
    /// With no target the null-propagated value converts to 0, like the ?? 0 counters below. The
    /// same holds for the other float stats below.
    /// </summary>
    public float hp => (float)target?.hp;
    public float energy => (float)target?.energy;
    public float stamina => (float)target?.stamina;
    /// <summary>
    /// Stamina is divided by max stamina, so 30 of 120 gives 0.25. The hpP and energyP ratios below
    /// follow the same formula.
    /// </summary>
    public float staminaP => (float)target?.stamina / (float)target?.maxStamina;
    public float hpP => (float)target?.hp / (float)target?.maxHp;
    public float energyP => (float)target?.energy / (float)target?.maxEnergy;
    public float egyP => energyP; // short for energyP
    public float maxStamina => (float)target?.maxStamina;
    public int handCardCount => target?.handCards?.Count ?? 0;
    /// <summary>
    /// The maximum reported here is the target's startTurnDrawHandCardCount, not a separate hand
    /// limit. With no target it is 0.
    /// </summary>
    public int maxHandCardCount => target?.startTurnDrawHandCardCount ?? 0;
    public int deckCardCount => target?.deckCards?.Count ?? 0;
    /// <summary>
    /// Float division: 3 cards of 5 gives 0.6. With maxHandCardCount 0 the result is infinity, or
    /// NaN when the hand is also empty.
    /// </summary>
    public float handCardCountP => (float)handCardCount / (float)maxHandCardCount;
    public string cardId => command.cardId;
    public CardInfo card => command.card;
    /// <summary>
    /// The sender is the target's last event sender. The aliases applier and attacker return this
    /// same character.
    /// </summary>
    public Character sender => target?.lastEventSender;
    public Character applier => sender;
    public Character attacker => sender; // attacker
    public Character buffHost => command.buffHost;
    public Character user => command.user;
    /// <summary>
    /// All target-based members read command.remappedTarget, not command.target.
    /// </summary>
    public Character target => command.remappedTarget;
    public Vector3? targetPosition => command.targetPosition;
    public Vector3? selectedPosition => command.selectedPosition;
    /// <summary>
    /// Returns null when the command has no user.
    /// </summary>
    public Vector3? userPosition => user?.position;
    public int chaTurnCountSinceStart => target?.turnCountSinceStart ?? 0;
    #endregion Attr

    #region Actions
    /// <summary>
    /// Attr is another name for RunCard, so it also skips silently with no target.
    /// </summary>
    public void Attr(string cardId) => RunCard(cardId);
    /// <summary>
    /// Runs the given ids in argument order and skips any null slot. Five ids is the most one call
    /// can run.
    /// </summary>
    public void RunCards(string cardId0 = null, string cardId1 = null, string cardId2 = null,
        string cardId3 = null, string cardId4 = null)
    {
      if (cardId0 != null) RunCard(cardId0);
      if (cardId1 != null) RunCard(cardId1);
      if (cardId2 != null) RunCard(cardId2);
      if (cardId3 != null) RunCard(cardId3);
      if (cardId4 != null) RunCard(cardId4);
    }
    /// <summary>
    /// Draws a card whose id matches the card id of the command being run.
    /// </summary>
    public void DrawThisCard() => DrawCard(cardId);
    /// <summary>
    /// Sets the target's notable value to true. Does nothing when there is no target.
    /// </summary>
    public void SetToNotable() {
      if (!target) return;
      target.notable.value = true;
    }
    /// <summary>
    /// Schedules count runs of the action with delays of i*0.2. For count 3 the delays are 0, 0.2
    /// and 0.4. A count of 0 or less schedules nothing, and a null action is skipped at run time.
    /// </summary>
    public void Repeat(int count, CardCommand action)
    {
      for (int i = 0; i < count; i++)
      {
        Util.DelayUpcomingEffects(i * 0.2f, () => action?.Run());
      }
    }

    /// <summary>
    /// With a user, the buff goes through user.ApplyBuff so the user's modifiers apply. Without
    /// one, it is added straight to the target with a null applier. Three-argument calls bind to
    /// the other AddBuff overload, which skips this routing.
    /// </summary>
    public void AddBuff(string cardId, int count = 1)
    {
      if (target == null) return;
      // it uses self's (user) BuffModifiers to enhance buffTaker
      if (user != null) user.ApplyBuff(cardId, count, target);
      else target.AddBuff(cardId, count, user);
    }

    /// <summary>
    /// Integer arguments pick this overload over Heal(float). That means an int heal passes through
    /// user.ApplyHeal whenever there is a user.
    /// </summary>
    public void Heal(int v)
    {
      if (target == null) return;
      if (user != null) user.ApplyHeal(v, target);
      else target.Heal(v);
    }

    /// <summary>
    /// With a user, the damage is applied by the user to the target. Without one, the target takes
    /// it directly.
    /// </summary>
    public void TakeDamage(int v) {
      if (target == null) return;
      if (user != null) user.ApplyDamage(v, target);
      else target.TakeDamage(v);
    }

    /// <summary>
    /// The three Creaser helpers short-circuit on a null target, and they do not set the next event
    /// sender.
    /// </summary>
    public void CreaserDecreaseNext(string methodName, float v) {
      target?.GetCreaser(methodName).DecreaseNext(v);
    }

    public void CreaserIncreaseNext(string methodName, float v) {
      target?.GetCreaser(methodName).IncreaseNext(v);
    }

    public void CreaserAvoidNext(string methodName) {
      target?.GetCreaser(methodName).AvoidNext();
    }
    #endregion Actions

    #region Conditionals
    /// <summary>
    /// Looks up arg0's text as a card id without logging a miss. It is true only when that card
    /// exists and carries the tag.
    /// </summary>
    public bool ArgCardHasTag(string cardTypeTag) => Res.Cards.Get(arg0?.ToString(), logError: false)?.HasTag(cardTypeTag) == true;
    /// <summary>
    /// Compares arg0's string form with the id. A null arg0 matches only a null id.
    /// </summary>
    public bool ArgIsCard(string cardId) => arg0?.ToString() == cardId; // Command: ==
    /// <summary>
    /// Checks whether the target counts the last event sender as a teammate. It is false when there
    /// is no target.
    /// </summary>
    public bool ApplierIsTeammate() => target?.IsTeammateOf(applier) == true; // Means the buff application is from teammate.
    public bool IfArgIsCard(string cardId) => ArgIsCard(cardId);
    public void Log(object arg0) => Util.Log(arg0);
    public void Log(object arg0, object arg1) => Util.Log(arg0, arg1);
    public void Log(object arg0, object arg1, object arg2) => Util.Log(arg0, arg1, arg2);
    /// <summary>
    /// Removes stacks of the buff whose id is the id of the command now running.
    /// </summary>
    public void RemoveThisBuff(int count = 1) => RemoveBuff(command.cardId, count);
    /// <summary>
    /// With the default count of 1, this is true whenever at least one stack exists. Asking for 3
    /// against 2 stacks gives false.
    /// </summary>
    public bool HasBuff(string cardId, int count = 1) => BuffCount(cardId) >= count;
    /// <summary>
    /// Reads the count without setting the event sender, unlike GetBuffCount below. A null target
    /// gives 0.
    /// </summary>
    public int BuffCount(string cardId) => target?.GetBuffCount(cardId) ?? 0;
    /// <summary>
    /// Both values are truncated to int before comparing, so 99.6 of 100 is not full but 100.4 of
    /// 100.9 is. A null target reads 0 for both, so it counts as full.
    /// </summary>
    public bool HpIsFull() => (int)(float)target?.hp == (int)(float)target?.maxHp;

    /// <summary>
    /// Stores the value for later Else calls before running a branch, so a nested If inside either
    /// action replaces it. The value is returned unchanged.
    /// </summary>
    public bool If(bool value, CardCommand trueAction = null, CardCommand falseAction = null)
    {
      lastIfIsTrue = value;

      if (lastIfIsTrue) trueAction?.Run(); // Not for user but for target?
      else falseAction?.Run();

      return value;
    }
    #endregion Conditionals

    #region Util Commands
    /// <summary>
    /// Adds the difference as a truncated int. At 5 stacks, factor 2 adds 5, reaching 10, and
    /// factor 1.5 adds (int)2.5 = 2, reaching 7. Factor 0.5 passes -2 to AddBuff.
    /// </summary>
    public void MultiplyBuffCountBy(string cardId, float factor)
    {
      AddBuff(cardId, (int)(BuffCount(cardId) * (factor - 1)));
    }

    /// <summary>
    /// ToArray takes a snapshot of the matching buffs before any RemoveBuff call, so removals do
    /// not change the sequence being walked. The default count passes int.MaxValue for each buff.
    /// </summary>
    public void RemoveAllBuffsByTag(string cardTag, int count = int.MaxValue) {
      target?.buffDict.GetBuffs().Where(x => x.card?.HasTag(cardTag) == true).ToArray()
        .Foreach(c => RemoveBuff(c.cardId, count));
    }

    /// <summary>
    /// Same as the tag version, but without filtering, so every buff on the target is handed to
    /// RemoveBuff.
    /// </summary>
    public void RemoveAllBuffs(int count = int.MaxValue) {
      target?.buffDict.GetBuffs().ToArray()?.Foreach(c => RemoveBuff(c.cardId, count));
    }

    /// <summary>
    /// A teammate gets the user's team id as its team and the user's enemy team as its enemy.
    /// CreateEnemy swaps the two. With no user, both ids are null.
    /// </summary>
    public void CreateTeammate(string chaId, Vector3? pos) => Util.stageScene?.CreateCharacter(chaId, user?.teamId, user?.enemyTeamId, pos);
    public void CreateEnemy(string chaId, Vector3? pos) => Util.stageScene?.CreateCharacter(chaId, user?.enemyTeamId, user?.teamId, pos);
    public void CreateNeutralCharacter(string chaId, Vector3? pos) => Util.stageScene?.CreateNeutralCharacter(chaId, pos);
    public Vector3 GetRandomPosition() => Util.GetRandomWalkablePositionInSceneEnv();
    /// <summary>
    /// Only reads the shared flag and never writes it, so several Else calls in a row all react to
    /// the same earlier condition.
    /// </summary>
    public bool Else(CardCommand action = null) {
      if (!lastIfIsTrue) action?.Run(); // Not for user but for target?
      return !lastIfIsTrue;
    }
    /// <summary>
    /// Stores the negated value, so a following Else runs when the original value was true.
    /// </summary>
    public bool IfNot(bool value, CardCommand action = null) => If(!value, action);

    /// <summary>
    /// Runs when the last condition was false and this value is also false. It leaves the flag
    /// unchanged, so a later Else still depends only on the earlier If.
    /// </summary>
    public bool ElseIfNot(bool value, CardCommand action = null)
    {
      bool r = (!lastIfIsTrue && !value);
      if (r) action?.Run(); // Not for user but for target?
      return r;
    }

    /// <summary>
    /// Turns a whole percentage into a fraction, so 50 becomes 0.5.
    /// </summary>
    public float GetPercent(float v) => v / 100f;
    public bool GreaterThan(float a, float b) => a > b;
    public bool LessThan(float a, float b) => a < b;
    public bool GreaterThanOrEqualTo(float a, float b) => a >= b; // >=
    public bool LessThanOrEqualTo(float a, float b) => a <= b; // <=
    /// <summary>
    /// A CardCommand operand is compared by its valueString. Two operands that both read as numbers
    /// are compared as floats, so $hp==3 works. Other objects use object.Equals.
    /// </summary>
    public bool EqualTo(object a, object b)
    {
      if (a is CardCommand) a = (a as CardCommand).valueString;
      if (b is CardCommand) b = (b as CardCommand).valueString;
      // The strings "3" and "3.0" both parse to 3 and compare equal. Two nulls fail to parse and
      // fall through to object.Equals, which returns true.
      if (float.TryParse(a?.ToString(), out float fa) && float.TryParse(b?.ToString(), out float fb)) return fa == fb;
      return object.Equals(a, b);
    }
    public bool NotEqualTo(object a, object b) => !EqualTo(a, b);

    public float Plus(float a, float b) => a + b;
    public float Minus(float a, float b) => a - b;
    public float Multiply(float a, float b) => a * b;
    /// <summary>
    /// Plain float division: dividing by 0 gives infinity, or NaN for 0/0.
    /// </summary>
    public float Divide(float a, float b) => a / b;

    /// <summary>
    /// These three shortcuts call the target directly without setting the event sender, unlike the
    /// ShowWindow wrappers further down.
    /// </summary>
    public void SelectCardToDestroyForever(int mustSelectCount = 1) => target?.ShowWindowSelectCardToDestroyForever(mustSelectCount);
    public void SelectHandCardToDiscard(int mustSelectCount = 1) => target?.ShowWindowSelectHandCardToDiscard(mustSelectCount);
    public void SelectDeckCardToDraw(int mustSelectCount = 1) => target?.ShowWindowSelectDeckCardToDraw(mustSelectCount);
    /// <summary>
    /// Both this-card helpers pass the command's CardInfo, so they bind to the CardInfo overloads
    /// and not the string ones.
    /// </summary>
    public void DestroyThisCardForever() => DestroyCardForever(card);
    public void DestroyThisCard() => DestroyCard(card);
    public void ShowUIMessageStrip(string v) => Util.ShowUIMessageStrip(v);
    public bool And(bool a, bool b) => a && b;
    public bool Or(bool a, bool b) => a || b;

    /// <summary>
    /// Passes the probability through the target's creaser for Chance, which hands a value to
    /// ChanceImpl. The result stays false when there is no target, no creaser, or the callback
    /// never runs. In those cases the shared flag keeps its previous value.
    /// </summary>
    public bool Chance(float probability, CardCommand action = null)
    {
      bool r = false;
      target?.GetCallerCreaser(nameof(Chance))
        ?.ProcessWithEvents(v => r = ChanceImpl(v, action), probability, action);
      return r;
    }
    /// <summary>
    /// UnityEngine.Random.value includes both 0 and 1, so a probability of 1 or more always passes
    /// and one below 0 never does. 0.3 passes about 30% of the time. The result also feeds Else.
    /// </summary>
    private bool ChanceImpl(float probability, CardCommand action = null)
    {
      lastIfIsTrue = UnityEngine.Random.value <= probability;
      if (lastIfIsTrue) action?.Run(); // Not for user but for target?
      return lastIfIsTrue;
    }

    /// <summary>
    /// Uses exact equality, so a hand holding 6 cards against a maximum of 5 is not full.
    /// </summary>
    public bool HandCardFull() => handCardCount == maxHandCardCount;
    
    public void Sprd(float radius, CardCommand action) => SpreadRun(radius, action);
    /// <summary>
    /// For each character visible from the target within the radius, a clone of the action is run
    /// with that character as target and the runner's user as user. Walls are ignored when the
    /// command's card allows aiming through them.
    /// </summary>
    public void SpreadRun(float radius, CardCommand action)
    {
      target?.GetVisibleTargets(radius, card.isAimThroughWall).Foreach(x =>
      {
        // Cloning keeps the shared action untouched, so each character gets its own target, and
        // one run does not leak into the next.
        CardCommand c = action.Clone();
        c.target = x;
        // To make the target know what the sender is.
        c.user = user;
        // Here to run it to illustrate that the target is spread by the character.
        c.Run();
      });
    }
    #endregion Util Commands

    #region Calculable/Conditional Commands
    public float GetDistanceBetweenCharacters(Character a, Character b) => Vector3.Distance(a.position, b.position);
    /// <summary>
    /// Direction 1 pushes away from the given character and -1 pulls toward it. A null character
    /// gives a null position, which makes TakeImpulse return.
    /// </summary>
    public void TakePushForceFromCha(Character destCha, float? force = null) => TakeImpulse(force, 1, destCha?.position);
    public void TakePullForceFromCha(Character destCha, float? force = null) => TakeImpulse(force, -1, destCha?.position);
    public void TakePushForceFromUser(float? force = null) => TakePushForceFromCha(user, force);
    public void TakePullForceFromUser(float? force = null) => TakePullForceFromCha(user, force);
    public void TakePushForceFromSelectedPosition(float? force = null) => TakeImpulse(force, 1, selectedPosition);
    public void TakePullForceFromSelectedPosition(float? force = null) => TakeImpulse(force, -1, selectedPosition);
    /// <summary>
    /// A null force is replaced by the distance between the target and destPos. Target (0,0,0) and
    /// destPos (3,0,4) give force 5 and direction (-0.6,0,-0.8), so a push moves the target away
    /// and a pull moves it toward destPos.
    /// </summary>
    void TakeImpulse(float? _force, float dir, Vector3? destPos)
    {
      // Both the destination and the target must exist before any position is read.
      if (destPos == null || target == null) return;
      Vector3 pos = target.position.value;
      float force = _force == null ? Vector3.Distance(destPos ?? pos, pos) : _force.Value;
      // The subtraction is lifted to a nullable vector, and the guard above keeps it non-null.
      // When the target stands exactly on destPos, normalized gives a zero vector, so no impulse
      // is applied.
      Vector3 dis = pos - destPos ?? default(Vector3);
      target.TakeImpulse(dis.normalized * force * dir);
    }
    #endregion Calculable/Conditional Commands

    #region Calculable Commands
    /// <summary>
    /// Only the first call per frame on this runner goes through, and later calls in the same frame
    /// return at once.
    /// </summary>
    public void SerialRun(CardCommand action)
    {
      if (Time.frameCount == lastSerialRunFrameCount) return;
      // The frame is recorded before the null check, so a call with a null action still blocks any
      // later call in that frame.
      lastSerialRunFrameCount = Time.frameCount;

      if (action == null) return;
      action.Run();
    }
    #endregion

    public void ShowEffect(string effectId) => ShowEffect(effectId, target);
    /// <summary>
    /// The effect is shown at the character's center. The one-argument overload uses the target.
    /// </summary>
    public void ShowEffect(string effectId, Character posCha) => Util.ShowEffect(effectId, posCha.center);
    /// <summary>
    /// Calls Die on every character in Character.all whose id matches, whichever team it is on. No
    /// event sender is set.
    /// </summary>
    public void KillAllChasById(string chaId) => Character.all.Where(x => x.id == chaId).Foreach(x => x.Die());
    /// <summary>
    /// From here on, each wrapper returns null, 0 or false when there is no target. Otherwise it
    /// sets the user as the next event sender and then calls the target's method of the same name.
    /// </summary>
    public bool IsPhase(Character.Phase p) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsPhase(p);
    }
    public bool IsAnyPhase(Character.Phase p0, Character.Phase p1) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsAnyPhase(p0, p1);
    }
    public bool IsAnyPhase(Character.Phase p0, Character.Phase p1, Character.Phase p2) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsAnyPhase(p0, p1, p2);
    }
    public bool IsAnyPhase(Character.Phase[] ps) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsAnyPhase(ps);
    }
    public void StartMovePhase() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.StartMovePhase();
    }
    public void EndMovePhase() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.EndMovePhase();
    }
    /// <summary>
    /// With no target this returns a null Task instead of a completed one, so an awaiting caller
    /// must check for null first. MoveTo and EndTurn behave the same way.
    /// </summary>
    public System.Threading.Tasks.Task StartTurn() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.StartTurn();
    }
    public System.Threading.Tasks.Task EndTurn() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.EndTurn();
    }
    public void AvoidNextDiscardAllHandCardsOnEndTurn() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.AvoidNextDiscardAllHandCardsOnEndTurn();
    }
    /// <summary>
    /// Here the target is the applier and buffTaker receives the buff, which is the reverse of the
    /// two-argument AddBuff, where the user applies to the target.
    /// </summary>
    public void ApplyBuff(string cardId, int value, Character buffTaker) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.ApplyBuff(cardId, value, buffTaker);
    }
    /// <summary>
    /// Binds only when an applier is passed, and adds straight to the target without user
    /// modifiers.
    /// </summary>
    public void AddBuff(string cardId, int value, Character applier) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.AddBuff(cardId, value, applier);
    }
    /// <summary>
    /// RemoveThisBuff, RemoveAllBuffs and RemoveAllBuffsByTag all call this wrapper, so each
    /// removal sets the user as sender.
    /// </summary>
    public void RemoveBuff(string cardId, int value) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.RemoveBuff(cardId, value);
    }
    /// <summary>
    /// Unlike BuffCount, this wrapper sets the event sender before reading.
    /// </summary>
    public int GetBuffCount(string cardId) {
      if (target == null) return 0;
      target.SetNextEventSender(user);
      return target.GetBuffCount(cardId);
    }
    public void ConvertBuff(string cardId, int count, string otherCardId, int otherCardCount) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.ConvertBuff(cardId, count, otherCardId, otherCardCount);
    }
    /// <summary>
    /// ResetDeckCards and AddDeckCards both hand the id sequence to the target unchanged.
    /// </summary>
    public void ResetDeckCards(IEnumerable<string> cardIds) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.ResetDeckCards(cardIds);
    }
    public void AddDeckCards(IEnumerable<string> cardIds) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.AddDeckCards(cardIds);
    }
    public IEnumerable<CardList> GetAllCardLists() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetAllCardLists();
    }
    public void Shuffle() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.Shuffle();
    }
    /// <summary>
    /// The string and CardInfo overloads of DestroyCard and DestroyCardForever are chosen by the
    /// argument's static type.
    /// </summary>
    public void DestroyCard(string cardId) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DestroyCard(cardId);
    }
    public void DestroyCardForever(string cardId) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DestroyCardForever(cardId);
    }
    public void DestroyCard(CardInfo card) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DestroyCard(card);
    }
    public void DestroyCardForever(CardInfo card) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DestroyCardForever(card);
    }
    /// <summary>
    /// Returns the selector the target creates, or null with no target. The Select shortcuts above
    /// discard this return value.
    /// </summary>
    public UICardSelector ShowWindowSelectCardToDestroyForever(int mustSelectCount = 1) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.ShowWindowSelectCardToDestroyForever(mustSelectCount);
    }
    public void DiscardAllHandCards() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DiscardAllHandCards();
    }
    public void DiscardAllHandCardsById(string cId) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DiscardAllHandCardsById(cId);
    }
    /// <summary>
    /// The default count of int.MaxValue is passed on unchanged. DestroyHandCards below does the
    /// same.
    /// </summary>
    public void DiscardHandCards(string cId, int count = int.MaxValue) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DiscardHandCards(cId, count);
    }
    public void DiscardHandCard(string cardId) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DiscardHandCard(cardId);
    }
    public void DiscardHandCardByIndex(int handCardIndex) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DiscardHandCardByIndex(handCardIndex);
    }
    public void DiscardCardsByCount(int count) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DiscardCardsByCount(count);
    }
    public void DiscardFirstHandCard() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DiscardFirstHandCard();
    }
    public void DiscardAllHandCardAndDrawSameCount() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DiscardAllHandCardAndDrawSameCount();
    }
    public UICardSelector ShowWindowSelectHandCardToDiscard(int mustSelectCount = 1) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.ShowWindowSelectHandCardToDiscard(mustSelectCount);
    }
    public void DiscardHandCardsByIndex(IList<int> handCardIndices) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DiscardHandCardsByIndex(handCardIndices);
    }
    public void DrawCard() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DrawCard();
    }
    public void DrawCard(string cardId) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DrawCard(cardId);
    }
    public void DrawCardOrCreate(string cardId) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DrawCardOrCreate(cardId);
    }
    public void DrawCardByIndex(int cardIndexInDeck) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DrawCardByIndex(cardIndexInDeck);
    }
    public void DrawCards(int count) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DrawCards(count);
    }
    public void DrawCardsByCount(int count) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DrawCardsByCount(count);
    }
    public UICardSelector ShowWindowSelectDeckCardToDraw(int mustSelectCount = 1) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.ShowWindowSelectDeckCardToDraw(mustSelectCount);
    }
    public void DrawCardsByIndex(IList<int> deckCardIndices) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DrawCardsByIndex(deckCardIndices);
    }
    /// <summary>
    /// HandCardCount and GetHandCardCount forward to two separately named target methods with the
    /// same optional id.
    /// </summary>
    public int HandCardCount(string cId = null) {
      if (target == null) return 0;
      target.SetNextEventSender(user);
      return target.HandCardCount(cId);
    }
    public int GetHandCardCount(string cId = null) {
      if (target == null) return 0;
      target.SetNextEventSender(user);
      return target.GetHandCardCount(cId);
    }
    public int GetHandCardCountByTag(string cardTag) {
      if (target == null) return 0;
      target.SetNextEventSender(user);
      return target.GetHandCardCountByTag(cardTag);
    }
    public void ConvertHandCards(string cardId, int count, string otherCardId, int otherCardCount) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.ConvertHandCards(cardId, count, otherCardId, otherCardCount);
    }
    public void CreateHandCards(string cardId, int count = 1) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.CreateHandCards(cardId, count);
    }
    public void DestroyHandCards(string cardId, int count = int.MaxValue) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DestroyHandCards(cardId, count);
    }
    /// <summary>
    /// Attr and RunCards reach the target through this wrapper, so every run card sees the user as
    /// the event sender.
    /// </summary>
    public void RunCard(string cardId) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.RunCard(cardId);
    }
    public bool CanCardRunsForPosition(CardInfo card, Vector3 selfPos, float radius, Vector3 pos) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.CanCardRunsForPosition(card, selfPos, radius, pos);
    }
    public bool CanCardRunsForCharacter(CardInfo card, Character cha) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.CanCardRunsForCharacter(card, cha);
    }
    public string GetTargetTeamId(CardInfo card) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetTargetTeamId(card);
    }
    public bool IsEnergyEnoughToUseCard(string cardId) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsEnergyEnoughToUseCard(cardId);
    }
    public bool IsEnergyEnoughToUseCard(CardInfo card) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsEnergyEnoughToUseCard(card);
    }
    public void UseCard(string cardId) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.UseCard(cardId);
    }
    public void UseCardByIndex(int index) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.UseCardByIndex(index);
    }
    public void SetNextUseCardEnergyReq(int v) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.SetNextUseCardEnergyReq(v);
    }
    public void UseCardByFilter(string filterCode) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.UseCardByFilter(filterCode);
    }
    public void UseCardsByFilter(string filterCode) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.UseCardsByFilter(filterCode);
    }
    public int GetHandCardCountByFilter(string filterCode) {
      if (target == null) return 0;
      target.SetNextEventSender(user);
      return target.GetHandCardCountByFilter(filterCode);
    }
    /// <summary>
    /// Unlike the Creaser helpers near the top, this wrapper sets the event sender. Chance calls
    /// the target's GetCallerCreaser directly.
    /// </summary>
    public Character.Creaser GetCreaser(string methodName) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetCreaser(methodName);
    }
    public Character.Creaser GetCallerCreaser(string callerMethodName = null) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetCallerCreaser(callerMethodName);
    }
    /// <summary>
    /// The user is passed first and eventSender second, so eventSender is the last value handed to
    /// the target.
    /// </summary>
    public void SetNextEventSender(Character eventSender) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.SetNextEventSender(eventSender);
    }
    /// <summary>
    /// The collection getters return null rather than an empty sequence when there is no target, so
    /// callers must check before enumerating.
    /// </summary>
    public IEnumerable<Character> GetEnemies() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetEnemies();
    }
    public IEnumerable<Character> GetLivingChas() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetLivingChas();
    }
    public IEnumerable<Character> GetVisibleLivingChas() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleLivingChas();
    }
    public IEnumerable<Character> GetLivingEnemies() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetLivingEnemies();
    }
    public Character GetLivingEnemy() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetLivingEnemy();
    }
    public Character GetVisibleClosestLivingEnemy() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleClosestLivingEnemy();
    }
    public Character GetVisibleLivingEnemy() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleLivingEnemy();
    }
    public Character GetVisibleRandomLivingEnemy() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleRandomLivingEnemy();
    }
    public Character GetRandomLivingEnemy() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetRandomLivingEnemy();
    }
    public IEnumerable<Character> GetVisibleEnemies() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleEnemies();
    }
    public IEnumerable<Character> GetVisibleLivingEnemies() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleLivingEnemies();
    }
    public IEnumerable<Character> GetVisibleLivingTeamChas() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleLivingTeamChas();
    }
    public IEnumerable<Character> GetTeamChas() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetTeamChas();
    }
    public IEnumerable<Character> GetLivingTeamChas() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetLivingTeamChas();
    }
    public Character GetRandomLivingChaInTeam() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetRandomLivingChaInTeam();
    }
    public IEnumerable<Character> GetVisibleTeamChas() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleTeamChas();
    }
    public Character GetVisibleRandomLivingChaInTeam() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleRandomLivingChaInTeam();
    }
    public IEnumerable<Character> GetTeammates() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetTeammates();
    }
    public IEnumerable<Character> GetLivingTeammates() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetLivingTeammates();
    }
    public Character GetLivingTeammate() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetLivingTeammate();
    }
    public Character GetRandomLivingTeammate() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetRandomLivingTeammate();
    }
    public Character GetClosestLivingTeammate() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetClosestLivingTeammate();
    }
    public IEnumerable<Character> GetVisibleLivingTeamates() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleLivingTeamates();
    }
    public IEnumerable<Character> GetVisibleTeamates() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleTeamates();
    }
    public Character GetVisibleClosestLivingTeammate() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleClosestLivingTeammate();
    }
    public Character GetVisibleRandomLivingTeammate() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleRandomLivingTeammate();
    }
    public Character GetVisibleLivingTeammate() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleLivingTeammate();
    }
    public Character GetClosestTeammate() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetClosestTeammate();
    }
    public Character GetClosestLivingEnemy() {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetClosestLivingEnemy();
    }
    /// <summary>
    /// The three GetPerferredTarget overloads differ in taking a card id, a CardInfo, or a CardInfo
    /// plus a filter prefix.
    /// </summary>
    public Character GetPerferredTarget(string cardId) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetPerferredTarget(cardId);
    }
    public Character GetPerferredTarget(CardInfo card) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetPerferredTarget(card);
    }
    public Character GetPerferredTarget(CardInfo card, string filterCodePrefix) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetPerferredTarget(card, filterCodePrefix);
    }
    public bool IsSameTeamWith(Character cha) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsSameTeamWith(cha);
    }
    public bool IsTeammateOf(Character cha) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsTeammateOf(cha);
    }
    public bool IsEnemyOf(Character cha) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsEnemyOf(cha);
    }
    public void Die() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.Die();
    }
    public void Revive() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.Revive();
    }
    /// <summary>
    /// The target is the one applying damage or healing to taker, the opposite direction from
    /// TakeDamage(int) and Heal(int).
    /// </summary>
    public void ApplyDamage(float value, Character taker) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.ApplyDamage(value, taker);
    }
    public void ApplyHeal(float value, Character taker) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.ApplyHeal(value, taker);
    }
    /// <summary>
    /// Reached only with non-integer arguments. It heals the target directly, with no user
    /// involved.
    /// </summary>
    public void Heal(float value) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.Heal(value);
    }
    public void IncreaseHp(float value) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.IncreaseHp(value);
    }
    public void DecreaseHp(float value) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DecreaseHp(value);
    }
    /// <summary>
    /// The energy, stamina and max-value changers all default to 1 when no amount is given.
    /// </summary>
    public void IncreaseEnergy(float value = 1) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.IncreaseEnergy(value);
    }
    public void DecreaseEnergy(float value = 1) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DecreaseEnergy(value);
    }
    public void IncreaseStamina(float value = 1) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.IncreaseStamina(value);
    }
    public void DecreaseStamina(float value = 1) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DecreaseStamina(value);
    }
    public void IncreaseMaxStamina(float value = 1) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.IncreaseMaxStamina(value);
    }
    public void DecreaseMaxStamina(float value = 1) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DecreaseMaxStamina(value);
    }
    public void IncreaseMaxHp(float value = 1) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.IncreaseMaxHp(value);
    }
    public void DecreaseMaxHp(float value = 1) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DecreaseMaxHp(value);
    }
    public void TurnBodyTo(Vector3 destPos) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.TurnBodyTo(destPos);
    }
    /// <summary>
    /// Returns the target's movement Task, or null with no target.
    /// </summary>
    public System.Threading.Tasks.Task MoveTo(Vector3 destPos) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.MoveTo(destPos);
    }
    public void TakeImpulse(Vector3 force) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.TakeImpulse(force);
    }
    public void SetPosition(Position destPos) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.SetPosition(destPos);
    }
    public void SwapPositionWith(Character other) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.SwapPositionWith(other);
    }
    /// <summary>
    /// SpreadRun calls the target's GetVisibleTargets directly, so it does not pass through this
    /// sender-setting wrapper.
    /// </summary>
    public IEnumerable<Character> GetVisibleTargets(float detectorRadius, bool throughWall = false) {
      if (target == null) return null;
      target.SetNextEventSender(user);
      return target.GetVisibleTargets(detectorRadius, throughWall);
    }
    public bool IsVisible(Character cha, float detectorRadius) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsVisible(cha, detectorRadius);
    }
    public bool IsVisible(Vector3 pos, float detectorRadius) {
      if (target == null) return false;
      target.SetNextEventSender(user);
      return target.IsVisible(pos, detectorRadius);
    }
    public void DrawFov(float range) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.DrawFov(range);
    }
    public void UpdateUIHighlight() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.UpdateUIHighlight();
    }
    public void UpdateEmissionColor(Color color) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.UpdateEmissionColor(color);
    }
    /// <summary>
    /// The format arguments are passed on unchanged as the params array.
    /// </summary>
    public void AddSelfLogFormat(string msg, params object[] args) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.AddSelfLogFormat(msg, args);
    }
    public void MuteSelfLogThisFrame() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.MuteSelfLogThisFrame();
    }
    public void MuteNextSelfLog() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.MuteNextSelfLog();
    }
    public void UnmuteSelfLog() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.UnmuteSelfLog();
    }
    public void AddSelfLog(string msg) {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.AddSelfLog(msg);
    }
    /// <summary>
    /// Like every wrapper in this group, it sets the user as sender before forwarding.
    /// </summary>
    public void UndoMovePhase() {
      if (target == null) return;
      target.SetNextEventSender(user);
      target.UndoMovePhase();
    }
  }
}
