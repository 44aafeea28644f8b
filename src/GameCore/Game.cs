/*
 * Runs a game session from a saved archive: it seeds the random state, initialises the levels,
 * tracks the current level through the archive's level index and saves the archive after each
 * scene load.
 */
using System.Linq;
using UnityEngine;
namespace GameCore {
	public class Game : MonoBehaviour {
		[InspectorReadOnly]
		public static Game main { get; private set; }
		[Property]
		public GameArchive archive { get; private set; }
		public static string firstSceneId => GameArchive.firstSceneId;
		[Property]
		public GameSeed seed { get; private set; }

		void Awake() {
			main = this;

			if (Util.isDebugging) { this.CreateChild<Tester>(); }

			// Reads archive, so SetArchive must already have been called when Awake runs.
			LoadScene(archive.sceneId);
		}

		public void SetArchive(GameArchive archive) {
			this.archive = archive;
			seed = new GameSeed(archive.seed);
			levels = Res.levels.ToArray();
			// Each level gets its own branched seed, so levels draw separate random sequences
			// while the game seed's current value is left unchanged.
			levels?.Foreach(x => x.Init(levels, seed.SnapshotBranch()));
		}

		public int currentLevelIndex {
			get { return archive.levelIndex; }
			set { archive.levelIndex = value; }
		}
		public StageInfo currentStage => currentLevel?.stage;
		public LevelInfo currentLevel {
			get { return levels.Elem(currentLevelIndex); }
		}
		public LevelInfo nextLevel => levels.Elem(currentLevelIndex + 1);
		public StageInfo nextStage => nextLevel?.stage;

		
		[Property]
		public LevelInfo[] levels { get; private set; }


		public void LoadScene<T>() where T : GameScene => LoadScene(typeof(T).Name);
		public void LoadScene(string sceneId) {
			Util.app.LoadScene(sceneId);
			archive.sceneId = sceneId;
			if (Util.game != null) archive.levelIndex = currentLevelIndex;//prevent use outside of a running game, e.g. in AssetManager.Load
			Util.app.SaveArchive();
		}
		void Update() {
			// Adds each frame's time to the archive's total play time.
			archive.gameCompletedTime += Time.deltaTime;
		}

		// Load Character on Archive

		public void InitArchive(string playerChaId) {
			var cha = Res.Characters.Get(playerChaId, true);
			// The party is the chosen character plus its teammate; empty or null ids are dropped.
			archive.player.characters = new[] { playerChaId, cha.teammateCharacterId }
				.Where(x => !x.IsNullOrEmpty()).Select(x => new CharacterArchive().Self(y => y.characterId = x)).ToList();
			archive.player.characters.Foreach(InitArchive);
		}

		void InitArchive(CharacterArchive data) {
			if (data.characterId.IsNullOrEmpty()) return;
			var cha = Res.Characters.Get(data.characterId, true);
			// Each character starts at full health with the card list its character data gives.
			data.maxHp = cha.hp;
			data.hp = data.maxHp;
			data.deckCardIds = cha.GetCardIds().ToList();
		}
	}
}
