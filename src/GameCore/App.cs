/*
 * Root singleton of the application: on Awake it creates the service children, loads the save
 * archive and applies screen and frame-rate settings, and on Start it enters the game directly in
 * the editor or the title scene otherwise. It owns the AppArchive and the single Game instance,
 * which LoadGame destroys and rebuilds from the archive. Update adds play time to the archive
 * every frame, and the reset methods delete or rewrite the archive before handing its game part
 * back to the running Game. All archive reads and writes use the static archiveId slot.
 */
using UnityEngine;

namespace GameCore
{
    public class App : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last App to awake becomes the main one.
        /// </summary>
        public static App main { get; private set; }

        public AppArchive archive;
        private Game game;

        public string language = "zh-CN";

        /// <summary>
        /// Save slot used by every load, save and delete in this class.
        /// </summary>
        public static string archiveId = "1";

        private void Awake()
        {
            main = this;

            this.CreateChild<AdsManager>();
            this.CreateChild<AnalyticsManager>();
            this.CreateChild<Res>();
            Util.CreateChildEntity<UnityEngine.EventSystems.EventSystem>(this);

            // 调试控制台
            if (Util.isDebugging && !Application.isEditor)
            {
                Util.CreateChildFromRes(this, "IngameDebugConsole");
            }

            InitCursor();

            // The archive has to be loaded before SetFrameRate, which reads a value from it and
            // writes one back.
            LoadArchive();

            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;

            // SetFrameRate also saves the archive, so each launch writes the save once.
            SetFrameRate(archive.frameRate);

            AnalyTrack.StartApp();
        }

        private void Start()
        {
            if (Application.isEditor)
            {
                // 调试环境下，直接进入战斗场景
                LoadGame();
            }
            else
            {
                // 发布环境下，进入标题场景
                LoadTitleScene();
            }
        }

        private void Update()
        {
            // Uses scaled time, so frames at a time scale of 0 add nothing; the total is written
            // only when the archive is next saved.
            archive.totalPlayedTime += Time.deltaTime;
        }

        public void SaveArchive()
        {
            archive.Save(archiveId);
        }

        public void LoadArchive()
        {
            archive = LoadArchive(archiveId);
        }


        private AppArchive LoadArchive(string id)
        {
            return AppArchive.LoadOrCreate(id);
        }

        public void LoadGame()
        {
            // Reloads the archive from storage, replacing the in-memory one, before the Game is
            // built from it.
            LoadArchive();

            // Destroyed immediately so the old and new Game never exist side by side.
            if (game)
                game.DestroyImmediateGameObject();

            // Created inactive so the archive is assigned before the Game object becomes active
            // and its own Awake runs.
            game = this.CreateChildInactive<Game>();
            game.SetArchive(archive.game);
            game.SetActive(true);
        }

        public void NewGameWithWarn()
        {
            // Confirmation is asked only once the intro has been played; cancelling does nothing.
            if (Util.appArchive.introPlayed)
            {
                Util.ShowUIMessageBox("新游戏>>这将<color=red>删除存档</color>，确定要新游戏吗？", NewGame, () =>
                {
                });
            }
            else
            {
                NewGame();
            }
        }

        public void NewGame()
        {
            ResetGameArchive();
            LoadGame();
        }

        public void ResetArchive()
        {
            // Deleting the file makes LoadOrCreate return a fresh archive; a running Game receives
            // the new game data but is not rebuilt.
            AppArchive.DeleteFile(archiveId);

            archive = LoadArchive(archiveId);
            if (game)
                game.SetArchive(archive.game);
        }

        public void ResetGame()
        {
            ResetArchive();
            LoadGame();
        }

        public SceneInfo currentScene { get; set; }

        public void LoadScene(string sceneId)
        {
            // The current scene is unloaded before the next one is looked up and loaded.
            currentScene?.Unload();
            var scene = Util.GetScene(sceneId);
            currentScene = scene;
            scene.Load();
        }

        public void LoadTitleScene()
        {
            LoadScene(nameof(TitleScene));
        }


        public void SetFrameRate(int v)
        {
            // Values below 30 are raised to 30, e.g. 20 becomes 30; there is no upper bound, and
            // the stored value is saved at once.
            if (v < 30) v = 30;

            Application.targetFrameRate = v;
            archive.frameRate = v;
            SaveArchive();
        }

        public int GetFrameRate()
        {
            return Application.targetFrameRate;
        }

        public void ResetGameArchive()
        {
            // Only the game part of the archive is reset; the rest is kept and saved.
            archive.ResetGame();

            if (game)
                game.SetArchive(archive.game);

            archive.Save(archiveId);
        }

        public void UnlockNextCharacter()
        {
            var members = Res.GetSelectableCharacters();
            var curChaId = archive?.game.player?.firstCharacter?.characterId;
            // If the current character is missing or not in the list, FindIndex gives -1, so index
            // + 1 asks for the first selectable character.
            var index = members.FindIndex(x => x.id == curChaId);
            var chaId = members.Elem(index + 1)?.id;
            // A null id means no next character is found and nothing is unlocked.
            if (chaId != null)
                archive.unlockedCharacterIds.AddIfNotContains(chaId);
        }

        private void InitCursor()
        {
        }
    }
}
