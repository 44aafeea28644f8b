/*
 * Runs one combat stage. Awake reads the stage setting's seed, the player archive and the mob ids.
 * It then builds the characters and their HUDs and starts an async combat loop without awaiting
 * it. Each round the loop walks the shared Character.all list and gives each living character a
 * turn through SetChaTryStartTurn. It waits until curTurnCha is null, dead or has ended its turn.
 * All player-controllable characters start their turns together, and PlayerEndTurn marks them to
 * be skipped for the rest of the round. The loop exits the scene once either side has no living
 * member, and loadNextScene chooses the following scene.
 */
#define DEBUG

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class StageScene : GameScene
    {
        /// <summary>
        /// Set in Awake to the newest instance, so other code can reach the running stage without a
        /// reference.
        /// </summary>
        public static StageScene main { get; private set; }
        public Player player { get; private set; }
        public PlayerArchive playerArchive;
        /// <summary>
        /// Reads through playerArchive, so it only works after Awake has assigned it.
        /// </summary>
        public List<CharacterArchive> playerChaArchives => playerArchive.characters;

        public string[] mobChaIds;
        public string mobChaId => mobChaIds?.Elem(0);
        public GameSeed seed;
        public int combatRoundCount;

        public static string playerTeamId => "Player";
        public static string mobTeamId => "Mob";
        public static string neutralTeamId => "Neutral";

        /// <summary>
        /// This is the shared Character.all list, not one owned by this scene; the team queries and
        /// the combat loop walk it directly.
        /// </summary>
        public LinkedList<Character> allChas => Character.all;
        public IEnumerable<Character> GetPlayerCharacters() => allChas.Where(x => x.teamId == playerTeamId);
        public IEnumerable<Character> GetMobCharacters() => allChas.Where(x => x.teamId == mobTeamId);

        //获取关卡设定
        public StageInfo setting => Util.game.currentLevel?.stage;

        protected override void Awake()
        {
            main = this;
            base.Awake();

            // setting is dereferenced here without a null check, so a current level with a stage
            // is required before Awake runs.
            seed = setting.seed.Snapshot();
            playerArchive = Util.gameArchive.player;
            mobChaIds = setting.mobIds;

            // Example: if every player character is dead, this goes to DieScene. Otherwise, no
            // next stage gives GameEndScene, a next stage with id "DemoEnd" gives DemoEndScene,
            // and any other next stage gives WinScene. All() is true on an empty sequence, so a
            // stage with no player characters also leads to DieScene.
            sceneInfo.loadNextScene = () =>
            {
                if (GetPlayerCharacters().All(x => x.isDied)) {
                    Util.LoadScene<DieScene>();
                }
                else {
                    var nextStage = Util.game.nextStage;
                    if (nextStage == null) {
                        Util.LoadScene<GameEndScene>();
                    }
                    else if (nextStage.id == "DemoEnd") {
                        Util.LoadScene<DemoEndScene>();
                    }
                    else {
                        Util.LoadScene<WinScene>();
                    }
                }
            };

            InitUI();
            InitCharacters();

            if (!setting.musicId.IsNullOrEmpty()) Util.PlaybackMusic(setting.musicId);
            // Not awaited: Awake returns while the combat loop keeps running asynchronously.
            StartCombat().AllowLogExceptions();
        }

        protected override void InitEnv()
        {
            base.InitEnv();

            // For now the UI camera renders every layer; InitCharacters later narrows it to the UI
            // layer with a depth-only clear.
            if (uiCamera) uiCamera.cullingMask = GameLayers.All;

            // env is created inactive so its mapId is set before it activates.
            env = Util.CreateChildEntityInactive<SceneEnvironment>(this, "Env");
            env.mapId = setting.mapId;
            env.SetActive(true);
        }

        /// <summary>
        /// Holds the character whose turn the loop is waiting on; InitCharacters makes the player
        /// follow every change.
        /// </summary>
        public readonly TELVIRIXValue<Character> curTurnCha = new TELVIRIXValue<Character>(null);
        public readonly TELVIRIXEvent onCombatNewRound = new TELVIRIXEvent();
        /// <summary>
        /// Characters that ended their turn early through PlayerEndTurn; cleared at the start of
        /// every round.
        /// </summary>
        HashSet<Character> skipInThisRoundChas = new HashSet<Character>();
        public async Task StartCombat()
        {
            await Util.Wait(0.1f);

            //Init code
            if (setting != null && !string.IsNullOrEmpty(setting.initCode)) {
                // The stage's init code is parsed as a CardCommand and run once, before the first
                // round.
                var cmd = Command<CardCommand>.Parse(setting.initCode);
                cmd.Run();
            }

            while (true) {
                ++combatRoundCount;
                onCombatNewRound?.Invoke();

                //Start new round
                skipInThisRoundChas.Clear();
                // Walking nodes instead of using foreach avoids the enumerator exception if
                // Character.all changes during the awaits inside the loop.
                for (LinkedListNode<Character> node = allChas.First; node != null; node = node.Next) {
                    var cha = node?.Value;

                   //Victory check
                    if (IsPlayerTeamDiedOrRemained()) {
                        Exit();
                        return;
                    }

                    if (skipInThisRoundChas.Contains(cha)) continue;

                    SetChaTryStartTurn(cha);
                    // When SetChaTryStartTurn skips a null or dead character, curTurnCha still
                    // holds the previous one, so this wait depends on that character's state.
                    await Util.WaitUntil(() =>
                    {
                        return curTurnCha.value == null || curTurnCha.value.isDied || curTurnCha.value.isTurnEnded;
                    });
                }

                // With an empty list the inner loop never runs its victory check, so the method
                // ends here without calling Exit.
                if (allChas.Count == 0) break;
            }
        }

        void SetChaTryStartTurn(Character cha)
        {
            // Returns without touching curTurnCha, so the previous current character stays.
            if (cha == null || cha.isDied) return;
            curTurnCha.value = cha;
            // A character already in its turn, for example a player character started together
            // with another, only becomes the current one and gets no second StartTurn.
            if (cha.isInTurn) return;

            if (cha.isPlayerControllable) {
                //When a player cha starts her round, other player cha can also operate
                allChas.Where(x => x.isPlayerControllable).Foreach(x =>
                {
                    x.StartTurn().AllowLogExceptions();
                });
            }
            else {
                cha.StartTurn().AllowLogExceptions();
            }
        }
        public void PlayerSwitchCharacter()
        {
            // Example with 3 controllable characters: current index 2 gives Repeat(3, 3) = 0,
            // wrapping to the first. A current character not in the list gives index -1, and
            // Repeat(0, 3) = 0.
            var chas = allChas.Where(x => x.isPlayerControllable).ToList();
            var curIndex = chas.FindIndex(x => x == curTurnCha.value);
            var nextIndex = (int)Mathf.Repeat(curIndex + 1, chas.Count);
            var next = chas[nextIndex]; ;
            SetChaTryStartTurn(next);
        }
        public void PlayerEndTurn()
        {
            // Adding them to the skip set keeps the combat loop from restarting their turns when
            // it reaches them later in this round.
            allChas.Where(x => x.isPlayerControllable).Foreach(x =>
            {
                x.EndTurn();
                skipInThisRoundChas.Add(x);
            });
        }
        /// <summary>
        /// Returns true when no living player-team character or no living mob-team character
        /// remains; neutral characters are not counted. Example: one living player and zero living
        /// mobs gives mobNum 0, which returns true.
        /// </summary>
        bool IsPlayerTeamDiedOrRemained()
        {
            var ended = true;
            var mobNum = 0;
            foreach (var cha in allChas) {
                if (cha == null || cha.isDied) continue;
                if (cha.teamId == playerTeamId) ended = false;
                else if (cha.teamId == mobTeamId) mobNum++;
            }

            if (mobNum == 0) ended = true;

            return ended;
        }
        /// <summary>
        /// The HUD's Menu button opens the pause menu (resume, settings, back to title).
        /// </summary>
        void InitUI()
        {
            var btnMenu = uiHud.FindChild<Button>("Menu");
            if (btnMenu != null)
                Util.Bind(btnMenu, "菜单", () => Util.ShowUIWindow<UIPauseMenu>(), "ButtonClick");
        }
        void InitCharacters()
        {
            //Player
            player = Util.CreateChildEntityInactive<Player>(env, null);

            var allNewChas = new List<Character>();

            // Index i counts the filtered archives before the null-setting filter. An archive
            // whose setting is missing therefore leaves a gap in the names and spawn points, such
            // as Player0 and Player2.
            var curPlayerChas = playerChaArchives
                .Where(x => x != null && !x.characterId.IsNullOrEmpty())
                .Select((x, i) => CreateCharacterInactive(playerTeamId, mobTeamId, Res.Characters.Get(x.characterId), x, i)).Where(x => x != null)
                .ToList();
            // Mob characters use AI, and their index picks the mob spawn point and the name (Mob0,
            // Mob1, ...).
            var curMobChas = mobChaIds.Select((x, i) => CreateCharacterInactive(mobTeamId, playerTeamId, Res.Characters.Get(x), null, i, true)).ToList();
            allNewChas.AddRange(curPlayerChas);
            allNewChas.AddRange(curMobChas);
            // Characters are activated only after every one has been created and configured.
            allNewChas.Foreach(x => x.SetActive(true));

            allNewChas.Where(x => x.isPlayerControllable).Foreach(x => CreatePlayerHud(x));

            // The player starts on the character named Player0, which is the player archive at
            // index 0.
            player.SetCharacter(env.FindChild<Character>("Player0"));
            player.SetActive(true);
            // Once characters exist, the UI camera draws only the UI layer over the world camera's
            // image.
            uiCamera.cullingMask = (int)GameLayers.UI;
            uiCamera.clearFlags = CameraClearFlags.Depth;
            worldCamera = Camera.main;

            //绑定主角选中
            curTurnCha.onChanged.AddListener(() =>
            {
                // Whenever the current turn changes, the player is retargeted to that character.
                player.SetCharacter(curTurnCha);
            });
        }
        Character CreateCharacterInactive(string teamId, string enemyTeamId, CharacterInfo chaSetting, CharacterArchive archiveData, int index, bool useAI = false)
        {
            return CreateCharacterInactive(null, teamId, enemyTeamId, chaSetting, archiveData, index, useAI);
        }
        /// <summary>
        /// Returns the character inactive, so the caller can finish setting it up before its Awake
        /// runs. Without a position it stands on the index-th spawn point of its team, moved to
        /// the nearest walkable cell. Map characters are made while the map builds, before seed is
        /// set; they shuffle their deck with a random seed then.
        /// </summary>
        Character CreateCharacterInactive(Vector3? pos, string teamId, string enemyTeamId, CharacterInfo chaSetting, CharacterArchive archiveData, int index, bool useAI)
        {
            if (chaSetting == null) return null;

            var cha = Util.CreateChildEntityInactive<Character>(env);
            cha.id = chaSetting.id;
            cha.setting = chaSetting;
            cha.teamId = teamId;
            cha.enemyTeamId = enemyTeamId;
            cha.archive = archiveData;
            cha.useAI = useAI;
            // Each character gets its own branch of the scene seed; a null seed leaves it null.
            cha.seed = seed?.SnapshotBranch();
            // Team and index, e.g. "Player0", the name InitCharacters looks up.
            cha.name = teamId + index;
            // The index-th spawn point whose type equals the team id; none found gives null, and
            // the character falls back to the origin.
            var spawnPoint = SpawnPoint.all.Where(x => x.type == teamId).ElementAtOrDefault(index);
            // Position priority is explicit pos, then the spawn point, then Vector3.zero; the
            // result is then moved to a walkable cell.
            cha.position.value = FindWalkablePosition(pos ?? spawnPoint?.transform.position ?? Vector3.zero);
            CreateWorldHud(cha);
            return cha;
        }
        public Character CreateNeutralCharacter(string chaId, Vector3? pos)
        {
            return CreateCharacter(chaId, neutralTeamId, null, pos);
        }
        public Character CreateCharacter(string chaId, string teamId, string enemyTeamId, Vector3? pos)
        {
            var chaSetting = Res.Characters.Get(chaId);
            // Runtime-created characters always use index 0, so they are named team plus 0, for
            // example Neutral0. They are not notable and are destroyed on death.
            var cha = CreateCharacterInactive(pos, teamId, enemyTeamId, chaSetting, null, 0, true);
            cha.notable.value = false;
            cha.autoDestroyOnDie = true;
            cha.SetActive(true);
            return cha;
        }
        /// <summary>
        /// Searches square rings of radius 1 to 10 around pos. Example: at r = 1, x and z run from
        /// -1 to 1, so (-1, 0, -1) is tried first. If no cell within 10 is walkable, pos is
        /// returned unchanged.
        /// </summary>
        static Vector3 FindWalkablePosition(Vector3 pos)
        {
            //可行走位置判断：以目标为中心，半径1至半径10的空心矩形内查找可行走位置

            if (Util.CheckWalkable(pos)) return pos;

            for (int r = 1; r <= 10; ++r) {
                for (int x = -r; x <= r; ++x) {
                    for (int z = -r; z <= r; ++z) {
                        // Skips interior cells, which a smaller radius has already checked.
                        if (Mathf.Abs(z) != r && Mathf.Abs(x) != r) continue;

                        var dPos = new Vector3(x, 0, z);
                        if (Util.CheckWalkable(pos + dPos)) {
                            return pos + dPos;
                        }
                    }
                }
            }

            return pos;
        }

        /// <summary>
        /// Caches for the HUD groups and prefabs looked up by name under the canvas and HUD.
        /// </summary>
        ComponentCache<RectTransform> m_uiCharacterWorldHudGroup;
        ComponentCache<RectTransform> m_uiCharacterWorldHudPrefab;
        ComponentCache<RectTransform> m_uiPlayerCharacterHudGroup;
        ComponentCache<RectTransform> m_uiPlayerCharacterHudPrefab;

        RectTransform uiCharacterWorldHudGroup => canvas.FindChildCached<RectTransform>("CharacterWorldHudGroup", ref m_uiCharacterWorldHudGroup);
        RectTransform uiCharacterWorldHudPrefab => uiCharacterWorldHudGroup.FindChildCached<RectTransform>("Character", ref m_uiCharacterWorldHudPrefab);
        RectTransform uiPlayerCharacterHudGroup => uiHud.FindChildCached<RectTransform>("PlayerCharacterHudGroup", ref m_uiPlayerCharacterHudGroup);
        RectTransform uiPlayerCharacterHudPrefab => uiPlayerCharacterHudGroup.FindChildCached<RectTransform>("Character", ref m_uiPlayerCharacterHudPrefab);

        UICharacterWorldHud CreateWorldHud(Character cha)
        {
            var parent = uiCharacterWorldHudGroup;
            var prefab = uiCharacterWorldHudPrefab;

            var hud = CreateChildUIElementInactive<UICharacterWorldHud>(parent, prefab);
            // The HUD and its character are linked both ways before the HUD is activated.
            hud.cha = cha;
            cha.uiWorldHud = hud;
            cha.uiWorldHud.SetActive(true);
            return hud;
        }

        UICharacterHud CreatePlayerHud(Character cha)
        {
            var parent = uiPlayerCharacterHudGroup;
            var prefab = uiPlayerCharacterHudPrefab;

            prefab.SetActive(false);
            var hudObj = CreateChildUIElementInactive<UICharacterHud>(parent, prefab);
            cha.uiPlayerHud = hudObj.GetOrAddComponent<UICharacterHud>();
            cha.uiPlayerHud.cha = cha;
            cha.uiPlayerHud.SetActive(true);
            return hudObj;
        }

        T CreateChildUIElementInactive<T>(Transform group, Component prefab) where T : Component
        {
            // The prefab is deactivated so the clone starts inactive and the caller can link it
            // before it activates.
            prefab.SetActive(false);
            return prefab.CloneGameObjectAsChild(group, true).GetOrAddComponent<T>();
        }

        RectTransform m_hudGroup;
        RectTransform m_logGroup;
        Text m_logPrefab;

        /// <summary>
        /// The Unity != null check treats a destroyed object as null, so the HUD is looked up again
        /// after destruction.
        /// </summary>
        RectTransform uiHud => m_hudGroup != null ? m_hudGroup : (m_hudGroup = canvas.FindChild<RectTransform>("HUD"));

        RectTransform logGroup => m_logGroup != null ? m_logGroup : (m_logGroup = uiHud.FindChild<RectTransform>("LogGroup"));
        Text logPrefab => m_logPrefab != null ? m_logPrefab : (m_logPrefab = logGroup.FindChild<Text>("Log"));

        //Log Queue
        Queue<string> queuedLogs;

        [Conditional("DEBUG")]
        public void AddLog(string msg)
        {
            // The first call creates the queue and registers an "UpdateLogs" updater. It shows at
            // most one message per update and waits more than 0.05 s between messages, so 10
            // messages queued at once take at least about half a second.
            if (queuedLogs == null) {
                queuedLogs = new Queue<string>();
                // Captured by the updater closure and shared across its calls.
                var lastDequeueTime = Time.time;

                Util.SetUpdater(this, "UpdateLogs", () =>
                {
                    //Intervals between messages
                    if (queuedLogs.Count > 0 && Time.time - lastDequeueTime > 0.05f) {
                        var queuedMsg = queuedLogs.Dequeue();
                        _AddLog(queuedMsg);
                        lastDequeueTime = Time.time;
                    }
                });
            }

            queuedLogs.Enqueue(msg);
        }

        /// <summary>
        /// The DEBUG define at the top of this file keeps the call to this Conditional method in
        /// AddLog's updater.
        /// </summary>
        [Conditional("DEBUG")]
        void _AddLog(string msg)
        {
            var maxLineNum = 20;
            // On first use the template is moved out of the group, so it is neither counted as a
            // line nor removed as the oldest one.
            if (logPrefab.transform.parent == logGroup) {
                logPrefab.SetActive(false);
                logPrefab.transform.SetParent(logGroup.parent);
            }
            var go = logPrefab.CloneGameObjectAsChild(logGroup, true);
            go.text = msg;
            go.SetActive(true);
            // Keeps at most 20 lines by destroying the oldest child once a 21st is added.
            if (logGroup.childCount > maxLineNum) logGroup.GetChild(0)?.DestroyImmediateGameObject();
        }
    }
}
